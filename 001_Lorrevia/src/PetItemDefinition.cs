/*
 * Base for pet customization items. OnEnable caches the plain asset name, a FullId made of the
 * category name plus the asset name, and that FullId's hash. PetSelection writes these values to
 * XML and to the network.
 */
using UnityEngine;

public abstract class PetItemDefinition : CustomizationItemDefinition
{
	private string cachedFullId;
	private string cachedId;
	private int cachedHash;

	public override string FullId
	{
		get
		{
			return this.cachedFullId;
		}
	}

	public string CachedId
	{
		get
		{
			return this.cachedId;
		}
	}

	public override int FullIdHash
	{
		get
		{
			return this.cachedHash;
		}
	}

	public abstract PetCustomizationCategory Category
	{
		get;
	}

	protected PetItemDefinition()
	{
	}

	void OnEnable()
	{
		this.cachedId = Id;
		this.cachedFullId = Category.ToString() + Id;
		this.cachedHash = cachedFullId.GetHashCode();
	}
}
