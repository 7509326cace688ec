/*
 * Holds one chunk of the farm: a grid of floor tiles sized by GameGlobals.ChunkSize, a fence grid
 * one slot wider and taller with a slot per orientation, the chunk's definition, its unlocked flag
 * and its world placement. The public constructor builds tiles from the definition,
 * SetDefaultContent adds start items and Unlock adds internal buildings. The JSON and binary
 * readers rebuild the same arrays through the private constructor. Placing or removing a fence
 * writes the fence grid, raises the matching event, then refreshes the neighbouring tiles through
 * the owning FarmData. Tick advances tiles only once the chunk is unlocked.
 */
using Lorrevia.Utils;
using Logic.Farm.Contents;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Logic.Farm
{
	public class FarmChunk
	{
		public const string JSON_TILES = "Tiles";
		public const string JSON_FENCES = "Fences";
		public const string JSON_BUILDINGS = "Buildings";
		public const string JSON_ANIMALS = "Animals";
		public const string JSON_PONDS = "Ponds";
		public const string JSON_CHUNK_ID = "ChunkId";
		public const string JSON_CHUNK_UNLOCKED = "Unlocked";
		public const string JSON_CHUNK_POSITION = "ChunkPosition";

		private Int2 chunkPosition;
		/// <summary>
		/// Cached world origin, recomputed by the ChunkPosition setter; readers assign through the
		/// property, not the field, so the two stay in step.
		/// </summary>
		private Vector2 baseChunkPosition;

		private FarmTile[,] floorTiles;
		/// <summary>
		/// Indexed [x, y, orientation]. The extra column and row hold fences on the chunk's right
		/// and top edges, beside tiles ChunkSize.x - 1 and ChunkSize.y - 1.
		/// </summary>
		private FarmFence[,,] fences;

		private ChunkDefinition definition;
		private bool isUnlocked;
		private FarmData farmData;

		public FarmChunk( ChunkDefinition chunk, FarmData farmData, Int2 chunkPosition )
			: this( farmData )
		{
			definition = chunk;
			ChunkPosition = chunkPosition;

			TileDefinition tileDefinition;

			for( int x = 0; x < GameGlobals.ChunkSize.x; x++ )
			{
				for( int y = 0; y < GameGlobals.ChunkSize.y; y++ )
				{
					// Cells the definition leaves out stay null, and GetTile, Tick and the writers
					// all treat null as no tile.
					if( chunk.HasTile( new Int2( x, y ), out tileDefinition ) )
					{
						FarmTile tile = new FarmTile( this, new Int2( x, y ), tileDefinition.Height );
						floorTiles[x, y] = tile;

						if( tileDefinition.Plow )
							tile.Plow();
					}
				}
			}
		}

		private FarmChunk( FarmData farmData )
		{
			this.farmData = farmData;
			floorTiles = new FarmTile[GameGlobals.ChunkSize.x, GameGlobals.ChunkSize.y];
			fences = new FarmFence[GameGlobals.ChunkSize.x + 1, GameGlobals.ChunkSize.y + 1, 2];
		}

		public Int2 ChunkPosition
		{
			get { return chunkPosition; }
			private set { chunkPosition = value; baseChunkPosition = new Vector2( GameGlobals.ChunkWorldSize.x * value.x, GameGlobals.ChunkWorldSize.y * value.y ); }
		}

		public Vector2 BaseChunkPosition
		{
			get { return baseChunkPosition; }
		}

		public FarmTile[,] Tiles
		{
			get { return floorTiles; }
		}

		public FarmTile GetTile( Int2 tilePos ){
			if( tilePos.x < 0 || tilePos.x >= GameGlobals.ChunkSize.x || tilePos.y < 0 || tilePos.y >= GameGlobals.ChunkSize.y )
			{
				// Out-of-range coordinates give null instead of throwing, which FromJson relies on
				// when it checks a fence's neighbours.
				return null;
			}
			else
			{
				return floorTiles[tilePos.x, tilePos.y];
			}
		}

		public FarmFence[, ,] Fences
		{
			get { return fences; }
		}

		public FarmFence GetFence( Int2 tilePos, FenceOrientation orientation )
		{
			// The bounds check uses the fence grid range, so fences on the extra right and top edge
			// slots can be read here too.
			if( tilePos.x < 0 || tilePos.x > GameGlobals.ChunkSize.x || tilePos.y < 0 || tilePos.y > GameGlobals.ChunkSize.y )
			{
				return null;
			}
			else
			{
				return fences[tilePos.x, tilePos.y, (int)orientation];
			}
		}

		/// <summary>
		/// This is a helper to get fence coordinates from a tile/border pair
		/// </summary>
		public void GetFencePos( Int2 tilePos, Border border, out Int2 fencePos, out FenceOrientation orientation )
		{
			switch( border )
			{
				case Border.Left:
				default:
					// Left and bottom borders use the tile's own slot, while right and top use the
					// next tile's slot, so each shared edge has a single fence. For example, tile
					// (3, 4) with Border.Right gives vertical fence (4, 4). Any other value falls
					// through to Left.
					fencePos = tilePos;
					orientation = FenceOrientation.Vertical;
					break;
				case Border.Bottom:
					fencePos = tilePos;
					orientation = FenceOrientation.Horizontal;
					break;
				case Border.Right:
					fencePos = tilePos + Int2.Right;
					orientation = FenceOrientation.Vertical;
					break;
				case Border.Top:
					fencePos = tilePos + Int2.Up;
					orientation = FenceOrientation.Horizontal;
					break;
			}
		}

		public void PlaceFence( FenceDefinition definition, Int2 tile, FenceOrientation fenceOrientation, bool flip )
		{
			// tile is a fence-grid coordinate here, so it may equal ChunkSize on either axis; any
			// fence already in that slot is overwritten.
			float height = this.definition.GetFenceHeight( tile, fenceOrientation );
			
			FarmFence fence = new FarmFence( this, tile, fenceOrientation, flip, height, definition );
			fences[tile.x, tile.y, (int)fenceOrientation] = fence;

			// Listeners are told before the neighbouring tiles are updated.
			if(OnFencePlaced != null) OnFencePlaced.Invoke( fence );

            // Refreshes the tile at the fence's TileId and the one at TileId plus the orientation
            // offset, both fetched through FarmData; a side with no tile is skipped. An irrigation
            // fence marks each existing side irrigated.
            FarmTile tile1 = farmData.GetTile(fence.TileId);
            if (tile1 != null)
            {
                if (definition.IsIrrigation)
                {
                    tile1.SetIrrigated();
                }

                tile1.StateChanged();
            }
            
            FarmTile tile2 = farmData.GetTile(fence.TileId + BorderHelper.GetOrientationOffset(fenceOrientation));
            if (tile2 != null)
            {
                if (definition.IsIrrigation)
                {
                    tile2.SetIrrigated();
                }

                tile2.StateChanged();
            }
		}

		public void SetDefaultContent()
		{
			TileDefinition tileDefinition;

			for( int x = 0; x < GameGlobals.ChunkSize.x; x++ )
			{
				for( int y = 0; y < GameGlobals.ChunkSize.y; y++ )
				{
					if( Definition.HasTile( new Int2( x, y ), out tileDefinition ) )
					{
						if( tileDefinition.StartItem != null )
						{
							FarmTile tile = floorTiles[x, y];

							if( tile != null )
							{
								// Buildings are placed through FarmData.PlaceBuilding with a fresh
								// building id, while InternalBuilding start items are left for
								// Unlock.
								if( ShopItemTypeHelper.IsBuilding( tileDefinition.StartItem.Category ) )
								{
									bool performBuildingPlacement = true;

									if( tileDefinition.StartItem.Category == ShopItemType.InternalBuilding )
									{
										performBuildingPlacement = false;
									}

									if( performBuildingPlacement )
									{
										FailedActionReason failReason;
										farmData.PlaceBuilding( tileDefinition.StartItem as BaseBuildingDefinition, tile.TileId, tileDefinition.StartItemRotation, farmData.GetNextBuildingId(), out failReason );
									}
								}
								else
								{
									switch( tileDefinition.StartItem.Category )
									{
										case ShopItemType.Crop:
											{
												// The crop is attached to its tile before Randomize
												// is called.
												var crop = new FarmCrop( (CropDefinition)tileDefinition.StartItem, tile );
												tile.SetContent( crop );
												crop.Randomize();
											}
											break;

										case ShopItemType.Tree:
											{
												var tree = new FarmTree( (TreeDefinition)tileDefinition.StartItem, tile );
                                                tile.SetContent(tree);
											}
											break;

										case ShopItemType.Road:
											{
												var road = new FarmRoad( (RoadDefinition)tileDefinition.StartItem, tile );
												tile.SetContent( road );
											}
											break;

										default:
											// Other categories are only logged, and the tile stays
											// empty.
											Debug.LogError( "Default Item Placement for category " + tileDefinition.StartItem.Category + " not coded yet!" );
											break;
									}
								}
							}
						}
					}
				}
			}

		}

		public void Unlock()
		{
			// The flag is set before any start items are placed and before OnUnlocked fires.
			isUnlocked = true;

			TileDefinition tileDefinition;

			for( int x = 0; x < GameGlobals.ChunkSize.x; x++ )
			{
				for( int y = 0; y < GameGlobals.ChunkSize.y; y++ )
				{
					if( Definition.HasTile( new Int2( x, y ), out tileDefinition ) )
					{
						if( tileDefinition.StartItem != null )
						{
							FarmTile tile = floorTiles[x, y];

							if( tile != null )
							{
								if( ShopItemTypeHelper.IsBuilding( tileDefinition.StartItem.Category ) )
								{
									// Only internal buildings are placed here; ordinary start
									// buildings come from SetDefaultContent.
									bool performBuildingPlacement = false;

									if( tileDefinition.StartItem.Category == ShopItemType.InternalBuilding )
									{
										var idef = (tileDefinition.StartItem as InternalBuildingDefinition);
										if(idef.InternalType == InternalBuildingTypes.SpawnPoint)
										{
											// A spawn point is placed only in the chunk at
											// GameGlobals.InitialChunk.
											performBuildingPlacement = chunkPosition == GameGlobals.InitialChunk;
										}
										else if(idef.InternalType == InternalBuildingTypes.UnlockChunk)
										{
											//Verify if it's locked before
											var offset = InternalBuildingDefinition.InferChunkOffset( new Int2(x, y) );
											// The unlock marker refers, through the offset
											// inferred from its tile, to a neighbouring chunk; it
											// is placed only when that chunk exists and is still
											// locked.
											var chunkToCheck = farmData.GetChunk( chunkPosition + offset );
											if(chunkToCheck != null && !chunkToCheck.IsUnlocked)
											{
												performBuildingPlacement = true;
											}
										}
									}

									if( performBuildingPlacement )
									{
										FailedActionReason failReason;
										farmData.PlaceBuilding( tileDefinition.StartItem as BaseBuildingDefinition, tile.TileId, tileDefinition.StartItemRotation, farmData.GetNextBuildingId(), out failReason );
									}
								}
							}
						}
					}
				}
			}

			if(OnUnlocked != null) OnUnlocked.Invoke();
		}

		public ChunkDefinition Definition
		{
			get { return definition; }
		}

		public bool IsUnlocked
		{
			get { return isUnlocked; }
		}

		public FarmData FarmData
		{
			get { return farmData; }
		}

		public event Action<FarmFence> OnFencePlaced;
		public event Action<FarmFence> OnFenceRemoved;
		public event Action OnUnlocked;
      
		public void RemoveFence( FarmFence fence )
		{
            // Read before the slot is cleared, so the neighbours know whether to recheck
            // irrigation.
            bool wasIrrigation = fence.Definition.IsIrrigation;

			// The slot is found from the fence's own Tile and Orientation, the same keys
			// PlaceFence and the readers store it under.
			fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = null;

			if(OnFenceRemoved != null) OnFenceRemoved.Invoke( fence );

            FarmTile tile1 = farmData.GetTile(fence.TileId);
            if (tile1 != null)
            {
                if (wasIrrigation)
                {
                    // Removal does not clear irrigation directly; each tile re-evaluates it
                    // through CheckIrrigation.
                    tile1.CheckIrrigation();
                }

                tile1.StateChanged();
            }

            FarmTile tile2 = farmData.GetTile(fence.TileId + BorderHelper.GetOrientationOffset(fence.Orientation));
            if (tile2 != null)
            {
                if (wasIrrigation)
                {
                    tile2.CheckIrrigation();
                }

                tile2.StateChanged();
            }
		}

		public void Tick( uint ticksPassed = 1 )
		{
			// A locked chunk does not advance its tiles at all, and the ticks passed are not
			// stored for later.
			if( !isUnlocked ) return;

			FarmTile tile;

			//NOTE: Temporarily we are ticking all tiles rather than tiles with additionalData
			//We can do that by keeping a list of tiles with additional data
			foreach( var t in floorTiles )
			{
				tile = t;
				if( tile != null )
				{
					tile.Tick( ticksPassed );
				}
			}
		}

		public Int2 GetPosToCell( Vector3 position )
		{
			// Cells are 2 world units wide: the position's _XZ value minus the chunk origin,
			// halved and floored. Local (5, -1) becomes cell (2, -1). Results can fall outside the
			// chunk, and GetTile returns null for those.
			Vector2 l2 = GameMath._XZ( position ) - baseChunkPosition;

			return new Int2( Mathf.FloorToInt( l2.x / 2.0f), Mathf.FloorToInt( l2.y / 2.0f));
		}

		/// <summary>
		/// Where the position lies inside its cell, from 0 to 1 on each axis; the cell is the one
		/// GetPosToCell gives.
		/// </summary>
		public Vector2 GetPosInCell( Vector3 position, out Int2 cell )
		{
			Vector2 l2 = ( GameMath._XZ( position ) - baseChunkPosition ) / 2.0f;
			cell = new Int2( Mathf.FloorToInt( l2.x ), Mathf.FloorToInt( l2.y ) );
			// Local (5, 3) gives cell (2, 1) and returns (0.5, 0.5).
			return l2 - new Vector2( cell.x, cell.y );
		}

		public JObject ToJson()
		{
			var chunk = new JObject();

			// Only the definition id, unlocked flag, position, tiles and fences are written, and
			// FromJson rebuilds the chunk from these alone.
			chunk.Add( JSON_CHUNK_ID, definition.Id );
			chunk.SetBoolAttribute( JSON_CHUNK_UNLOCKED, isUnlocked );
			chunk.SetInt2Attribute( JSON_CHUNK_POSITION, chunkPosition );

			var tiles = new JArray();
			for(int x = 0; x < GameGlobals.ChunkSize.x; x++)
			{
				for(int y = 0; y < GameGlobals.ChunkSize.y; y++)
				{
					if(floorTiles[x,y] != null)
					{
						tiles.Add( floorTiles[x, y].ToJson() );
					}
				}
			}
			chunk.Add( JSON_TILES, tiles );

			var fences = new JArray();

			// Walks the full fence grid, including the extra edge column and row, and writes each
			// occupied orientation slot.
			for(int x = 0; x < GameGlobals.ChunkSize.x + 1; x++)
			{
				for(int y = 0; y < GameGlobals.ChunkSize.y + 1; y++)
				{
					if(this.fences[x, y, 0] != null) fences.Add( this.fences[x, y, 0].ToJson() );
					if(this.fences[x, y, 1] != null) fences.Add( this.fences[x, y, 1].ToJson() );
				}
			}
			chunk.Add( JSON_FENCES, fences );


			return chunk;
		}

		public static FarmChunk FromJson( FarmData data, JObject json )
		{
			FarmChunk chunk = new FarmChunk( data );

			var id = json.GetAttribute( JSON_CHUNK_ID, string.Empty );
			chunk.definition = ShopManager.GetChunk( id );
			// An unknown chunk id makes the whole load return null, so callers must handle a
			// missing chunk.
			if( chunk.definition == null )
			{
				Debug.LogError( "Chunk definition not found! " + id );
				return null;
			}

			chunk.isUnlocked = json.ParseBoolAttribute( JSON_CHUNK_UNLOCKED );
			chunk.ChunkPosition = json.ParseInt2Attribute( JSON_CHUNK_POSITION );

			var tiles = json.GetValue( JSON_TILES ) as JArray;
			if( tiles != null )
			{
				for( int i = 0; i < tiles.Count; i++ )
				{
					// Entries that are not objects are logged and skipped. Each tile lands at its
					// own ChunkTile, so the order of the array does not matter.
					if( !(tiles[i] is JObject) )
					{
						Debug.LogError( "Null tile! Chunk:" + chunk.definition.Id + " Index: " + i );
						continue;
					}

					var tile = FarmTile.FromJson( chunk, tiles[i] as JObject );
					chunk.floorTiles[tile.ChunkTile.x, tile.ChunkTile.y] = tile;
				}
			}

			//Just in case, if the save is weird for any reason, allow defaulting to definition
			for(int x = 0; x < GameGlobals.ChunkSize.x; x++)
			{
				for(int y = 0; y < GameGlobals.ChunkSize.y; y++)
				{
					bool hasTileInSavedata = chunk.floorTiles[x, y] != null;
					TileDefinition def;
					bool hasTileInDefinition = chunk.definition.HasTile(new Int2(x,y), out def);

					// On a mismatch the definition wins. A saved tile with no defined cell is
					// dropped, and a defined cell missing from the save gets a fresh tile at the
					// defined height, with no plowing and no start content.
					if(hasTileInSavedata != hasTileInDefinition)
					{
						Debug.LogError( "Mismatch between save data and chunk definition! Chunk: " + chunk.definition.Id + " Tile:" + new Int2(x,y));

						//Fallback to definition
						if(hasTileInDefinition)
						{
							chunk.floorTiles[x, y] = new FarmTile( chunk, new Int2(x,y), def.Height );
						}
						else
						{
							chunk.floorTiles[x, y] = null;
						}
					}
				}
			}
		

			//Load fences
			var fences = json.GetValue( JSON_FENCES ) as JArray;
			if( fences != null )
			{
				for( int i = 0; i < fences.Count; i++ )
				{
					var fence = FarmFence.FromJson( chunk, fences[i] as JObject );
					// A fence is kept only if at least one of its two neighbouring tiles exists in
					// this chunk. Vertical fences in column 0 and horizontal fences in row 0 are
					// kept either way.
					chunk.fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = fence;

					//Validation to remove artifacts
					//NOTE: Makes sure the saved fence points to a valid tile, else ignores it and moves on (as it would cause artifacts)
					if( chunk.GetTile( fence.Tile ) == null && chunk.GetTile( fence.Tile + BorderHelper.GetOrientationOffset( fence.Orientation ) ) == null )
					{
						if( fence.Orientation == FenceOrientation.Vertical )
						{
							if( fence.Tile.x > 0 ) chunk.fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = null;
						}
						else if(fence.Orientation == FenceOrientation.Horizontal)
						{
							if( fence.Tile.y > 0 ) chunk.fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = null;
						}
					}
				}
			}

			return chunk;
		}

		public void ToBinary( BinaryWriter writer )
		{
			// The definition is stored as the hash of its Id, which FromBinary resolves through
			// ShopManager.GetChunkByHash; the field order here must match FromBinary exactly.
			writer.Write( definition.Id.GetHashCode() );
			writer.Write( isUnlocked );
			// Written in BinaryHelper's Byte mode, and FromBinary reads it back with the same
			// mode.
			writer.WriteInt2( chunkPosition, BinaryHelper.Int2WriteMode.Byte );


			List<FarmTile> tiles = new List<FarmTile>( GameGlobals.ChunkSize.x * GameGlobals.ChunkSize.y );

			for( int x = 0; x < GameGlobals.ChunkSize.x; x++ )
			{
				for( int y = 0; y < GameGlobals.ChunkSize.y; y++ )
				{
					if( floorTiles[x, y] != null ) tiles.Add( floorTiles[x, y] );
				}
			}

			//NOTE: We still save it as a short because that reduces save file size
			writer.Write( (Int16)tiles.Count );
			foreach( var t in tiles )
			{
				t.ToBinary( writer );
			}

			//Count
			List<FarmFence> chunkFences = new List<FarmFence>();
			for( int x = 0; x < GameGlobals.ChunkSize.x + 1; x++ )
			{
				for( int y = 0; y < GameGlobals.ChunkSize.y + 1; y++ )
				{
					if( this.fences[x, y, 0] != null ) chunkFences.Add( this.fences[x, y, 0] );
					if( this.fences[x, y, 1] != null ) chunkFences.Add( this.fences[x, y, 1] );
				}
			}

			//NOTE: We still save it as a short because that reduces save file size
			writer.Write( (Int16)chunkFences.Count );
			foreach( var f in chunkFences ){
				f.ToBinary( writer );
			}
		}

		public static FarmChunk FromBinary( FarmData data, BinaryReader reader )
		{
			FarmChunk chunk = new FarmChunk( data );
			var id = reader.ReadInt32();
			// Fields are read in the order ToBinary writes them. The tile grid is taken as saved,
			// with no reconciliation against the definition.
			chunk.definition = ShopManager.GetChunkByHash( id );
			chunk.isUnlocked = reader.ReadBoolean();
			chunk.ChunkPosition = reader.ReadInt2( BinaryHelper.Int2WriteMode.Byte );

			Int16 count = reader.ReadInt16();
			for( int i = 0; i < count; i++ )
			{
				FarmTile tile = FarmTile.FromBinary( chunk, reader );
				chunk.floorTiles[tile.ChunkTile.x, tile.ChunkTile.y] = tile;
			}

			count = reader.ReadInt16();
			for( int i = 0; i < count; i++ )
			{
				FarmFence fence = FarmFence.FromBinary( chunk, reader );
				// Fences are stored by their own Tile and Orientation, as in FromJson, but without
				// the neighbour-tile filter.
				chunk.fences[fence.Tile.x, fence.Tile.y, (int)fence.Orientation] = fence;
			}

			return chunk;
		}
	}
}
