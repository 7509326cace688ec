/*
 * A chat box that shows the most recent Lines messages. Its input field stays hidden until Click,
 * and the whole box can fade out after a period of inactivity. Messages come from submitting the
 * field or from the static PostMessage, which forwards to the first enabled instance. Each message
 * passes through an optional filter component, is appended while the oldest is dropped past Lines,
 * then rebuilds the label, scrolls to the bottom at end of frame and restarts the fade. The fade
 * and mouse-wheel coroutines are kept in fields so Click, Deselect and typing can stop them.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MilkUIChat : MonoBehaviour
{
	/// <summary>
	/// Looked up on the same GameObject in Awake. A null or empty result drops the message.
	/// </summary>
	public interface MilkUIChatFilter
	{
		string FilterText(string unfilteredText, int msgType);
	}

	public ClipGroup ChatSfx;
	/// <summary>
	/// Claimed by the first MilkUIChat to be enabled, and cleared only by that same instance when
	/// it is disabled.
	/// </summary>
	static MilkUIChat instance;

	private CanvasGroup canvasGroup;
	private CanvasGroup inputCanvas;
	private TMP_InputField inputField;
	private ScrollRect scrollRect;

	public TextMeshProUGUI Text;

	public Image TextBackground;
	/// <summary>
	/// The background's authored alpha, scaled by the input canvas alpha so the background shows
	/// only while the input is visible.
	/// </summary>
	private float backgroundAlpha;

	private List<string> textList;
	StringBuilder stringBuilder = new StringBuilder();
    /// <summary>
    /// Lines caps how many messages are kept. LinesShown is how many are visible at once, and it
    /// sets the scroll step.
    /// </summary>
    public int Lines = 6;
    public int LinesShown = 6;

    [Range(0, 20)]
	public float FadeAfterSecs;
	const float FadeTime = 1;

	MilkUIChatFilter filter;

	Coroutine fadeCoroutine;
	Coroutine updateScroll;

	public bool InputActive
	{
		get
		{
			return inputField != null && inputField.interactable;
		}
	}

	public event Action OnSubmit;
	public event Action<bool> OnSelected;

	public MilkUIChatFilter Filter
	{
		get
		{
			return filter;
		}
	}

	void updateBackground()
	{
		var c = TextBackground.color;
		c.a = inputCanvas.alpha * backgroundAlpha;
		TextBackground.color = c;
	}

	void Awake()
	{
		textList = new List<string>(Lines);
		canvasGroup = GetComponent<CanvasGroup>();
		inputField = GetComponentInChildren<TMP_InputField>();
		inputCanvas = inputField.GetComponent<CanvasGroup>();
		scrollRect = GetComponentInChildren<ScrollRect>();

		inputField.onValueChanged.AddListener(OnTypeText);
		inputField.onSubmit.AddListener(_OnSubmit);
		inputField.onSelect.AddListener(_OnSelect);
		inputField.onDeselect.AddListener(_OnDeselect);

		backgroundAlpha = TextBackground.color.a;
		inputField.interactable = false;
		inputField.text = string.Empty;
		inputCanvas.alpha = 0;
		updateBackground();

		filter = GetComponent<MilkUIChatFilter>();

		Text.SetText(string.Empty);
	}

	public static void PostMessage(string msg, int msgType)
	{
		if (instance != null)
			instance.submitType(msg, msgType);
	}

	void OnEnable()
	{
		if (instance == null)
			instance = this;

		// With fading on, the box starts invisible until the first message or Click.
		if (FadeAfterSecs > 0)
			canvasGroup.alpha = 0;
	}

	void OnDisable()
	{
		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Shows the box and input, focuses the field, cancels any fade and restarts wheel scrolling.
	/// </summary>
	public void Click()
	{
		canvasGroup.alpha = 1;
		inputCanvas.alpha = 1;
		updateBackground();

		inputField.interactable = true;
		inputField.text = string.Empty;
		inputField.Select();

		stopFade();
		if (updateScroll != null)
			StopCoroutine(updateScroll);
		updateScroll = StartCoroutine(UpdateScroll());
	}

	private void _OnSelect(string value)
	{
		if (OnSelected != null)
			OnSelected(true);
		resetFade();
	}

	private void _OnDeselect(string value)
	{
		if (OnSelected != null)
			OnSelected(false);

		// Passes false because the field is already losing selection; this only hides the input
		// and restarts the fade.
		HideInput(false);
	}

	private void _OnSubmit(string value)
	{
		if (inputField.wasCanceled)
		{
			// Clears Unity's input state for the rest of the frame, so the cancelling key press is
			// not also read by other game input.
			Input.ResetInputAxes();
			Deselect();
			return;
		}

		// Type 0 marks the player's own input.
		submitType(inputField.text, 0);
		inputField.text = string.Empty;
		Deselect();

		if (OnSubmit != null)
			OnSubmit();
	}

	void Deselect()
	{
		inputField.interactable = false;

		if (updateScroll != null)
			StopCoroutine(updateScroll);

		// Clears the EventSystem selection only if the input field still holds it, so a selection
		// made elsewhere is left alone.
		if (EventSystem.current.currentSelectedGameObject == inputField.gameObject)
			EventSystem.current.SetSelectedGameObject(null);
	}

	public void HideInput(bool deselect = true)
	{
		inputField.text = string.Empty;
		inputCanvas.alpha = 0;
		updateBackground();
		if (deselect)
			Deselect();
		resetFade();
	}

	void submitType(string msg, int msgType)
	{
		string txt = msg;
		if (!string.IsNullOrEmpty(txt))
		{
			if (filter != null)
				txt = filter.FilterText(txt, msgType);

			if (!string.IsNullOrEmpty(txt))
			{

				if (ChatSfx != null)
					SceneUtils.PlaySound(ChatSfx);

				textList.Add(txt);
				// Example: with Lines = 6, the 7th message removes the first, leaving messages 2
				// to 7.
				if (textList.Count > Lines)
				{
					textList.RemoveAt(0);
				}

				UpdateLabel();
				resetFade();

				// Deferred to end of frame, after this frame's label update, then snapped to the
				// bottom so the newest line is visible.
				StartCoroutine(Coroutines.DelayUntilEndOfFrame(() =>
				{
					scrollRect.verticalNormalizedPosition = 0;
				})
				);


			}

			// Runs even when the filter discarded the text, so the field is cleared either way.
			if (msgType == 0)
			{
				inputField.text = string.Empty;
			}
		}
	}


	void UpdateLabel()
	{

		stringBuilder.Length = 0;
		foreach (var m in textList)
		{
			stringBuilder.AppendLine(m);
		}

		FarmHelper.SetLabelText(Text, stringBuilder);
	}

	void stopFade()
	{
		if (fadeCoroutine != null)
		{
			StopCoroutine(fadeCoroutine);
			canvasGroup.alpha = 1;
			fadeCoroutine = null;
		}
	}

	void resetFade()
	{
		if (fadeCoroutine != null)
			StopCoroutine(fadeCoroutine);

		// No fade starts while the input is interactable, so the box stays visible during typing.
		if (FadeAfterSecs > 0 && !inputField.interactable)
		{
			fadeCoroutine = StartCoroutine(fadeOut());
		}
	}

	public void OnTypeText(string text)
	{
		stopFade();
	}

	/// <summary>
	/// Holds full alpha for FadeAfterSecs real seconds, then ramps down over FadeTime. For example,
	/// 0.5 s into the ramp the alpha is 0.5.
	/// </summary>
	IEnumerator fadeOut()
	{
		canvasGroup.alpha = 1;
		if (FadeAfterSecs > 0)
		{
			yield return new WaitForSecondsRealtime(FadeAfterSecs);
			float startTime = Time.realtimeSinceStartup;
			float progress = 0;
			do
			{
				progress = (Time.realtimeSinceStartup - startTime) / FadeTime;
				canvasGroup.alpha = 1 - Mathf.Clamp01(progress);
				yield return new WaitForEndOfFrame();
			} while (progress < 1);
			canvasGroup.alpha = 0;
		}
	}

	/// <summary>
	/// Runs every frame until Click or Deselect stops it. With 10 messages and LinesShown = 6, h =
	/// 4, so each wheel tick moves by 0.25. h is at least 1 whenever this branch runs, so it never
	/// divides by zero.
	/// </summary>
	IEnumerator UpdateScroll()
	{
		while (true)
		{
			if (inputField.interactable)
			{
				if (textList.Count > LinesShown)
				{

					float i = Input.mouseScrollDelta.y;
					int h = textList.Count - LinesShown;
					if (i > 0)
					{
						scrollRect.verticalNormalizedPosition += 1f / h;
					}
					else if (i < 0)
					{
						scrollRect.verticalNormalizedPosition -= 1f / h;
					}
				}
			}

			yield return null;
		}
	}

}
