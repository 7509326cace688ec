/*
 * Character customization item listed under the Backpack category, adding no data of its own.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Backpack Definition")]
public class CharacterBackpackDefinition : CharacterItemDefinition
{
	public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Backpack;
}
