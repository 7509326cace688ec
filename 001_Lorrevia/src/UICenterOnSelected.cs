/*
 * Scrolls a ScrollRect's content just far enough to bring the selected child widget fully into
 * view. Start caches the ScrollRect and this object's own RectTransform, which serves as the
 * visible mask, collects widgets if none were given, and takes padding from a child LayoutGroup.
 * SetWidgets puts a fresh UISelectedElementToCenter on each widget, and that component's
 * OnSelected event calls CenterContent. CenterContent compares world corners of the widget and the
 * mask, converts the overflow into local units and shifts content.anchoredPosition by it plus
 * padding.
 */
using UnityEngine;
using Lorrevia.Utils;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(ScrollRect))]
public class UICenterOnSelected : MonoBehaviour
{
	private ScrollRect scrollRect;

	private RectTransform mask;

	private RectTransform content;

	private Selectable[] widgets;
	
	private RectOffset padding;
	
	/// <summary>
	/// Widgets passed to SetWidgets(Selectable[]) before Start are kept; otherwise they are
	/// gathered from the viewport.
	/// </summary>
	void Start()
	{
		scrollRect = GetComponent<ScrollRect>();
		mask = GetComponent<RectTransform>();

		if (widgets == null)
		{
			SetWidgets();
		}
		
		// If no LayoutGroup is found among the children, padding stays at zero on every side.
		padding = new RectOffset();
		
		var layoutGroup = GetComponentInChildren<LayoutGroup> ();
		
		if (layoutGroup != null)
		{
			padding = layoutGroup.padding;
		}
	}

	/// <summary>
	/// Gathers the Selectables under the viewport, so it needs scrollRect, which Start assigns.
	/// </summary>
	public void SetWidgets()
	{
		SetWidgets (scrollRect.viewport.GetComponentsInChildren<Selectable>());
	}
	
	/// <summary>
	/// The parent of the first widget is taken as the scrolled content, so all widgets are expected
	/// to share that parent. A null or empty array clears content, and no handlers are attached.
	/// </summary>
	public void SetWidgets(Selectable[] widgets)
	{
		this.widgets = widgets;

		if (widgets == null || widgets.Length <= 0)
		{
			this.content = null;
			return;
		}

		this.content = this.widgets[0].transform.parent.GetComponent<RectTransform> ();
		
		for(var i = 0; i < this.widgets.Length; i++)
		{
			// Removing any earlier component first keeps a repeated SetWidgets call from leaving
			// two handlers on one widget.
			SceneUtils.DestroyImmediateComponent<UISelectedElementToCenter>(this.widgets[i].gameObject);
			
			var selected = this.widgets[i].gameObject.AddComponent<UISelectedElementToCenter>();
			// The loop variable is copied so that each handler keeps its own index.
			var index = i;
			
			selected.OnSelected += () => CenterContent(this.widgets[index].transform as RectTransform);

			// StartCoroutine needs an active object. The one-frame delay also means padding, which
			// Start assigns after SetWidgets, is set before centering runs.
			if (EventSystem.current.currentSelectedGameObject == widgets[i].gameObject && gameObject.activeInHierarchy)
			{
				StartCoroutine(CenterContentDelayed(widgets[i].transform as RectTransform));
			}
		}
	}

	private IEnumerator CenterContentDelayed(RectTransform rt)
	{
		yield return null;
		
		// The widget may have been destroyed during the frame that was waited out.
		if (rt != null)
		{
			CenterContent(rt);
		}
	}
	
	private void CenterContent(RectTransform t)
	{
		var w = t.sizeDelta.x;
		var h = t.sizeDelta.y;
		
		var maskCorners = new Vector3[4];
		
		mask.GetWorldCorners (maskCorners);
		
		var widgetCorners = new Vector3[4];
		
		t.GetWorldCorners (widgetCorners);
		
		//vertical axis scrolling
		var scale = h / (widgetCorners[1].y - widgetCorners[0].y);
		
		// Only the first matching edge is handled. Overflow below the bottom raises the content,
		// and overflow above the top lowers it.
		if(scrollRect.vertical)
		{
			if (widgetCorners[0].y < maskCorners[0].y)
			{
				var dist = maskCorners[0].y - widgetCorners[0].y;
				
				dist *= scale;
				
				content.anchoredPosition += new Vector2 (0, dist + padding.bottom);
			}
			else if (widgetCorners[3].y < maskCorners[3].y)
			{
				var dist = maskCorners[3].y - widgetCorners[3].y;
				
				dist *= scale;
				
				content.anchoredPosition += new Vector2 (0, dist + padding.bottom);
			}
			else if (widgetCorners[1].y > maskCorners[1].y)
			{
				var dist = widgetCorners[1].y - maskCorners[1].y;
				
				dist *= scale;
				
				content.anchoredPosition -= new Vector2 (0, dist + padding.top);
			}
			else if (widgetCorners[2].y > maskCorners[2].y)
			{
				var dist = widgetCorners[2].y - maskCorners[2].y;
				
				dist *= scale;
				
				content.anchoredPosition -= new Vector2 (0, dist + padding.top);
			}
		}
		
		//horizontal axis scrolling
		if(scrollRect.horizontal)
		{
			// The horizontal scale uses the width of the widget's top edge, from the top-left to
			// the top-right corner.
			scale = w / (widgetCorners[2].x - widgetCorners[1].x);
			
			// When the widget sticks out on the left, the content moves right (+x) by the overflow
			// plus padding.left. On the right it moves left by the overflow plus padding.right.
			if (widgetCorners[0].x < maskCorners[0].x) //left
			{
				var dist = maskCorners[0].x - widgetCorners[0].x;
				
				dist *= scale;
				
				content.anchoredPosition += new Vector2 (dist + padding.left, 0);
			}
			else if (widgetCorners[1].x < maskCorners[1].x) //left
			{
				var dist = maskCorners[1].x - widgetCorners[1].x;
				
				dist *= scale;
				
				content.anchoredPosition += new Vector2 (dist + padding.left, 0);
			}
			else if (widgetCorners[2].x > maskCorners[2].x) //right
			{
				var dist = widgetCorners[2].x - maskCorners[2].x;
				
				dist *= scale;
				
				content.anchoredPosition -= new Vector2 (dist + padding.right, 0);
			}
			else if (widgetCorners[3].x > maskCorners[3].x) //right
			{
				var dist = widgetCorners[3].x - maskCorners[3].x;
				
				dist *= scale;
				
				content.anchoredPosition -= new Vector2 (dist + padding.right, 0);
			}
		}
	}
}
