/*
 * On Start, shows one tip from GameTips: its sprite and its localized message.
 */
using Lorrevia.UI;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class LoadingTip : MonoBehaviour
{
	public Image TipImage;
	public TextMeshProUGUI TipLabel;

	void Start()
	{
		GameTips.Tip tip = GameTips.GetTip();
		TipImage.sprite = tip.Texture;
		TipLabel.text = Localization.Get(tip.Message);
	}
}
