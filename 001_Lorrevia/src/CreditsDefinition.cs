/*
 * Stores an ordered list of credits sections as an asset and returns each section's title or
 * content, passed through Localization.Get when that section's translate flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/Credits")]
public class CreditsDefinition : ScriptableObject
{
	public List<CreditsSection> CreditsList;

	public string GetTitle(int index)
	{
		if (CreditsList[index].TranslateTitle)
			return Localization.Get(CreditsList[index].Title, true);
		
		return CreditsList[index].Title;
	}

	public string GetContent(int index)
	{
		if (CreditsList[index].TranslateContent)
			return Localization.Get(CreditsList[index].Content, true);
		
		return CreditsList[index].Content;
	}

	[Serializable]
	public class CreditsSection
	{
		public string Title;
		[TextArea]
		public string Content;
		public bool TranslateContent;
		
		/// <summary>
		/// New sections start enabled with a translated title, while content is used as written
		/// unless TranslateContent is set.
		/// </summary>
		public bool Enabled = true;
		public bool TranslateTitle = true;
		public bool OnlyOnPC;
	}
}
