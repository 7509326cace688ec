/*
 * Customization item in the Hair category, tagged with a body type value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Hair Definition")]
public class CharacterHairDefinition : CharacterItemDefinition
{
	public BodyTypes BodyType;

	public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Hair;
}
