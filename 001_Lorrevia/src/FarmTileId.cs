/*
 * Identifies a farm tile by absolute world tile coordinates. It converts between that form and a
 * chunk plus a tile inside the chunk, using GameGlobals.ChunkSize for both directions. It also
 * supports offset arithmetic, value equality and a JSON round-trip through one Int2 attribute.
 * Zero is tile (0, 0).
 */
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;

[Serializable]
public struct FarmTileId
{
	public int _TileX;

	public int _TileY;

	public static readonly FarmTileId Zero = default(FarmTileId);

	public FarmTileId(Int2 tileId)
	{
		_TileX = tileId.x;
		_TileY = tileId.y;
	}

	public FarmTileId(Int2 chunk, Int2 tile)
	{
		// With a chunk size of 16 × 16, chunk (2, 1) and tile (3, 4) give world tile (35, 20).
		_TileX = chunk.x * GameGlobals.ChunkSize.x + tile.x;
		_TileY = chunk.y * GameGlobals.ChunkSize.y + tile.y;
	}

	public Int2 WorldTile
	{
		get
		{
			return new Int2(_TileX, _TileY);
		}
	}

	public Int2 Chunk
	{
		get
		{
			// C# integer division and % truncate toward zero. World tile (35, 20) maps back to
			// chunk (2, 1) and tile (3, 4), but a negative coordinate such as -1 yields chunk 0
			// and chunk tile -1.
			return new Int2(_TileX / GameGlobals.ChunkSize.x, _TileY / GameGlobals.ChunkSize.y);
		}
	}

	public Int2 ChunkTile
	{
		get
		{
			return new Int2(_TileX % GameGlobals.ChunkSize.x, _TileY % GameGlobals.ChunkSize.y);
		}
	}

	public static int ManhattanDistance(FarmTileId t1, FarmTileId t2)
	{
		return Math.Abs(t1._TileX - t2._TileX) + Math.Abs(t1._TileY - t2._TileY);
	}

	public override bool Equals(object obj)
	{
		if (obj is FarmTileId)
		{
			FarmTileId farmTileId = (FarmTileId)obj;
			if (farmTileId._TileX == _TileX && farmTileId._TileY == _TileY)
			{
				return true;
			}
			return false;
		}
		// Any other type, including null, goes to ValueType.Equals, which returns false when the
		// types differ.
		return base.Equals(obj);
	}

	public override int GetHashCode()
	{
		return _TileX << 12 + _TileY;
	}

	public static FarmTileId operator +(FarmTileId ft1, Int2 offset)
	{
		return new FarmTileId(new Int2(ft1._TileX + offset.x, ft1._TileY + offset.y));
	}

	public static FarmTileId operator -(FarmTileId ft1, Int2 offset)
	{
		return new FarmTileId(new Int2(ft1._TileX - offset.x, ft1._TileY - offset.y));
	}

	public static Int2 operator -(FarmTileId ft1, FarmTileId ft2)
	{
		return new Int2(ft1._TileX - ft2._TileX, ft1._TileY - ft2._TileY);
	}

	public static bool operator ==(FarmTileId ft1, FarmTileId ft2)
	{
		if (ft1._TileX == ft2._TileX)
		{
			return ft1._TileY == ft2._TileY;
		}
		return false;
	}

	/// <summary>
	/// Gives the exact negation of ==: true when either coordinate differs.
	/// </summary>
	public static bool operator !=(FarmTileId ft1, FarmTileId ft2)
	{
		if (ft1._TileX == ft2._TileX)
		{
			return ft1._TileY != ft2._TileY;
		}
		return true;
	}

	public void ToJson(JObject json, string property)
	{
		json.SetInt2Attribute(property, new Int2(_TileX, _TileY));
	}

	public override string ToString()
	{
		return new Int2(_TileX, _TileY).ToString();
	}

	/// <summary>
	/// Reads the same Int2 attribute that ToJson writes, so both sides must use the same property
	/// name.
	/// </summary>
	public static FarmTileId FromJson(JObject json, string property)
	{
		return new FarmTileId(json.ParseInt2Attribute(property));
	}
}
