/*
 * Shows the enabled credits sections one at a time. Each section is typed out by a typewriter and
 * faded in. When typing finishes, the panel waits, fades the text out and moves to the next
 * section. Once the list runs out, it goes back.
 */
using System.Collections;
using System.Text;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

public class MilkCreditsPanel : MilkPanel
{
	[Header("Credits Properties")]
	public TextMeshProUGUI CreditsLabel;
	public CanvasGroup Fader;
	public CreditsDefinition Credits;

	private TMProTypewriter typewriter;
	private int currentIndex = -1;
	private StringBuilder sb;

	public override void Start()
	{
		base.Start();

		Fader.alpha = 0;
		sb = new StringBuilder();
		typewriter = CreditsLabel.GetComponent<TMProTypewriter>();
		typewriter.OnTypewriterFinish += OnTypewriterFinish;

		// Calling the handler directly starts the first cycle; currentIndex begins at -1, so the
		// first increment lands on 0.
		OnTypewriterFinish();
	}

	private void OnTypewriterFinish()
	{
		StartCoroutine(NextCreditsIndex());
	}

	private IEnumerator NextCreditsIndex()
	{
		// Realtime waits keep the pacing independent of Time.timeScale.
		yield return new WaitForSecondsRealtime(2.0f);

		// The fade-out is skipped before the first section, since Start set alpha to 0.
		if (Fader.alpha > 0)
			yield return Coroutines.LerpValue(1, 0, f => Fader.alpha = f, Coroutines.LerpType.SmoothStep, 1f, true);

		yield return new WaitForSecondsRealtime(0.25f);

		currentIndex++;
		// Skips disabled sections, so with sections enabled, disabled, enabled the indices shown
		// are 0 then 2.
		while (currentIndex < Credits.CreditsList.Count && !Credits.CreditsList[currentIndex].Enabled)
			currentIndex++;
		
		if (currentIndex >= Credits.CreditsList.Count)
		{
			ActionBack();
		}
		else
		{
			sb.Length = 0;

			sb.Append("<size=+6><b><color=#AB1836>");
			sb.Append(Credits.GetTitle(currentIndex));
			sb.Append("</color></b></size>");
			sb.AppendLine();
			sb.Append(Credits.GetContent(currentIndex));

			CreditsLabel.SetText(sb);
			typewriter.Play();
		
			yield return Coroutines.LerpValue(0, 1, f => Fader.alpha = f, Coroutines.LerpType.SmoothStep, 0.25f, true);
		}
	}
}
