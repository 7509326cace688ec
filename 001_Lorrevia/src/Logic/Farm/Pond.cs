/*
 * A pond groups one or more PondContents tiles under one id, with a main tile used as its position
 * and save key. The pond is ReadyToHarvest when any tile is ready. Harvest takes at most 15 ready
 * tiles per call, rolls each tile's success with the pond's own seeded random, and reports money,
 * xp, resources and quest progress to FarmData. AddTile, RemoveTile, Merge and Split move tiles
 * between ponds and keep each tile's pond link and main-tile flag in step. The saved data holds
 * only the id, the main tile and the random seed, not the tiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Logic.Farm
{
    public class Pond
    {
        /// <summary>
        /// Scratch lists reused by Harvest instead of allocating each time. They are static, so
        /// every pond shares them; each harvest clears them at its start, and their contents last
        /// only until the next harvest.
        /// </summary>
        private static List<PondContents> tempHarvestedList = new List<PondContents>();
        private static List<FarmResource> tempResourceList = new List<FarmResource>();

        private PondState state;
        protected FarmTileId mainTile;
        protected uint id;
        protected FarmData farmData;
        /// <summary>
        /// Per-pond generator used for harvest success rolls. It is saved by its current seed, so
        /// the roll sequence continues where it left off after a load.
        /// </summary>
        private FastRandom random;

        private List<PondContents> tiles = new List<PondContents>();

        /// <summary>
        /// Creates the pond with its first tile and links that tile's content to it. The generator
        /// is seeded from the farm's world ticks and advanced 20 steps before its first use.
        /// </summary>
        public Pond(FarmData farmData, PondDefinition definition, FarmTile farmTile, uint id)
        {
            this.farmData = farmData;
            mainTile = farmTile.TileId;
            this.id = id;

            PondContents newContents = new PondContents(this, definition, farmTile);
            farmTile.SetContent(newContents);
            tiles.Add(newContents);

            random = new FastRandom(farmData.WorldTicks);
            random.Randomize(20);
        }

        /// <summary>
        /// Bare pond for loaders and Split; they fill in id, main tile and random afterwards, and
        /// the tile list starts empty.
        /// </summary>
        public Pond(FarmData farmData)
        {
            this.farmData = farmData;
        }

        /// <summary>
        /// Only promotes from Waiting; it never lowers the state.
        /// </summary>
        public void SetReadyToHarvest()
        {
            if (state == PondState.Waiting)
            {
                state = PondState.ReadyToHarvest;
            }
        }

        public PondState State
        {
            get { return state; }
        }

        public int GetTileIndex(PondContents afc)
        {
            return tiles.IndexOf(afc);
        }

        public event Action<PlayerScript, bool> OnHarvest;
        public event Action<bool> OnUpdated;

        #region Properties

        /// <summary>
        /// Preview of the base money for the next Harvest, summed over the same first 15 ready
        /// tiles. It uses each tile's Level and ignores success rolls, whereas Harvest uses the
        /// farm item level and pays fail money on a failed roll, so the two can differ.
        /// </summary>
        public FarmMoney HarvestMoney
        {
            get
            {
                FarmMoney allMoney = new FarmMoney(0, 0, 0, 0);
                int harvestedCount = 0;

                for (int i = 0; i < tiles.Count; i++)
                {
                    if (tiles[i].State == PondContents.PondContentsState.ReadyToHarvest)
                    {
                        allMoney += tiles[i].Definition.GetHarvestMoney(tiles[i].Level);
                        harvestedCount++;
                        if (harvestedCount >= 15)
                        {
                            break;
                        }
                    }
                }

                return allMoney;
            }
        }

        public FarmTileId MainTile
        {
            get { return mainTile; }
        }

        public List<PondContents> Tiles
        {
            get { return tiles; }
        }

        public uint Id
        {
            get { return id; }
        }

        public FarmData Data
        {
            get { return farmData; }
        }

        #endregion

        /// <summary>
        /// Creates the contents for a farm tile and links both ways. Pond state is not re-evaluated
        /// here.
        /// </summary>
        public void AddTile(PondDefinition def, FarmTile ft)
        {
            var newPc = new PondContents(this, def, ft);
            tiles.Add(newPc);
            ft.SetContent(newPc);
            if (OnUpdated != null) OnUpdated(false);
        }

        /// <summary>
        /// If the last tile leaves, the pond removes itself from the farm. Otherwise a removed main
        /// tile hands its role to the first remaining tile, and FarmData rechecks adjacency before
        /// listeners are told. The state is recomputed in both cases.
        /// </summary>
        public void RemoveTile(PondContents afc)
        {
            tiles.Remove(afc);
            if (tiles.Count == 0)
            {
                this.farmData.RemovePond(this);
            }
            else
            {
                if (afc.Tile.TileId == mainTile)
                {
                    mainTile = tiles[0].Tile.TileId;
                    tiles[0].MainTileChanged(true);
                }

                this.farmData.CheckPondAdjacency(this);
                if (OnUpdated != null) OnUpdated(true);
            }

            UpdatePondState();
        }

        /// <summary>
        /// Adds contents whose pond link is already set. The state check can only raise the pond to
        /// ReadyToHarvest.
        /// </summary>
        public void AddTile(PondContents afc)
        {
            tiles.Add(afc);
            UpdatePondState(afc);
        }

        #region Harvest

        public bool CanBeHarvested(out FailedActionReason failReason)
        {
            if (state == PondState.ReadyToHarvest)
            {
                failReason = FailedActionReason.None;
                return true;
            }

            failReason = FailedActionReason.PondNotReady;
            return false;
        }

        /// <summary>
        /// Does nothing and returns false unless the pond is ReadyToHarvest. Otherwise it processes
        /// up to 15 ready tiles, pays the totals to the farm in one batch, fires OnHarvest and
        /// recomputes the state.
        /// </summary>
        public bool Harvest(PlayerScript player, out FailedActionReason failReason)
        {
            if (!CanBeHarvested(out failReason))
            {
                return false;
            }

            tempHarvestedList.Clear();
            tempResourceList.Clear();

            // The cap of 15 per call is shared with HarvestMoney and PendingHarvests. With 20
            // ready tiles, the first 15 in list order are harvested and the rest wait for a later
            // call.
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].State == PondContents.PondContentsState.ReadyToHarvest)
                {
                    tiles[i].Harvested();
                    tempHarvestedList.Add(tiles[i]);
                    if (tempHarvestedList.Count >= 15)
                    {
                        break;
                    }
                }
            }

            FarmMoney allMoney = new FarmMoney(0, 0, 0, 0);
            uint allXp = 0;
            bool superDiscovered = false;

            for (int i = 0; i < tempHarvestedList.Count; i++)
            {
                PondDefinition definition = tempHarvestedList[i].Definition;
                uint level = this.farmData.GetItemLevel(definition);
                // SuccessChance is a percentage, so 75 becomes a 0.75 roll. A failed roll still
                // pays fail money, xp and the harvested count, but gives no resource or quest
                // progress.
                if (random.RollDice((float) definition.SuccessChance * 0.01f))
                {
                    FarmMoney money = definition.GetHarvestMoney(level);
                    allMoney += money;

                    FarmResource res = definition.Resource;
                    // The super-harvest roll uses the farm-wide random, not the pond's own
                    // generator.
                    bool superCrop = farmData.FarmRandom.RollDice(GameGlobals.PondSuperHarvestChance(level));
                    if (superCrop)
                    {
                        superDiscovered = true;
                        FarmResource.AddToList(tempResourceList, GameGlobals.SuperHarvestResource);
                    }

                    FarmResource.AddToList(tempResourceList, res);

                    this.farmData.CheckQuestProgress(player, definition, 1);
                }
                else
                {
                    FarmMoney m = definition.GetFailMoney(level);
                    allMoney += m;
                }

                this.farmData.ItemHarvested(definition, player, 1);
                allXp += definition.HarvestXp;
            }

            // EarnXp's return value replaces the sum, so the action report shows the xp actually
            // granted.
            allXp = this.farmData.EarnXp(allXp, player);
            if (player != null)
            {
                player.EarnEffort(1);
            }

            this.farmData.EarnMoney(allMoney, player);

            if (tempResourceList.Count > 0)
            {
                this.farmData.EarnResources(tempResourceList);
            }

            // The reward popup appears at the harvesting player, or at the main tile when there is
            // no player.
            Vector3 pos;
            if (player != null)
            {
                pos = player.transform.position;
            }
            else
            {
                pos = GameGlobals.GetTilePosition(mainTile, this.farmData.GetTileHeight(mainTile));
            }

            this.farmData.ActionPerformed(pos, allXp, allMoney, tempResourceList, false);
            this.farmData.PondHarvested(this, player, tempHarvestedList.Count);

            if (OnHarvest != null) OnHarvest(player, superDiscovered);

            // A full recompute, because tiles past the cap of 15 may still be ready.
            UpdatePondState();
            return true;
        }

        #endregion

        /// <summary>
        /// Incremental check for one tile: it can only promote the pond to ReadyToHarvest and never
        /// demotes it.
        /// </summary>
        private void UpdatePondState(PondContents pc)
        {
            if (state == PondState.ReadyToHarvest)
            {
                return;
            }

            if (pc.State == PondContents.PondContentsState.ReadyToHarvest)
            {
                state = PondState.ReadyToHarvest;
            }
        }

        /// <summary>
        /// Resets to Waiting, then promotes if any tile is ready; an empty pond ends up Waiting.
        /// </summary>
        private void UpdatePondState()
        {
            this.state = PondState.Waiting;

            for (int i = 0; i < this.tiles.Count; i++)
            {
                PondContents afc = this.tiles[i];
                if (afc.State == PondContents.PondContentsState.ReadyToHarvest)
                {
                    this.state = PondState.ReadyToHarvest;
                    break;
                }
            }
        }

        /// <summary>
        /// Number of Harvest calls needed to clear all ready tiles, using ceiling division by the
        /// cap of 15. For example, 16 ready gives (16+14)/15 = 2, 15 gives 1 and 0 gives 0.
        /// </summary>
        public uint PendingHarvests
        {
            get
            {
                uint pendingCount = 0;
                for (int i = 0; i < tiles.Count; i++)
                {
                    PondContents pc = tiles[i];
                    if (pc.State == PondContents.PondContentsState.ReadyToHarvest)
                    {
                        pendingCount++;
                    }
                }

                pendingCount = (pendingCount + 15 - 1) / 15;
                return pendingCount;
            }
        }

        #region Merge / Split

        /// <summary>
        /// Adds the tiles of the given pond to this pond
        /// </summary>
        public void Merge(Pond otherField)
        {
            // The other pond's tiles are appended after this pond's tiles and relinked to this
            // pond. Its main tile loses the main flag, so this pond keeps its own main tile.
            int firstNewIndex = tiles.Count;

            tiles.AddRange(otherField.tiles);

            foreach (PondContents afc in otherField.tiles)
            {
                if (afc.Tile.TileId == otherField.mainTile)
                {
                    afc.MainTileChanged(false);
                }

                afc.SetPond(this);
            }

            // Update current state
            UpdatePondState();

            if (OnUpdated != null) OnUpdated(false);
        }

        public void MovedTileIn(PondContents pc)
        {
            UpdatePondState(pc);
        }

        /// <summary>
        /// Moves the given tiles into a new pond whose main tile is the first given tile. Inside
        /// this method the parameter tiles hides the field, so plain tiles means the moved list and
        /// this.tiles the tiles that remain. The given list must be non-empty, and if it contains
        /// the current main tile, at least one tile must remain here.
        /// </summary>
        public Pond Split(List<PondContents> tiles, uint id)
        {
            Pond newField = new Pond(this.farmData);
            newField.id = id;
            newField.mainTile = tiles[0].Tile.TileId;
            // The new pond starts from this pond's current seed advanced 20 steps. This pond then
            // advances 1 step, so the two roll sequences differ afterwards.
            newField.random = new FastRandom(this.random.CurrentSeed);
            newField.random.Randomize(20);

            this.random.Randomize(1);

            PondContents prevMain = null;
            bool mainMoved = false;

            foreach (PondContents afc in tiles)
            {
                if (afc.Tile.TileId == this.mainTile)
                {
                    prevMain = afc;
                    mainMoved = true;
                }

                this.tiles.Remove(afc);
                afc.SetPond(newField);
                newField.AddTile(afc);
            }

            // When the old main tile moves, it loses its main flag unless it becomes the new
            // pond's main. The new pond's first tile is flagged, and this pond takes its first
            // remaining tile as main.
            if (mainMoved)
            {
                if (newField.mainTile != prevMain.Tile.TileId)
                {
                    prevMain.MainTileChanged(false);
                    tiles[0].MainTileChanged(true);
                }

                this.mainTile = this.tiles[0].Tile.TileId;
                this.tiles[0].MainTileChanged(true);
            }
            else
            {
                // The old main tile stays here, so only the new pond's first tile needs the main
                // flag.
                tiles[0].MainTileChanged(true);
            }

            newField.UpdatePondState();
            this.UpdatePondState();

            // Only this pond's listeners are notified; the new pond's handlers are not yet
            // attached.
            if (OnUpdated != null) OnUpdated(true);

            return newField;
        }

        #endregion

        #region Save/Load

        /// <summary>
        /// The seed is written as text and read back with ParseLongAttribute.
        /// </summary>
        public JObject ToJson()
        {
            JObject json = new JObject();

            json.Add("building_id", (int) this.id);

            this.mainTile.ToJson(json, "tile");

            json.Add("random_seed", this.random.CurrentSeed.ToString());

            return json;
        }

        /// <summary>
        /// Field order (id, main tile, seed) must match FromBinary.
        /// </summary>
        public void ToBinary(BinaryWriter writer)
        {
            writer.Write(this.id);

            BinaryHelper.WriteTileId(writer, this.mainTile);

            writer.Write(this.random.CurrentSeed);
        }

        /// <summary>
        /// For version 17 or older, the definition stored under "id" is handed to FarmData. For
        /// version 13 or older, the waited time is handed over as well, so saves of version 13 or
        /// older run both upgrades. A missing seed becomes 0.
        /// </summary>
        public void FromJson(JObject json)
        {
            this.id = json.ParseUIntAttribute("building_id", 0);

            this.mainTile = FarmTileId.FromJson(json, "tile");

            if (farmData.VersionBeingLoaded <= 17)
            {
                // Upgrade from old farms
                UpgradeFromVersion17(json);
            }

            if (farmData.VersionBeingLoaded <= 13)
            {
                // Upgrade from old farms
                UpgradeFromVersion13(json);
            }

            this.random = new FastRandom(json.ParseLongAttribute("random_seed", 0));
        }

        /// <summary>
        /// An unknown item id is logged and skipped, leaving FarmData without a definition for this
        /// pond id.
        /// </summary>
        private void UpgradeFromVersion17(JObject json)
        {
            string itemId = json.GetAttribute("id", string.Empty);
            PondDefinition definition = ShopManager.GetFarmItem<PondDefinition>(itemId);
            if (definition == null)
            {
                Debug.LogError("Pond definition not found! " + itemId);
                return;
            }

            farmData.Upgrade_V17_PondDefinitions_Set(id, definition);
        }

        private void UpgradeFromVersion13(JObject json)
        {
            uint time = json.ParseUIntAttribute("time", 0);

            farmData.Upgrade_V13_PondWaitedTime_Set(id, time);
        }

        public void FromBinary(BinaryReader reader)
        {
            this.id = reader.ReadUInt32();

            this.mainTile = BinaryHelper.ReadTileId(reader);

            this.random = new FastRandom(reader.ReadInt64());
        }

        public static Pond FromJson(FarmData farmData, JObject json)
        {
            Pond pond = new Pond(farmData);
            pond.FromJson(json);
            return pond;
        }

        public static Pond FromBinary(FarmData farmData, BinaryReader reader)
        {
            Pond pond = new Pond(farmData);
            pond.FromBinary(reader);
            return pond;
        }

        #endregion

        #region Nested type: PondState

        public enum PondState
        {
            Waiting = 0,
            ReadyToHarvest = 1
        }

        #endregion
    }
}
