using TMPro;
using UnityEngine;

/// <summary>
/// One entry of the in-game player list: the player's name and farm level.
/// </summary>
public class PlayerDetails : MonoBehaviour
{
	public TextMeshProUGUI Text;
	public HudRoundProgress Level;

	public void SetPlayer(PlayerScript player)
	{
		if (Text != null)
		{
			Text.text = player.PlayerSelection.Gamertag;
		}
		if (Level != null)
		{
			Level.Label.SetText(player.Experience.Level.ToString());
			Level.SetProgress(player.Experience.Progress, true);
		}
	}
}
