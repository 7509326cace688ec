/*
 * Glasses customization item carrying a RequiresBodyType flag next to the BodyType it refers to.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Glasses Definition")]
public class CharacterGlassesDefinition : CharacterItemDefinition
{
	public bool RequiresBodyType;

	public BodyTypes BodyType;

	public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Glasses;
}
