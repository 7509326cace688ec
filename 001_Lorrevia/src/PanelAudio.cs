/*
 * Asset holding a UI panel's sounds for creation and removal. Each play picks a random clip from
 * the group, with the group's volume and pitch, and null or empty groups are skipped.
 */
using UnityEngine;
using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/UI/Panel Audio")]
public class PanelAudio : ScriptableObject
{
	public ClipGroup OnCreate;
	public ClipGroup OnDestroy;

	void playSound(ClipGroup group)
	{
		if (group != null && group.HasClips)
			SceneUtils.PlaySound (group.RandomClip, group.Volume, group.Pitch, 0f, true);
	}

	public void PlayCreateSound()
	{
		playSound (OnCreate);
	}

	public void PlayDestroySound()
	{
		playSound (OnDestroy);
	}
}
