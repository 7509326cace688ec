/*
 * Customization item in the Head category, tagged with a body type value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Character/Head Definition")]
public class CharacterHeadDefinition : CharacterItemDefinition
{
	public BodyTypes BodyType;

	public override AvatarCustomizationCategory Category => AvatarCustomizationCategory.Head;
}
