/*
 * Abstract MonoBehaviour base that ties a character's Animator to its animation helpers and picks
 * an interaction animation for each kind of work. Assigning the Animator property caches the
 * override controller and its clip list, turns off LookAtIK, finds the IK and animation event
 * components, attaches a props object to the right hand and randomizes the cycle offset. Animator
 * parameter hashes are static and computed once by InitHashes, which Start, InitCycleOffset and
 * ResetCycleOffset call before they use a hash. SetCurrentGesture swaps emote clips through the
 * cached override list. The static GetInteractionAnimation overloads map a worker's task to an
 * InteractionAnimation, and GetInteractionTime gives fixed timings for each one.
 */
using Config;
using Lorrevia.Utils;
using RootMotion.FinalIK;
using UnityEngine;
public abstract class CharacterAnimator : MonoBehaviour
{
    /// <summary>
    /// Values come in groups: farm actions from 0 to 9, vehicle actions at 100 and 101, recipes
    /// from 200 to 202. GetInteractionTime switches on these names, so a new member with no case
    /// there falls to the default of 1 for both values.
    /// </summary>
    public enum InteractionAnimation
    {
        Plow = 0,
        Plant = 1,
        Build = 2,
        Water = 3,
        FeedAnimal = 4,
        RefillGas = 5,
        HarvestCrop = 6,
        HarvestTree = 7,
        HarvestFish = 8,
        BuySellResources = 9,
        VehicleInteract = 100,
        VehicleWater = 101,
        Recipe_Cook = 200,
        Recipe_Song = 201,
        Recipe_Paint = 202
    }

    /// <summary>
    /// Every hash is -1 until InitHashes runs, and a -1 read before then is passed to the Animator
    /// as the parameter id.
    /// </summary>
    public static int SPEED_HASH = -1;
    public static int TURN_HASH = -1;
    public static int STATE_HASH = -1;
    public static int JUMP_HASH = -1;
    public static int INTERACTION_HASH = -1;
    public static int VEHICLE_HASH = -1;
    public static int GESTURE_HASH = -1;
    public static int LOOKAT_HASH = -1;
    public static int BREATHING_HASH = -1;
    public static int CYCLEOFFSET_HASH = -1;
    public static int TRIGGER_HASH = -1;
    /// <summary>
    /// Name of the bone that receives the props prefab; the setter below spells out the same text
    /// rather than using this constant, so a rename must change both.
    /// </summary>
    private const string RightHandBone = "ArmRight_hand";
    
    /// <summary>
    /// Assign through this property rather than the field, because the caches used by
    /// SetCurrentGesture and the IK code are filled only here. Setting null changes only the field
    /// and leaves the earlier caches and props in place.
    /// </summary>
    public Animator Animator
    {
        get
        {
            return this.animator;
        }
        set
        {
            this.animator = value;
            if (this.animator != null)
            {
                // The controller must be an AnimatorOverrideController, or this cast throws
                // InvalidCastException.
                this.overrideAnimator = (AnimatorOverrideController)this.animator.runtimeAnimatorController;
                // The list is created once, sized from the first controller's override count, and
                // reused on later assignments; GetOverrides then fills it with the current
                // controller's clip pairs.
                if (this.clipOverrides == null)
                {
                    this.clipOverrides = new AnimationClipOverrides(this.overrideAnimator.overridesCount);
                }
                this.overrideAnimator.GetOverrides(this.clipOverrides);
                this.lookAtScript = this.animator.GetComponent<LookAtIK>();
                if (this.lookAtScript != null)
                {
                    // LookAtIK starts disabled after each assignment and stays off until other
                    // code enables it.
                    this.lookAtScript.enabled = false;
                }
                this.grounderScript = this.animator.GetComponent<GrounderFBBIK>();
                this.ikScript = this.animator.GetComponent<FullBodyBipedIK>();
                // If the bone is not found, props is left as it was, which is null on the first
                // assignment.
                GameObject handBone = SceneUtils.GetChild(this.animator.gameObject, "ArmRight_hand", true, false);
                if (handBone != null)
                {
                    // Each non-null assignment creates a new props instance as a child of the hand
                    // bone, so it follows the hand's animation.
                    GameObject propsPrefab = ShopManager.LoadResourceGameObject("base", "CharacterProps", "Characters/");
                    GameObject propsObject = Object.Instantiate<GameObject>(propsPrefab, handBone.transform);
                    this.props = propsObject.GetComponent<CharacterProps>();
                }
                // Gives this character its own random CycleOffset, so characters that share a
                // controller start their cycles at different phases.
                CharacterAnimator.InitCycleOffset(this.animator);
                this.animEvents = this.animator.GetComponent<CharacterAnimatorEvents>();
            }
        }
    }

