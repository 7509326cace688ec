/*
 * Holds the placement every farm building kind shares: its definition, top-left tile, rotation,
 * instance id and owning farm. It derives a world-space center from these. Reposition changes the
 * placement, recomputes the center and raises OnMoved, and Removed raises OnRemoved. Saving writes
 * the category first, so the static FromJson and FromBinary can choose the concrete subclass,
 * build it with only the farm, and let the instance overloads fill the rest. After such a load the
 * center keeps its default value until the parameterless UpdateCenter is called.
 */
using System;
using System.IO;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Logic.Farm.Contents;

namespace Logic.Farm.Buildings
{
	public abstract partial class BaseBuilding
	{
		/// <summary>
		/// Not saved; only UpdateCenter writes it, from the definition size, rotation and top-left
		/// tile.
		/// </summary>
		private Vector3 worldPosition;
		protected BaseBuildingDefinition definition;
		protected FarmTileId topLeftTile;

		/// <summary>
		/// UpdateCenter treats odd values as swapping the footprint's two sides and flips offsets
		/// for 1, 2 and 3, so it reads this as a quarter-turn count from 0 to 3.
		/// </summary>
		protected int rotation;
		
		protected uint id;

		protected FarmData farmData;

		#region Properties

		public BaseBuildingDefinition Definition { get { return definition; } }

		public FarmTileId TopLeftTile { get { return topLeftTile; } }
		public int Rotation { get { return rotation; } }
		public Vector3 WorldPosition { get { return worldPosition; } }

		public uint Id { get { return id; } }
		public FarmData FarmData { get { return farmData; } }

		#endregion
		
		#region Methods

		public abstract BaseBuildingTileContents CreateTile(FarmTile tile);

		/// <summary>
		/// definition, rotation and topLeftTile must be assigned before UpdateCenter runs, because
		/// it reads all three.
		/// </summary>
		public BaseBuilding(FarmData farmData, BaseBuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id)
		{
			this.farmData = farmData;
			this.definition = definition;
			this.rotation = rotation;
			this.topLeftTile = topLeftTile;
			
			UpdateCenter(floorHeight);
			this.id = id;
		}
		
		/// <summary>
		/// Leaves definition, tile, rotation, id and position unset; the static loaders use this
		/// and then fill them through FromJson or FromBinary.
		/// </summary>
		public BaseBuilding(FarmData farmData)
		{
			this.farmData = farmData;
		}
        
		/// <summary>
		/// The bounds are recomputed from the current rotation on each call, and each axis is
		/// tested with Between.
		/// </summary>
		public bool InsideArea(FarmTileId tileId)
		{
			FarmTileId topLeft, bottomRight;
			FarmData.GetBuildingBounds(definition, topLeftTile, rotation, out topLeft, out bottomRight);

			return topLeft._TileX.Between(bottomRight._TileX, tileId._TileX) && topLeft._TileY.Between(bottomRight._TileY, tileId._TileY);
			
		}
		
		public virtual void Tick(uint ticksPassed)
		{
			
		}

		public virtual void Reposition(FarmTile topLeftTile, int rotation)
		{
			this.rotation = rotation;
			this.topLeftTile = topLeftTile.TileId;

			UpdateCenter(topLeftTile.FloorHeight);
			
			if(OnMoved != null)
				OnMoved(this);
		}

		private void UpdateCenter(float floorHeight)
		{
			// A footprint of Size (3,2) at rotation 1 becomes 2 wide and 3 deep.
			int x = rotation % 2 == 0 ? definition.Size.x : definition.Size.y;
			int y = rotation % 2 == 0 ? definition.Size.y : definition.Size.x;

			int dx = x;
			int dy = y;

			// The span becomes 2 - span, so with rotation 2 and width 3 the offset is -1 and the
			// center moves to the other side of the top-left tile.
			if (rotation == 1 || rotation == 2)
				dx = 1 - (dx - 1);
			if (rotation == 2 || rotation == 3)
				dy = 1 - (dy - 1);

			// Rotation 0 with Size (3,2) at tile (4,5) gives ((4+1.5)*2, (5+1)*2) = (11,12), with
			// floorHeight as the vertical coordinate.
			Vector2 p = new Vector2((topLeftTile._TileX + dx * 0.5f) * 2, (topLeftTile._TileY + dy * 0.5f) * 2);
			worldPosition = new Vector3(p.x, floorHeight, p.y);
		}
		
