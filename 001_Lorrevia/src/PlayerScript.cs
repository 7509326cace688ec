/*
 * Drives a networked player avatar through a small state machine (idle, working, fence jumps,
 * vehicle switches, gestures at decorations and house transitions) and relays its work, fuel,
 * experience and effort changes through events. State changes go through the State property, which
 * also retunes the character controller and raises OnStateChanged. Update advances timed phases by
 * comparing Time.time with animationStartTime, so every method that enters a timed state also
 * resets that clock. Work requests are applied to farm or house data through PerformWork and
 * PerformWorkHouse, and listeners receive the tiles that actually succeeded.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.Energy;
using Logic.Farm.House;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using UnityEngine;

public abstract partial class PlayerScript : MonoBehaviour {
    /// <summary>
    /// Pose that the slot lerp starts from; UpdateSwitchingDecorationGesture blends from it toward
    /// the slot pose or back out again.
    /// </summary>
    private Vector3 gestureLerpStartPosition;
    private Quaternion gestureLerpStartRotation;
    /// <summary>
    /// Pose recorded when a gesture starts; FinishedDecorationGesture snaps the controller back to
    /// this position once a decoration gesture ends.
    /// </summary>
    private Vector3 positionBeforeGesture;
    private Quaternion rotationBeforeGesture;
    public MilkNetworkManager NetworkManager;
    protected PlayerSelection selection;
    protected PlayerPermissions permissions;

    public event Action<ResourceEmoteDefinition> OnCurrentGestureChange;

    protected ResourceEmoteDefinition currentGesture;

    public ResourceEmoteDefinition CurrentGesture {
        get { return currentGesture; }
        // The change event fires before the field is assigned, and only when the value actually
        // differs, so handlers can still read the old gesture from the property.
        protected set {
            if (currentGesture != value && OnCurrentGestureChange != null) {
                OnCurrentGestureChange(value);
            }
            currentGesture = value;
        }
    }

    public event Action<PlayerState> OnStateChanged;
    public event Action<PlayerScript> OnVehicleStateChanged;
    public event Action<PlayerScript> OnStartWork;
    public event Action OnGestureStart;

    protected PlayerState state;

    protected MilkThirdPersonController controller;
    protected PetScript pet;

    /// <summary>
    /// Snapshot of the current work action; only one site's data is meaningful at a time, selected
    /// by WorkSite.
    /// </summary>
    public class WorkStateInfo {
        public enum WorkSites {
            Farm,
            House
        }

        private WorkType workType;
        private WorkSites workSite;
        private FarmItemDefinition workFarmItemDefinition;
        private HouseItemDefinition workHouseItemDefinition;
        private List<FarmTile> workTiles = new List<FarmTile>();
        private List<HouseTile> workHouseTiles = new List<HouseTile>();
        protected float workStartTime;
        protected float workDuration;
        protected float workAnimationDuration;
        protected int workRotation;

        public WorkType WorkType { get { return workType; } }
        public WorkSites WorkSite { get { return workSite; } }
        public FarmItemDefinition WorkItemDefinition { get { return workFarmItemDefinition; } }
        public HouseItemDefinition WorkHouseItemDefinition { get { return workHouseItemDefinition; } }
        public List<FarmTile> WorkTiles { get { return workTiles; } }
        public List<HouseTile> HouseTiles { get { return workHouseTiles; } }
        public float StartTime { get { return workStartTime; } }
        public float Duration { get { return workDuration; } }
        public float AnimationDuration { get { return workAnimationDuration; } }
        public int WorkRotation { get { return this.workRotation; } }

        /// <summary>
        /// Copies the tiles into its own list, so the caller can reuse or clear its list
        /// afterwards; a null list leaves no tiles. The house fields are cleared so stale house
        /// data cannot leak into a farm job.
        /// </summary>
        public void StartFarm(WorkType workType, FarmItemDefinition definition, List<FarmTile> workTiles, float startTime, float workDuration, float animationDuration, int rotation) {
            this.workTiles.Clear();
            if (workTiles != null)
                this.workTiles.AddRange(workTiles);
            this.workType = workType;
            this.workSite = WorkSites.Farm;
            this.workHouseTiles.Clear();
            this.workHouseItemDefinition = null;
            this.workFarmItemDefinition = definition;
            this.workStartTime = startTime;
            this.workDuration = workDuration;
            this.workAnimationDuration = animationDuration;
            this.workRotation = rotation;
        }

        /// <summary>
        /// Mirror of StartFarm for house work: the farm tiles and farm definition are cleared and
        /// the house tiles are copied, with null giving an empty list.
        /// </summary>
        public void StartHouse(WorkType workType, HouseItemDefinition definition, List<HouseTile> workTiles, float startTime, float workDuration, float animationDuration, int rotation) {
            this.workType = workType;
            this.workSite = WorkSites.House;
            this.workHouseItemDefinition = definition;
            this.workHouseTiles.Clear();
            if (workTiles != null)
                this.workHouseTiles.AddRange(workTiles);
            this.workFarmItemDefinition = null;
            this.workTiles.Clear();
            this.workStartTime = startTime;
            this.workDuration = workDuration;
            this.workAnimationDuration = animationDuration;
            this.workRotation = rotation;
        }
    }

    /// <summary>
    /// One instance is kept and overwritten by StartFarm or StartHouse, never replaced.
    /// </summary>
    protected WorkStateInfo workState = new WorkStateInfo();
    protected bool workPerformed;
    /// <summary>
    /// Current vehicle fuel in units; seeded from spawn info in SetSelection, lowered one unit per
    /// worked tile by PayFuel and capped at MaxFuel by FillFuel.
    /// </summary>
    private uint fuel;
    private bool usingVehicle;

    protected float animationStartTime;

    /// <summary>
    /// Side of the fence being jumped; Update uses it every frame for the jump velocity, and
    /// EndJumpFence uses it for the exit speed.
    /// </summary>
    private Border jumpFenceDirection;

    private float gestureLerp;

    /// <summary>
    /// Decoration the player is gesturing at, or null for a plain emote; it stays set through the
    /// end phase and is cleared only when the gesture finishes.
    /// </summary>
    private IGestureLocation decorationBeingGestured;

    private GestureIndex gestureIndex;

    /// <summary>
    /// Index of the occupied slot on a slotted decoration, or -1 when there is none or the exit
    /// phase has begun.
    /// </summary>
    private int decorationGestureSlot;

    public enum PlayerState {
        Idle,
        Working,
        JumpingFence,
        SwitchingVehicle,
        GestureStart,
        Gesture,
        GestureEnd,
        HouseTransition,
        WorkGestureStart,
        WorkGesture,
        WorkGestureEnd,
    }

    public event Action<Experience> OnPlayerExperienceChange;

    public event Action<uint> OnPlayerEffortChange;

    public event Action<Experience> OnLevelUp;

    public event Action<Vector3, Vector3> OnTeleport;

    public abstract bool IsRemote {
        get;
    }

    /// <summary>
    /// Retunes the controller before listeners run, so they see the speeds that match the current
    /// state.
    /// </summary>
    protected void InvokeStartWork() {
        this.updateCharacterControllerParameters();
        if (OnStartWork != null) {
            OnStartWork(this);
        }
    }

    public bool IsFarmOwner {
        get {
            return this.selection.IsFarmOwner;
        }
    }

    /**
     * Is the player currently boosting farm experience?
     */
    public uint FarmExperienceBoost {
        get {
            // Doubles farm experience only while the owner still has unspent effort; in every
            // other case the factor is 1.
            return (uint)(this.selection.IsFarmOwner && this.selection.PlayerEffort.Value > 0 ? 2 : 1);
        }
    }

    public byte PlayerSlot {
        get {
            return this.selection.Slot;
        }
    }

    public PlayerSelection PlayerSelection {
        get {
            return this.selection;
        }
    }

    public Logic.Mode.PlayerAvatar Avatar {
        get {
            return this.selection.Avatar;
        }
    }

    public PlayerPermissions Permissions {
        get { return this.permissions; }
    }

    public bool AllowSetPosition {
        get {
            // A player seated in a slot is positioned by the slot itself, so outside position
            // updates are refused only during the middle phase of a slotted gesture.
            if (state == PlayerState.Gesture && IsCurrentGestureSlotted)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Fuel and permissions are copied from the selection, and any gesture or house stay recorded
    /// in spawn info is resumed. A decoration gesture resumes only if the decoration is still found
    /// on the farm.
    /// </summary>
    public void SetSelection(PlayerSelection selection) {
        this.selection = selection;
        this.fuel = selection.SpawnInfo.Fuel;
        this.permissions = selection.Permissions;
        if (selection.SpawnInfo.HasGestureIndex) {
            StartGesture(selection.SpawnInfo.GestureIndex);
        } else if (selection.SpawnInfo.HasDecorationGesture) {
            var gestureHost = StageScript.Instance.FarmData.GetGestureLocation(selection.SpawnInfo.DecorationGestureId);
            if (gestureHost != null) {
                StartLocationGesture(gestureHost, selection.SpawnInfo.DecorationGestureSlot);
            }
        }
        if (selection.SpawnInfo.IsInHouse) {
            var house = StageScript.Instance.FarmData.GetBuilding(selection.SpawnInfo.HouseId) as HouseBuilding;
            if (house != null) {
                // Enters the house directly without the timed transition, so a spawning player
                // appears inside right away.
                _EnterHouse(house);
            }
        }
    }

    public void SetPermissions(PlayerPermissions permissions) {
        this.permissions = permissions;
    }

    public PlayerState State {
        get {
            return this.state;
        }
        protected set {
            // Nothing happens when the value is unchanged, so controller parameters are refreshed
            // and OnStateChanged fires only on real transitions.
            var different = state != value;
            if (different) {
                this.state = value;
                this.updateCharacterControllerParameters();
                if (OnStateChanged != null) {
                    OnStateChanged(this.state);
                }
            }
        }
    }

    public MilkThirdPersonController Controller {
        get {
            return this.controller;
        }
    }

    public PetScript Pet {
        get {
            return this.pet;
        }
    }

    public void SetPet(PetScript pet) {
        this.pet = pet;
    }

    public WorkStateInfo WorkState {
        get {
            return this.workState;
        }
    }

    public bool WorkPerformed {
        get {
            return this.workPerformed;
        }
    }

    public delegate void PerformWorkHandler(PlayerScript player, WorkType workType, FarmItemDefinition item, List<FarmTile> tiles, bool usingVehicle, int rotation);
    public event PerformWorkHandler OnPerformWork;

    public delegate void PerformWorkHouseHandler(PlayerScript player, WorkType workType, HouseItemDefinition item, List<HouseTile> tiles, int rotation);
    public event PerformWorkHouseHandler OnPerformWorkHouse;

    public uint Fuel {
        get {
            return fuel;
        }
    }

    /**
     * Gets the max fuel you can currently hold. Let's you refuel.
     */
    public uint MaxFuel {
        get { return GameGlobals.VehicleFuelCapacity(Experience.Level); }
    }

    /**
     * Current amount of fuel between [0.0, 1.0].
     * 0 means run out of fuel, 1 means a full tank.
     */
    public float FuelProgress {
        get {
            return ((float)fuel) / ((float)(MaxFuel));
        }
    }

    /**
     * Your Personal Experience you earn by doing work.
     * Experience levels you up and unlocks more things.
     */
    public Experience Experience {
        get {
            return this.PlayerSelection.PlayerExperience;
        }
    }

    /**
     * Effort you can earn to boost your farm's experience gain.
     */
    public Effort Effort {
        get {
            return this.PlayerSelection.PlayerEffort;
        }
    }

    /// <summary>
    /// Deducts only when the whole amount is available; otherwise fuel stays as it was, no event
    /// fires and false is returned.
    /// </summary>
    protected bool PayFuel(uint value = 1) {
        if (fuel >= value) {
            fuel = Math.Max(0, fuel - value);
            if (OnFuelChange != null) {
                OnFuelChange(this.FuelProgress);
            }
            return true;
        }
        return false;
    }

    public event Action<float> OnFuelChange;

    /**
     * You can fill up on fuel when you're not full.
     */
    public bool CanGetFuel(out FailedActionReason failReason) {
        if (fuel >= MaxFuel) {
            failReason = FailedActionReason.FuelTankIsFull;
            return false;
        }
        failReason = FailedActionReason.None;
        return true;
    }

    /// <summary>
    /// Adds fuel up to the level's capacity; for example, with 8 fuel, a capacity of 10 and an
    /// amount of 5, the result is 10.
    /// </summary>
    public void FillFuel(uint amount) {
        fuel = Math.Min(MaxFuel, fuel + amount);
        if (OnFuelChange != null) {
            OnFuelChange(this.FuelProgress);
        }
    }

    /// <summary>
    /// Caches the controller, which updateCharacterControllerParameters and the gesture and jump
    /// code assume is present.
    /// </summary>
    protected virtual void Awake() {
        controller = GetComponent<MilkThirdPersonController>();
    }

    /// <summary>
    /// Snaps yaw to one of four quarter turns, counted the other way round from Unity's yaw. Yaw 0
    /// gives 0, 90 degrees gives round(-1)+4 = 3, 180 gives 2, and 270 gives round(-3)+4 = 1.
    /// </summary>
    public int OrientationRotation {
        get {
            var yaw = this.transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
            var orientation = (int)Math.Round(-yaw/(0.5f*Mathf.PI));
            return (orientation+4) % 4;
        }
    }

    public bool UsingVehicle {
        get {
            return usingVehicle;
        }
        // Only a real change raises the event and starts the timed SwitchingVehicle phase; Update
        // returns to Idle after 0.5 seconds.
        protected set {
            if (usingVehicle != value) {
                this.usingVehicle = value;
                if (OnVehicleStateChanged != null) {
                    OnVehicleStateChanged(this);
                }
                this.State = PlayerState.SwitchingVehicle;
                this.animationStartTime = Time.time;
                // Called explicitly because the State setter does nothing when the state is
                // already SwitchingVehicle, and the new vehicle flag must still reach the
                // controller.
                this.updateCharacterControllerParameters();
            }
        }
    }

    /// <summary>
    /// Speed depends on vehicle first and then house: a vehicle gives 4/4, indoors on foot 1.5/3,
    /// and outdoors on foot 3/5 (base/sprint). Responsiveness is lower only while idle (0.4 in a
    /// vehicle, 0.6 on foot), and the vehicle also widens the collision radius.
    /// </summary>
    protected virtual void updateCharacterControllerParameters() {
        controller.BaseSpeed = usingVehicle ? 4 : (isInHouse ? 1.5f : 3);
        controller.SprintSpeed = usingVehicle ? 4 : (isInHouse ? 3 : 5);
        controller.Responsiveness = (state == PlayerState.Idle) ? 
            ((usingVehicle) ? (0.4f) : (0.6f)) : 1;
        controller.LookAtSpeed = usingVehicle ? .2f : .8f;
        controller.CharacterController.radius = usingVehicle ? .35f : .25f;
    }

    /**
     * How far the animation is progressed.
     */
    public float AnimationProgress {
        // Elapsed time divided by the current phase length, not clamped, so it can exceed 1 before
        // Update moves to the next state. The fence jump uses the same durations that Update
        // checks to end the jump.
        get {
            var overtime = Time.time - this.animationStartTime;
            switch (this.state) {
                case PlayerState.GestureStart:
                case PlayerState.WorkGestureStart:
                    return overtime/(currentGesture.StartAnim.TimeLength);
                case PlayerState.Gesture:
                case PlayerState.WorkGesture:
                    return overtime/(currentGesture.MiddleAnim.TimeLength);
                case PlayerState.GestureEnd:
                case PlayerState.WorkGestureEnd:
                    return overtime/(currentGesture.EndAnim.TimeLength);
                case PlayerState.JumpingFence:
                    return overtime/(this.usingVehicle ? 0.7168f : 0.44799998f);
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Switching the controller to the jumping layer lets the character pass through the fence
    /// until EndJumpFence restores the normal layer.
    /// </summary>
    public virtual void StartJumpFence(FarmFence fence, Border direction) {
        this.State = PlayerState.JumpingFence;
        this.animationStartTime = Time.time;
        this.jumpFenceDirection = direction;
        this.controller.gameObject.layer = GameGlobals.LayerCharacterJumping;
    }

    /// <summary>
    /// On landing, the character keeps the jump velocity as its speed, so motion carries on
    /// smoothly instead of stopping.
    /// </summary>
    protected virtual void EndJumpFence() {
        this.State = PlayerState.Idle;
        this.controller.gameObject.layer = GameGlobals.LayerCharacter;
        this.controller.SetSpeed(
            Vector3.zero,
            GameMath._X0Y(BorderHelper.GetBorderOffset(this.jumpFenceDirection)*(this.usingVehicle ? 1.8f : 2)));
    }

    /// <summary>
    /// Plain emote from the avatar's emote list; clearing the decoration keeps Update's look-at,
    /// slot and restore paths from running. The start phase is skipped when the emote has no start
    /// body clip.
    /// </summary>
    public virtual void StartGesture(GestureIndex gesture) {
        this.decorationBeingGestured = null;
        this.gestureIndex = gesture;
        var gestureEmote = (CharacterEmoteDefinition)selection.Avatar.Selection.EmoteList[(int)gesture];
        CurrentGesture = CharacterManager.GetResources<ResourceEmoteDefinition>(gestureEmote);

        gestureLerpStartPosition = positionBeforeGesture = this.transform.position;
        gestureLerpStartRotation = rotationBeforeGesture = this.transform.rotation;

        this.animationStartTime = Time.time;
        if (CurrentGesture.StartAnim.BodyClip != null) {
            this.State = PlayerState.GestureStart;
        } else {
            this.State = PlayerState.Gesture;
        }

        if (OnGestureStart != null) {
            OnGestureStart();
        }
    }

    public IGestureLocation DecorationBeingGestured {
        get {
            return decorationBeingGestured;
        }
    }

    public GestureIndex GestureIndex {
        get {
            return gestureIndex;
        }
    }

    /**
     * A slot-based decoration can specify different positions/rotations per gesture index,
     * clockwise in the order N-E-S-W.
     *
     * This can be used for benches where you sit on different sides, or splashpools
     * where you start facing different directions.
     */
    public bool IsCurrentGestureSlotted {
        get {
            return decorationBeingGestured != null && decorationBeingGestured.IsSlotted;
        }
    }

    public int DecorationGestureSlot {
        get {
            return decorationGestureSlot;
        }
    }

    /**
     * Gesturing at a decoration, which must implement the IGestureLocation interface.
     */
    public virtual void StartDecorationGesture(IGestureLocation decoration) {
        // Finds the free slot nearest to the player: a slot is skipped when another player is
        // gesturing at the same decoration in that slot. Each slot's world position is the
        // decoration position plus its offset turned by Rotation * -90 degrees about Y; with
        // Rotation 1, an offset of (1,0,0) becomes (0,0,1).
        if (decoration.IsSlotted) {
            var closestSlot = -1;
            var distance = float.MaxValue;
            for (int i = 0; i < decoration.SlotCount; ++i) {
                var slotVacant = false;
                foreach (var player in StageScript.Instance.Players) {
                    if (player == null || player == this) continue;
                    if (player.decorationBeingGestured != decoration) continue;
                    if (player.decorationGestureSlot == i) {
                        slotVacant = true;
                        break;
                    }
                }

                if (slotVacant) continue;

                var slot = decoration.GetSlot(i);
                var slotRotation = Quaternion.AngleAxis(decoration.Rotation * -90, Vector3.up);
                var slotTransform = decoration.WorldPosition + slotRotation*slot.PositionOffset;
                var newDistance = Vector3.Distance(slotTransform, this.transform.position);
                if (newDistance < distance) {
                    distance = newDistance;
                    closestSlot = i;
                }
            }

            // If every slot is taken, closestSlot stays -1 and no gesture starts.
            if (closestSlot >= 0) {
                StartLocationGesture(decoration, closestSlot);
            }
        } else {
            StartLocationGesture(decoration, -1);
        }
    }

    /// <summary>
    /// For a slot, the start pose is recorded for the lerp, collision is turned off so the
    /// character can move into the seat, and a subscription ends the gesture if the decoration
    /// moves or is recycled. isWork only chooses between the Work* and plain gesture states.
    /// </summary>
    public virtual void StartLocationGesture(IGestureLocation decoration, int slot, bool isWork = false) {
        this.decorationBeingGestured = decoration;
        this.animationStartTime = Time.time;
        var resourceDefinition = decoration.GetResources();
        if (slot >= 0) {
            this.decorationGestureSlot = slot;
            this.gestureLerp = 0;
            gestureLerpStartPosition = positionBeforeGesture = this.transform.position;
            gestureLerpStartRotation = rotationBeforeGesture = this.transform.rotation;
            decoration.OnMovedOrRecycled += Decoration_OnMovedOrRecycled;

            var slotData = decoration.GetSlot(this.decorationGestureSlot);
            // The slot's gesture index wraps around the emote list; for example, index 5 with 4
            // emotes picks emote 1.
            CurrentGesture = resourceDefinition.Emotes[slotData.GestureIndex % resourceDefinition.Emotes.Count];
            controller.CollisionEnabled = false;
            this.State = isWork ? PlayerState.WorkGestureStart : PlayerState.GestureStart;
        } else {
            // Non-slotted decorations always use their first emote and enter the start phase only
            // when it has frames; the player then turns toward the decoration in Update.
            this.decorationGestureSlot = -1;
            CurrentGesture = resourceDefinition.Emotes[0];
            if (CurrentGesture.StartAnim.FrameCount > 0) {
                this.State = isWork ? PlayerState.WorkGestureStart : PlayerState.GestureStart;
            } else {
                this.State = isWork ? PlayerState.WorkGesture : PlayerState.Gesture;
            }
        }
    }

    /// <summary>
    /// Runs at the end of the start phase: snaps exactly onto the slot pose and restarts the clock,
    /// so the middle phase is timed from here.
    /// </summary>
    private void DecorationGestureReady() {
        if (decorationBeingGestured == null)
            return;
        
        this.animationStartTime = Time.time;
        
        var slot = decorationBeingGestured.GetSlot(this.decorationGestureSlot);
        var slotRotation = Quaternion.AngleAxis(decorationBeingGestured.Rotation * -90, Vector3.up);
        transform.position = decorationBeingGestured.WorldPosition + slotRotation*slot.PositionOffset;
        transform.rotation = slotRotation * Quaternion.AngleAxis(slot.Rotation, Vector3.up);
        if (this.State == PlayerState.WorkGestureStart) {
            this.State = PlayerState.WorkGesture;
        } else {
            this.State = PlayerState.Gesture;
        }
    }

    /// <summary>
    /// Blends between the lerp start pose and a target pose. With a slot, the target is the seat,
    /// and the blend waits 1/6 second and then spans the rest of the start animation: with a start
    /// length of 0.5 and 1/3 second elapsed, lerp = (1/6)/(1/3) = 0.5. Without a slot (the exit
    /// phase), the target is the pre-gesture pose after a 0.3 second wait: an end length of 0.8
    /// with 0.55 elapsed gives 0.5.
    /// </summary>
    private void UpdateSwitchingDecorationGesture() {
        var t = transform.position;
        var rot = transform.rotation;
        if (this.decorationGestureSlot >= 0) {
            if (decorationBeingGestured == null) {
                return;
            }
            var slot = decorationBeingGestured.GetSlot(this.decorationGestureSlot);
            var slotRotation = Quaternion.AngleAxis(decorationBeingGestured.Rotation * -90, Vector3.up);
            t = decorationBeingGestured.WorldPosition + slotRotation*slot.PositionOffset;
            rot = slotRotation * Quaternion.AngleAxis(slot.Rotation, Vector3.up);
            gestureLerp = Mathf.Clamp01(((Time.time - animationStartTime) - 1f/6f)/
                ((this.currentGesture.StartAnim.TimeLength) - 1f/6f));
        } else {
            t = positionBeforeGesture;
            rot = rotationBeforeGesture;
            gestureLerp = Mathf.Clamp01(((Time.time - animationStartTime) - 0.3f)/
                ((this.currentGesture.EndAnim.TimeLength) - 0.3f));
        }
        
        transform.position = Vector3.Lerp(gestureLerpStartPosition, t, gestureLerp);
        transform.rotation = Quaternion.Lerp(gestureLerpStartRotation, rot, gestureLerp);
    }

    /// <summary>
    /// Ends the gesture when the current decoration moves or is recycled; a callback from any other
    /// decoration just removes this handler from it.
    /// </summary>
    void Decoration_OnMovedOrRecycled(IGestureLocation building) {
        if (building == decorationBeingGestured) {
            this.EndGesture();
        } else {
            building.OnMovedOrRecycled -= Decoration_OnMovedOrRecycled;
        }
    }

    /// <summary>
    /// The exit is instant when the decoration is not slotted, or when the occupied slot lies
    /// within 0 to SlotCount - 1 and asks to skip the exit transition. In that case the player
    /// stays where it is, faces the slot's direction and goes straight to Idle with collision back
    /// on.
    /// </summary>
    public virtual void EndGesture() {
        this.animationStartTime = Time.time;
        if (decorationBeingGestured != null) {
            decorationBeingGestured.OnMovedOrRecycled -= Decoration_OnMovedOrRecycled;
            var gestureTransition = !decorationBeingGestured.IsSlotted ||
                 GameMath.Between(0, decorationBeingGestured.SlotCount - 1, this.decorationGestureSlot) &&
                 decorationBeingGestured.GetSlot(this.decorationGestureSlot).SkipExitTransition;
            if (gestureTransition) {
                controller.ResetSpeed();
                controller.CollisionEnabled = true;

                if (decorationBeingGestured.IsSlotted) {
                    var slot = decorationBeingGestured.GetSlot(this.decorationGestureSlot);
                    var slotRotation = Quaternion.AngleAxis(decorationBeingGestured.Rotation * -90, Vector3.up);
                    controller.SetRotation((slotRotation * Quaternion.AngleAxis(slot.Rotation, Vector3.up)).eulerAngles.y);
                }

                this.decorationGestureSlot = -1;
                decorationBeingGestured = null;
                this.State = PlayerState.Idle;
                return;
            }
            // For an animated exit, the seated rotation replaces the stored rotation, so only
            // position blends back. Setting the slot to -1 makes UpdateSwitchingDecorationGesture
            // target the pre-gesture position.
            this.rotationBeforeGesture = this.transform.rotation;
            this.decorationGestureSlot = -1;
            this.gestureLerp = 0;
            gestureLerpStartPosition = this.transform.position;
            gestureLerpStartRotation = this.transform.rotation;
        }
        // Work gestures keep their Work* variant so later phases still know the gesture belongs to
        // a work action.
        if (this.State == PlayerState.WorkGesture)
            this.State = PlayerState.WorkGestureEnd;
        else
            this.State = PlayerState.GestureEnd;
    }

    /// <summary>
    /// Runs after the end animation: a decoration gesture restores the stored position and rotation
    /// through the controller and turns collision back on; a plain emote only returns to Idle.
    /// </summary>
    private void FinishedDecorationGesture() {
        if (decorationBeingGestured != null) {
            this.decorationBeingGestured = null;
            controller.SetPosition(this.positionBeforeGesture, false);
            controller.SetRotation(this.rotationBeforeGesture.eulerAngles.y);
            controller.ResetSpeed();
            controller.CollisionEnabled = true;
        }
        this.State = PlayerState.Idle;
    }

    public virtual void TeleportTo(Logic.Farm.Buildings.BaseBuilding b) {
        var oldPosition = this.transform.position;
        var newPosition = b.WorldPosition;
        // Building rotation is in quarter turns; it is converted to radians and then to degrees,
        // so Rotation 1 gives -90 degrees.
        var newRotation = -b.Rotation*3.14159265f*0.5f;

        controller.SetPosition(newPosition, false);
        // Both the controller and the transform are moved, so the position is updated right away
        // in this frame.
        this.transform.position = newPosition;
        controller.SetRotation(Mathf.Rad2Deg*newRotation);

        if (OnTeleport != null) {
            OnTeleport(oldPosition, newPosition);
        }
    }

    protected virtual void EndedVehicleSwitch() {
    }

    /// <summary>
    /// Called by Update with the flipped house flag after the 0.5 second transition. Inside, the
    /// player is placed at the house chunk's start point, whose rotation is stored in radians;
    /// outside, at the house's exit position. The house reference is kept until now because both
    /// branches need it.
    /// </summary>
    protected virtual void EndedHouseTransition(bool isInHouse) {
        if (isInHouse) {
            this.transform.position = GameGlobals.House_BaseChunkPosition + house.HouseData.ChunkDefinition.PlayerStartPosition;
            this.controller.SetRotation(house.HouseData.ChunkDefinition.PlayerStartRotation * Mathf.Rad2Deg);
        } else {
            this.transform.position = house.ExitPosition;
            this.controller.SetRotation(house.ExitRotation);
        }
        this.isInHouse = isInHouse;
        if (!isInHouse) {
            house = null;
        }
        if (OnEndHouseTransition != null) {
            OnEndHouseTransition(this, isInHouse);
        }
    }

    protected virtual void Update() {
        switch (this.state) {
            case PlayerState.Gesture:
            case PlayerState.WorkGesture:
                // Only a plain Gesture times out after its middle animation; a WorkGesture lasts
                // until EndWork ends it. Emotes with an end body clip go through EndGesture, and
                // the rest drop straight to Idle.
                if (currentGesture.MiddleAnim.FrameCount > 0 && state == PlayerState.Gesture && Time.time - animationStartTime > CurrentGesture.MiddleAnim.TimeLength) {
                    if(this.CurrentGesture.EndAnim.BodyClip != null) {
                        // Do end animation
                        this.EndGesture();
                    } else {
                        this.State = PlayerState.Idle;
                        this.controller.ResetSpeed();
                    }
                }
                // While gesturing at a non-slotted decoration, the player keeps turning toward it
                // at a rate of deltaTime * 14.
                if (decorationBeingGestured != null && decorationGestureSlot < 0) {
                    var lookDir = (decorationBeingGestured.WorldPosition - this.transform.position);
                    if (lookDir.magnitude > 0) {
                        var newRotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(lookDir.normalized), Time.deltaTime*14);
                        this.transform.rotation = newRotation;
                        this.controller.SetRotation(newRotation.eulerAngles.y);
                    }
                }
                break;
            case PlayerState.SwitchingVehicle:
                if (Time.time - animationStartTime > 0.5f) {
                    State = PlayerState.Idle;
                    EndedVehicleSwitch();
                }
                break;
            case PlayerState.HouseTransition:
                if (Time.time - animationStartTime > 0.5f) {
                    State = PlayerState.Idle;
                    EndedHouseTransition(!isInHouse);
                }
                break;
            case PlayerState.GestureStart:
            // Slotted gestures snap into the seat when the start phase finishes and blend toward
            // it until then; other gestures just restart the clock for the middle phase.
            case PlayerState.WorkGestureStart:
                // First part of an animation - go from standing to sitting or whatever it is
                if (Time.time - animationStartTime > (this.currentGesture.StartAnim.TimeLength)) {
                    if (IsCurrentGestureSlotted) {
                        DecorationGestureReady();
                    } else {
                        this.animationStartTime = Time.time;
                        if (state == PlayerState.WorkGestureStart)
                            this.State = PlayerState.WorkGesture;
                        else
                            this.State = PlayerState.Gesture;
                    }
                } else if (IsCurrentGestureSlotted) {
                    UpdateSwitchingDecorationGesture();
                }
                break;
            case PlayerState.GestureEnd:
            // The end phase blends back out until the end animation finishes, then
            // FinishedDecorationGesture restores the pose and returns to Idle.
            case PlayerState.WorkGestureEnd:
                if (Time.time - animationStartTime > (this.currentGesture.EndAnim.TimeLength)) {
                    FinishedDecorationGesture();
                } else if (IsCurrentGestureSlotted) {
                    UpdateSwitchingDecorationGesture();
                }
                break;
            // During the jump, the controller is moved along the border direction by hand each
            // frame (speed 2, or 1.8 in a vehicle), and the character turns toward that direction.
            case PlayerState.JumpingFence:
                if (Time.time - animationStartTime > (usingVehicle ? 0.7168f : 0.44799998f)) {
                    this.EndJumpFence();
                } else {
                    var velocity = GameMath._X0Y(BorderHelper.GetBorderOffset(jumpFenceDirection)*(usingVehicle ? 1.8f : 2));

                    var lookDir = velocity;
                    var newRotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(lookDir.normalized), Time.deltaTime*14);
                    this.transform.rotation = newRotation;
                    this.controller.SetRotation(newRotation.eulerAngles.y);
                    this.controller.SetPosition(this.transform.position + velocity*Time.deltaTime, false);
                }
                break;
            case PlayerState.Working:
                // House work has no per-frame handling here; farm work only turns the player
                // toward the target.
                if (this.workState.WorkSite == WorkStateInfo.WorkSites.Farm) {
                    UpdateWorkFarm(usingVehicle);
                }
                break;
        }
        // Runs after every state so a NaN position produced anywhere during the frame is caught
        // before the next one.
        FixNaN();
    }

    // Check for NaN and reset to defaults otherwise
    private void FixNaN() {
        if (float.IsNaN(transform.position.x) || float.IsNaN(transform.position.y) ||
            float.IsNaN(transform.position.z)) {
            Debug.LogError("Position was NaN! Resetting to default position");
            // The default start rotation is fetched but only the position is reset.
            StageScript.Instance.FarmData.GetDefaultStartPosition(out Vector3 pos, out var rot);
            this.Controller.SetPosition(pos, false);
        }
    }

    /// <summary>
    /// Turns the player on foot toward the spot being worked until the work is marked performed;
    /// vehicles never turn here. The target depends on the action: a placed building aims at its
    /// centre on the first tile, and a placed fence aims one unit from the tile's centre toward the
    /// edge picked by rotation (rotation 0 turns (0,1) into the world offset (0,0,1)).
    /// </summary>
    private void UpdateWorkFarm(bool usingVehicle) {
        var tiles = workState.WorkTiles;
        var work = workState.WorkType;
        var definition = workState.WorkItemDefinition;
        var rotation = workState.WorkRotation;
        if (!usingVehicle) {
            if (tiles.Count > 0 && !workPerformed) {
                Vector3 target;
                if (work == WorkType.Place &&
                    definition != null &&
                    ShopItemTypeHelper.IsBuilding(definition.Category)) {
                    target = StageScript.Instance.FarmData.GetBuildingCenterPosition(definition as BaseBuildingDefinition,
                        tiles[0].TileId, rotation);
                } else if (work == WorkType.Place && definition != null && definition.Category == ShopItemType.Fence) {
                    target = tiles[0].WorldPosition + GameMath._X0Y(Int2.RotateCW(new Int2(0, 1), rotation) * 2f * 0.5f);
                } else if (work == WorkType.Move && tiles.Count > 1) {
                    if (tiles[0].Contents != null && tiles[0].Contents.IsBaseBuilding) {
                        target = StageScript.Instance.FarmData.GetBuildingCenterPosition(
                            ((BaseBuildingTileContents) tiles[0].Contents).BaseBuilding.Definition, tiles[1].TileId, rotation);
                    } else {
                        target = tiles[1].WorldPosition;
                    }
                } else if (work == WorkType.MoveFence && tiles.Count > 1) {
                    // For fence moves, only rotation % 10 feeds the edge offset from the
                    // destination tile.
                    target = tiles[1].WorldPosition + GameMath._X0Y(Int2.RotateCW(new Int2(0, 1), rotation%10) * 2f * 0.5f);
                } else if (tiles[0].Contents != null && tiles[0].Contents.IsBaseBuilding) {
                    target = ((BaseBuildingTileContents) tiles[0].Contents).BaseBuilding.WorldPosition;
                } else {
                    target = tiles[0].WorldPosition;
                }
                var lookDir = (target - this.transform.position);
                if (lookDir.magnitude > 0) {
                    var newRotation = Quaternion.Lerp(this.transform.rotation, Quaternion.LookRotation(lookDir.normalized), Time.deltaTime*14);
                    this.transform.rotation = newRotation;
                    this.controller.SetRotation(newRotation.eulerAngles.y);
                }
            }
        }
    }

    /**
     * Experience increases every time you do something your hands.
     */
    public virtual void EarnXp(uint amount) {
        // Earn returns true when a level is gained, so OnLevelUp fires first and the change event
        // always follows.
        if (this.Experience.Earn(amount)) {
            if (OnLevelUp != null) {
                OnLevelUp(Experience);
            }
        }
        if (OnPlayerExperienceChange != null) {
            OnPlayerExperienceChange(Experience);
        }
    }

    /**
     * Effort increases when you do chores and work.
     * Your farm then gets meters that progress faster than normal.
     */
    public virtual void EarnEffort(uint amount = 1) {
        // The owner never earns effort; other players earn twice the given amount, so the default
        // of 1 adds 2.
        if (IsFarmOwner)
            return;
        
        selection.PlayerEffort.Earn(amount * 2);
        if (OnPlayerEffortChange != null) {
            OnPlayerEffortChange(selection.PlayerEffort.Value);
        }
    }

    /// <summary>
    /// The owner's effort drains by the tick count while it is above zero, and that is the window
    /// in which FarmExperienceBoost reports 2.
    /// </summary>
    public void Tick(uint ticks) {
        if (IsFarmOwner && selection.PlayerEffort.Value > 0) {
            selection.PlayerEffort.Spend(ticks);
            if(OnPlayerEffortChange != null) {
                OnPlayerEffortChange(selection.PlayerEffort.Value);
            }
        }
    }

    /// <summary>
    /// Virtual entry points that subclasses can override; the base versions just apply the work
    /// locally.
    /// </summary>
    public virtual void DidPerformWork(WorkType work, FarmItemDefinition itemDefinition, List<FarmTile> farmTiles, int rotation, bool usingVehicle) {
        PerformWork(work, itemDefinition, farmTiles, rotation, usingVehicle);
    }

    public virtual void DidPerformWorkHouse(WorkType work, HouseItemDefinition itemDefinition, List<HouseTile> farmTiles, int rotation) {
        PerformWorkHouse(work, itemDefinition, farmTiles, rotation);
    }

    public virtual void DidEndWork() {}

    /// <summary>
    /// Reused buffers for the tiles that succeeded. Listeners receive these same lists, which are
    /// cleared on the next call, so a listener must copy them to keep them.
    /// </summary>
    protected List<FarmTile> tempList = new List<FarmTile>();
    protected List<HouseTile> tempListHouse = new List<HouseTile>();
    protected void PerformWork(WorkType work,
        FarmItemDefinition itemDefinition,
        List<FarmTile> farmTiles,
        int rotation,
        bool usingVehicle) {
        // A move needs exactly two tiles, from and to; any other count does nothing. OnPerformWork
        // fires whether or not the move succeeded, with the original tile list and no item.
        if (work == WorkType.Move) {
            if (farmTiles.Count == 2) {
                var from = farmTiles[0];
                var to = farmTiles[1];
                if (from.Contents is BaseBuildingTileContents) {
                    FailedActionReason failReason;
                    StageScript.Instance.FarmData.TryMoveBuilding(this, ((BaseBuildingTileContents) from.Contents).BaseBuilding, to, rotation, out failReason);
                    if (OnPerformWork != null) {
                        OnPerformWork(this, work, null, farmTiles, usingVehicle, rotation);
                    }
                } else {
                    FailedActionReason failReason;
                    StageScript.Instance.FarmData.TryMoveTile(this, from, to, out failReason);
                    if (OnPerformWork != null) {
                        OnPerformWork(this, work, null, farmTiles, usingVehicle, rotation);
                    }
                }
            }
        } else if (work == WorkType.MoveFence) {
            // rotation carries encoded border data here; BorderHelper unpacks it into source and
            // destination borders and orientation. No work event is raised for fence moves.
            if (farmTiles.Count == 2) {
                var fromTile = farmTiles[0];
                var toTile = farmTiles[1];
                FailedActionReason failReason;
                Border source, destination;
                bool toVertical;
                BorderHelper.DecodeBorder_Move(rotation, out source, out destination, out toVertical);
                StageScript.Instance.FarmData.TryMoveFence(this, fromTile, source, toTile, destination, toVertical, out failReason);
            }
        } else {
            tempList.Clear();
            FailedActionReason failReason;
            var fd = StageScript.Instance.FarmData;
            foreach (var t in farmTiles) {
                // A vehicle working several tiles pays one fuel per tile that succeeds. With no
                // fuel left, only the first tile can still be worked, for free. With 3 tiles and 1
                // fuel: tile 0 succeeds and empties the tank, and tiles 1 and 2 are skipped.
                if (usingVehicle && farmTiles.Count > 1) {
                    var isStartingTile = t == farmTiles[0];
                    if (Fuel > 0) {
                        if (fd.Work(this, true, t, work, out failReason, itemDefinition, rotation)) {
                            tempList.Add(t);
                            PayFuel();
                        }
                    } else {
                        if (isStartingTile && fd.Work(this, true, t, work, out failReason, itemDefinition, rotation)) {
                            tempList.Add(t);
                        }
                    }
                } else {
                    if (fd.Work(this, true, t, work, out failReason, itemDefinition, rotation)) {
                        tempList.Add(t);
                    }
                }
            }
            if (OnPerformWork != null) {
                OnPerformWork(this, work, itemDefinition, tempList, usingVehicle, rotation);
            }
        }
    }

    /// <summary>
    /// House counterpart of PerformWork: a move needs exactly two tiles and takes the furniture on
    /// the first one, an appliance move unpacks three rotation values from rotation and raises no
    /// event, and any other work is applied tile by tile, with only the successes reported.
    /// </summary>
    protected void PerformWorkHouse(WorkType work,
        HouseItemDefinition itemDefinition,
        List<HouseTile> houseTiles,
        int rotation) {
        if (work == WorkType.Move) {
            if (houseTiles.Count == 2) {
                var from = houseTiles[0];
                var to = houseTiles[1];
                FailedActionReason failReason;
                from.HouseData.TryMoveFurniture(this, from.ContentsAny.BaseFurniture, to, rotation, out failReason);
                if (OnPerformWorkHouse != null) {
                    OnPerformWorkHouse(this, work, null, houseTiles, rotation);
                }
            }
        } else if (work == WorkType.MoveAppliance) {
            if (houseTiles.Count == 2) {
                var from = houseTiles[0];
                var to = houseTiles[1];
                FailedActionReason failReason;
                int sourceSrcRotX;
                int sourceSrcRotZ;
                int targetDstRotX;
                ApplianceHelper.DecodeApplianceMove(rotation, out sourceSrcRotX, out sourceSrcRotZ, out targetDstRotX);
                from.HouseData.TryMoveAppliance(this, from, sourceSrcRotX, to, sourceSrcRotZ, targetDstRotX, out failReason);
            }
        } else {
            tempListHouse.Clear();
            FailedActionReason failReason;
            foreach (var t in houseTiles) {
                if (t.HouseData.Work(this, true, t, work, out failReason, itemDefinition, rotation)) {
                    tempListHouse.Add(t);
                }
            }
            if (OnPerformWorkHouse != null) {
                OnPerformWorkHouse(this, work, itemDefinition, tempListHouse, rotation);
            }
        }
    }

    /// <summary>
    /// A work gesture exits through EndGesture so its end animation and pose restore still run; any
    /// other work state goes straight to Idle.
    /// </summary>
    protected virtual void EndWork() {
        if (State == PlayerState.WorkGesture) {
            this.EndGesture();
        } else {
            this.State = PlayerState.Idle;
        }
    }

    /**
     * Returns true if allowed, false otherwise.
     */
    public bool CheckQuestPermissions(PlayerPermissions desiredLevel, FarmItemDefinition item, out FailedActionReason failReason) {
        Quest.QuestItem qi;
        // When the farm holds fewer of a quest item than the quest still needs, the required level
        // is replaced by Quests. For example, 10 required with 4 done leaves 6 remaining; with
        // only 3 in stock, Quests is checked instead of desiredLevel.
        if (StageScript.Instance.FarmData.IsQuestItem(item, out qi)) {
            var remaining = qi.RequiredAmount - qi.Progress;
            var available = StageScript.Instance.FarmData.CheckItemCount(item);
            if (available < remaining) {
                // You don't have enough to fulfill the quest
                desiredLevel = PlayerPermissions.Quests;
            }
        }
        return CheckPermissions(desiredLevel, out failReason);
    }

    /**
     * Returns true if allowed, false otherwise.
     */
    protected bool CheckPermissions(PlayerPermissions desiredLevel, out FailedActionReason failReason) {
        // Permissions compare by enum value, so any level at or above the desired one is allowed.
        if (permissions >= desiredLevel) {
            failReason = FailedActionReason.None;
            return true;
        }
        failReason = FailedActionReason.NotPermitted;
        return false;
    }

    // QUESTS/NOTICEBOARD

    public void AbandonQuest(QuestLengths questLength) {
        // A missing quest is logged and ignored; if abandoning is refused, nothing happens and the
        // reason is not passed on.
        var quest = StageScript.Instance.FarmData.GetQuest(questLength);
        if (quest == null) {
            Debug.LogError("Quest of length " + questLength + " not found!");
            return;
        }
        FailedActionReason reason;
        if (StageScript.Instance.FarmData.CanAbandonQuest(this, out reason)) {
            StageScript.Instance.FarmData.AbandonQuest(quest);
        }
    }

    public void PinQuest(QuestLengths questLength) {
        var quest = StageScript.Instance.FarmData.GetQuest(questLength);
        if (quest == null) {
            Debug.LogError("Quest of length " + questLength + " not found!");
            return;
        }
        FailedActionReason reason;
        if (StageScript.Instance.FarmData.CanPinQuests(this, out reason)) {
            StageScript.Instance.FarmData.PinQuest(quest);
        }
    }

    public void UnpinQuest() {
        FailedActionReason reason;
        // Unpinning is gated by the same check as pinning.
        if (StageScript.Instance.FarmData.CanPinQuests(this, out reason)) {
            StageScript.Instance.FarmData.UnpinQuest();
        }
    }

    // HOUSE

    public event Action<PlayerScript, bool> OnBeginHouseTransition;
    public event Action<PlayerScript, bool> OnEndHouseTransition;

    /**
     * You're somewhere else than the farm and there are other player that can see you.
     */
    public bool IsInHouse {
        get {
            return isInHouse;
        }
    }

    protected void BeginHouseTransition(bool value) {
        // Only a real change starts the timed transition; Update completes it after 0.5 seconds
        // through EndedHouseTransition.
        if (value != isInHouse) {
            this.State = PlayerState.HouseTransition;
            this.animationStartTime = Time.time;
            if (OnBeginHouseTransition != null) {
                OnBeginHouseTransition(this, value);
            }
        }
    }

    private bool isInHouse;
    protected Logic.Farm.Buildings.HouseBuilding house;

    public Logic.Farm.Buildings.HouseBuilding House {
        get { return house; }
    }

    /// <summary>
    /// Sets the house state immediately, with no transition, animation or events; used when
    /// restoring spawn state.
    /// </summary>
    private void _EnterHouse(HouseBuilding house) {
        this.isInHouse = true;
        this.house = house;
    }

    public virtual void EnterHouse(HouseBuilding house) {
        if (!isInHouse) {
            this.BeginHouseTransition(true);
            // The house is stored after the transition starts; EndedHouseTransition reads it when
            // the timer runs out.
            this.house = house;
        }
    }

    public virtual void ExitHouse() {
        if (isInHouse) {
            // The house reference is kept so that the exit position can be read when the
            // transition ends.
            this.BeginHouseTransition(false);
        }
    }

    public virtual bool SetHouseRoomMaterial(HouseBuilding house, int roomIndex, HouseRoomMaterialDefinition definition, out FailedActionReason failReason) {
        return house.HouseData.SetRoomMaterial(this, roomIndex, definition, out failReason);
    }

    public virtual void StartRecipe(HouseTool tool, RecipeDefinition recipe) {
        // A recipe can be started only while the player is idle; otherwise the request is ignored.
        if (state == PlayerState.Idle) {
            tool.SetRecipe(recipe);
        }
    }

    // MISC
    void OnDestroy() {
        // Detaches from the decoration so its move or recycle event does not call back into a
        // destroyed player.
        if (decorationBeingGestured != null) {
            decorationBeingGestured.OnMovedOrRecycled -= Decoration_OnMovedOrRecycled;
        }
    }
}
