using Lorrevia.Utils;

using UnityEngine;

/***
 * Base class for all item definitions.  Each instance is stored as a separate asset and contains the default configuration data for generating instances of the item.
 */

public class ItemDefinition : ScriptableObject
{
	public int SortIndex;

	/// <summary>
	/// The Id is the asset's file name, so renaming the asset changes the Id and breaks saved
	/// references to it.
	/// </summary>
	public string Id			// DON'T EDIT - this is the canonical Id, assigned by creating a new asset of a derived type
	{
		get
		{
			return this.name;
		}
	}

	public virtual string FullId
	{
		get
		{
			return this.name;
		}
	}

	/// <summary>
	/// The hash comes from string.GetHashCode, which .NET does not promise to keep stable between
	/// runtimes.
	/// </summary>
	public virtual int FullIdHash
	{
		get
		{
			return name.GetHashCode();
		}
	}

	public GameDLCs RequiredDLC;
	public bool IsEventItem;
	public bool IsEventReward;
	public SeasonalEvents SeasonalEvent;

	[SpriteId]
	public string SpriteId = string.Empty;

	[AssetBundleId]
	public string AssetBundleId = string.Empty;

	public bool Enabled = true;

	public bool IsEnabled
	{
		get
		{
			return this.Enabled;
		}
	}

	public bool RequiresDLC
	{
		get
		{
			// Any value other than None means the item needs a DLC.
			return RequiredDLC != GameDLCs.None;
		}
	}
}
