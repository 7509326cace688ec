/*
 * Holds the game's tuning constants and the formulas built on them: movement, time, world layout,
 * levelling, quests, weather, tile positions and exchange rates. The static constructor runs
 * before any member is first used and fills one experience table per category (farm, player, crop,
 * tree, animal, pond, flower, recipe) by calling ExperienceFunction for each level. The
 * per-category lookup functions read those tables and clamp any level at or past the cap to the
 * last entry. The layer fields are the only values set at runtime and stay 0 until Init resolves
 * them from Unity layer names. The quest helpers decide which items suit a quest length, how many
 * of an item to request and what the quest pays, all from the same tick constants.
 */
using System;
using System.Linq;
using UnityEngine;

using Lorrevia.Utils;

/// <summary>
/// Global project constants
/// </summary>
public static class GameGlobals
{
    public static readonly string GAME_VERSION = "v79";

    public const int DATA_VERSION = 79;     // The version used to identify farm state objects.
    public const int NETWORK_VERSION = 79;  // The version used to prevent incompatible networking

    #region Layers
    /// <summary>
    /// Each of these holds 0 until Init runs; Unity's NameToLayer returns -1 for a layer name the
    /// project does not define.
    /// </summary>
    public static int LayerDefault;
    public static int LayerPreview;
    public static int LayerCharacter;
    public static int LayerCharacterJumping;
    public static int LayerWater;
    public static int LayerFence;
    #endregion Layers

    #region Player constants
    /// <summary>
    /// Besides describing the player, this value is also used as the 1.2 scale factor in
    /// QuestItemCount and QuestReward, so changing it changes quest sizes and rewards as well.
    /// </summary>
    public const float PlayerHeight = 1.2f;

    public const float PlayerSpeedWalk = 3f;
    public const float PlayerSpeedSprint = 5f;

    public const float PlayerSpeedHouseWalk = 1.5f;
    public const float PlayerSpeedHouseSprint = 3f;

    public const float PlayerSpeedBoostOnRoad = 1.4f;

    public const float PlayerSpeedVehicle = 4f;
    #endregion Player constants

    #region Time constants
    /// <summary>
    /// Declared above the constants it depends on, which C# allows for const. With 60 ticks per
    /// minute, an hour is 3600 ticks, a day 86400 and a 30-day month 2592000; every tick threshold
    /// in the quest checks below is built from these values.
    /// </summary>
    public const uint TicksPerMonth = 30 * TicksPerDay;
    public const uint TicksPerDay = 24 * TicksPerHour;
    public const uint TicksPerHour = 60 * TicksPerMinute;
    public const uint TicksPerMinute = 60;
    #endregion
    public const int MaxPlayerCount = 16;
    public const int INVISIBLE_SESSION_OFFSET = 1000;

    #region Mouse settings
    public const float MinMouseSensitivity = 0.1f;
    public const float DefaultMouseSensitivity = 4.0f;
    public const float MaxMouseSensitivity = 12.0f;

    public const float MinGamepadSensitivity = 68.75494f;
    public const float MaxGamepadSensitivity = 257.83102f;
    #endregion

    #region Ping constants
    /// <summary>
    /// Two cut points that split ping values into three bands: good, medium and above medium.
    /// </summary>
    public const int Ping_Good = 75;
    public const int Ping_Medium = 200;
    #endregion Ping constants

    #region Special movement global values
    public const float MaxMouseSpeed = 315.1268f;
    public const float MaxMouseSpeedSprint = 128.91551f;
    public const float SwitchVehicleDuration = 0.5f;
    public const float HouseTransitionDuration = 0.5f;
    #endregion

    #region Gesture and Jump constants
    /// <summary>
    /// One sixth, about 0.1667.
    /// </summary>
    public const float DecorationGestureBeginStaticTime = 1f / 6f;
    public const float DecorationGestureEndStaticTime = 0.3f;

    public const float JumpFenceDuration = 0.448f;
    public const float JumpFenceThreshold = 0.3f;
    public const float JumpFenceSpeed = 2f;

    /// <summary>
    /// Equals JumpFenceDuration times 1.6.
    /// </summary>
    public const float JumpFenceDuration_Vehicle = 0.7168f;
    public const float JumpFenceSpeed_Vehicle = 1.8f;
    #endregion

    #region Chunk and World size constants
    /// <summary>
    /// Tiles per chunk, 40 wide and 20 deep, so ChunkValidArea is 800 tiles; the literal 2 in
    /// ChunkWorldSize matches TileSize and gives 80 by 40 world units per chunk.
    /// </summary>
    public static readonly Int2 ChunkSize = new Int2(40, 20);
    public static readonly int ChunkValidArea = ChunkSize.x * ChunkSize.y;
    public static readonly Vector2 ChunkWorldSize = new Vector2(ChunkSize.x * 2, ChunkSize.y * 2);

    /// <summary>
    /// The farm is a 5 by 5 grid of chunks, 400 by 200 world units; InitialChunk is the centre
    /// chunk (2,2) by integer division.
    /// </summary>
    public static readonly Int2 FarmChunkSize = new Int2(5, 5);
    public static readonly Vector2 FarmWorldSize = new Vector2(FarmChunkSize.x * ChunkSize.x * 2, FarmChunkSize.y * ChunkSize.y * 2);

    public static readonly Int2 InitialChunk = new Int2(FarmChunkSize.x / 2, FarmChunkSize.y / 2);
    /// <summary>
    /// Written as the literal 5 * 5 rather than from FarmChunkSize, so the two must be changed
    /// together; AllowedChunks and ChunkUnlockLevel read FarmChunkSize while ChunkPrice reads this
    /// value.
    /// </summary>
    public const uint FarmChunkCount = 5 * 5;
    #endregion