    /// <summary>
    /// Needs the Animator to be set first. The cloths are cleared before the quality check, so
    /// enabled cloths drop their pending transform motion even if they are disabled next. At
    /// quality 0 or 1 every Cloth and DynamicBone under the Animator is disabled; at higher quality
    /// they keep their current state and are never turned back on here.
    /// </summary>
    public void InitDynamics()
    {
        this.cloths = this.animator.GetComponentsInChildren<Cloth>();
        this.clearDynamics();
        if (this.cloths != null && this.cloths.Length > 0)
        {
            Cloth[] clothArray = this.cloths;
            for (int i = 0; i < clothArray.Length; i++)
            {
                Cloth cloth = clothArray[i];
                if (GlobalConfig.GraphicsConfig.Quality <= 1)
                {
                    cloth.enabled = false;
                }
            }
        }
        DynamicBone[] dynamicBones = this.animator.GetComponentsInChildren<DynamicBone>();
        if (dynamicBones != null && dynamicBones.Length > 0)
        {
            DynamicBone[] dynamicBoneArray = dynamicBones;
            for (int j = 0; j < dynamicBoneArray.Length; j++)
            {
                DynamicBone dynamicBone = dynamicBoneArray[j];
                if (GlobalConfig.GraphicsConfig.Quality <= 1)
                {
                    dynamicBone.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// ClearTransformMotion drops pending transform changes from the cloth simulation, so a sudden
    /// jump in position is not played out as cloth motion. Only enabled cloths are cleared, and the
    /// array is the one cached by InitDynamics.
    /// </summary>
    protected void clearDynamics()
    {
        if (this.cloths != null && this.cloths.Length > 0)
        {
            Cloth[] clothArray = this.cloths;
            for (int i = 0; i < clothArray.Length; i++)
            {
                Cloth cloth = clothArray[i];
                if (cloth.enabled)
                {
                    cloth.ClearTransformMotion();
                }
            }
        }
    }

    /// <summary>
    /// The static flag makes repeat calls cost nothing, and it is shared by every character. The
    /// first call also sets the global LODGroup cross-fade duration to 0.2 seconds, which affects
    /// every LODGroup in the game, not just characters.
    /// </summary>
    public static void InitHashes()
    {
        if (!CharacterAnimator.hashesInitialized)
        {
            CharacterAnimator.SPEED_HASH = Animator.StringToHash("Speed");
            CharacterAnimator.TURN_HASH = Animator.StringToHash("Turn");
            CharacterAnimator.JUMP_HASH = Animator.StringToHash("Jump");
            CharacterAnimator.STATE_HASH = Animator.StringToHash("State");
            CharacterAnimator.VEHICLE_HASH = Animator.StringToHash("Vehicle");
            CharacterAnimator.GESTURE_HASH = Animator.StringToHash("Gesture");
            CharacterAnimator.INTERACTION_HASH = Animator.StringToHash("Interaction");
            CharacterAnimator.CYCLEOFFSET_HASH = Animator.StringToHash("CycleOffset");
            CharacterAnimator.LOOKAT_HASH = Animator.StringToHash("LookAt");
            CharacterAnimator.BREATHING_HASH = Animator.StringToHash("Breathing");
            CharacterAnimator.TRIGGER_HASH = Animator.StringToHash("Trigger");
            CharacterAnimator.hashesInitialized = true;
            LODGroup.crossFadeAnimationDuration = 0.2f;
        }
    }

    /// <summary>
    /// Returns -1 for a null Animator; otherwise the returned offset lies between 0 and 5, since
    /// Random.value lies between 0 and 1. For example, a random value of 0.3 gives an offset of
    /// 1.5.
    /// </summary>
    public static float InitCycleOffset(Animator anim)
    {
        if (anim == null)
        {
            return -1f;
        }
        CharacterAnimator.InitHashes();
        float cycleOffset = UnityEngine.Random.value * 5f;
        anim.SetFloat(CharacterAnimator.CYCLEOFFSET_HASH, cycleOffset);
        return cycleOffset;
    }

    /// <summary>
    /// Setting the offset to 0 puts this character back in phase with any other character whose
    /// offset is also 0.
    /// </summary>
    public void ResetCycleOffset()
    {
        if (this.animator != null)
        {
            CharacterAnimator.InitHashes();
            this.animator.SetFloat(CharacterAnimator.CYCLEOFFSET_HASH, 0f);
        }
    }

    public CharacterVehicle Vehicle
    {
        get
        {
            return this.vehicle;
        }
        set
        {
            this.vehicle = value;
        }
    }

    /// <summary>
    /// The controller comes from this same GameObject and is null if no component there implements
    /// ICharacterController.
    /// </summary>
    protected virtual void Start()
    {
        this.controller = base.GetComponent<ICharacterController>();
        CharacterAnimator.InitHashes();
    }

    /// <summary>
    /// Does nothing for a null emote or when no Animator has been assigned, since overrideAnimator
    /// is set only by the Animator property.
    /// </summary>
    public void SetCurrentGesture(ResourceEmoteDefinition res, BodyTypes bodyType)
    {
        if (res == null)
        {
            return;
        }
        if (this.overrideAnimator != null)
        {
            // Rebind resets the Animator to its default state; it is skipped whenever a
            // BaseStageScript instance exists.
            if (!BaseStageScript.HasInstance)
            {
                this.animator.Rebind();
            }
            this.currentGesture = res;
            this.lastGestureChangeTime = Time.time;
            // The body type's integer value indexes each FaceClip array, so every phase with a
            // body clip needs a face clip at that index. For example, a body type with value 1
            // reads FaceClip[1].
            int index = (int)bodyType;
            // A phase whose BodyClip is null is left untouched, so that phase keeps the clips of
            // the gesture set before it.
            if (res.StartAnim.BodyClip != null)
            {
                this.clipOverrides["BodyEmoteStart"] = res.StartAnim.BodyClip;
                this.clipOverrides["FaceEmoteStart"] = res.StartAnim.FaceClip[index];
            }
            if (res.MiddleAnim.BodyClip != null)
            {
                this.clipOverrides["BodyEmoteMiddle"] = res.MiddleAnim.BodyClip;
                this.clipOverrides["FaceEmoteMiddle"] = res.MiddleAnim.FaceClip[index];
            }
            if (res.EndAnim.BodyClip != null)
            {
                this.clipOverrides["BodyEmoteEnd"] = res.EndAnim.BodyClip;
                this.clipOverrides["FaceEmoteEnd"] = res.EndAnim.FaceClip[index];
            }
            // Edits to the list have no effect until ApplyOverrides writes them back to the
            // controller.
            this.overrideAnimator.ApplyOverrides(this.clipOverrides);
        }
    }

    /// <summary>
    /// Returns one fixed value and writes a fixed animationDuration for each animation. In every
    /// listed case the returned value is no larger than the duration; for example, Plow returns
    /// 0.7333 with a duration of 1.1667. Unlisted values return 1 with a duration of 1.
    /// </summary>
    public static float GetInteractionTime(CharacterAnimator.InteractionAnimation anim, out float animationDuration)
    {
        float result = 1f;
        switch (anim)
        {
            case CharacterAnimator.InteractionAnimation.Plow:
                animationDuration = 1.1666666f;
                result = 0.73333335f;
                break;
            case CharacterAnimator.InteractionAnimation.Plant:
                animationDuration = 1.1666666f;
                result = 0.6333333f;
                break;
            case CharacterAnimator.InteractionAnimation.Build:
                animationDuration = 1.1666666f;
                result = 0.6333333f;
                break;
            case CharacterAnimator.InteractionAnimation.Water:
                animationDuration = 1.1666666f;
                result = 1f;
                break;
            case CharacterAnimator.InteractionAnimation.FeedAnimal:
                animationDuration = 1.6666666f;
                result = 0.73333335f;
                break;
            case CharacterAnimator.InteractionAnimation.RefillGas:
                animationDuration = 1.8333334f;
                result = 1.5f;
                break;
            case CharacterAnimator.InteractionAnimation.HarvestCrop:
                animationDuration = 1.6666666f;
                result = 1f;
                break;
            case CharacterAnimator.InteractionAnimation.HarvestTree:
                animationDuration = 1.6666666f;
                result = 0.5f;
                break;
            case CharacterAnimator.InteractionAnimation.HarvestFish:
                animationDuration = 2.3333333f;
                result = 1.6666666f;
                break;
            case CharacterAnimator.InteractionAnimation.BuySellResources:
                animationDuration = 1.8333334f;
                result = 1.5f;
                break;
            case CharacterAnimator.InteractionAnimation.VehicleInteract:
                animationDuration = 1.3333334f;
                result = 0.8666667f;
                break;
            case CharacterAnimator.InteractionAnimation.VehicleWater:
                animationDuration = 1.3333334f;
                result = 0.8666667f;
                break;
            case CharacterAnimator.InteractionAnimation.Recipe_Cook:
                animationDuration = 1.8333334f;
                result = 1.3333334f;
                break;
            case CharacterAnimator.InteractionAnimation.Recipe_Song:
                animationDuration = 6f;
                result = 1.6f;
                break;
            case CharacterAnimator.InteractionAnimation.Recipe_Paint:
                animationDuration = 2.5333333f;
                result = 2.2f;
                break;
            default:
                animationDuration = 1f;
                result = 1f;
                break;
        }
        return result;
    }

    /// <summary>
    /// Farm work picks farm item timing and can use the vehicle variants; any other work site uses
    /// the house overload, which never returns vehicle animations. Both paths fall back to the
    /// first work tile's contents when no definition is set, so the tile array must hold at least
    /// one element.
    /// </summary>
    public static CharacterAnimator.InteractionAnimation GetInteractionAnimation(PlayerScript player)
    {
        if (player.WorkState.WorkSite == PlayerScript.WorkStateInfo.WorkSites.Farm)
        {
            FarmItemDefinition farmItemDefinition = player.WorkState.WorkItemDefinition;
            if (farmItemDefinition == null && !player.WorkState.WorkTiles[0].IsEmpty)
            {
                farmItemDefinition = (FarmItemDefinition)player.WorkState.WorkTiles[0].Contents.ShopItemDefinition;
            }
            return CharacterAnimator.GetInteractionAnimation(player.WorkState.WorkType, farmItemDefinition, player.UsingVehicle);
        }
        else
        {
            HouseItemDefinition houseItemDefinition = player.WorkState.WorkHouseItemDefinition;
            if (houseItemDefinition == null && !player.WorkState.HouseTiles[0].IsEmptyAny)
            {
                houseItemDefinition = player.WorkState.HouseTiles[0].ContentsAny.Definition;
            }
            return CharacterAnimator.GetInteractionAnimation(player.WorkState.WorkType, houseItemDefinition);
        }
    }

    /// <summary>
    /// Farmhands never get vehicle animations. An empty tile passes a null definition, which the
    /// overload below treats as the Count category.
    /// </summary>
    public static CharacterAnimator.InteractionAnimation GetInteractionAnimation(FarmhandScript farmhand)
    {
        FarmItemDefinition farmItemDefinition = null;
        if (!farmhand.WorkTile.IsEmpty)
        {
            farmItemDefinition = (FarmItemDefinition)farmhand.WorkTile.Contents.ShopItemDefinition;
        }
        return CharacterAnimator.GetInteractionAnimation(farmhand.WorkType, farmItemDefinition, false);
    }

    /// <summary>
    /// With a vehicle, the definition is ignored and only Refill gets a distinct animation.
    /// </summary>
    public static CharacterAnimator.InteractionAnimation GetInteractionAnimation(WorkType workType, FarmItemDefinition def, bool useVehicle = false)
    {
        if (useVehicle)
        {
            if (workType == WorkType.Refill)
            {
                return CharacterAnimator.InteractionAnimation.VehicleWater;
            }
            return CharacterAnimator.InteractionAnimation.VehicleInteract;
        }
        else
        {
            // Count is the category used when no definition is given. For example, Harvest with no
            // definition goes to HarvestCrop, Recycle to Plant, Refill to RefillGas, and Place to
            // Plant.
            ShopItemType shopItemType = ShopItemType.Count;
            if (def != null)
            {
                shopItemType = def.Category;
            }
            switch (workType)
            {
                case WorkType.Plow:
                    {
                        return CharacterAnimator.InteractionAnimation.Plow;
                    }
                case WorkType.Harvest:
                    {
                        switch (shopItemType)
                        {
                            case ShopItemType.Building:
                            {
                                // A definition in the Building category must be a
                                // BuildingDefinition, otherwise the next line throws.
                                // PeriodicHarvest maps to HarvestTree, Feeder to FeedAnimal, and
                                // any other interaction to BuySellResources.
                                BuildingDefinition buildingDefinition = def as BuildingDefinition;
                                BuildingDefinition.BuildingInteractions interaction = buildingDefinition.Interaction;
                                if (interaction == BuildingDefinition.BuildingInteractions.PeriodicHarvest)
                                {
                                    return CharacterAnimator.InteractionAnimation.HarvestTree;
                                }
                                else if (interaction != BuildingDefinition.BuildingInteractions.Feeder)
                                {
                                    return CharacterAnimator.InteractionAnimation.BuySellResources;
                                }
                                return CharacterAnimator.InteractionAnimation.FeedAnimal;
                                }
                            case ShopItemType.House:
                                return CharacterAnimator.InteractionAnimation.Build;
                            case ShopItemType.InternalBuilding:
                                return CharacterAnimator.InteractionAnimation.BuySellResources;
                            case ShopItemType.Tree:
                                return CharacterAnimator.InteractionAnimation.HarvestTree;
                            case ShopItemType.Pond:
                                return CharacterAnimator.InteractionAnimation.HarvestFish;
                            default:
                                return CharacterAnimator.InteractionAnimation.HarvestCrop;
                        }
                    }
                // Structures of the listed categories get Build; crops, trees, animals and
                // anything else placed or moved get Plant.
                case WorkType.Place:
                case WorkType.Move:
                case WorkType.MoveFence:
                    {
                            switch (shopItemType)
                            {
                                case ShopItemType.Building:
                                case ShopItemType.House:
                                case ShopItemType.Decoration:
                                case ShopItemType.Fence:
                                case ShopItemType.Road:
                                    return CharacterAnimator.InteractionAnimation.Build;
                                default:
                                return CharacterAnimator.InteractionAnimation.Plant;
                            }
                    }
                // Recycling a crop or an empty tile uses Plant; recycling any other category uses
                // Build.
                case WorkType.Recycle:
                    {
                            switch (shopItemType)
                            {
                                case ShopItemType.Count:
                                case ShopItemType.Crop:
                                    return CharacterAnimator.InteractionAnimation.Plant;
                                default:
                                    return CharacterAnimator.InteractionAnimation.Build;
                            }
                    }
                // Animals are fed and crops or flowers are watered; any other category, including
                // no definition, gets RefillGas.
                case WorkType.Refill:
                    {
                            switch (shopItemType)
                            {
                                case ShopItemType.Animal:
                                    return CharacterAnimator.InteractionAnimation.FeedAnimal;
                                case ShopItemType.Crop:
                                case ShopItemType.Flower:
                                    return CharacterAnimator.InteractionAnimation.Water;
                                default:
                                    return CharacterAnimator.InteractionAnimation.RefillGas;
                            }
                    }
                default:
                    {
                        return CharacterAnimator.InteractionAnimation.Plow;
                    }
            }
        }
    }

    /// <summary>
    /// Only Recipe work with a HouseToolDefinition gets a recipe animation. A tool type outside the
    /// three listed ones falls back to HarvestFish, and any other work type or definition,
    /// including null, returns BuySellResources.
    /// </summary>
    public static CharacterAnimator.InteractionAnimation GetInteractionAnimation(WorkType workType, HouseItemDefinition def)
    {
        if (workType == WorkType.Recipe)
        {
            HouseToolDefinition houseToolDefinition = def as HouseToolDefinition;
            if (houseToolDefinition != null)
            {
                switch (houseToolDefinition.ToolType)
                {
                    case RecipeTypes.Food:
                        return CharacterAnimator.InteractionAnimation.Recipe_Cook;
                    case RecipeTypes.Songs:
                        return CharacterAnimator.InteractionAnimation.Recipe_Song;
                    case RecipeTypes.Paintings:
                        return CharacterAnimator.InteractionAnimation.Recipe_Paint;
                    default:
                        return CharacterAnimator.InteractionAnimation.HarvestFish;
                }
            }
        }
        return CharacterAnimator.InteractionAnimation.BuySellResources;
    }
    
    /// <summary>
    /// Write this through the Animator property; setting the field directly skips the override
    /// list, IK, props and cycle-offset setup.
    /// </summary>
    protected Animator animator;
    protected AnimatorOverrideController overrideAnimator;
    protected Cloth[] cloths;
    /// <summary>
    /// Holds the clip pairs read from the override controller, looked up by clip name when a
    /// gesture is applied.
    /// </summary>
    private AnimationClipOverrides clipOverrides;
    protected CharacterAnimatorEvents animEvents;
    protected CharacterProps props;
    protected CharacterVehicle vehicle;
    protected ICharacterController controller;
    private LookAtIK lookAtScript;
    protected FullBodyBipedIK ikScript;
    protected GrounderFBBIK grounderScript;
    /// <summary>
    /// Static, so the first character to initialize sets up the hashes for all the others.
    /// </summary>
    private static bool hashesInitialized = false;
    /// <summary>
    /// Set by SetCurrentGesture together with lastGestureChangeTime, which records Time.time at
    /// that call.
    /// </summary>
    protected ResourceEmoteDefinition currentGesture;
    protected float lastGestureChangeTime;
    protected GameObject body;
    protected float speed;
    protected float speedVel;
    protected float turn;
    protected float turnVel;

    /// <summary>
    /// Subclasses must implement the per-frame update that Unity calls on this MonoBehaviour.
    /// </summary>
    protected abstract void Update();
}
