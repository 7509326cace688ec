/*
 * A DLC item definition that adds a DLC enum value and a string id, and caches its full id ("DLC"
 * plus Id) and that id's hash each time it is enabled.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DLC", menuName = "Definitions/DLC")]
public class DLC : ItemDefinition
{
	private string cachedId;

	private int cachedHash;

	public GameDLCs Dlc;

	public string DlcId;

	public override string FullId
	{
		get
		{
			return cachedId;
		}
	}

	public override int FullIdHash
	{
		get
		{
			return cachedHash;
		}
	}

	private void OnEnable()
	{
		cachedId = "DLC" + Id;
		cachedHash = cachedId.GetHashCode();
	}
}