    #region Animal feeder constants
    /// <summary>
    /// Determines how many times will an animal be fed in a full refill, before running out of food.
    /// </summary>
    public const uint MaxNumberOfFeedsPerAnimalRefill = 12;

    /// <summary>
    /// Determines how many feeds will an animal recieve from a single full food unit.
    /// </summary>
    public const uint AnimalFeederMultiplier = 2;
    #endregion

    #region Harvest restriction constants
    /// <summary>
    /// Determines the maximum amount of growing flowers yield to get per growth cycle.
    /// </summary>
    public const float Flower_MinHarvestMoneyFactor = 0.4f;
    public const float Flower_MinHarvestXpFactor = 0.4f;

    public const uint MaxNumberOfHarvestsPerPond = 15;
    #endregion

    #region Tutorial and Quest timer constants
    /// <summary>
    /// The amount of time a Quest can be active without being finished
    /// before considered abandoned (23hrs).
    /// </summary>
    public const uint AbandonQuestInterval = 23 * TicksPerHour;
    #endregion

    #region MoveToBarn actor constants
    public const int MoveItemQueueSize = 50;
    #endregion

    #region Spawn point constants
    public static readonly Vector2 SpawnPointPositionOffset = new Vector2(0, 0.5f);
    public static readonly Vector2 SpawnPointPositionSize = new Vector2(2f, 1f);
    /// <summary>
    /// 22.5 degrees converted to radians, about 0.3927.
    /// </summary>
    public const float SpawnPointPositionRotation = 22.5f * Mathf.Deg2Rad;
    #endregion

    #region House constants
    /// <summary>
    /// Lies far outside the 400 by 200 world area covered by the farm chunks.
    /// </summary>
    public static readonly Vector3 House_BaseChunkPosition = new Vector3(2000f, 0, 2000f);
    public const float House_SelectedTile_ForwardDistance = 0.3f;
    public const float TileSize = 2f; // World space size of a single chunk-based tile. The island map is constructed with tiles of this size.
    public const float HouseTileSize = 1f; // World space size of a single house-based tile
    public const float House_TileSize = HouseTileSize;
    /// <summary>
    /// Work effects of other players play only within this XZ distance of the local player (half a
    /// chunk's width; the value is this port's choice).
    /// </summary>
    public const float Gameplay_AnimatorFxMaxRange = 40f;
    #endregion

    #region Default money and resource values
    public const int InitialFarmCoins = 2000;
    public const int InitialFarmBills = 10;
    public const int InitialFarmMedals = 0;
    public const int InitialFarmTickets = 0;

    public const int MinResourceStorage = 20;

    /// <summary>
    /// Equals FarmChunkCount, 25; unlike its neighbours it is a mutable static field, not a
    /// constant.
    /// </summary>
    public static uint FuelDepot_MinFuelCharge = (uint)FarmChunkCount;
    #endregion

    #region Guest Book constants
    public const int GuestBookTextCount = 20;
    #endregion Guest Book constants

    #region Vehicle / Tool constants
    public static readonly Int2 VehicleToolSize = new Int2(3, 3);
    #endregion

    #region Level and experience gathering
    public const uint EffortPerTile = 2;
    public const uint EffortXpBoost = 2;

    // Level caps
    public const uint FarmLevelCap = 200;
    /// <summary>
    /// Player levels stop at 100 while the farm and item categories reach 200; VehicleFuelCapacity,
    /// QuestItemCount, LevelUpReward's literal and FarmExperienceFunction_Old all clamp to 100.
    /// </summary>
    public const uint PlayerLevelCap = 100;
    public const uint CropLevelCap = 200;
    public const uint TreeLevelCap = 200;
    public const uint AnimalLevelCap = 200;
    public const uint PondLevelCap = 200;
    public const uint FlowerLevelCap = 200;
    public const uint RecipeLevelCap = 200;

    // The sign of the function f(x) = a + b * (1 + y(x) ^ p)
    private const uint FarmExperience_AdditionalValue = 0;      // a
    /// <summary>
    /// ExperienceFunction evaluates a + b * (1 + (level * x)^p) and rounds the result down to a
    /// multiple of m; these five values are the farm curve's a, b, m, x and p.
    /// </summary>
    private const uint FarmExperience_FixedValue = 200;         // b
    private const uint FarmExperience_Divisor = 50;             // m
    private const float FarmExperience_Multiplier = 0.4f;       // x
    private const float FarmExperience_Power = 2.125f;          // p

    private const uint PlayerExperience_AdditionalValue = 0;      // a
    private const uint PlayerExperience_FixedValue = 250;         // b
    private const uint PlayerExperience_Divisor = 50;             // m
    private const float PlayerExperience_Multiplier = 0.42f;      // x
    private const float PlayerExperience_Power = 2.125f;          // p

    /// <summary>
    /// The item curves use small base values and power 1.1, so they grow nearly linearly: crop
    /// level 10 gives 8 * (1 + 5.3^1.1), about 58.1, floored to 58 and kept as a multiple of 2.
    /// </summary>
    private const uint CropExperience_AdditionalValue = 0;
    private const uint CropExperience_FixedValue = 8;
    private const uint CropExperience_Divisor = 2;
    private const float CropExperience_Multiplier = 0.53f;
    private const float CropExperience_Power = 1.1f;

    private const uint TreeExperience_AdditionalValue = 0;
    private const uint TreeExperience_FixedValue = 3;
    private const uint TreeExperience_Divisor = 2;
    private const float TreeExperience_Multiplier = 0.9f;
    private const float TreeExperience_Power = 1.1f;

