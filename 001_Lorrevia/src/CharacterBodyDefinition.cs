/*
 * Customization item for the Body category, tagged with the body type it belongs to.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Body Definition")]
public class CharacterBodyDefinition : CharacterItemDefinition
{
	public BodyTypes BodyType;

	public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Body;
}
