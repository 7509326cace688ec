/*
 * A UI panel that keeps its CanvasGroup's raycast blocking and interactivity in step with one
 * Interactable flag. When the flag turns off, it remembers which of its own Selectables had focus,
 * and it reselects that widget when the flag turns on again. Without an Animator the alpha snaps
 * between 1 and 0; with one, it fires Normal or Disabled triggers. Awake forces the panel off and
 * resolves the start widget and the quick-action buttons, and Update then clicks those buttons on
 * released menu inputs. Destroy sets the destroying flag first, so the panel stays off, then
 * removes it at once or after a fade to zero alpha.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System;
using Lorrevia.Utils;

[RequireComponent(typeof(CanvasGroup))]
public class MilkPanel : MonoBehaviour
{
	public string startSelectedTag = string.Empty;
	protected Selectable startSelected;
	private CanvasGroup canvasGroup;
	private Animator animator;
	private bool interactable;
	private bool destroying;

	public ActionData[] QuickActions;
	private Selectable lastSelectedWidget;
	public PanelAudio Audio;
	public bool ExitOnGamepadDisconnect = true;

	/// <summary>
	/// Shared by every panel; set to the current real time whenever any panel turns interactable or
	/// runs Start.
	/// </summary>
	private static float lastPanelChangeTime;

	private bool hasStartedSeltected;


	protected virtual bool IsHud { get { return false; } }

	protected Selectable LastSelectedWidget { get { return lastSelectedWidget; } }


	/// <summary>
	/// Animator trigger hashes, filled in by checkAnimatorHashes from each panel's Awake.
	/// </summary>
	static int HashFadeIn;
	static int HashFadeOut;
	static int HashNormal;
	static int HashDisabled;

	public bool IsDestroying
	{
		get
		{
			return destroying;
		}
	}

	public bool Interactable
	{
		get
		{
			return interactable;
		}
		set
		{

			//set value
			bool interactableBefore = interactable;
			// Once destroying is set, assigning true still gives false, so a panel being torn down
			// cannot be re-enabled.
			interactable = value && !destroying;

			if (!interactableBefore && interactable)
			{
				resetPanelChangeTime();
			}

			// On a true-to-false change, keep the focused widget only if its nearest parent
			// MilkPanel is this panel. Otherwise reactivating this panel later would steal focus
			// from another panel's widget.
			if (interactableBefore && !interactable)
			{
				//remember the selected widget if it belongs to this panel
				if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null)
				{
					lastSelectedWidget = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
					if (lastSelectedWidget != null)
					{
						MilkPanel panel = lastSelectedWidget.GetComponentInParent<MilkPanel>();
						if (panel != this)
						{
							lastSelectedWidget = null;
						}
					}
				}
				else
				{
					lastSelectedWidget = null;
				}
			}
			else if (!interactableBefore && interactable && lastSelectedWidget != null)
			{
				lastSelectedWidget.Select();
			}

			//set cursor visible / locked (desktop)
			if (PanelManager.Instance != null && PanelManager.Instance.CurrentPanel == this && !interactableBefore && interactable)
			{
				GameInit.Instance.ShowCursor = interactable && !IsHud;
				GameInit.Instance.CursorLockMode = (interactable && !IsHud) ? CursorLockMode.Confined : CursorLockMode.Locked;
			}

			// Alpha is snapped only when there is no Animator. The animated path needs a real
			// change and must not run while destroying, so Destroy gets FadeOut instead of
			// Disabled.
			if (animator == null && canvasGroup != null)
			{
				canvasGroup.alpha = interactable ? 1 : 0;
			}

			//animate
			else if (animator != null && interactableBefore != interactable && !destroying)
			{
				animator.SetTrigger(interactable ? HashNormal : HashDisabled);
			}

			//send event
			if (interactableBefore != interactable)
			{
				OnInteractable(interactable);
			}

			// Applied on every assignment, even with no change, so raycasts and interaction always
			// mirror the flag.
			canvasGroup.blocksRaycasts = interactable;
			canvasGroup.interactable = interactable;

		}
	}

	public event Action<bool> onInteractChange;
	protected virtual void OnInteractable(bool value)
	{
		if (onInteractChange != null)
			onInteractChange(value);
	}

	/// <summary>
	/// Animator.StringToHash gives the same value for the same string, so calling this from every
	/// Awake is harmless.
	/// </summary>
	protected static void checkAnimatorHashes()
	{
		HashFadeIn = Animator.StringToHash("FadeIn");
		HashFadeOut = Animator.StringToHash("FadeOut");
		HashNormal = Animator.StringToHash("Normal");
		HashDisabled = Animator.StringToHash("Disabled");
	}


	public virtual void ActionBack()
	{
		PanelManager.Instance.Pop();
	}

	public virtual void ActionPush(string panelName)
	{
		PanelManager.Instance.Push(panelName);
	}

	public virtual void ActionSwitch(string panelName)
	{
		PanelManager.Instance.Switch(panelName);
	}

	/// <summary>
	/// Real-time seconds, unaffected by Time.timeScale, since any panel last turned on or started.
	/// </summary>
	public static float TimeSinceLastPanelChange
	{
		get
		{
			return Time.realtimeSinceStartup - lastPanelChangeTime;
		}
	}

	static void resetPanelChangeTime()
	{
		lastPanelChangeTime = Time.realtimeSinceStartup;
	}

	public virtual void Awake()
	{
		// The hashes and canvasGroup must be set before the Interactable assignment below, because
		// the setter writes to the CanvasGroup.
		checkAnimatorHashes();

		canvasGroup = GetComponent<CanvasGroup>();
		animator = GetComponent<Animator>();
		if (animator != null)
		{
			// Unscaled time lets the fade animations run while the game is paused with timeScale
			// 0.
			animator.updateMode = AnimatorUpdateMode.UnscaledTime;
			animator.keepAnimatorControllerStateOnDisable = true;
		}

		// Interactable was already false here, so this fires no event or trigger; it only zeroes
		// alpha when there is no Animator and turns off raycasts.
		Interactable = false;

		startSelected = SceneUtils.GetComponentInChildrenWithSuffix<Selectable>(gameObject, startSelectedTag);

		//Assign the correct references to key Button inputs and set their associated Text
		for (int index = 0; index < QuickActions.Length; index++)
		{
			QuickActions[index].Button = SceneUtils.GetComponentInChildrenWithSuffix<Button>(gameObject, QuickActions[index].ButtonTag);
			if (QuickActions[index].Button == null)
			{
				Debug.LogWarning("Element associated with Menu Input Code is null");
			}
		}
	}

	public virtual void Start()
	{
		resetPanelChangeTime();

		// Clears the destroying flag, so a Destroy called before Start is undone here.
		destroying = false;
		if (startSelected != null && !hasStartedSeltected)
		{
			hasStartedSeltected = true;
			startSelected.Select();
		}

		if (Audio != null)
		{
			Audio.PlayCreateSound();
		}

	}

	public virtual void Update()
	{

		//ignore this if we are not the current panel
		if (!interactable || destroying)
			return;

		//check to find the InputManager.MenuInputCodes associated with this element
		//if it does, trigger the onclick event of that element
		for (int index = 0; index < QuickActions.Length; index++)
		{
			// activeSelf checks only the button's own active flag, not its parents'. IsReleased
			// fires once, when the input is let go, not while it is held.
			if (QuickActions[index].Button != null && QuickActions[index].Button.gameObject.activeSelf && Lorrevia.Input.InputManager.Instance.MenuGroup.IsReleased((int)QuickActions[index].InputCode))
			{
				QuickActions[index].Button.onClick.Invoke();

				//play sounds if it has them
				var sound = QuickActions[index].Button.GetComponent<UIButtonSound>();
				if (sound != null)
				{
					sound.OnSubmit(null);
				}
			}
		}
	}

	public void Destroy()
	{
		// Set before the Interactable assignment so the setter forces false and skips the Disabled
		// trigger.
		destroying = true;

		Interactable = false;
		if (Audio != null)
		{
			Audio.PlayDestroySound();
		}

		if (animator != null)
		{
			animator.SetTrigger(HashFadeOut);
			StartCoroutine(DestroyDelayed());
		}
		else
		{
			DoDestroy();
		}
	}

	protected virtual void DoDestroy()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// One instance is shared by every panel's DestroyDelayed.
	/// </summary>
	static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

	/// <summary>
	/// Waits one frame so the FadeOut trigger can start, then waits until the animation drives
	/// alpha to 0. DoDestroy runs only after that, or at once if the CanvasGroup is gone.
	/// </summary>
	IEnumerator DestroyDelayed()
	{
		//first wait one frame
		yield return waitForEndOfFrame;

		//then until the alpha is 0
		while (canvasGroup != null && canvasGroup.alpha > 0)
			yield return waitForEndOfFrame;

		DoDestroy();
	}

}

/// <summary>
/// Maps a menu input code to a button that Awake looks up by ButtonTag. It is hidden in the
/// inspector because it is only set at runtime.
/// </summary>
[System.Serializable]
public class ActionData
{
	public Lorrevia.Input.InputManager.MenuInputCodes InputCode;
	[HideInInspector]
	public Button Button;
	public string ButtonTag = string.Empty;
}