    private const uint AnimalExperience_AdditionalValue = 0;
    private const uint AnimalExperience_FixedValue = 3;
    private const uint AnimalExperience_Divisor = 2;
    private const float AnimalExperience_Multiplier = 0.6f;
    private const float AnimalExperience_Power = 1.1f;

    private const uint PondExperience_AdditionalValue = 0;
    private const uint PondExperience_FixedValue = 3;
    private const uint PondExperience_Divisor = 2;
    private const float PondExperience_Multiplier = 1.13f;
    private const float PondExperience_Power = 1.1f;

    /// <summary>
    /// Flower is the only curve with a nonzero additional value, which adds 2 before the floor and
    /// the divisor rounding.
    /// </summary>
    private const uint FlowerExperience_AdditionalValue = 2;
    private const uint FlowerExperience_FixedValue = 3;
    private const uint FlowerExperience_Divisor = 2;
    private const float FlowerExperience_Multiplier = 0.53f;
    private const float FlowerExperience_Power = 1.1f;

    private const uint RecipeExperience_AdditionalValue = 0;
    private const uint RecipeExperience_FixedValue = 1;
    private const uint RecipeExperience_Divisor = 1;
    private const float RecipeExperience_Multiplier = 0.4f;
    /// <summary>
    /// Recipe uses power 0.5 and divisor 1, so values follow a square root: level 100 gives floor(1
    /// + sqrt(40)) = 7.
    /// </summary>
    private const float RecipeExperience_Power = 0.5f;

    /// <summary>
    /// Only a gold nugget is a valid super harvest resource.
    /// </summary>
    public static readonly FarmResource SuperHarvestResource = new FarmResource(FarmResourceType.GoldNugget, 1);

    /// <summary>
    /// Experience tables indexed by level, each sized to its category's cap and filled once by the
    /// static constructor; the lookup functions below never write to them.
    /// </summary>
    private static uint[] farmXpValues;
    private static uint[] playerXpValues;
    private static uint[] cropXpValues;
    private static uint[] treeXpValues;
    private static uint[] animalXpValues;
    private static uint[] pondXpValues;
    private static uint[] flowerXpValues;
    private static uint[] recipeXpValues;

    /// <summary>
    /// The runtime runs this before the first access to any member of the class, so the tables are
    /// complete before any lookup reads them.
    /// </summary>
    static GameGlobals()
    {
        farmXpValues = new uint[FarmLevelCap];
        playerXpValues = new uint[PlayerLevelCap];
        treeXpValues = new uint[TreeLevelCap];
        cropXpValues = new uint[CropLevelCap];
        animalXpValues = new uint[AnimalLevelCap];
        pondXpValues = new uint[PondLevelCap];
        flowerXpValues = new uint[FlowerLevelCap];
        recipeXpValues = new uint[RecipeLevelCap];

        // Index 0 of each table is assigned directly instead of through ExperienceFunction.
        farmXpValues[0] = 200;
        playerXpValues[0] = PlayerExperience_FixedValue;
        cropXpValues[0] = 8;
        treeXpValues[0] = 3;
        animalXpValues[0] = 3;
        pondXpValues[0] = 3;
        flowerXpValues[0] = 3;
        recipeXpValues[0] = 1;

        // One loop up to the farm cap fills every table; each guard stops a table at its own cap,
        // so the player table ends at index 99 while the 200-entry tables continue to 199.
        for (uint i = 1; i < FarmLevelCap; ++i)
        {
            if (i < FarmLevelCap)
            {
                // Example: level 10 gives 4^2.125, about 19.03, so 200 * 20.03 is floored to 4006
                // and rounded down to a multiple of 50, giving 4000; level 1 gives 228, which
                // becomes 200.
                farmXpValues[i] = ExperienceFunction(i, FarmExperience_AdditionalValue, FarmExperience_FixedValue, FarmExperience_Multiplier, FarmExperience_Power, FarmExperience_Divisor);
            }
            
            if (i < PlayerLevelCap)
            {
                playerXpValues[i] = ExperienceFunction(i, PlayerExperience_AdditionalValue, PlayerExperience_FixedValue, PlayerExperience_Multiplier, PlayerExperience_Power, PlayerExperience_Divisor);
            }
            
            if (i < CropLevelCap)
            {
                cropXpValues[i] = ExperienceFunction(i, CropExperience_AdditionalValue, CropExperience_FixedValue, CropExperience_Multiplier, CropExperience_Power, CropExperience_Divisor);
            }

            if (i < TreeLevelCap)
            {
                treeXpValues[i] = ExperienceFunction(i, TreeExperience_AdditionalValue, TreeExperience_FixedValue, TreeExperience_Multiplier, TreeExperience_Power, TreeExperience_Divisor);
            }

            if (i < AnimalLevelCap)
            {
                animalXpValues[i] = ExperienceFunction(i, AnimalExperience_AdditionalValue, AnimalExperience_FixedValue, AnimalExperience_Multiplier, AnimalExperience_Power, AnimalExperience_Divisor);
            }

            if (i < PondLevelCap)
            {
                pondXpValues[i] = ExperienceFunction(i, PondExperience_AdditionalValue, PondExperience_FixedValue, PondExperience_Multiplier, PondExperience_Power, PondExperience_Divisor);
            }

            if (i < FlowerLevelCap)
            {
                flowerXpValues[i] = ExperienceFunction(i, FlowerExperience_AdditionalValue, FlowerExperience_FixedValue, FlowerExperience_Multiplier, FlowerExperience_Power, FlowerExperience_Divisor);
            }

            if (i < RecipeLevelCap)
            {
                recipeXpValues[i] = ExperienceFunction(i, RecipeExperience_AdditionalValue, RecipeExperience_FixedValue, RecipeExperience_Multiplier, RecipeExperience_Power, RecipeExperience_Divisor);
            }
        }

        for (uint i = PlayerLevelCap; i < FarmLevelCap; ++i)
        {
            farmXpValues[i] = ExperienceFunction(i, FarmExperience_AdditionalValue, FarmExperience_FixedValue, FarmExperience_Multiplier, FarmExperience_Power, FarmExperience_Divisor);
        }
    }

