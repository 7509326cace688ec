/*
 * Asset holding select and interact clip groups for UI buttons; each call picks a random clip and
 * hands it with the group's volume and pitch to SceneUtils.PlaySound, marking only interact sounds
 * important.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorrevia.Utils;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/UI/Button Audio")]
public class ButtonAudio : ScriptableObject {
	
	public ClipGroup OnSelectAudio;
	public ClipGroup OnInteractAudio;
	
	[Range(0f,1f)]
	public float Spatialize;

	void playSound(ClipGroup group, float pan = 0f, bool important = false) {
		if (group != null && group.HasClips) {
			SceneUtils.PlaySound(group.RandomClip, group.Volume, group.Pitch, pan, important);
		}
	}
	
	public void PlaySelectSound (float pan = 0f) {
		playSound(OnSelectAudio, pan, false);
	}
	
	public void PlayInteractSound (float pan = 0f) {
		playSound(OnInteractAudio, pan, true);
	}
	
}
