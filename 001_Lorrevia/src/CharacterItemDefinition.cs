/*
 * Base for avatar items whose full id is the category name followed by Id, cached with its hash in
 * OnEnable. For example, Hair with Id 01 gives Hair01.
 */
using UnityEngine;

public abstract class CharacterItemDefinition : CustomizationItemDefinition
{
	private string cachedId;

	private int cachedHash;

	public abstract AvatarCustomizationCategory Category { get; }

	public override string FullId => cachedId;

	public override int FullIdHash => cachedHash;

	private void OnEnable()
	{
		cachedId = Category.ToString() + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