    #endregion

    #region Quest settings
    public const int MaxQuestItems = 3;
    #endregion

    #region Shop Item constants

    /// <summary>
    /// Crop withering chance at ~72hours of simulation.
    /// </summary>
    public const float CropWitherChance = 0.5f;

    public const uint MinGatherTime = 7 * TicksPerDay;
    public const float GatherTimeFactor = 5f;

    public const int WitheredGatherFactor = 3;
    public const int WateredPlantGrowthBenefit = 2;

    public static readonly FarmMoney PlowPrice = new FarmMoney(10, 0, 0, 0);
    public static readonly FarmMoney RecyclePlowedMoney = new FarmMoney(5, 0, 0, 0);

    public static readonly FarmMoney DailyReward = new FarmMoney(1000, 5, 0, 0);

    public const uint PlowXp = 1;
    #endregion

    #region Crop constants
    public const int Crop_NumberOfWatersRequired = 8;
    #endregion

    #region Season constants
    public const int SeasonPeriod = 17 * 60;

    /// <summary>
    /// Seasons have this chance of triggering their weather effect.
    /// </summary>
    public const float SeasonWeatherEffectChance = 0.25f;

    /// <summary>
    /// Heat Wave effects additional water cost for unprepared crops.
    /// </summary>
    public const int HeatWaterExtraCost = 3;
    #endregion

    #region Farmhand building related constants
    public const int FarmhandBuildingMaxTicks = 10;

    public const int FarmhandWorkRadius = 6;

    public const float FarmhandMinWaterLevel = 0.15f;

    public const uint FarmhandAdvancePayments = 4;
    #endregion

    #region Save constants
    /// <summary>
    /// Save interval time.
    /// </summary>
    public const float SaveInterval = 60f;

    /// <summary>
    /// Save backup interval time
    /// </summary>
    public const float SaveBackupInterval = SaveInterval * 10f;
    #endregion

    /// <summary>
    /// Call this before reading any Layer field; until then they all read 0, the index of Unity's
    /// Default layer.
    /// </summary>
    public static void Init()
    {
        LayerPreview = LayerMask.NameToLayer("Preview");
        LayerDefault = LayerMask.NameToLayer("Default");
        LayerCharacter = LayerMask.NameToLayer("Character");
        LayerCharacterJumping = LayerMask.NameToLayer("CharacterJumping");
        LayerWater = LayerMask.NameToLayer("Water");
        LayerFence = LayerMask.NameToLayer("Fence");
    }

    /// <summary>
    /// Retreive unlocked chunk for a given player level.
    /// </summary>
    /// <param name="expLevel"></param>
    /// <returns></returns>
    public static uint AllowedChunks(uint expLevel)
    {
        // One chunk at level 1 and one more every 3 levels: level 4 gives 2 and level 10 gives 4;
        // from level 73 the result stays at 25, the whole farm.
        return Math.Min((uint)(FarmChunkSize.x * FarmChunkSize.y), ((uint)1 + (expLevel - 1) / 3));
    }

    public static uint ChunkUnlockLevel(uint unlockedChunks)
    {
        // Works as the inverse of AllowedChunks: with 1 chunk unlocked the next one comes at level
        // 4, with 3 unlocked at level 10; 0 is returned once all 25 chunks are unlocked.
        return unlockedChunks < FarmChunkSize.x * FarmChunkSize.y ? 1 + unlockedChunks * 3 : 0;
    }

    public static FarmMoney ChunkPrice(uint chunkIndex)
    {
        // The second money component grows with the square of the index times 25: index 2 costs
        // 100 and index 4 costs 400.
        return new FarmMoney(0, chunkIndex * chunkIndex * FarmChunkCount, 0, 0);
    }

    public static uint VehicleFuelCapacity(uint playerLevel)
    {
        // 100 at level 1, rising by 10 per level; from level 100 upward the capacity stays at
        // 1090.
        return PlayerLevelCap + Math.Min(PlayerLevelCap - 1, (playerLevel - 1)) * 10;
    }

    private static uint ExperienceFunction(uint currentLevel, uint additionalValue, uint fixedValue, float multiplier, float power, uint divisor)
    {
        // FloorToInt returns an int and the division by the uint divisor is integer division, so
        // RoundToInt receives a whole number and the result is the floored value rounded down to a
        // multiple of divisor, as in 4006 becoming 4000 for divisor 50.
        return (uint)(Mathf.RoundToInt(Mathf.FloorToInt(additionalValue + fixedValue * (1f + Mathf.Pow(currentLevel * multiplier, power))) / divisor) * divisor);
    }

    /// <summary>
    /// Max storage for each level of farmhands.
    /// </summary>
    public static uint MaxEffort(uint level)
    {
        // Example: level 5 gives 600 + 5 * 12 = 660; the per-level step reuses
        // MaxNumberOfFeedsPerAnimalRefill.
        return 600 + level * MaxNumberOfFeedsPerAnimalRefill;
    }

    #region Object value curves
    public static uint FarmExperienceFunction_Old(uint currentLevel)
    {
        // Clamps at PlayerLevelCap rather than FarmLevelCap, so every level from 99 upward returns
        // the level-99 farm value.
        if (currentLevel < GameGlobals.PlayerLevelCap)
            return farmXpValues[currentLevel];

        return farmXpValues[GameGlobals.PlayerLevelCap - 1];
    }