		public event Action<BaseBuilding> OnMoved;
		public event Action<BaseBuilding> OnRemoved;
		#endregion

		#region Save/Load

		public virtual JObject ToJson()
		{
			JObject jobj = new JObject();

			jobj.Add("category", (int)definition.Category);
			jobj.Add("building_id", (int)this.id);

			topLeftTile.ToJson(jobj, "tile");

			jobj.Add("rotation", rotation);

			// "id" holds the definition's FullId, while the instance id is stored under
			// "building_id".
			jobj.Add("id", definition.FullId);

			return jobj;
		}

		/// <summary>
		/// The field order must match FromBinary; the category byte written first is read by the
		/// static FromBinary before the instance overload runs.
		/// </summary>
		public virtual void ToBinary(BinaryWriter writer)
		{
			writer.Write((byte)definition.Category);
			writer.Write(id);
			
			writer.WriteTileId(topLeftTile);

			writer.Write((byte)rotation);
			
			writer.Write(definition.FullIdHash);
		}
		

		/// <summary>
		/// The category is not read here because the static FromJson has already used it; returning
		/// false when the definition lookup fails makes the static loader return null.
		/// </summary>
		public virtual bool FromJson(JObject json)
		{
			this.id = json.ParseUIntAttribute("building_id", 0);

			this.topLeftTile = FarmTileId.FromJson(json, "tile");
			
			this.rotation = json.ParseIntAttribute("rotation", 0);

			string id = json.GetAttribute("id", "");
			definition = ShopManager.GetFarmItem<BaseBuildingDefinition>(id);

			if (definition == null)
			{
				Debug.LogError("Building definition not found! " + id);
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Takes the floor height from the top-left tile's definition; if the farm has no such
		/// tile, it logs and leaves the position as it was.
		/// </summary>
		public void UpdateCenter()
		{
			TileDefinition tileDef;
			if (!farmData.HasTileDefinition(topLeftTile, out tileDef))
			{
				Debug.LogError("Invalid tile for BaseBuilding!" + topLeftTile.Chunk + topLeftTile.ChunkTile);
				return;
			}
			
			UpdateCenter(tileDef.Height);
		}
		
		public virtual void Removed()
		{
			if (OnRemoved != null)
				OnRemoved(this);
		}
		
		/// <summary>
		/// Starts at the id because the static FromBinary has already taken the category byte; an
		/// unknown hash is only logged and the definition stays null.
		/// </summary>
		public virtual void FromBinary(BinaryReader reader)
		{
			id = reader.ReadUInt32();
			topLeftTile = reader.ReadTileId();

			rotation = reader.ReadByte();
			
			int hash = reader.ReadInt32();
			definition = ShopManager.GetFarmItemByHash<BaseBuildingDefinition>(hash);

			if (definition == null)
				Debug.LogError("Building definition not found! " + hash);
		}

		public static BaseBuilding FromJson(FarmData data, JObject json)
		{
			// A missing "category" key parses as 0 and goes through the same switch; any category
			// not listed returns null.
			ShopItemType cat = (ShopItemType)json.ParseIntAttribute("category", 0);
			BaseBuilding building = null;
			switch (cat)
			{
				case ShopItemType.Building:
					building = new Building(data);
					break;
				case ShopItemType.Decoration:
					building = new Decoration(data);
					break;
				case ShopItemType.InternalBuilding:
					building = new InternalBuilding(data);
					break;
				case ShopItemType.House:
					building = new HouseBuilding(data);
					break;
			}

			if (building == null)
				return null;
			
			if (!building.FromJson(json))
				return null;
			
			return building;
		}

		public static BaseBuilding FromBinary(FarmData data, BinaryReader reader)
		{
			// Reads the byte that ToBinary writes first, then passes the reader on at the id
			// field.
			ShopItemType cat = (ShopItemType)reader.ReadByte();

			BaseBuilding building = null;
			switch (cat)
			{
				case ShopItemType.Building:
					building = new Building(data);
					break;
				case ShopItemType.Decoration:
					building = new Decoration(data);
					break;
				case ShopItemType.InternalBuilding:
					building = new InternalBuilding(data);
					break;
				case ShopItemType.House:
					building = new HouseBuilding(data);
					break;
			}

			if (building == null)
				return null;

			building.FromBinary(reader);
			return building;
		}

		#endregion
	}
}
