/*
 * Models a building that is not bought from the shop and whose behaviour depends on its
 * InternalType. Only the UnlockChunk type does anything when worked: it unlocks the chunk found
 * from the building's own placement. That target chunk is never saved, so the constructor,
 * FromJson and FromBinary each rebuild it from topLeftTile. CanInteract is a dry run of Work. Work
 * with performWork true raises OnInteract and then asks the farm data to unlock the chunk.
 */
using Logic.Farm.Contents;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Logic.Farm.Buildings {
    public class InternalBuilding : BaseBuilding {
        public new InternalBuildingDefinition Definition {
            get {
                return definition as InternalBuildingDefinition;
            }
        }

        public InternalBuildingTypes InternalType {
            get {
                return Definition.InternalType;
            }
        }

        public event Action OnInteract;

        private Int2 targetChunk;
        public Int2 TargetChunk {
            get {
                return targetChunk;
            }
        }

        public InternalBuilding(FarmData data, InternalBuildingDefinition definition, FarmTileId topLeftTile, float floorHeight, int rotation, uint id) : base(data, definition, topLeftTile, floorHeight, rotation, id) {
            if (definition.InternalType == InternalBuildingTypes.UnlockChunk) {
                // The target is the tile's own chunk plus an offset inferred from where the tile
                // sits inside that chunk.
                targetChunk = topLeftTile.Chunk + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
            }
        }

        public InternalBuilding(FarmData farmData) : base(farmData) {
        }

        /// <summary>
        /// Dry run of a Harvest on this building, reporting the same fail reason Work would give
        /// without changing anything.
        /// </summary>
        public bool CanInteract(PlayerScript player, out FailedActionReason failReason) {
            return Work(player, false, WorkType.Harvest, out failReason);
        }

        public bool Work(PlayerScript player, bool performWork, WorkType workType, out FailedActionReason failReason) {
            switch (Definition.InternalType) {
                case InternalBuildingTypes.SpawnPoint:
                default:
                    failReason = FailedActionReason.None;
                    return false;
                case InternalBuildingTypes.UnlockChunk:
                    if (workType == WorkType.Harvest) {
                        FarmChunk chunkToUnlock = farmData.GetChunk(targetChunk);
                        // On failure, failReason is the one CanUnlockChunk gave; on success with
                        // performWork, UnlockChunk overwrites it.
                        if (farmData.CanUnlockChunk(player, chunkToUnlock, out failReason)) {
                            if (performWork) {
                                // Listeners hear about the interaction before the unlock itself
                                // runs.
                                OnInteract?.Invoke();
                                farmData.UnlockChunk(player, chunkToUnlock, out failReason);
                            }
                            return true;
                        } else {
                            return false;
                        }
                    } else {
                        failReason = FailedActionReason.None;
                        return false;
                    }
            }
        }

        public override BaseBuildingTileContents CreateTile(FarmTile tile) {
            return new InternalBuildingTileContents(this, tile);
        }

        public override bool FromJson(JObject json) {
            if (!base.FromJson(json)) {
                return false;
            }

            // targetChunk is not part of the saved data, so it is derived again here from
            // topLeftTile, which base.FromJson has just restored.
            if(Definition.InternalType == InternalBuildingTypes.UnlockChunk) {
                targetChunk = topLeftTile.Chunk + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
            }

            return true;
        }

        public override void FromBinary(BinaryReader reader) {
            base.FromBinary(reader);

            // Same rebuild as in FromJson; it needs base.FromBinary to have restored topLeftTile
            // first.
            if(Definition.InternalType == InternalBuildingTypes.UnlockChunk) {
                targetChunk = topLeftTile.Chunk + InternalBuildingDefinition.InferChunkOffset(topLeftTile.ChunkTile);
            }
        }
    }
}
