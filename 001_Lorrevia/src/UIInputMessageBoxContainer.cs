/*
 * A message box variant whose SetValues overloads take extra text and length parameters and pass
 * the title, body and button texts on to UIMessageBoxContainer. ActionYes and ActionNo defer
 * entirely to the base, so its delay check and bool callback apply unchanged.
 */
using UnityEngine;
using Lorrevia.Utils;
using System;

public class UIInputMessageBoxContainer : UIMessageBoxContainer {

	public Action<bool, string> inputCallback;

	/// <summary>
	/// The name suffix that SceneUtils.GetChildWithSuffix matches.
	/// </summary>
	public string TextInputTag = "TextInput";

	public override void Awake()
	{
		base.Awake();
		GameObject input = SceneUtils.GetChildWithSuffix(gameObject, TextInputTag);
	}

	public override void ActionYes()
	{
		base.ActionYes();
	}

	public override void ActionNo()
	{
		base.ActionNo();
	}

	public void SetValues(string titleText, string bodyText, string defaultText, string okText, bool delayInteraction, int maxCharacters = 25)
	{
		base.SetValues(titleText, bodyText, okText, delayInteraction);
	}
	
	public void SetValues(string titleText, string bodyText, string defaultText, string yesText, string noText, bool delayInteraction, int maxCharacters = 25)
	{
		base.SetValues(titleText, bodyText, yesText, noText, delayInteraction);
	}
}
