/*
 * Adds wrap-around move navigation to the children of a GridLayoutGroup. When children change,
 * UIGridGroupNavigation raises OnChildrenChange so that navigators whose sibling index moved
 * remove themselves. It then waits for the end of the frame, clears every remaining navigator and
 * rebuilds the handlers from the active children. Each UIGridGroupNavigator forwards IMoveHandler
 * moves to the handlers that the rebuild attaches. Rows hold constraintCount items, and the
 * handlers cover only row ends, the first and last items, and jumps between the first and last
 * rows. The processingChildren flag keeps rebuilds from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIGridGroupNavigator : MonoBehaviour, IMoveHandler
{
	public event System.Action<MoveDirection> OnMoveAction;

	private UIGridGroupNavigation owner;
	/// <summary>
	/// The sibling index recorded at Awake. A later change means the handlers attached to this
	/// navigator point at the wrong slot.
	/// </summary>
	private int index;

	void Awake()
	{
		index = transform.GetSiblingIndex();
	}
	
	public void OnMove(AxisEventData data)
	{
		if (OnMoveAction != null)
		{
			OnMoveAction (data.moveDir);
		}
	}

	/// <summary>
	/// Drops every attached handler, so a rebuild can add fresh ones without stacking duplicates.
	/// </summary>
	public void Reset()
	{
		OnMoveAction = null;
	}

	/// <summary>
	/// Subscribes to the owner's child-change event. OnDestroy undoes the subscription.
	/// </summary>
	public void SetOwner(UIGridGroupNavigation _owner)
	{
		this.owner = _owner;
		this.owner.OnChildrenChange += OnOwnerChangedChildren;
	}

	void OnDestroy()
	{
		if (owner != null)
		{
			owner.OnChildrenChange -= OnOwnerChangedChildren;
		}
	}

	/// <summary>
	/// The local variable shadows the field. When the position differs from the one recorded at
	/// Awake, the whole component is removed, and the rebuild can then add a new one.
	/// </summary>
	private void OnOwnerChangedChildren()
	{
		var index = transform.GetSiblingIndex ();

		if (index != this.index)
		{
			Destroy (this);
		}
	}
}

[RequireComponent(typeof(GridLayoutGroup))]
public class UIGridGroupNavigation : MonoBehaviour
{
	public event System.Action OnChildrenChange;

	private GridLayoutGroup group;

	/// <summary>
	/// True from the moment a rebuild is scheduled until it ends. Refresh ignores calls while it is
	/// set.
	/// </summary>
	private bool processingChildren;

	/// <summary>
	/// Cached so that each rebuild reuses one yield instruction.
	/// </summary>
	private WaitForEndOfFrame wait;

	private MoveDirection toPreviousDir;
	
	private MoveDirection toNextDir;
	
	private MoveDirection toNextRowDir;

	private MoveDirection toPrevRowDir;

	/// <summary>
	/// The index of the first item in the last row. With 7 active items and 3 per row it is (6 / 3)
	/// * 3 = 6.
	/// </summary>
	private int lastThreshold;

	// The active children in order; rows and columns count these alone.
	private readonly List<Transform> activeChildren = new List<Transform>();
	
	void Awake()
	{
		group = GetComponent<GridLayoutGroup> ();
		
		wait = new WaitForEndOfFrame ();

		// A horizontal start axis fills along rows, so previous and next are left and right and
		// rows step down or up. A vertical start axis swaps the two axes.
		switch (group.startAxis)
		{
			case GridLayoutGroup.Axis.Horizontal: 
			{
				toPreviousDir = MoveDirection.Left;
				toNextDir = MoveDirection.Right;
				toNextRowDir = MoveDirection.Down;
				toPrevRowDir = MoveDirection.Up;
				break;
			}
			
			case GridLayoutGroup.Axis.Vertical: 
			{
				toPreviousDir = MoveDirection.Up;
				toNextDir = MoveDirection.Down;
				toNextRowDir = MoveDirection.Right;
				toPrevRowDir = MoveDirection.Left;
				break;
			}
		}
	}

	void OnTransformChildrenChanged()
	{
		Refresh ();
	}

	// Deactivation stops the rebuild coroutine with the flag still set; the rebuild runs again on enable.
	void OnEnable()
	{
		if (processingChildren)
		{
			processingChildren = false;
			Refresh ();
		}
	}
	
	/// <summary>
	/// Does nothing while the object is inactive or a rebuild is already pending.
	/// </summary>
	public void Refresh()
	{
		if (!processingChildren && gameObject.activeInHierarchy)
		{
			processingChildren = true;
			StartCoroutine(ProcessChildren());
		}
	}
	
	private IEnumerator ProcessChildren()
	{
		processingChildren = true;

		// Raised before the wait, so that moved navigators are removed before handlers are
		// reattached.
		if (OnChildrenChange != null)
		{
			OnChildrenChange ();
		}
		
		yield return wait;

		if (transform.childCount == 0)
		{
			processingChildren = false;
			yield break;
		}
		
		var childCount = transform.childCount;
		var activeChildCount = 0;
		// Ends as the index of the last active child within activeChildren, which is
		// activeChildCount - 1.
		var last = 0;
		activeChildren.Clear ();
		
		for (var i = 0; i < childCount; i++)
		{
			var t = transform.GetChild (i);

			if (t.gameObject.activeSelf)
			{
				last = activeChildCount;
				activeChildren.Add (t);
				++activeChildCount;
			}
			
			// Inactive children are cleared too, so no earlier handler survives the rebuild.
			var navigator = t.GetComponent<UIGridGroupNavigator> ();

			if (navigator != null)
			{
				navigator.Reset ();
			}
		}

		if (activeChildCount == 0)
		{
			processingChildren = false;
			yield break;
		}
		
		// The number of items per row, along the start axis.
		var groupCount = group.constraintCount;
		
		this.lastThreshold = (activeChildCount - 1) / groupCount * groupCount;
		
		// From the first item, previous wraps to the last item, next goes to the second item if
		// there is one, and previous row jumps to the start of the last row. With a single item,
		// the first and last navigators are the same component and receive both sets of handlers.
		var navigatorFirst = activeChildren[0].gameObject.AddMissingComponent<UIGridGroupNavigator> ();
		
		navigatorFirst.OnMoveAction += (direction) =>
		{
			if (direction == toPreviousDir)
			{
				EventSystem.current.SetSelectedGameObject (activeChildren[last].gameObject);
			}

			if (direction == toNextDir && last > 0)
			{
				EventSystem.current.SetSelectedGameObject (activeChildren[1].gameObject);
			}

			if (direction == toPrevRowDir)
			{
				var actualLastThreshold = lastThreshold >= activeChildCount ? activeChildCount - 1 : lastThreshold;
			
				EventSystem.current.SetSelectedGameObject (activeChildren[actualLastThreshold].gameObject);
			}
		};

		// From the last item, next wraps to the first item, previous steps back one, and next row
		// selects the first item of the last row.
		var navigatorLast = activeChildren[last].gameObject.AddMissingComponent<UIGridGroupNavigator> ();
		
		navigatorLast.OnMoveAction += (direction) =>
		{
			if (direction == toNextDir)
			{
				EventSystem.current.SetSelectedGameObject (activeChildren[0].gameObject);
			}

			if (direction == toPreviousDir && last > 0)
			{
				EventSystem.current.SetSelectedGameObject (activeChildren[last - 1].gameObject);
			}

			if (direction == toNextRowDir)
			{
				EventSystem.current.SetSelectedGameObject (activeChildren[lastThreshold].gameObject);
			}
		};
		
		// Index 0 was handled above. For example, with 3 per row and 8 items, lastThreshold is 6.
		// Items 1 and 2 are in the first row, and item 2 also ends its row. Item 3 starts a row,
		// item 5 ends one, and items 6 and 7 form the last row. Item 4 gets no handler.
		for(var i = 1; i < activeChildCount; i++)
		{
			var indexInRow = i % groupCount;

			var goToPreviousRow = false;
			var goToNextRow = false;
			var wrapToFirstRow = false;
			var wrapToLastItem = false;
			
			// A single-row grid matches here first, so its items get only the wrap to the last
			// row.
			if (i < groupCount)
			{
				wrapToLastItem = true;
				
				if (indexInRow == (groupCount - 1))
				{
					goToNextRow = true;
				}

				setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem, indexInRow);
			}
			else if (i >= lastThreshold)
			{
				wrapToFirstRow = true;
				
				if (indexInRow == 0)
				{
					goToPreviousRow = true;
				}

				setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem, indexInRow);
			}
			else if (indexInRow == 0)
			{
				goToPreviousRow = true;

				// indexInRow keeps its default because only the wrap handlers read it.
				setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem);
			}
			else if (indexInRow == (groupCount - 1))
			{
				goToNextRow = true;

				setNavigator(i, activeChildCount, goToPreviousRow, goToNextRow, wrapToFirstRow, wrapToLastItem);
			}
		}
		
		processingChildren = false;
	}

	/// <summary>
	/// Going previous from a row start selects the end of the previous row. Going next from a row
	/// end selects the start of the next row. The wrap flags send row moves across to the first or
	/// last row in the same column.
	/// </summary>
	private void setNavigator(int index, int activeChildCount, bool goToPreviousRow, bool goToNextRow, bool wrapToFirstRow, bool wrapToLastItem, int indexInRow = 0)
	{
		var child = activeChildren[index].gameObject;
		var navigator = child.AddMissingComponent<UIGridGroupNavigator> ();
			
		if (goToPreviousRow)
		{
			navigator.OnMoveAction += (direction) =>
			{
				if (direction == toPreviousDir)
				{
					EventSystem.current.SetSelectedGameObject (activeChildren[index - 1].gameObject);
				}
			};
		}
		else if(goToNextRow)
		{
			navigator.OnMoveAction += (direction) =>
			{
				if (direction == toNextDir)
				{
					EventSystem.current.SetSelectedGameObject (activeChildren[index + 1].gameObject);
				}
			};
		}

		if(wrapToFirstRow)
		{
			navigator.OnMoveAction += (direction) =>
			{
				if (direction == toNextRowDir)
				{
					EventSystem.current.SetSelectedGameObject (activeChildren[indexInRow].gameObject);
				}
			};
		}
		else if(wrapToLastItem)
		{
			navigator.OnMoveAction += (direction) =>
			{
				if (direction == toPrevRowDir)
				{
					// The result is clamped because the last row may be short. With 3 per row, 8
					// items and column 2, min(6 + 2, 7) selects item 7.
					var item = Math.Min(lastThreshold + indexInRow, activeChildCount - 1);
					
					EventSystem.current.SetSelectedGameObject (activeChildren[item].gameObject);
				}
			};
		}
	}
}