    public static uint FarmExperienceFunction(uint currentLevel)
    {
        // A level at or past the cap returns the last table entry, so lookups never index past the
        // table.
        if (currentLevel < GameGlobals.FarmLevelCap)
            return farmXpValues[currentLevel];

        return farmXpValues[GameGlobals.FarmLevelCap - 1];
    }

    public static uint PlayerExperienceFunction(uint currentLevel)
    {
        // The player table has 100 entries, so level 100 and above all return entry 99.
        if (currentLevel < GameGlobals.PlayerLevelCap)
            return playerXpValues[currentLevel];

        return playerXpValues[GameGlobals.PlayerLevelCap - 1];
    }

    public static uint CropExperienceFunction(uint currentLevel)
    {
        if (currentLevel < GameGlobals.CropLevelCap)
            return cropXpValues[currentLevel];

        return cropXpValues[GameGlobals.CropLevelCap - 1];
    }

    public static uint TreeExperienceFunction(uint currentLevel)
    {
        if (currentLevel < GameGlobals.TreeLevelCap)
            return treeXpValues[currentLevel];

        return treeXpValues[GameGlobals.TreeLevelCap - 1];
    }

    public static uint AnimalExperienceFunction(uint currentLevel)
    {
        if (currentLevel < GameGlobals.AnimalLevelCap)
            return animalXpValues[currentLevel];

        return animalXpValues[GameGlobals.AnimalLevelCap - 1];
    }

    public static uint PondExperienceFunction(uint currentLevel)
    {
        if (currentLevel < GameGlobals.PondLevelCap)
            return pondXpValues[currentLevel];

        return pondXpValues[GameGlobals.PondLevelCap - 1];
    }

    public static uint FlowerExperienceFunction(uint currentLevel)
    {
        if (currentLevel < GameGlobals.FlowerLevelCap)
            return flowerXpValues[currentLevel];

        return flowerXpValues[GameGlobals.FlowerLevelCap - 1];
    }

    public static uint RecipeExperienceFunction(uint currentLevel)
    {
        if (currentLevel < GameGlobals.RecipeLevelCap)
            return recipeXpValues[currentLevel];

        return recipeXpValues[GameGlobals.RecipeLevelCap - 1];
    }

    #region Level and super harvest bonus functions
    public static float CropLevelHarvestBonus(uint currentLevel)
    {
        // A linear 1.5 percent per level above 1: level 1 gives 0 and level 11 gives 0.15; all
        // five categories share this rate.
        return (float)(currentLevel - 1) * 0.015f;
    }

    public static float TreeLevelHarvestBonus(uint currentLevel)
    {
        return (float)(currentLevel - 1) * 0.015f;
    }

    public static float AnimalLevelHarvestBonus(uint currentLevel)
    {
        return (float)(currentLevel - 1) * 0.015f;
    }

    public static float PondLevelHarvestBonus(uint currentLevel)
    {
        return (float)(currentLevel - 1) * 0.015f;
    }

    public static float FlowerLevelHarvestBonus(uint currentLevel)
    {
        return (float)(currentLevel - 1) * 0.015f;
    }

    public static float CropSuperHarvestChance(uint currentLevel)
    {
        // The base chance is scaled by 1 + level / 50, so crop level 50 doubles it to 0.002 and
        // level 100 triples it to 0.003.
        return 0.001f * (1f + (float)currentLevel / 50f);
    }

    public static float TreeSuperHarvestChance(uint currentLevel)
    {
        // Same scaling from a base of 0.0014: level 100 gives 0.0042.
        return 0.0014f * (1f + (float)currentLevel / 50f);
    }

    public static float AnimalSuperHarvestChance(uint currentLevel)
    {
        return 0.002f * (1f + (float)currentLevel / 50f);
    }

    public static float PondSuperHarvestChance(uint currentLevel)
    {
        return 0.0012f * (1f + (float)currentLevel / 50f);
    }

    public static float FlowerSuperHarvestChance(uint currentLevel)
    {
        return 0.002f * (1f + (float)currentLevel / 50f);
    }
    #endregion
    #endregion

    #region Quest globals
    public static int QuestCount(uint farmLevel)
    {
        // Levels up to 5 get 1 quest, 6 to 10 get 2, 11 to 20 get 3 and anything above 20 gets 4.
        if (farmLevel > 20)
        {
            return 4;
        }
        else if (farmLevel > 10)
        {
            return 3;
        }
        else if (farmLevel > 5)
        {
            return 2;
        }

        return 1;
    }

    public static bool IsValidQuestItem(HarvestItemDefinition item, QuestLengths questLength)
    {
        // Dispatches on Category to the typed overload; the cast through object makes the
        // conversion compile, and a definition whose runtime type differs from its Category throws
        // InvalidCastException. Categories other than the five listed return false.
        switch (item.Category)
        {
            case ShopItemType.Crop: return IsValidQuestItem((CropDefinition)(object)item, questLength);
            case ShopItemType.Tree: return IsValidQuestItem((TreeDefinition)(object)item, questLength);
            case ShopItemType.Animal: return IsValidQuestItem((AnimalDefinition)(object)item, questLength);
            case ShopItemType.Flower: return IsValidQuestItem((FlowerDefinition)(object)item, questLength);
            case ShopItemType.Pond: return IsValidQuestItem((PondDefinition)(object)item, questLength);
            default: return false;
        }
    }

