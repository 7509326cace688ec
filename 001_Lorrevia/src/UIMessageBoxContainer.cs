/*
 * A panel showing a title, a body and either an OK button or Yes and No buttons, which Awake finds
 * by name suffix. The SetValues overloads activate the object, choose the button layout and fill
 * in the texts. ActionYes and ActionNo close the panel through ActionBack and report true or false
 * through callback. With delayInteraction set, presses within half a second of Start are ignored.
 */
using System;
using UnityEngine;
using Lorrevia.Utils;
using UnityEngine.UI;
using TMPro;

[AddComponentMenu ("Game/UI/Message Box Container")]
public class UIMessageBoxContainer : MilkPanel {

	public string OkButtonTag = "OK";
	public string YesButtonTag = "Yes";
	public string NoButtonTag = "No";

	public TextMeshProUGUI Title;
	public TextMeshProUGUI Body;
	protected GameObject okButton;
	protected GameObject yesButton;
	protected GameObject noButton;

	private bool delayInteraction;

	/// <summary>
	/// Set only in Start, so the delay counts from the first Start, not from later SetValues calls.
	/// Real time is unaffected by the time scale.
	/// </summary>
	private float startTime;
	private const float DelayInteractionTime = 0.5f;

	public Action<bool> callback;

	public override void Start()
	{
		base.Start ();
		
		startTime = Time.realtimeSinceStartup;
	}
	
	public override void Awake()
	{
		base.Awake();
		okButton = SceneUtils.GetChildWithSuffix(gameObject, OkButtonTag);
		yesButton = SceneUtils.GetChildWithSuffix(gameObject, YesButtonTag);
		noButton = SceneUtils.GetChildWithSuffix(gameObject, NoButtonTag);
	}

	/// <summary>
	/// For example, with startTime 10.0 a press at 10.3 is 0.3 seconds in, which is below 0.5, so
	/// it is ignored.
	/// </summary>
	private bool CheckDelay()
	{
		if (delayInteraction && Time.realtimeSinceStartup - startTime < DelayInteractionTime)
		{
			return false;
		}

		return true;
	}

	public virtual void ActionYes()
	{
		if (!CheckDelay ())
			return;
		
		// The panel is backed out before the callback runs.
		this.ActionBack();

		if (callback != null) {
			callback.Invoke(true);
		}
	}

	public virtual void ActionNo()
	{
		if (!CheckDelay ())
			return;
		
		this.ActionBack();

		if (callback != null) {
			callback.Invoke(false);
		}
	}

	/// <summary>
	/// OK-only layout: shows OK and hides Yes and No.
	/// </summary>
	public virtual void SetValues(string titleText, string bodyText, string okText, bool delayInteraction)
	{
		// Activation comes first, so the buttons are set up on a live panel.
		gameObject.SetActive(true);
		okButton.SetActive(true);
		yesButton.SetActive(false);
		noButton.SetActive(false);
		// OK is selected at the start in place of the hidden Yes.
		startSelected = okButton.GetComponent<Selectable>();

		this.delayInteraction = delayInteraction;
		
		SetValues(titleText, bodyText);

		okButton.GetComponentInChildren<TextMeshProUGUI>().text = okText;
	}
	
	public virtual void SetValues(string titleText, string bodyText, string yesText, string noText, bool delayInteraction)
	{
		gameObject.SetActive(true);
		okButton.SetActive(false);
		yesButton.SetActive(true);
		noButton.SetActive(true);

		// The Yes/No layout does not change startSelected.
		this.delayInteraction = delayInteraction;
		
		SetValues (titleText, bodyText);

		yesButton.GetComponentInChildren<TextMeshProUGUI>().text = yesText;
		noButton.GetComponentInChildren<TextMeshProUGUI>().text = noText;
	}

	/// <summary>
	/// Title is optional. Body must be assigned.
	/// </summary>
	protected virtual void SetValues(string titleText, string bodyText)
	{
		if (Title != null) {
			Title.text = titleText;
		}
		Body.text = bodyText;
	}
}
