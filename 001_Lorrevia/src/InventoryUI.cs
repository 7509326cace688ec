using System.Text;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows how much gold the farm holds (the exchange screen's stock line).
/// </summary>
public class InventoryUI : MonoBehaviour
{
	public TextMeshProUGUI Label;

	readonly StringBuilder sb = new StringBuilder();

	public void UpdateText()
	{
		sb.Length = 0;
		sb.AppendNumber(StageScript.Instance.FarmData.GetResource(FarmResourceType.GoldNugget).Amount);
		sb.Append(FarmResourceType.GoldNugget.GetSnippet());
		Label.SetLabelText(sb);
	}
}