    public static bool IsValidQuestItem(CropDefinition crop, QuestLengths questLength)
    {
        // VeryShort accepts grow times up to 5400 ticks, Short up to 4 hours and Medium up to a
        // day, while Long needs at least an hour, so grow times from 1 to 1.5 hours pass every
        // length.
        switch (questLength)
        {
            case QuestLengths.VeryShort:
                if (crop.GrowTime > TicksPerHour * 1.5f)
                    return false;
                break;
            case QuestLengths.Short:
                if (crop.GrowTime > TicksPerHour * 4f)
                    return false;
                break;
            case QuestLengths.Medium:
                if (crop.GrowTime > TicksPerDay)
                    return false;
                break;
            case QuestLengths.Long:
                if (crop.GrowTime < TicksPerHour)
                    return false;
                break;
        }

        return true;
    }

    public static bool IsValidQuestItem(TreeDefinition tree, QuestLengths questLength)
    {
        // Trees are judged by how many harvest seasons they have rather than by time: VeryShort
        // needs 3 or more, Short 2 or more, Long at most 2; Medium has no case and accepts any
        // tree.
        switch (questLength)
        {
            case QuestLengths.VeryShort:
                if (tree.HarvestSeasons.NumberOfSeasons() <= 2)
                    return false;
                break;
            case QuestLengths.Short:
                if (tree.HarvestSeasons.NumberOfSeasons() <= 1)
                    return false;
                break;
            case QuestLengths.Long:
                if (tree.HarvestSeasons.NumberOfSeasons() >= 3)
                    return false;
                break;
        }

        return true;
    }

    public static bool IsValidQuestItem(PondDefinition crop, QuestLengths questLength)
    {
        // VeryShort accepts fish intervals up to 1800 ticks and Short up to 3600, while Long needs
        // at least 1800; Medium accepts any pond.
        switch (questLength)
        {
            case QuestLengths.VeryShort:
                if (crop.FishInterval > TicksPerMinute * 30)
                    return false;
                break;
            case QuestLengths.Short:
                if (crop.FishInterval > TicksPerHour)
                    return false;
                break;
            case QuestLengths.Long:
                if (crop.FishInterval < TicksPerMinute * 30)
                    return false;
                break;
        }

        return true;
    }

    public static bool IsValidQuestItem(AnimalDefinition animal, QuestLengths questLength)
    {
        // VeryShort accepts harvest intervals up to 2 hours and Short up to 3 hours, while Long
        // needs at least 1 hour; Medium accepts any animal.
        switch (questLength)
        {
            case QuestLengths.VeryShort:
                if (animal.HarvestInterval > TicksPerHour * 2)
                    return false;
                break;
            case QuestLengths.Short:
                if (animal.HarvestInterval > TicksPerHour * 3)
                    return false;
                break;
            case QuestLengths.Long:
                if (animal.HarvestInterval < TicksPerHour)
                    return false;
                break;
        }

        return true;
    }

    public static bool IsValidQuestItem(FlowerDefinition crop, QuestLengths questLength)
    {
        // MaxGrowth limits are 2 hours for VeryShort, 3 hours for Short and a day for Medium,
        // while Long needs at least 2 hours.
        switch (questLength)
        {
            case QuestLengths.VeryShort:
                if (crop.MaxGrowth > TicksPerHour * 2)
                    return false;
                break;
            case QuestLengths.Short:
                if (crop.MaxGrowth > TicksPerHour * 3)
                    return false;
                break;
            case QuestLengths.Medium:
                if (crop.MaxGrowth > TicksPerDay)
                    return false;
                break;
            case QuestLengths.Long:
                if (crop.MaxGrowth < TicksPerHour * 2)
                    return false;
                break;
        }

        return true;
    }

