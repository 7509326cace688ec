/*
 * Farm building definition in the InternalBuilding category. Its helper maps a cell on a chunk's
 * border to the direction of the neighbouring chunk.
 */
using Lorrevia.Utils;

using UnityEngine;

using Logic.Farm;

[CreateAssetMenu(fileName = "SpawnPointDefinition", menuName = "Definitions/Farm/SpawnPoint")]
public class InternalBuildingDefinition : BaseBuildingDefinition
{
	public InternalBuildingDefinition()
	{
	}

	public override ShopItemType Category
	{
		get
		{
			return ShopItemType.InternalBuilding;
		}
	}

	public InternalBuildingTypes InternalType;

	/// <summary>
	/// Tests edges in the order x = 0, y = 0, x = max, y = max, so corner (0,0) gives Left and
	/// (max,0) gives Down. A cell on no edge logs a warning and returns Zero.
	/// </summary>
	public static Int2 InferChunkOffset(Int2 cellPosition)
	{
		if (cellPosition.x == 0)
		{
			return Int2.Left;
		}
		if (cellPosition.y == 0)
		{
			return Int2.Down;
		}
		if (cellPosition.x == GameGlobals.ChunkSize.x - 1)
		{
			return Int2.Right;
		}
		if (cellPosition.y == GameGlobals.ChunkSize.y - 1)
		{
			return Int2.Up;
		}
		Debug.LogWarning("Chunk Offset Not Inferred! " + cellPosition);
		return Int2.Zero;
	}
}
