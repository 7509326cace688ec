/*
 * Models one house interior: a floor-tile grid sized by the chunk definition, one room per room in
 * that definition, and a list of placed furniture. Furniture requests go through CanPlace or
 * CanMove checks first; these compute a rotated footprint with GetFurnitureBounds and test every
 * covered tile and any wall or corner neighbours, and only then does PlaceFurniture or
 * TryMoveFurniture register the piece and write its content into each tile. Appliances take no
 * floor tiles; they sit in slots of a surface decoration found in a tile's Mid layer. Work routes
 * player actions through permission and price checks and locks the FarmData object while it
 * changes state. The house is saved and restored as JSON or binary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Farm.Buildings;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm.House
{

    public class HouseData
    {
        /// <summary>
        /// Taken from the building when the house is built. It serves permission checks, buying,
        /// new ids and, through lock statements, as the lock for every change.
        /// </summary>
        private FarmData farmData;
        private HouseBuilding building;
        /// <summary>
        /// One entry per room in the chunk definition, at the same index. The non-initializing
        /// constructor leaves entries null until a loader or AddMissingRooms fills them.
        /// </summary>
        private HouseRoom[] rooms;
        /// <summary>
        /// Indexed [x, y] with the chunk Size as bounds. Positions the chunk defines no tile for
        /// stay null, and placement checks treat them as walls or outside space.
        /// </summary>
        private HouseTile[,] floorTiles;
        /// <summary>
        /// Holds floor furniture only. Appliances placed through PlaceAppliance are handed to their
        /// decoration and never added here.
        /// </summary>
        private List<BaseFurniture> furniture = new List<BaseFurniture>();

        public FarmData FarmData => farmData;

        public HouseBuilding Building => building;

        public HouseChunkDefinition ChunkDefinition => building.Definition.Chunk;

        /// <summary>
        /// Raised only at the end of a successful PlaceFurniture. Loading from JSON or binary adds
        /// furniture without raising it.
        /// </summary>
        public event Action<BaseFurniture> OnFurniturePlaced;

        /// <summary>
        /// Raised by RemoveFurniture only. Moves and appliance removals do not raise it.
        /// </summary>
        public event Action<BaseFurniture> OnFurnitureRemoved;

        /// <summary>
        /// Builds a fresh house: rooms and tiles from the definition, then the definition's start
        /// items.
        /// </summary>
        public HouseData(HouseBuilding building) : this(building, true) { }

        /// <summary>
        /// With initializeTiles false, the arrays are only allocated and left all null, so FromJson
        /// or FromBinary can fill them from saved data without default content being placed first.
        /// </summary>
        private HouseData(HouseBuilding building, bool initializeTiles) : base()
        {
            this.building = building;
            this.farmData = building.FarmData;

            var houseChunkDefinition = building.Definition.Chunk;
            var s = houseChunkDefinition.Size;
            // Dimension 0 is x and dimension 1 is y. The loaders bound-check against GetLength(0)
            // and GetLength(1) on this basis.
            floorTiles = new HouseTile[s.x, s.y];
            rooms = new HouseRoom[houseChunkDefinition.Rooms.Length];
            if (initializeTiles)
            {
                for (int i = 0; i < houseChunkDefinition.Rooms.Length; i++)
                {
                    rooms[i] = new HouseRoom(this, i, houseChunkDefinition.Rooms[i]);
                }
                for (int x = 0; x < s.x; x++)
                {
                    for (int y = 0; y < s.y; y++)
                    {
                        // Only positions the chunk reports as tiles get a HouseTile. Every other
                        // cell stays null.
                        if (houseChunkDefinition.HasTile(new Int2(x, y), out var farmTileDefinition))
                        {
                            var tile = new HouseTile(this, new Int2(x, y));
                            floorTiles[x,y] = tile;
                        }
                    }
                }

                // Runs after rooms and tiles exist, because PlaceFurniture reads floorTiles. No
                // handler can be subscribed to OnFurniturePlaced yet, so the start items raise it
                // with nobody listening.
                SetDefaultContent();
            }
        }


        public HouseRoom[] Rooms => rooms;


        /// <summary>
        /// An index outside 0 to Length-1 gives null rather than throwing; SetRoomMaterial turns
        /// that into NoTile.
        /// </summary>
        public HouseRoom GetRoom(int roomIndex)
        {
            if (roomIndex < 0 || roomIndex >= rooms.Length)
            {
                return null;
            }
            return rooms[roomIndex];
        }


        public HouseTile[,] Tiles => floorTiles;

        /// <summary>
        /// Returns null both for positions outside the chunk size and for cells the chunk leaves
        /// without a tile. Callers treat either case as "no floor here".
        /// </summary>
        public HouseTile GetTile(Int2 tilePos)
        {
            if (tilePos.x < 0 || tilePos.x >= ChunkDefinition.Size.x || tilePos.y < 0 || tilePos.y >= ChunkDefinition.Size.y)
            {
                return null;
            }
            return floorTiles[tilePos.x, tilePos.y];
        }

        public List<BaseFurniture> Furniture => furniture;

        /// <summary>
        /// Linear scan of the furniture list that returns the first piece with the id, or null.
        /// Appliance ids are not searched.
        /// </summary>
        public BaseFurniture GetFurniture(uint id)
        {
            foreach (var f in furniture)
            {
                if (f.Id == id)
                {
                    return f;
                }
            }
            return null;
        }

        public HouseDefinition Definition
        {
            get
            {
                return building.Definition;
            }
        }

        /// <summary>
        /// For each defined tile whose definition has a StartItem, places that item with the
        /// definition's start rotation and a fresh id from farmData. The PlaceFurniture result is
        /// discarded, so a start item that does not fit is skipped without notice.
        /// </summary>
        public void SetDefaultContent()
        {
            var chunk = building.Definition.Chunk;
            var s = chunk.Size;
            for (int x = 0; x < s.x; x++)
            {
                for (int y = 0; y < s.y; y++)
                {
                    if (chunk.HasTile(new Int2(x, y), out var houseTileDefinition))
                    {
                        if (houseTileDefinition.StartItem != null)
                        {
                            var houseTile = floorTiles[x, y];
                            if (houseTile != null)
                            {
                                FailedActionReason failReason;
                                PlaceFurniture(houseTileDefinition.StartItem, houseTile.Tile, houseTileDefinition.StartItemRotation, farmData.GetNextBuildingId(), out failReason);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// topLeftTile is the anchor corner, and rotation 0 to 3 turns the footprint about it.
        /// Rotations 1 and 3 swap the size axes. For Size (3,2) and anchor (5,5): rotation 0 gives
        /// (5,5)-(7,6), 1 gives (4,5)-(5,7), 2 gives (3,4)-(5,5), and 3 gives (5,3)-(6,5). Any
        /// other rotation leaves min and max at the anchor, a single tile.
        /// </summary>
        public static void GetFurnitureBounds(HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation, out Int2 min, out Int2 max)
        {
            min = max = topLeftTile;
            switch (rotation)
            {
                case 0:
                    max.x = topLeftTile.x + definition.Size.x - 1;
                    max.y = topLeftTile.y + definition.Size.y - 1;
                    break;
                case 1:
                    min.x = topLeftTile.x - (definition.Size.y - 1);
                    max.y = topLeftTile.y + definition.Size.x - 1;
                    break;
                case 2:
                    min.x = topLeftTile.x - (definition.Size.x - 1);
                    min.y = topLeftTile.y - (definition.Size.y - 1);
                    break;
                case 3:
                    max.x = topLeftTile.x + definition.Size.y - 1;
                    min.y = topLeftTile.y - (definition.Size.x - 1);
                    break;
            }
        }

        /// <summary>
        /// Projects the world position onto the XZ plane relative to the house base chunk and
        /// floors each axis at one world unit per tile. A relative position of (2.7, -0.2) gives
        /// tile (2, -1), which GetTile then rejects.
        /// </summary>
        public static Int2 GetPosToTile(Vector3 position)
        {
            var pos = GameMath._XZ(position) - GameMath._XZ(GameGlobals.House_BaseChunkPosition);
            return new Int2(Mathf.FloorToInt(pos.x / 1f), Mathf.FloorToInt(pos.y / 1f));
        }

        /// <summary>
        /// Turns a world position into the anchor tile with GetFurniturePlacementTile. houseTile is
        /// the tile at that anchor and can be null even when the check fails.
        /// </summary>
        public bool CanPlaceFurniture(HouseFurnitureDefinition definition, Vector3 position, int rotation, out HouseTile houseTile, out FailedActionReason failReason)
        {
            var tilePos = GetFurniturePlacementTile(definition, position, rotation);
            houseTile = GetTile(tilePos);
            return CanPlaceFurniture(definition, tilePos, rotation, out failReason);
        }

        public bool CanPlaceFurniture(HouseFurnitureDefinition definition, Int2 tile, int rotation, out FailedActionReason failReason)
        {
            Int2 min, max;
            return CanPlaceFurniture(definition, tile, rotation, out failReason, out min, out max);
        }

        /// <summary>
        /// The checks run in this order: every footprint tile must exist and accept the definition;
        /// then the wall or corner rule must hold; then the anchor tile must exist. failReason is
        /// preset to NotEnoughSpace so that each early false reports it. min and max are output so
        /// PlaceFurniture can reuse the bounds.
        /// </summary>
        public bool CanPlaceFurniture(HouseFurnitureDefinition definition, Int2 tile, int rotation, out FailedActionReason failReason, out Int2 min, out Int2 max)
        {
            GetFurnitureBounds(definition, tile, rotation, out min, out max);
            failReason = FailedActionReason.NotEnoughSpace;
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    var tilePos = new Int2(x, y);
                    var houseTile = GetTile(tilePos);
                    if (houseTile == null)
                    {
                        return false;
                    }

                    if (!houseTile.CanPlaceFurniture(definition))
                    {
                        return false;
                    }
                }
            }

            // CheckValidWallPosition overwrites failReason, so from here on the reason comes from
            // that call.
            if (!CheckValidWallPosition(definition, tile, rotation, min, max, out failReason))
            {
                return false;
            }

            var tileHere = GetTile(tile);
            if (tileHere == null)
            {
                return false;
            }

            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// Items needing a wall or corner must have their back edge against cells without a floor
        /// tile. Even rotations test a row: y = max.y+1 for 0 and min.y-1 for 2. Odd rotations test
        /// a column: x = min.x-1 for 1 and max.x+1 for 3. For footprint (5,5)-(7,6) at rotation 0,
        /// the cells (5..7, 7) must all be null. Items without either flag pass straight away.
        /// </summary>
        private bool CheckValidWallPosition(HouseFurnitureDefinition definition, Int2 tile, int rotation, Int2 min, Int2 max, out FailedActionReason failReason)
        {
            failReason = FailedActionReason.NotEnoughSpace;
            if (definition.RequiresWall || definition.RequiresCorner)
            {
                if (rotation % 2 == 0)
                {
                    var y = (rotation / 2) % 2 == 0 ? max.y + 1 : min.y - 1;
                    for (int x = min.x; x <= max.x; x++)
                    {
                        var wallTilePos = new Int2(x, y);
                        var wallTile = GetTile(wallTilePos);
                        if (wallTile != null)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    var x = (rotation / 2) % 2 == 0 ? min.x - 1 : max.x + 1;
                    for (int y = min.y; y <= max.y; y++)
                    {
                        var wallTilePos = new Int2(x, y);
                        var wallTile = GetTile(wallTilePos);
                        if (wallTile != null)
                        {
                            return false;
                        }
                    }
                }
                // A corner also needs a side wall along the perpendicular edge. For the rotation 0
                // example above, column x = 4 for y 5..6 must also have no tiles. The other cases
                // are x = max.x+1 for rotation 2, y = min.y-1 for rotation 1, and y = max.y+1 for
                // rotation 3.
                if (definition.RequiresCorner)
                {
                    if (rotation % 2 == 0)
                    {
                        var x = (rotation / 2) % 2 == 0 ? min.x - 1 : max.x + 1;
                        for (int y = min.y; y <= max.y; y++)
                        {
                            var wallTilePos = new Int2(x, y);
                            var wallTile = GetTile(wallTilePos);
                            if (wallTile != null)
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        var y = (rotation / 2) % 2 == 0 ? min.y - 1 : max.y + 1;
                        for (int x = min.x; x <= max.x; x++)
                        {
                            var wallTilePos = new Int2(x, y);
                            var wallTile = GetTile(wallTilePos);
                            if (wallTile != null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// Treats position as the visual centre of the footprint and recovers the anchor. Size-1 is
        /// turned 90° per rotation step by (x,y) to (-y,x), and half of it is subtracted before
        /// flooring. Size (3,2) at rotation 0 gives offset (1, 0.5), so relative position (6.5,
        /// 5.9) becomes (5.5, 5.4), which is anchor (5,5). At rotation 1 the offset is (-0.5, 1),
        /// matching that rotation's footprint, which extends to -x and +y.
        /// </summary>
        public Int2 GetFurniturePlacementTile(HouseFurnitureDefinition definition, Vector3 position, int rotation)
        {
            var dim = definition.Size - Int2.One;
            for (int i = 0; i < rotation; i++)
            {
                dim = new Int2(-dim.y, dim.x);
            }
            Vector2 offset = dim * 1f * 0.5f;
            var tile = GetPosToTile(position - new Vector3(offset.x, 0.0f, offset.y));
            return tile;
        }

        /// <summary>
        /// The steps run in order: the room exists (else NoTile), the room accepts the material,
        /// the farm can sell it, then TryBuy takes payment. The material is applied only after
        /// payment succeeds.
        /// </summary>
        public bool SetRoomMaterial(PlayerScript player, int roomIndex, HouseRoomMaterialDefinition definition, out FailedActionReason failReason)
        {
            var room = GetRoom(roomIndex);
            if (room == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }

            if (!room.CanSetMaterial(definition, out failReason))
            {
                return false;
            }

            FarmMoney price;
            if (!farmData.CanBuy(player, definition, out price, out failReason))
            {
                return false;
            }

            if (!farmData.TryBuy(price, player))
            {
                return false;
            }

            room.SetMaterial(definition);
            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// The world-position form of CanMoveFurniture. farmTile is the computed anchor tile, which
        /// TryMoveFurniture later takes as tileTo.
        /// </summary>
        public bool CanMoveFurniture(BaseFurniture building, Vector3 position, int rotation, out HouseTile farmTile, out FailedActionReason failReason)
        {
            var tilePos = GetFurniturePlacementTile(building.Definition, position, rotation);
            farmTile = GetTile(tilePos);
            return CanMoveFurniture(building, tilePos, rotation, out failReason);
        }

        public bool CanMoveFurniture(BaseFurniture building, Int2 tile, int rotation, out FailedActionReason failReason)
        {
            Int2 min, max;
            return CanMoveFurniture(building, tile, rotation, out failReason, out min, out max);
        }

        /// <summary>
        /// Bounds are computed first, so min and max are filled even on the NotPermitted paths. A
        /// piece belonging to another HouseData, or an IGestureLocation that is currently occupied,
        /// cannot move. Each footprint tile is tested with the piece itself through
        /// HouseTile.CanMoveFurniture, rather than with its definition as placement does.
        /// </summary>
        public bool CanMoveFurniture(BaseFurniture building, Int2 tile, int rotation, out FailedActionReason failReason, out Int2 min, out Int2 max)
        {
            GetFurnitureBounds(building.Definition, tile, rotation, out min, out max);
            if (building.HouseData != this)
            {
                failReason = FailedActionReason.NotPermitted;
                return false;
            }
            if (building is IGestureLocation && ((IGestureLocation)building).IsOccupied)
            {
                failReason = FailedActionReason.NotPermitted;
                return false;
            }
            failReason = FailedActionReason.NotEnoughSpace;
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    var tilePos = new Int2(x, y);
                    var houseTile = GetTile(tilePos);
                    if (houseTile == null)
                    {
                        return false;
                    }

                    if (!houseTile.CanMoveFurniture(building))
                    {
                        return false;
                    }
                }
            }

            if (!CheckValidWallPosition(building.Definition, tile, rotation, min, max, out failReason))
            {
                return false;
            }

            var tileHere = GetTile(tile);
            if (tileHere == null)
            {
                return false;
            }

            failReason = FailedActionReason.None;
            return true;
        }

        /// <summary>
        /// A move needs Full permission, a target tile and a passing CanMoveFurniture. The piece
        /// keeps its id and its list entry, and neither event is raised.
        /// </summary>
        public bool TryMoveFurniture(PlayerScript player, BaseFurniture building, HouseTile tileTo, int rotation, out FailedActionReason failReason)
        {
            if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
            {
                return false;
            }

            if (tileTo == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }

            if (!CanMoveFurniture(building, tileTo.Tile, rotation, out failReason))
                return false;

            lock (farmData)
            {
                // The old tiles must be cleared before Reposition, because ClearFurnitureTiles
                // reads the piece's current TopLeftTile and Rotation. Swapping the two would clear
                // the new footprint, log errors and leave stale content on the old tiles.
                ClearFurnitureTiles(building);

                building.Reposition(tileTo, rotation);

                SetFurnitureTiles(building);
            }

            return true;
        }

        /// <summary>
        /// Writes the piece's tile content, made by CreateTile, into every tile of its current
        /// footprint. Callers must have checked that each tile exists, because a null tile would
        /// throw here.
        /// </summary>
        private void SetFurnitureTiles(BaseFurniture building)
        {
            Int2 min, max;
            GetFurnitureBounds(building.Definition, building.TopLeftTile, building.Rotation, out min, out max);
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    var tile = GetTile(new Int2(x, y));
                    tile.SetContent(building.CreateTile(tile));
                }
            }
        }

        /// <summary>
        /// Clears only the definition's layer, and only where that layer holds this very piece. A
        /// mismatching tile is logged and left as it is, so content on other layers or from other
        /// pieces survives.
        /// </summary>
        private void ClearFurnitureTiles(BaseFurniture building)
        {
            Int2 min, max;
            GetFurnitureBounds(building.Definition, building.TopLeftTile, building.Rotation, out min, out max);
            for (int x = min.x; x <= max.x; x++)
            {
                for (int y = min.y; y <= max.y; y++)
                {
                    var tile = GetTile(new Int2(x, y));
                    var contents = tile.GetContents(building.Definition.Layer);
                    if (contents == null || contents.BaseFurniture != building)
                    {
                        Debug.LogError("Trying to remove a tile which is not part of a building!");
                    }
                    else
                    {
                        tile.ClearContents(building.Definition.Layer);
                    }
                }
            }
        }

        /// <summary>
        /// The list removal is attempted first and a miss is only logged, so tiles are still
        /// cleared and Removed still runs. The method returns true on every path.
        /// </summary>
        public bool RemoveFurniture(BaseFurniture building)
        {
            if (!furniture.Remove(building))
            {
                Debug.LogError("Trying to remove a furniture which is not in the house!");
            }

            ClearFurnitureTiles(building);

            building.Removed();

            if (OnFurnitureRemoved != null)
            {
                OnFurnitureRemoved(building);
            }

            return true;
        }

        public bool CanPlaceAppliance(HouseApplianceDefinition definition, Int2 tile, int slotIndex, out FailedActionReason failReason)
        {
            HouseDecoration decoration;
            return CanPlaceAppliance(definition, tile, slotIndex, out decoration, out failReason);
        }

        /// <summary>
        /// The target tile's Mid layer must hold a Decoration-category item whose piece is a
        /// surface HouseDecoration with slotIndex free. The decoration is returned so
        /// PlaceAppliance does not have to look it up again.
        /// </summary>
        public bool CanPlaceAppliance(HouseApplianceDefinition definition, Int2 tile, int slotIndex, out HouseDecoration decoration, out FailedActionReason failReason)
        {
            failReason = FailedActionReason.NotEnoughSpace;
            decoration = null;
            var tileHere = GetTile(tile);
            if (tileHere == null)
            {
                return false;
            }
            if (tileHere.IsLayerEmpty(HouseTileContentsLayers.Mid) || tileHere.GetContents(HouseTileContentsLayers.Mid).Definition.Category != HouseItemType.Decoration)
            {
                return false;
            }
            decoration = tileHere.GetContents(HouseTileContentsLayers.Mid).BaseFurniture as HouseDecoration;
            if (!decoration.Definition.IsSurface)
            {
                return false;
            }
            if (!decoration.IsSlotFree(slotIndex))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The appliance is handed to the decoration's slot with the given rotation and id. Nothing
        /// is added to the furniture list and OnFurniturePlaced is not raised.
        /// </summary>
        public bool PlaceAppliance(HouseApplianceDefinition definition, Int2 tile, int slotIndex, int rotation, uint id, out FailedActionReason failReason)
        {
            HouseDecoration decoration;
            if (!CanPlaceAppliance(definition, tile, slotIndex, out decoration, out failReason))
            {
                return false;
            }

            decoration.PlaceAppliance(definition, slotIndex, rotation, id);
            return true;
        }

        /// <summary>
        /// Used while dragging: after the permission and surface checks, it picks the free slot of
        /// the target decoration closest to the world position and returns it in targetSlotIndex.
        /// </summary>
        public bool CanMoveAppliance(PlayerScript player, HouseAppliance appliance, Int2 targetTile, Vector3 position, out int targetSlotIndex, out FailedActionReason failReason)
        {
            targetSlotIndex = 0;
            if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
            {
                return false;
            }

            var tile = GetTile(targetTile);

            if (tile == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }

            if (tile.IsEmptyMid || tile.ContentsMid.Category != HouseTileContentsType.Decoration)
            {
                failReason = FailedActionReason.NotEnoughSpace;
                return false;
            }

            var decoration = tile.ContentsMid.BaseFurniture as HouseDecoration;

            if (!decoration.Definition.IsSurface || !decoration.HasFreeApplianceSlots)
            {
                failReason = FailedActionReason.NotEnoughSpace;
                return false;
            }

            targetSlotIndex = decoration.GetClosestFreeApplianceSlot(position);
            return true;
        }

        /// <summary>
        /// Unlike the public form, this checks one given slot, the one TryMoveAppliance will place
        /// into.
        /// </summary>
        private bool CanMoveAppliance(PlayerScript player, HouseAppliance appliance, HouseTile tileTo, int targetSlotIndex, out FailedActionReason failReason)
        {
            if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
            {
                return false;
            }

            if (tileTo == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }

            if (tileTo.IsEmptyMid || tileTo.ContentsMid.Category != HouseTileContentsType.Decoration)
            {
                failReason = FailedActionReason.NotEnoughSpace;
                return false;
            }

            var decoration = tileTo.ContentsMid.BaseFurniture as HouseDecoration;
            return decoration.IsSlotFree(targetSlotIndex);
        }

        /// <summary>
        /// Returns null when there is no tile, the Mid layer is empty, or it holds no decoration;
        /// otherwise it returns whatever the decoration stores at slotIndex.
        /// </summary>
        private HouseAppliance GetAppliance(HouseTile tile, int slotIndex)
        {
            if (tile == null)
                return null;

            if (tile.IsEmptyMid || tile.ContentsMid.Category != HouseTileContentsType.Decoration)
            {
                return null;
            }

            var decoration = (HouseDecoration)tile.ContentsMid.BaseFurniture;
            return decoration.GetAppliance(slotIndex);
        }

        /// <summary>
        /// The source appliance is looked up by tile and slot, and NoTile is reported if there is
        /// none. Under one lock it is removed and then placed again with its own definition and Id,
        /// so the id survives the move, and PlaceAppliance's result is returned as it is.
        /// </summary>
        public bool TryMoveAppliance(PlayerScript player, HouseTile tileFrom, int slotIndexFrom, HouseTile tileTo, int slotIndexTo, int rotationTo, out FailedActionReason failReason)
        {
            var appliance = GetAppliance(tileFrom, slotIndexFrom);

            if (appliance == null)
            {
                failReason = FailedActionReason.NoTile;
                return false;
            }

            if (!CanMoveAppliance(player, appliance, tileTo, slotIndexTo, out failReason))
                return false;

            lock (farmData)
            {
                RemoveAppliance(appliance);

                return PlaceAppliance(appliance.Definition, tileTo.Tile, slotIndexTo, rotationTo, appliance.Id, out failReason);
            }
        }

        /// <summary>
        /// Detaches the appliance from its decoration's slot, then lets the appliance run its own
        /// removal.
        /// </summary>
        public void RemoveAppliance(HouseAppliance appliance)
        {
            appliance.Decoration.RemoveAppliance(appliance);
            appliance.Removed();
        }

        /// <summary>
        /// With performWork false this is a dry run: it only reports whether the action would
        /// succeed. With performWork true it applies the action under the farmData lock. houseTile
        /// must be non-null on every path that reads it. For Place and Recycle, rotation doubles as
        /// extra data, as the branches below show.
        /// </summary>
        public bool Work(PlayerScript player, bool performWork, HouseTile houseTile, WorkType workType, out FailedActionReason failReason, HouseItemDefinition def = null, int rotation = -1)
        {
            failReason = FailedActionReason.None;

            switch (workType)
            {
                case WorkType.Place:
                    {
                        // Place needs a definition, and farmData.CanBuy prices it in the context
                        // of this house before any category-specific check.
                        if (def == null)
                            return false;

                        FarmMoney price;
                        if (!farmData.CanBuy(player, def, this, out price, out failReason))
                        {
                            return false;
                        }

                        switch (def.Category)
                        {
                            case HouseItemType.Decoration:
                            case HouseItemType.Tools:
                                {
                                    if (!farmData.CheckPermissions(player, PlayerPermissions.Build, out failReason))
                                    {
                                        return false;
                                    }
                                    // The clicked tile is the anchor. Inside the lock the piece is
                                    // placed before TryBuy, and XP plus the HouseActionPerformed
                                    // notice (with the negated price) follow only when payment
                                    // succeeds. true is returned once the check has passed.
                                    if (CanPlaceFurniture(def as HouseFurnitureDefinition, houseTile.Tile, rotation, out failReason))
                                    {
                                        if (performWork)
                                        {
                                            lock (farmData)
                                            {
                                                PlaceFurniture(def as HouseFurnitureDefinition, houseTile.Tile, rotation, farmData.GetNextBuildingId(), out failReason);
                                                if (farmData.TryBuy(price, player))
                                                {
                                                    uint earnedXp = farmData.EarnXp(def.BuyXp, player);
                                                    farmData.HouseActionPerformed(this, houseTile.WorldPosition, earnedXp, -price);
                                                }
                                            }
                                            return true;
                                        }
                                        return true;
                                    }
                                    break;
                                }
                            case HouseItemType.Appliance:
                                {
                                    if (!farmData.CheckPermissions(player, PlayerPermissions.Build, out failReason))
                                    {
                                        return false;
                                    }
                                    int rot;
                                    // For appliances, rotation packs both a slot index and a
                                    // rotation, which ApplianceHelper.DecodeApplianceSlot splits
                                    // apart.
                                    var slot = ApplianceHelper.DecodeApplianceSlot(rotation, out rot);
                                    if (CanPlaceAppliance(def as HouseApplianceDefinition, houseTile.Tile, slot, out failReason))
                                    {
                                        if (performWork)
                                        {
                                            lock (farmData)
                                            {
                                                PlaceAppliance(def as HouseApplianceDefinition, houseTile.Tile, slot, rot, farmData.GetNextBuildingId(), out failReason);
                                                if (farmData.TryBuy(price, player))
                                                {
                                                    uint earnedXp = farmData.EarnXp(def.BuyXp, player);
                                                    farmData.HouseActionPerformed(this, houseTile.WorldPosition, earnedXp, -price);
                                                }
                                            }
                                            return true;
                                        }
                                        return true;
                                    }
                                    break;
                                }
                        }
                        // Categories other than these three, and failed placement checks, fall out
                        // to the final return false with the reason set by the last check.
                        break;
                    }
                case WorkType.Refill:
                case WorkType.Harvest:
                case WorkType.Recipe:
                    {
                        // Refill, Harvest and Recipe are handled by the Mid-layer content itself
                        // under Harvest permission. The lock is taken only when work is actually
                        // performed.
                        if (houseTile.ContentsMid != null)
                        {
                            if (!farmData.CheckPermissions(player, PlayerPermissions.Harvest, out failReason))
                            {
                                return false;
                            }

                            if (performWork)
                            {
                                lock (farmData)
                                {
                                    return houseTile.ContentsMid.Work(player, performWork, workType, out failReason);
                                }
                            }
                            else return houseTile.ContentsMid.Work(player, performWork, workType, out failReason);
                        }
                        break;
                    }
                case WorkType.Recycle:
                    {
                        if (!farmData.CheckPermissions(player, PlayerPermissions.Full, out failReason))
                        {
                            return false;
                        }

                        // For Recycle, rotation >= 0 selects an appliance slot to remove. The
                        // default of -1 instead recycles whatever ContentsAny returns, through
                        // that content's own Work.
                        if (rotation >= 0)
                        {
                            var appliance = GetAppliance(houseTile, rotation);

                            if (appliance != null)
                            {
                                if (performWork)
                                {
                                    lock (farmData)
                                    {
                                        RemoveAppliance(appliance);
                                    }
                                }
                                return true;
                            }
                            else
                            {
                                failReason = FailedActionReason.NoTile;
                                return false;
                            }
                        }

                        var tileContents = houseTile.ContentsAny;

                        if (tileContents != null)
                        {
                            if (performWork)
                            {
                                lock (farmData)
                                {
                                    return tileContents.Work(player, performWork, workType, out failReason);
                                }
                            }
                            else return tileContents.Work(player, performWork, workType, out failReason);
                        }
                        else
                        {
                            // An empty tile has nothing to recycle, so false is returned with no
                            // reason.
                            failReason = FailedActionReason.None;
                            return false;
                        }
                    }
            }
            return false;
        }

        /// <summary>
        /// The bounds are re-checked even when a Can check already ran. The local variable shadows
        /// the field, which is why the list is reached as this.furniture. The caller supplies the
        /// id; the callers in this class take it from farmData.GetNextBuildingId.
        /// </summary>
        public bool PlaceFurniture(HouseFurnitureDefinition definition, Int2 topLeftTile, int rotation, uint buildingId, out FailedActionReason failReason)
        {
            Int2 min, max;
            if (!CanPlaceFurniture(definition, topLeftTile, rotation, out failReason, out min, out max))
            {
                return false;
            }

            var furniture = HouseFurnitureDefinition.CreateFurniture(this, definition, topLeftTile, rotation, buildingId);
            this.furniture.Add(furniture);
            SetFurnitureTiles(furniture);

            if (OnFurniturePlaced != null)
            {
                OnFurniturePlaced(furniture);
            }
            return true;
        }

        /// <summary>
        /// When the item has a count tag, every piece sharing that tag counts, whatever its
        /// definition; otherwise only pieces whose definition equals the item count. Two
        /// differently defined pieces both tagged with the item's tag give 2. Appliances are not in
        /// the list and are never counted.
        /// </summary>
        public int CheckItemCount(HouseItemDefinition item)
        {
            var count = 0;
            var tag = item.ItemCountTag;
            foreach (var f in furniture)
            {
                if (tag != HouseItemCountTags.None)
                {
                    if (f.Definition.ItemCountTag == tag)
                        count += 1;
                }
                else if (f.Definition == item)
                {
                    count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Forwards the elapsed ticks to each piece in the furniture list, in list order.
        /// </summary>
        public void Tick(uint ticksPassed = 1)
        {
            foreach (var f in furniture)
            {
                f.Tick(ticksPassed);
            }
        }

        /// <summary>
        /// Keys shared by ToJson and FromJson.
        /// </summary>
        public const string JSON_TILES = "Tiles";
        public const string JSON_FURNITURE = "Furniture";
        public const string JSON_ROOMS = "Rooms";

        /// <summary>
        /// Rooms are written in index order because FromJson matches them by position. Only
        /// non-null tiles are written, and each tile carries its own position, which FromJson reads
        /// back from tile.Tile, so their order does not matter.
        /// </summary>
        public JObject ToJson()
        {
            var jo = new JObject();

            var joRooms = new JArray();
            for (int i = 0; i < rooms.Length; i++)
            {
                joRooms.Add(rooms[i].ToJson());
            }

            jo.Add(JSON_ROOMS, joRooms);


            var joTiles = new JArray();
            for (int x = 0; x < ChunkDefinition.Size.x; x++)
            {
                for (int y = 0; y < ChunkDefinition.Size.y; y++)
                {
                    if (floorTiles[x,y] != null)
                    {
                        joTiles.Add(floorTiles[x, y].ToJson());
                    }
                }
            }

            jo.Add(JSON_TILES, joTiles);

            var joFurnitures = new JArray();
            foreach (var p in furniture)
            {
                joFurnitures.Add(p.ToJson());
            }

            jo.Add(JSON_FURNITURE, joFurnitures);
            return jo;
        }

        /// <summary>
        /// Rooms that the loaded data does not hold, such as one added to the definition since it
        /// was saved, start new.
        /// </summary>
        private void AddMissingRooms()
        {
            // Any slot a loader left null gets a fresh room built from the definition at the same
            // index, so after this call no entry of rooms is null.
            for (int i = 0; i < rooms.Length; i++)
            {
                if (rooms[i] == null)
                    rooms[i] = new HouseRoom(this, i, ChunkDefinition.Rooms[i]);
            }
        }

        /// <summary>
        /// Starts from an empty house with no default content. Only min(saved, defined) rooms are
        /// read: 3 saved against 4 defined reads 3 and creates room 3 new, while 5 saved against 4
        /// defined drops the fifth. Furniture is read before tiles, so the list is filled when
        /// HouseTile.FromJson runs. Null furniture results and tiles outside the grid are skipped,
        /// and tiles absent from the save stay null.
        /// </summary>
        public static HouseData FromJson(HouseBuilding houseBuilding, JObject json)
        {
            var houseData = new HouseData(houseBuilding, false);

            if (json.GetValue(JSON_ROOMS) is JArray joRooms)
            {
                var min = Math.Min(joRooms.Count, houseData.rooms.Length);
                for (int i = 0; i < min; i++)
                {
                    houseData.rooms[i] = HouseRoom.FromJson(houseData, joRooms[i] as JObject);
                }
            }
            houseData.AddMissingRooms();

            if (json.GetValue(JSON_FURNITURE) is JArray joFurnitures)
            {
                for (int i = 0; i < joFurnitures.Count; i++)
                {
                    var f = BaseFurniture.FromJson(houseData, joFurnitures[i] as JObject);
                    if (f != null)
                    {
                        houseData.furniture.Add(f);
                    }
                }
            }

            if (json.GetValue(JSON_TILES) is JArray joTiles)
            {
                for (int i = 0; i < joTiles.Count; i++)
                {
                    var tile = HouseTile.FromJson(houseData, joTiles[i] as JObject);
                    if (tile.Tile.x < 0 || tile.Tile.x >= houseData.floorTiles.GetLength(0))
                        continue;
                    if (tile.Tile.y < 0 || tile.Tile.y >= houseData.floorTiles.GetLength(1))
                        continue;

                    houseData.floorTiles[tile.Tile.x, tile.Tile.y] = tile;
                }
            }

            return houseData;
        }

        /// <summary>
        /// The layout is a room count as one byte, then rooms, then a 16-bit furniture count and
        /// the furniture, then a 16-bit count of non-null tiles and the tiles. FromBinary reads in
        /// exactly this order. The counts read back correctly only up to 255 rooms and 32767
        /// furniture or tiles.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            var size = ChunkDefinition.Size;
            var tileCount = size.x * size.y;
            // Capacity is the full grid, an upper bound on how many non-null tiles can exist.
            var tileList = new List<HouseTile>(tileCount);

            writer.Write((byte)rooms.Length);
            for (int i = 0; i < rooms.Length; i++)
            {
                rooms[i].ToBinary(writer);
            }

            writer.Write((short)furniture.Count);
            foreach (var p in furniture)
            {
                p.ToBinary(writer);
            }

            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    if (floorTiles[x,y] != null)
                    {
                        tileList.Add(floorTiles[x, y]);
                    }
                }
            }

            writer.Write((short)tileList.Count);
            foreach (var p in tileList)
            {
                p.ToBinary(writer);
            }
        }

        /// <summary>
        /// A saved room count different from the definition's is logged. More saved rooms than the
        /// array holds throws InvalidDataException; fewer are read and the rest are built by
        /// AddMissingRooms. With 4 defined rooms, a count of 3 loads rooms 0-2 and creates room 3,
        /// while a count of 5 throws.
        /// </summary>
        public static HouseData FromBinary(HouseBuilding building, BinaryReader reader)
        {
            var houseData = new HouseData(building, false);

            int roomCount = reader.ReadByte();
            if (roomCount != houseData.ChunkDefinition.Rooms.Length)
            {
                Debug.LogError("Wrong room count received!");
                if (roomCount > houseData.rooms.Length)
                {
                    throw new InvalidDataException("Room count " + roomCount + " exceeds house room count " + houseData.rooms.Length);
                }
            }

            for (int i = 0; i < roomCount; i++)
            {
                houseData.rooms[i] = HouseRoom.FromBinary(houseData, i, reader);
            }
            houseData.AddMissingRooms();

            int furnitureCount = reader.ReadInt16();
            for (int i = 0; i < furnitureCount; i++)
            {
                // Every record is read even when FromBinary returns null, which keeps the reader
                // aligned for the tile section.
                var f = BaseFurniture.FromBinary(houseData, reader);
                if (f != null)
                {
                    houseData.furniture.Add(f);
                }
            }

            int tileCount = reader.ReadInt16();
            for (int i = 0; i < tileCount; i++)
            {
                // A tile outside the grid is dropped only after its bytes have been consumed, so
                // later tiles still read from the right position.
                var tile = HouseTile.FromBinary(houseData, reader);
                if (tile.Tile.x < 0 || tile.Tile.x >= houseData.floorTiles.GetLength(0))
                    continue;
                if (tile.Tile.y < 0 || tile.Tile.y >= houseData.floorTiles.GetLength(1))
                    continue;

                houseData.floorTiles[tile.Tile.x, tile.Tile.y] = tile;
            }

            return houseData;
        }
    }
}