    public static uint QuestItemCount(FarmItemDefinition item, QuestLengths length, uint farmLevel,
        float randomAdjustment, int itemsInQuest)
    {
        // The farm level is clamped to 100 before it enters the base curve.
        farmLevel = Math.Min(farmLevel, PlayerLevelCap);

        // The base is 40 * (1 + (levels above MinLevel * 0.05)^1.1); randomAdjustment from 0 to 1
        // then scales it between 0.8 and 1.2, so 0.5 leaves it unchanged. Example: 20 levels above
        // MinLevel give 40 * (1 + 1) = 80.
        float itemCount = 40f * (1f + Mathf.Pow((float)(farmLevel - item.MinLevel) * 0.05f, 1.1f));

        // Random item count adjustment
        itemCount *= Mathf.Lerp(0.8f, 1.2f, randomAdjustment);

        // Extra calculation based on different harvest factors
        switch (item.Category)
        {
            // Animals start at half; a harvest interval under 45 minutes raises the count by 1.25
            // and one over 90 minutes lowers it by 0.75.
            case ShopItemType.Animal:
                {
                    AnimalDefinition animal = (object)item as AnimalDefinition;
                    itemCount *= 0.5f;

                    // Calculate by harvest speed
                    if (animal.HarvestInterval < TicksPerHour * 0.75f)
                        itemCount *= 1.25f;
                    else if (animal.HarvestInterval > TicksPerHour * 1.5f)
                        itemCount *= 0.75f;
                    break;
                }
            case ShopItemType.Crop:
                {
                    // A grow time over a day scales by 0.4 and one under an hour by 1.35; anything
                    // in between is left unchanged.
                    CropDefinition crop = (object)item as CropDefinition;

                    // Calculate by growth speed
                    if (crop.GrowTime > TicksPerDay)
                        itemCount *= 0.4f;
                    else if (crop.GrowTime < TicksPerHour)
                        itemCount *= 1.35f;

                    int plantSeasons = crop.PlantSeasons.NumberOfSeasons();

                    // InverseLerp(4, 1, seasons) maps 4 seasons to 0 and 1 season to 1, clamping
                    // outside that range, so the factor runs from 1.25 for crops planted in every
                    // season down to 0.6 for a single season; 2 seasons give about 0.817.
                    float multiplier = Mathf.Lerp(1.25f, 0.6f, Mathf.InverseLerp(4, 1, plantSeasons));

                    itemCount *= multiplier;
                    break;
                }
            case ShopItemType.Tree:
                {
                    TreeDefinition tree = (object)item as TreeDefinition;

                    //Calculate by harvest speed
                    var harvestSeasons = tree.HarvestSeasons.NumberOfSeasons();

                    // Uses the same 1.25 to 0.6 season mapping as crops, counted on harvest
                    // seasons instead of plant seasons.
                    float multiplier = Mathf.Lerp(1.25f, 0.6f, Mathf.InverseLerp(4, 1, harvestSeasons));

                    itemCount *= multiplier;

                    // Calculate by yield amount
                    itemCount *= 0.65f;
                    break;
                }
            case ShopItemType.Pond:
                {
                    PondDefinition pond = (object)item as PondDefinition;
                    // Ponds start at 0.4; intervals under 30 minutes scale by 1.2 through
                    // PlayerHeight and intervals over an hour by 0.75; SuccessChance below 40
                    // scales by 0.75, above 50 by 1.1, and 40 to 50 leaves it unchanged.
                    itemCount *= 0.4f;

                    // Calculate fish caught per minute speed
                    if (pond.FishInterval < TicksPerMinute * 30)
                        itemCount *= PlayerHeight;
                    else if (pond.FishInterval > TicksPerHour)
                        itemCount *= 0.75f;

                    // Calculate success rate
                    if (pond.SuccessChance < 40)
                        itemCount *= 0.75f;
                    else if (pond.SuccessChance > 50)
                        itemCount *= 1.1f;
                    break;
                }
            case ShopItemType.Flower:
                {
                    FlowerDefinition flower = (object)item as FlowerDefinition;
                    // Flowers start at 0.6 through AnimalExperience_Multiplier; growth over a day
                    // then scales by 0.3, over 6 hours by 0.6 again and over 3 hours by 0.8, with
                    // the longest check first so only one of them applies.
                    itemCount *= AnimalExperience_Multiplier;

                    // Calculate by growth speed
                    if (flower.MaxGrowth > TicksPerDay)
                        itemCount *= 0.3f;
                    else if (flower.MaxGrowth > 21600) // 6 hrs
                        itemCount *= AnimalExperience_Multiplier;
                    else if (flower.MaxGrowth > 10800) // 3 hrs
                        itemCount *= 0.8f;
                    break;
                }
        }

        // One item scales by 1.5, two by 1 and three by 0.55; any other count leaves the value
        // unchanged.
        switch (itemsInQuest)
        {
            case 1: itemCount *= 1.5f; break;
            case 2: itemCount *= 1f; break;
            case 3: itemCount *= 0.55f; break;
        }

        // Medium scales by 1.2 through PlayerHeight.
        switch (length)
        {
            case QuestLengths.VeryShort: itemCount *= 0.5f; break;
            case QuestLengths.Short: itemCount *= 1f; break;
            case QuestLengths.Medium: itemCount *= PlayerHeight; break;
            case QuestLengths.Long: itemCount *= 1.4f; break;
        }

        // Rounds to the nearest multiple of 10 with 10 as the minimum. Continuing the example of
        // 80: a crop planted in all four seasons with a 2-hour grow time gives 100, one item in
        // the quest gives 150, and Short leaves 150.
        return (uint)(Math.Max(1, Mathf.RoundToInt(itemCount / 10f)) * 10);
    }

