/*
 * Customization item registered in the Emote category, with no extra fields.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Emote Definition")]
public class CharacterEmoteDefinition : CharacterItemDefinition
{
	public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Emote;
}