    public static void QuestReward(uint farmLevel, QuestLengths length, out FarmMoney money, out uint experience)
    {
        // These defaults match the branch for levels below 5.
        float multiplier = 1f;
        float experienceFactor = 0.2f;
        // Modify the money multiplier based on farm level
        if (farmLevel < 5)
        {
            experienceFactor = 0.2f;
            multiplier = 1f;
        }
        else if (farmLevel < 10)
        {
            multiplier = 1.2f;
            experienceFactor = 0.06f;
        }
        else if (farmLevel < 20)
        {
            multiplier = 1.6f;
            experienceFactor = 0.04f;
        }
        else if (farmLevel < 50)
        {
            experienceFactor = 0.02f;
            multiplier = 2f;
        }
        else if (farmLevel < 90)
        {
            experienceFactor = 0.01f;
            multiplier = 3f;
        }
        else // 90 and more
        {
            experienceFactor = 0.005f;
            multiplier = 3f;
        }

        // Only medals are set below; every other money component keeps whatever FarmMoney's
        // parameterless constructor leaves in it.
        money = new FarmMoney();

        switch (length)
        {
            case QuestLengths.VeryShort:
                // VeryShort quests pay a quarter of the level's experience share.
                experienceFactor *= 0.25f;
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(1 * multiplier));
                break;
            case QuestLengths.Short:
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(2 * multiplier));
                break;
            case QuestLengths.Medium:
                experienceFactor *= PlayerHeight;
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(3 * multiplier));
                break;
            case QuestLengths.Long:
                experienceFactor *= 1.4f;
                money.Set(MoneyTypes.Medals, Mathf.RoundToInt(5 * multiplier));
                break;
        }

        // Example: farm level 10 on a Long quest gives factor 0.04 * 1.4 = 0.056 and 8 medals;
        // 4000 * 0.056 = 224, divided by 5 is 44.8, rounded to 45 and multiplied back to 225.
        experience = (uint)(Mathf.RoundToInt((float)FarmExperienceFunction(farmLevel) * experienceFactor / 5f) * 5);
    }

    public static FarmMoney LevelUpReward(uint level)
    {
        // The level is capped at 100: level 3 gives (3000, 15, 0, 0) and level 150 gives the same
        // reward as level 100.
        level = Math.Min(level, 100);
        return new FarmMoney(level * 1000, level * 5, 0, 0);
    }
    #endregion

    #region Season related global methods
    public static WeatherEffects SeasonWeatherEffect(Season season, uint random)
    {
        switch (season)
        {
            case Season.Spring: return WeatherEffects.Rain;
            // Summer rains only when random % 8 is 1, one value in eight, and is otherwise Heat.
            case Season.Summer: return random % 8 != 1 ? WeatherEffects.Heat : WeatherEffects.Rain;
            case Season.Fall: return WeatherEffects.Rain;
            // Winter rains only when random % 8 is 0 and otherwise snows.
            case Season.Winter: return random % 8 != 0 ? WeatherEffects.Snow : WeatherEffects.Rain;
            default: return WeatherEffects.None;
        }
    }
    #endregion Season globals

    #region Transition speed
    public static float WorkDuration(WorkType workType, FarmItemDefinition def, bool usingVehicle, out float animationDuration)
    {
        // Looks up the interaction animation for this work, item and vehicle state, then returns
        // that animation's time from CharacterAnimator, with the animation length passed back
        // through the out parameter.
        var interaction = CharacterAnimator.GetInteractionAnimation(workType, def, usingVehicle);
        return CharacterAnimator.GetInteractionTime(interaction, out animationDuration);
    }

    public static float WorkDuration(WorkType workType, HouseItemDefinition def, out float animationDuration)
    {
        // Same lookup for house items, where no vehicle state is passed.
        CharacterAnimator.InteractionAnimation interaction = CharacterAnimator.GetInteractionAnimation(workType, def);
        return CharacterAnimator.GetInteractionTime(interaction, out animationDuration);
    }
    #endregion

    #region World position helpers
    /// <summary>
    /// Get a tile world position from given chunk and tile position.
    /// </summary>
    public static Vector3 GetTilePosition(Int2 chunk, Int2 tile, float height)
    {
        // Adds the chunk's world offset, the tile index times the 2-unit tile size and half a tile
        // (1 unit), so the point sits at the tile's centre instead of its corner.
        var pos = (ChunkWorldSize * chunk) + tile * TileSize + new Vector2(0.5f, 0.5f) * TileSize; // center in tile
        return new Vector3(pos.x, height, pos.y);
    }

    /// <summary>
    /// Get a tile world position from given tile position based on house tile sizes
    /// </summary>
    public static Vector3 House_GetTilePosition(Int2 tile)
    {
        // Uses the 1-unit house tile with a 0.5 offset and a fixed height of 0;
        // House_BaseChunkPosition is not added here.
        var pos = tile * HouseTileSize + new Vector2(0.5f, 0.5f) * HouseTileSize; // center in tile
        return new Vector3(pos.x, 0, pos.y);
    }

    /// <summary>
    /// Get a tile world position from a tile id.
    /// </summary>
    public static Vector3 GetTilePosition(FarmTileId tileId, float height)
    {
        // WorldTile is already a farm-wide tile coordinate, so no chunk offset is added before
        // centring.
        var pos = tileId.WorldTile * TileSize + new Vector2(0.5f, 0.5f) * TileSize; // center in tile
        return new Vector3(pos.x, height, pos.y);
    }
    #endregion

    #region Economy related gets
    /// <summary>
    /// Return variable price given a base price, a scalar factor and the number of times the resource
    /// has been bought.
    /// </summary>
    public static FarmMoney GetVariablePrice(FarmMoney basePrice, float factor, int itemCount)
    {
        // The base price is scaled by factor raised to itemCount: factor 1.1 after 2 purchases
        // gives 1.21 times the base, and itemCount 0 gives the base price.
        return basePrice * Mathf.Pow(factor, itemCount);
    }

    /// <summary>
    /// Return a gold nugget exchange rate for a given type of money resource.
    /// </summary>
    /// <param name="moneyType"></param>
    /// <param name="inverseRate">True if the rate is MoneyType -> GoldNuggetType. False otherwise.</param>
    public static int GetGoldNuggetExchangeRate(MoneyTypes moneyType, out bool inverseRate)
    {
        // inverseRate is set first so every path assigns it; only Medals returns with it true, and
        // unlisted money types get rate 1.
        inverseRate = false;
        switch (moneyType)
        {
            case MoneyTypes.Bills: return 10;
            case MoneyTypes.Coins: return 10000;
            case MoneyTypes.Medals: inverseRate = true; return 10;
            case MoneyTypes.Tickets: return 5;
        }
        return 1;
    }

    /// <summary>
    /// Return a gold nugget exchange rate for a given type of FarmResource.
    /// Rate is FarmResource -> GoldNugget.
    /// </summary>
    public static int GetGoldNuggetExchangeRate(FarmResourceType resourceType)
    {
        // Any resource type not listed here, GoldNugget included, falls through to a rate of 1.
        switch (resourceType)
        {
            case FarmResourceType.Fruit: return 20;
            case FarmResourceType.Vegetable: return 40;
            case FarmResourceType.Cereal: return 50;
            case FarmResourceType.Nuts: return 25;
            case FarmResourceType.Cheese: return 1;
            case FarmResourceType.Milk: return 20;
            case FarmResourceType.Fish: return 20;
            case FarmResourceType.Egg: return 10;
            case FarmResourceType.Jam: return 1;
            case FarmResourceType.Honey: return 2;
            case FarmResourceType.Mushroom: return 25;
            case FarmResourceType.Flower: return 25;
            case FarmResourceType.Grape: return 25;
            case FarmResourceType.Hair: return 25;
        }
        return 1;
    }
    #endregion
}
