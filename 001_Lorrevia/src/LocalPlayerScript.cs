/*
 * Drives the locally controlled player each frame: it reads input, tracks the farm or house tile
 * in front of the player, and turns button presses into menus, recycling, item moves or the
 * contextual action for that tile. While idle, Update calls ContextualAction every frame with both
 * flags false, which refreshes AvailableAction for the HUD. The same call, with a press or release
 * flag set, starts work through StartWorking or StartWorkingHouse. Timed work is stored in
 * workState. Update then calls PerformWork once the work duration has passed and EndWork once the
 * animation has ended. When the stage is online, actions are sent through NetworkLogic. Opening a
 * panel calls Busy, which blocks gameplay input until Resume runs.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.House;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using UnityEngine;

public class LocalPlayerScript : PlayerScript
{
	/// <summary>
	/// Position from the previous frame, used to add up walkDistance. It is reset in Start and
	/// after a teleport, so a jump in position is not counted as distance walked.
	/// </summary>
	private Vector3 previousPosition;
	/// <summary>
	/// Records which kind of panel made the player busy. Resume leaves this value in place, so
	/// OnBusyStateChanged listeners still get the state that is being left.
	/// </summary>
	public enum BusyStates
	{
		Pause = 0,
		Shop = 1,
		Chat = 2,
		Dialog = 3
	}

	/// <summary>
	/// Default runs the contextual action on the current tile, Planting places the selected shop
	/// item, and Moving places the queued items held in moveItems.
	/// </summary>
	public enum ControlStates
	{
		Default = 0,
		Planting = 1,
		Moving = 2
	}

	/// <summary>
	/// Holds one of four kinds of movable thing. itemType says which reference field is set, and
	/// each constructor sets the other three to null, so only the field that matches the tag is
	/// meant to be read.
	/// </summary>
	public struct MoveItemData
	{
		public enum ItemType
		{
			FarmTile = 0,
			Fence = 1,
			HouseTile = 2,
			Appliance = 3
		}

		public ItemType itemType;

		public FarmTile farmTile;

		public FarmFence fence;

		public HouseTile houseTile;

		public HouseAppliance appliance;

		public MoveItemData(FarmTile tile)
		{
			itemType = ItemType.FarmTile;
			farmTile = tile;
			fence = null;
			houseTile = null;
			appliance = null;
		}

		public MoveItemData(FarmFence fence)
		{
			this.fence = fence;
			itemType = ItemType.Fence;
			farmTile = null;
			houseTile = null;
			appliance = null;
		}

		public MoveItemData(HouseAppliance appliance)
		{
			this.appliance = appliance;
			itemType = ItemType.Appliance;
			farmTile = null;
			fence = null;
			houseTile = null;
		}

		public MoveItemData(HouseTile tile)
		{
			fence = null;
			itemType = ItemType.HouseTile;
			farmTile = null;
			houseTile = tile;
			appliance = null;
		}
	}

	/// <summary>
	/// Backing field for ControlState. The contextual-action methods read it directly, without
	/// going through the property.
	/// </summary>
	private ControlStates controlState;

	private PlayerAvailableAction availableAction;

	protected CharacterInput input;

	private FarmTile currentTile;

	private FarmChunk currentChunk;

	/// <summary>
	/// Farm tiles that the next farm work applies to. UpdateFarmTiles rebuilds it each idle frame,
	/// with the current tile first. StartMoving also reuses it to hold a from/to pair of tiles.
	/// </summary>
	private List<FarmTile> workableTiles = new List<FarmTile>();

	/// <summary>
	/// Set only when the player stands inside a chunk, so outside any chunk it keeps its last
	/// value. UpdateJumpFence and SortWorkableTiles measure against it.
	/// </summary>
	private FarmTileId currentTileId = FarmTileId.Zero;

	private Int2 currentHouseTileId = Int2.Zero;

	private HouseTile currentHouseTile;

	private FarmItemDefinition selectedShopItem;

	private HouseItemDefinition selectedHouseShopItem;

	/// <summary>
	/// Queue of items picked up for moving. Index 0 is placed next, new items are added at the end,
	/// and its length is capped at GameGlobals.MoveItemQueueSize.
	/// </summary>
	private List<MoveItemData> moveItems = new List<MoveItemData>();

	private bool isBusy;

	private BusyStates busyState;

	/// <summary>
	/// Sum of the horizontal distance moved in each frame, read through WalkDistance.
	/// </summary>
	private float walkDistance;

	/// <summary>
	/// Set when an action first needed the player to get off the vehicle. EndedVehicleSwitch then
	/// reruns the contextual action once the player is on foot.
	/// </summary>
	private bool performContextualActionAfterVehicleSwitch;

	/// <summary>
	/// Time of the last failure message, in Time.realtimeSinceStartup, used by FailedAction to drop
	/// repeats that come within 0.6 seconds.
	/// </summary>
	private float lastFailedAction;

	/// <summary>
	/// Number of rotate presses since the current placement or move began. It is reset to 0 when a
	/// shop item is selected or when the first move item is queued. It is read modulo 4 as a
	/// rotation and modulo 2 as a fence flip.
	/// </summary>
	private int extraRotation;

	public override bool IsRemote => false;

	public event Action<ControlStates> OnControlStateChanged;

	public event Action<FarmItemDefinition> OnSelectedShopItemChanged;

	public event Action<HouseItemDefinition> OnSelectedHouseShopItemChanged;

	public event Action<MoveItemData> OnStartMovingItem;

	public event Action OnAddMovingItem;

	public event Action OnEndMovingItems;

	public event Action<FailedActionReason> OnFailedAction;

	public event Action<FarmTile> OnCurrentTileChanged;

	public event Action<HouseTile> OnCurrentHouseTileChanged;

	public event Action<bool, BusyStates> OnBusyStateChanged;

	public event Action<IGestureLocation> OnDecorationInteract;

	/// <summary>
	/// Switching is allowed only outside the house. Getting off is allowed at any fuel level, but
	/// getting on needs Fuel above 1. This matches EndWork, which makes the player get off once
	/// Fuel drops to 1 or below.
	/// </summary>
	public bool CanSwitchVehicle
	{
		get
		{
			if (!base.IsInHouse)
			{
				if (!UsingVehicle)
				{
					return base.Fuel > 1;
				}
				return true;
			}
			return false;
		}
	}

	public ControlStates ControlState
	{
		get
		{
			return controlState;
		}
		protected set
		{
			// The event fires only on a real change, so setting the same state again sends nothing
			// to listeners.
			if (controlState != value)
			{
				controlState = value;
				if (this.OnControlStateChanged != null)
				{
					this.OnControlStateChanged(controlState);
				}
			}
		}
	}

	public PlayerAvailableAction AvailableAction => availableAction;

	public LocalPlayerSelection PlayerSelection => selection as LocalPlayerSelection;

	public List<FarmTile> WorkableTiles => workableTiles;

	public CharacterInput Input => input;

	protected override void Awake()
	{
		base.Awake();
		// Makes sure the input component exists on this object and keeps its CharacterInput, which
		// Update polls every frame.
		input = SceneUtils.AddMissingComponent<FWFThirdPersonInput>(base.gameObject).Input;
	}

	protected void Start()
	{
		previousPosition = base.transform.position;
	}

	public FarmTileId CurrentTileId => currentTileId;

	/// <summary>
	/// Adds the player's facing to the rotate presses, wrapping into 0..3. For example,
	/// OrientationRotation 3 with extraRotation 2 gives (3+2)%4 = 1.
	/// </summary>
	public int PlacementRotation
	{
		get
		{
			return (base.OrientationRotation + extraRotation) % 4;
		}
	}

	/// <summary>
	/// Unlike PlacementRotation, this ignores where the player faces. Appliance rotation depends on
	/// rotate presses alone.
	/// </summary>
	public int AppliancePlacementRotation => extraRotation % 4;

	/// <summary>
	/// The flip toggles on each rotate press: 1 press flips the fence, 2 presses restore it.
	/// </summary>
	public bool PlacementFenceFlip => extraRotation % 2 == 1;

	public FarmTile CurrentTile
	{
		get
		{
			return currentTile;
		}
		protected set
		{
			// When the tile changes, controller speeds are worked out again, because
			// updateCharacterControllerParameters applies the road speed boost based on
			// currentTile.
			bool changed = currentTile != value;
			currentTile = value;
			if (changed)
			{
				updateCharacterControllerParameters();
				if (this.OnCurrentTileChanged != null)
				{
					this.OnCurrentTileChanged(currentTile);
				}
			}
		}
	}

	public FarmChunk CurrentChunk => currentChunk;

	public Int2 CurrentHouseTileId => currentHouseTileId;

	public HouseTile CurrentHouseTile
	{
		get
		{
			return currentHouseTile;
		}
		protected set
		{
			bool changed = currentHouseTile != value;
			currentHouseTile = value;
			if (changed && this.OnCurrentHouseTileChanged != null)
			{
				this.OnCurrentHouseTileChanged(currentHouseTile);
			}
		}
	}

	/// <summary>
	/// Returns the head of the move queue, the item that the next Moving placement uses, or null
	/// when the queue is empty.
	/// </summary>
	public MoveItemData? GetNextMoveItem()
	{
		if (moveItems.Count > 0)
		{
			return moveItems[0];
		}
		return null;
	}

	public List<MoveItemData> MoveItems => moveItems;

	public FarmItemDefinition SelectedShopItem => selectedShopItem;

	public HouseItemDefinition SelectedHouseShopItem => selectedHouseShopItem;

	public bool IsBusy => isBusy;

	public BusyStates BusyState => busyState;

	/// <summary>
	/// Sets the busy state and raises the event on every call, even when the player is already busy
	/// with another panel.
	/// </summary>
	public void Busy(BusyStates busyState)
	{
		this.busyState = busyState;
		isBusy = true;
		if (this.OnBusyStateChanged != null)
		{
			this.OnBusyStateChanged(isBusy, busyState);
		}
	}

	/// <summary>
	/// Does nothing when the player is not busy. It clears only the flag and keeps busyState.
	/// </summary>
	public void Resume()
	{
		if (IsBusy)
		{
			isBusy = false;
			if (this.OnBusyStateChanged != null)
			{
				this.OnBusyStateChanged(isBusy, busyState);
			}
		}
	}

	/// <summary>
	/// Resuming comes first, so picking an item from the shop closes the busy state. Any items
	/// waiting to be moved are dropped through EndMove before the state changes, which removes
	/// their event handlers. A non-null item enters Planting with the rotation reset, and null
	/// returns to Default.
	/// </summary>
	public void ChangeSelectedItem(FarmItemDefinition def)
	{
		selectedShopItem = def;
		Resume();
		if (ControlState == ControlStates.Moving)
		{
			EndMove();
		}
		if (def != null)
		{
			ControlState = ControlStates.Planting;
			extraRotation = 0;
		}
		else
		{
			ControlState = ControlStates.Default;
		}
		if (this.OnSelectedShopItemChanged != null)
		{
			this.OnSelectedShopItemChanged(selectedShopItem);
		}
	}

	/// <summary>
	/// Same steps as ChangeSelectedItem, for the house shop selection. It changes the same
	/// ControlState and extraRotation.
	/// </summary>
	public void ChangeHouseSelectedItem(HouseItemDefinition def)
	{
		selectedHouseShopItem = def;
		Resume();
		if (ControlState == ControlStates.Moving)
		{
			EndMove();
		}
		if (def != null)
		{
			ControlState = ControlStates.Planting;
			extraRotation = 0;
		}
		else
		{
			ControlState = ControlStates.Default;
		}
		if (this.OnSelectedHouseShopItemChanged != null)
		{
			this.OnSelectedHouseShopItemChanged(selectedHouseShopItem);
		}
	}

	/// <summary>
	/// Does nothing when CanAbandonQuest refuses, and the refusal reason is discarded without any
	/// message. Online, only the quest's Length value is sent. Offline, the quest is abandoned in
	/// the local FarmData.
	/// </summary>
	public void AbandonQuest(Quest quest)
	{
		FailedActionReason reason;
		if (StageScript.Instance.FarmData.CanAbandonQuest(this, out reason))
		{
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendAbandonQuest(this, quest.Length);
			}
			else
			{
				StageScript.Instance.FarmData.AbandonQuest(quest);
			}
		}
	}

	/// <summary>
	/// Uses the same permission check as PinQuest. Online, the request is sent. Offline, it is
	/// applied locally.
	/// </summary>
	public void UnpinQuest()
	{
		FailedActionReason reason;
		if (StageScript.Instance.FarmData.CanPinQuests(this, out reason))
		{
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendUnpinQuest(this);
			}
			else
			{
				StageScript.Instance.FarmData.UnpinQuest();
			}
		}
	}

	public void PinQuest(Quest quest)
	{
		FailedActionReason reason;
		if (StageScript.Instance.FarmData.CanPinQuests(this, out reason))
		{
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendPinQuest(this, quest.Length);
			}
			else
			{
				StageScript.Instance.FarmData.PinQuest(quest);
			}
		}
	}

	protected override void Update()
	{
		// Photo mode reads its own inputs and poses the player: the player's own only open the pause
		// that ends it.
		bool photoMode = StageScript.Instance.PhotoMode;
		// Each player state reads its own inputs. Only the Idle state updates tiles and runs the
		// contextual action.
		switch (base.State)
		{
		case PlayerState.Idle:
			if (isBusy)
			{
				break;
			}
			if (photoMode)
			{
				if (input.Pause)
				{
					Pause();
				}
				break;
			}
			// Tiles are refreshed before any input is read, so every action below works on the
			// tile the player is on in this frame.
			UpdateTiles();
			bool performContextualAction = false;
			bool openShop = false;
			// The else-if chain handles at most one of these inputs per frame, in this order of
			// priority. Interact only marks the contextual action, which runs after the chain.
			if (input.Interact)
			{
				performContextualAction = true;
			}
			else if (input.Cancel)
			{
				if (ControlState == ControlStates.Planting)
				{
					ChangeSelectedItem(null);
				}
				else if (ControlState == ControlStates.Moving)
				{
					CancelMove();
				}
			}
			else if (input.Shop)
			{
				if (base.IsInHouse)
				{
					ShopHouse();
				}
				else
				{
					Shop(goToPlantsCategory: false);
				}
			}
			else if (input.QuestLog)
			{
				QuestLog();
			}
			else if (input.Map)
			{
				if (!base.IsInHouse)
				{
					ShowTeleportDialog();
				}
			}
			else if (input.Vehicle)
			{
				if (!base.IsInHouse)
				{
					if (CanSwitchVehicle)
					{
						SwitchVehicle();
					}
					else
					{
						FailedAction(FailedActionReason.FuelTankIsEmpty);
					}
				}
			}
			else if (input.Recycle)
			{
				if (!base.IsInHouse && currentTile != null)
				{
					Recycle();
				}
				else if (base.IsInHouse && currentHouseTile != null)
				{
					RecycleHouse();
				}
			}
			else if (input.MoveContent)
			{
				if (!base.IsInHouse && currentTile != null)
				{
					MoveItem();
				}
				else if (base.IsInHouse && currentHouseTile != null)
				{
					MoveItemHouse();
				}
			}
			else if (input.TextChat && StageScript.Instance.IsOnline)
			{
				(FindObjectOfType(typeof(MilkUIChat)) as MilkUIChat).Click();
			}
			else if (input.Pause)
			{
				Pause();
			}
			else if (!UsingVehicle && input.Gesture(out var gesture))
			{
				StartGesture(gesture);
			}
			else
			{
				// The release of Interact counts only when no other input was handled. It is the
				// trigger for actions that open a panel, such as the shop, the teleport and the
				// house door.
				openShop = input.InteractReleased;
			}
			// Runs on every idle frame. With both flags false it only updates availableAction for
			// the HUD.
			ContextualAction(performContextualAction, openShop);
			UpdateJumpFence();
			break;
		case PlayerState.Working:
		case PlayerState.WorkGesture:
		{
			// PerformWork fires once, after Duration, guarded by workPerformed. EndWork follows
			// after AnimationDuration. For example, start 10.0, Duration 0.5, AnimationDuration
			// 1.2: the work is applied after 10.5 and the state ends after 11.2.
			float startTime = workState.StartTime;
			if (Time.time > startTime + workState.Duration && !workPerformed)
			{
				PerformWork();
			}
			if (Time.time > startTime + workState.AnimationDuration)
			{
				EndWork();
			}
			break;
		}
		case PlayerState.Gesture:
			if (!isBusy)
			{
				// A gesture can be broken by Interact, by Cancel, or by stick movement above 0.5
				// once 0.3 seconds have passed since the animation started. Even then it ends only
				// when the gesture's middle animation has no frames.
				if (!photoMode && ((Time.time - animationStartTime > 0.3f && input.Movement.magnitude > 0.5f) || input.Interact || input.Cancel))
				{
					if (CurrentGesture.MiddleAnim.FrameCount <= 0)
					{
						EndGesture();
					}
				}
				else if (!photoMode && input.QuestLog)
				{
					QuestLog();
				}
				else if (input.Pause)
				{
					Pause();
				}
			}
			break;
		}
		// Movement input is only live when the player is idle, no panel is open and no photo is posed.
		controller.EnableInput = base.State == PlayerState.Idle && !isBusy && !photoMode;
		// Uses only the X and Z parts, so vertical movement such as jumping over a fence adds no
		// walk distance.
		walkDistance += GameMath._XZ(base.transform.position - previousPosition).magnitude;
		previousPosition = base.transform.position;
		base.Update();
	}

	public float WalkDistance => walkDistance;

	/// <summary>
	/// Turns stick input into a camera-relative border direction. A jump starts only when the
	/// player's position within the chunk cell is valid for a jump in that direction, and the fence
	/// on that border of the current tile allows jumping.
	/// </summary>
	private void UpdateJumpFence()
	{
		if (currentChunk != null)
		{
			Border? direction = BorderHelper.GetDirection(GameMath._XZ(controller.GetMovementRelativeToCamera(input.Movement)));
			if (direction.HasValue)
			{
				Int2 chunkCell;
				Vector2 posInCell = currentChunk.GetPosInCell(base.transform.position, out chunkCell);
				if (BorderHelper.IsValidFenceJumpDirection(direction.Value, posInCell))
				{
					FarmFence fence = StageScript.Instance.FarmData.GetFence(currentTileId, direction.Value);
					if (fence != null && fence.Definition.AllowJump)
					{
						StartJumpFence(fence, direction.Value);
					}
				}
			}
		}
	}

	/// <summary>
	/// This override and the overrides below send the event to the network first, when online, and
	/// then apply it locally through the base class.
	/// </summary>
	public override void StartGesture(GestureIndex gesture)
	{
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendStartGesture(this, gesture);
		}
		base.StartGesture(gesture);
	}

	public override void StartLocationGesture(IGestureLocation d, int slot, bool isWork = false)
	{
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendStartLocationGesture(this, d, slot, isWork);
		}
		base.StartLocationGesture(d, slot, isWork);
	}

	public override void EndGesture()
	{
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendEndGesture(this);
		}
		base.EndGesture();
	}

	public override void StartJumpFence(FarmFence fence, Border direction)
	{
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendJumpFence(this, fence, direction);
		}
		base.StartJumpFence(fence, direction);
	}

	/// <summary>
	/// Toggles the vehicle. The flag records whether the interrupted contextual action should be
	/// retried once the switch animation has ended.
	/// </summary>
	private void SwitchVehicle(bool contextualActionAfter = false)
	{
		UsingVehicle = !UsingVehicle;
		performContextualActionAfterVehicleSwitch = contextualActionAfter;
	}

	/// <summary>
	/// Retries the action only after getting off the vehicle, and clears the flag first so the
	/// retry runs once.
	/// </summary>
	protected override void EndedVehicleSwitch()
	{
		if (!UsingVehicle && performContextualActionAfterVehicleSwitch)
		{
			performContextualActionAfterVehicleSwitch = false;
			ContextualAction(true, false);
		}
	}

	/// <summary>
	/// forRecycle reaches IsVehicleCompatible, so the vehicle's footprint can differ between
	/// recycling and other work.
	/// </summary>
	private void UpdateTiles(bool forRecycle = false)
	{
		if (!base.IsInHouse)
		{
			UpdateFarmTiles(forRecycle);
		}
		else
		{
			UpdateHouseTiles(forRecycle);
		}
	}

	/// <summary>
	/// Leaving the house tile empty keeps the farm state and the house state apart. workableTiles
	/// is cleared before the chunk check, so the list is empty outside every chunk.
	/// </summary>
	private void UpdateFarmTiles(bool forRecycle)
	{
		FarmData farmData = StageScript.Instance.FarmData;
		currentChunk = farmData.GetChunk(farmData.GetPosToChunk(base.transform.position));
		CurrentHouseTile = null;
		workableTiles.Clear();
		if (currentChunk == null)
		{
			CurrentTile = null;
			return;
		}
		currentTileId = FarmData.GetPosToTile(base.transform.position);
		CurrentTile = farmData.GetTile(currentTileId);
		workableTiles.Add(currentTile);
		// On foot only the current tile is worked on. The vehicle's tool footprint is added only
		// while riding.
		if (!UsingVehicle)
		{
			return;
		}
		// Cells are offset around the player's centre. For toolSize.x = 3 the X offsets are -1, 0
		// and 1. For toolSize.x = 2 they are -0.5 and 0.5, scaled by TileSize before being turned
		// into tile ids.
		Int2 toolSize = GameGlobals.VehicleToolSize;
		for (int i = 0; i < toolSize.x; i++)
		{
			float offsetX = i - (toolSize.x - 1) * 0.5f;
			for (int j = 0; j < toolSize.y; j++)
			{
				float offsetZ = j - (toolSize.y - 1) * 0.5f;
				FarmTileId toolTileId = FarmData.GetPosToTile(base.transform.position + new Vector3(offsetX, 0f, offsetZ) * GameGlobals.TileSize);
				FarmChunk chunk = farmData.GetChunk(toolTileId.Chunk);
				// Cells in a missing chunk or a locked chunk are skipped, so the vehicle never
				// reaches into land that is not unlocked.
				if (chunk == null || !chunk.IsUnlocked)
				{
					continue;
				}
				FarmTile tile = farmData.GetTile(toolTileId);
				// Excluding currentTile stops it from being added twice when an offset maps back
				// onto the player's own tile. Incompatible tiles are left out.
				if (tile != null && tile != currentTile && tile.IsVehicleCompatible(currentTile, forRecycle))
				{
					workableTiles.Add(tile);
				}
			}
		}
		// The number of tiles is limited to the fuel, cut to an integer. For example, Fuel 3.7
		// with 6 tiles sorts them and keeps the 3 nearest, which includes the current tile at
		// distance 0.
		if (Fuel < workableTiles.Count)
		{
			workableTiles.Sort(SortWorkableTiles);
			workableTiles.RemoveRange((int)Fuel, workableTiles.Count - (int)Fuel);
		}
	}

	/// <summary>
	/// Inside a house, this is a point at the configured forward distance if that point lies on a
	/// house tile, and otherwise the player's own position. Outside a house, it is 0.3 units ahead.
	/// </summary>
	public Vector3 HousePlacementPosition
	{
		get
		{
			if (base.IsInHouse && house != null)
			{
				Vector3 placement = base.transform.position + base.transform.forward * GameGlobals.House_SelectedTile_ForwardDistance;
				Int2 placementTileId = HouseData.GetPosToTile(placement);
				HouseTile tile = house.HouseData.GetTile(placementTileId);
				if (tile != null)
				{
					return placement;
				}
				return base.transform.position;
			}
			return base.transform.position + base.transform.forward * 0.3f;
		}
	}

	/// <summary>
	/// Without a House, the method returns early and keeps every previous value. Otherwise it
	/// clears the farm-side state and picks the house tile under HousePlacementPosition, not under
	/// the player.
	/// </summary>
	private void UpdateHouseTiles(bool forRecycle)
	{
		if (House == null)
		{
			return;
		}
		HouseData houseData = House.HouseData;
		currentChunk = null;
		CurrentTile = null;
		workableTiles.Clear();
		currentHouseTileId = HouseData.GetPosToTile(HousePlacementPosition);
		HouseTile tile = houseData.GetTile(currentHouseTileId);
		CurrentHouseTile = tile;
	}

	/// <summary>
	/// Runs after the base sets the speeds, so the road boost multiplies freshly reset values
	/// rather than values that were already boosted. It is triggered by a change of CurrentTile.
	/// </summary>
	protected override void updateCharacterControllerParameters()
	{
		base.updateCharacterControllerParameters();
		if (currentTile != null && currentTile.Contents is FarmRoad && ((FarmRoad)currentTile.Contents).Definition.SpeedUp)
		{
			controller.BaseSpeed *= GameGlobals.PlayerSpeedBoostOnRoad;
			controller.SprintSpeed *= GameGlobals.PlayerSpeedBoostOnRoad;
		}
	}

	/// <summary>
	/// Orders tiles by Manhattan distance to the current tile, then by X, then by Y. The fixed
	/// order makes trimming to the fuel predictable: tiles (1,0) and (0,1), both at distance 1, are
	/// ordered by X, so (0,1) comes first.
	/// </summary>
	private int SortWorkableTiles(FarmTile first, FarmTile second)
	{
		FarmTileId firstId = first.TileId;
		FarmTileId secondId = second.TileId;
		int result = FarmTileId.ManhattanDistance(firstId, currentTileId).CompareTo(FarmTileId.ManhattanDistance(secondId, currentTileId));
		if (result == 0)
		{
			result = firstId._TileX.CompareTo(secondId._TileX);
		}
		if (result == 0)
		{
			result = firstId._TileY.CompareTo(secondId._TileY);
		}
		return result;
	}

	/// <summary>
	/// The farm shop needs only Quests permission. The player becomes busy at once, which blocks
	/// input, and the panel is pushed one frame later. goToPlantsCategory opens the shop on the
	/// Crop category.
	/// </summary>
	private void Shop(bool goToPlantsCategory)
	{
		FailedActionReason reason;
		if (CheckPermissions(PlayerPermissions.Quests, out reason))
		{
			Busy(BusyStates.Shop);
			StartCoroutine(Coroutines.DelayOneFrame(delegate
			{
				if (goToPlantsCategory)
				{
					FarmShopHud.SetCategory(ShopItemType.Crop);
				}
				FarmShopHud.Push();
			}, false));
		}
		else
		{
			FailedAction(reason);
		}
	}

	/// <summary>
	/// The house shop needs Full permission, and the panel is pushed one frame after the player
	/// becomes busy.
	/// </summary>
	private void ShopHouse()
	{
		FailedActionReason reason;
		if (CheckPermissions(PlayerPermissions.Full, out reason))
		{
			Busy(BusyStates.Shop);
			StartCoroutine(Coroutines.DelayOneFrame(delegate
			{
				HouseShopHud.Push();
			}, false));
		}
		else
		{
			FailedAction(reason);
		}
	}

	/// <summary>
	/// teleportIndex tells the panel where the player is: -2 when no building is given (the map
	/// key), -1 for an internal building, and otherwise the Building's own TeleportIndex.
	/// </summary>
	private void ShowTeleportDialog(BaseBuilding building = null)
	{
		int teleportIndex = -2;
		if (building is Building)
		{
			teleportIndex = (int)((Building)building).TeleportIndex;
		}
		else if (building is InternalBuilding)
		{
			teleportIndex = -1;
		}
		Busy(BusyStates.Dialog);
		StartCoroutine(Coroutines.DelayOneFrame(delegate
		{
			GameObject panel = PanelManager.Instance.Push("UI/Game/Teleport");
			TeleportPanel teleportPanel = panel.GetComponent<TeleportPanel>();
			teleportPanel.CurrentTeleportIndex = teleportIndex;
		}, false));
	}

	/// <summary>
	/// previousPosition is reset after the base moves the player, so the teleport distance is not
	/// added to walkDistance.
	/// </summary>
	public override void TeleportTo(BaseBuilding b)
	{
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendTeleport(this, b);
		}
		base.TeleportTo(b);
		previousPosition = base.transform.position;
	}

	private void ShowSellGoldDialog(Building building)
	{
		Busy(BusyStates.Dialog);
		StartCoroutine(Coroutines.DelayOneFrame(delegate
		{
			GameObject panel = PanelManager.Instance.Push("UI/Game/SellGold");
			SellGoldScreen sellGoldScreen = panel.GetComponent<SellGoldScreen>();
			sellGoldScreen.SetBuilding(building);
		}, false));
	}

	/// <summary>
	/// The pause panel is pushed at the end of the current frame rather than one frame later, as
	/// other panels are.
	/// </summary>
	private void Pause()
	{
		Busy(BusyStates.Pause);
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(delegate
		{
			PanelManager.Instance.Push("UI/Game/Pause");
		}));
	}

	/// <summary>
	/// On back, Resume waits until the end of the frame, so the rest of the frame in which the log
	/// closes still treats the player as busy.
	/// </summary>
	private void QuestLog()
	{
		Busy(BusyStates.Dialog);
		StartCoroutine(Coroutines.DelayOneFrame(delegate
		{
			GameObject panel = PanelManager.Instance.Push("UI/Game/QuestLog");
			panel.GetComponent<QuestLogScreen>().OnBack += delegate
			{
				StartCoroutine(Coroutines.DelayUntilEndOfFrame(Resume));
			};
		}, false));
	}

	/// <summary>
	/// Drops repeats within 0.6 real-time seconds. For example, failures at 5.0 and 5.4 show one
	/// message, and one at 5.7 shows again. The message appears above the current tile, or above
	/// the player when there is no tile or the failure is an empty fuel tank.
	/// </summary>
	private void FailedAction(FailedActionReason reason)
	{
		if (!(Time.realtimeSinceStartup - lastFailedAction < 0.6f))
		{
			lastFailedAction = Time.realtimeSinceStartup;
			if (this.OnFailedAction != null)
			{
				this.OnFailedAction(reason);
			}
			if (reason == FailedActionReason.FuelTankIsEmpty || currentTile == null)
			{
				FloatingText.LogError(FarmHelper.Localize(reason), base.transform.position);
			}
			else
			{
				FloatingText.LogError(FarmHelper.Localize(reason), currentTile.WorldPosition);
			}
		}
	}

	/// <summary>
	/// availableAction is written on every call, including the preview calls made each frame. A
	/// failure is reported only for an actual press that has a reason other than the enum's zero
	/// value.
	/// </summary>
	public bool ContextualAction(bool pressed, bool released)
	{
		FailedActionReason failReason;
		bool succeeded = ((!base.IsInHouse) ? ContextualAction(pressed, released, out failReason, out availableAction) : HouseContextualAction(pressed, released, out failReason, out availableAction));
		if (pressed && !succeeded && failReason != 0)
		{
			FailedAction(failReason);
			Debug.Log("Failed contextual action: " + failReason);
		}
		return succeeded;
	}

	/// <summary>
	/// Removes items from the back one by one, so each one's event handler is removed. Only then
	/// are listeners told that moving has ended, and the state returns to Default.
	/// </summary>
	private void EndMove()
	{
		while (moveItems.Count > 0)
		{
			RemoveMoveItem(moveItems.Count - 1);
		}
		if (this.OnEndMovingItems != null)
		{
			this.OnEndMovingItems();
		}
		moveItems.Clear();
		ControlState = ControlStates.Default;
	}

	/// <summary>
	/// Cancel undoes only the item queued last. The player stays in Moving until the queue is
	/// empty.
	/// </summary>
	private void CancelMove()
	{
		if (moveItems.Count > 0)
		{
			RemoveMoveItem(moveItems.Count - 1);
		}
		if (moveItems.Count == 0)
		{
			ControlState = ControlStates.Default;
		}
	}

	/// <summary>
	/// Runs the recycle check with doIt true and reports any failure reason to the player.
	/// </summary>
	public bool Recycle()
	{
		FailedActionReason failReason;
		bool recycled = Recycle(doIt: true, out failReason);
		if (!recycled)
		{
			FailedAction(failReason);
			Debug.Log("Failed recycle action: " + failReason);
		}
		return recycled;
	}

	public bool RecycleHouse()
	{
		FailedActionReason failReason;
		bool recycled = RecycleHouse(doIt: true, out failReason);
		if (!recycled)
		{
			FailedAction(failReason);
			Debug.Log("Failed recycle action: " + failReason);
		}
		return recycled;
	}

	private void RotateItemBeingPlaced()
	{
		extraRotation++;
	}

	/// <summary>
	/// In Planting, the move button rotates the item being placed. In Default or Moving, the fence
	/// on the facing border is picked up before the tile's contents. Contents that cannot be moved
	/// return false with no rotation. Other cases, such as an empty tile, a duplicate or a full
	/// queue, rotate the item instead, so the same button turns the item waiting to be placed.
	/// </summary>
	public bool MoveItem()
	{
		if (ControlState != ControlStates.Default && ControlState != ControlStates.Moving)
		{
			if (ControlState == ControlStates.Planting)
			{
				RotateItemBeingPlaced();
			}
			return false;
		}
		FailedActionReason failReason;
		if (!CheckPermissions(PlayerPermissions.Full, out failReason))
		{
			FailedAction(failReason);
			return false;
		}
		Border border;
		FarmTileId borderTileId = StageScript.Instance.FarmData.GetPosToBorder(base.transform.position, base.OrientationRotation, out border);
		FarmFence fence = StageScript.Instance.FarmData.GetFence(borderTileId, border);
		if (fence != null && !CheckMoveItemsContains(fence, out var _) && moveItems.Count < GameGlobals.MoveItemQueueSize)
		{
			ControlState = ControlStates.Moving;
			// If the fence is recycled elsewhere while queued, OnMoveFenceRecycle takes it out of
			// the queue.
			fence.OnRecycle += OnMoveFenceRecycle;
			MoveItemData item = new MoveItemData(fence);
			moveItems.Add(item);
			if (this.OnAddMovingItem != null)
			{
				this.OnAddMovingItem();
			}
			// Only the first queued item resets the rotation and is announced as the item now
			// being placed. Later items wait in the queue.
			if (moveItems.Count == 1)
			{
				extraRotation = 0;
				if (this.OnStartMovingItem != null)
				{
					this.OnStartMovingItem(item);
				}
			}
			return true;
		}
		if (currentTile != null && !currentTile.IsEmpty)
		{
			if (currentTile.Contents.CanBeMoved)
			{
				if (!CheckMoveItemsContains(currentTile, out var _) && moveItems.Count < GameGlobals.MoveItemQueueSize)
				{
					ControlState = ControlStates.Moving;
					MoveItemData item = new MoveItemData(currentTile);
					moveItems.Add(item);
					if (this.OnAddMovingItem != null)
					{
						this.OnAddMovingItem();
					}
					currentTile.OnChangeContents += OnMoveTileChangeContents;
					if (moveItems.Count == 1)
					{
						extraRotation = 0;
						if (this.OnStartMovingItem != null)
						{
							this.OnStartMovingItem(item);
						}
					}
					return true;
				}
			}
			else
			{
				return false;
			}
		}
		RotateItemBeingPlaced();
		return false;
	}

	/// <summary>
	/// The house version of MoveItem. On a surface decoration that holds appliances, the appliance
	/// nearest the player is picked up instead of the decoration. If that appliance is already
	/// queued or the queue is full, the press rotates instead.
	/// </summary>
	public bool MoveItemHouse()
	{
		if (ControlState != ControlStates.Default && ControlState != ControlStates.Moving)
		{
			if (ControlState == ControlStates.Planting)
			{
				RotateItemBeingPlaced();
			}
			return false;
		}
		FailedActionReason failReason;
		if (!CheckPermissions(PlayerPermissions.Full, out failReason))
		{
			FailedAction(failReason);
			return false;
		}
		if (currentHouseTile != null && !currentHouseTile.IsEmptyAny)
		{
			HouseTileContents contentsAny = currentHouseTile.ContentsAny;
			if (contentsAny.Category == HouseTileContentsType.Decoration && ((HouseDecorationDefinition)contentsAny.Definition).IsSurface)
			{
				HouseDecoration decoration = contentsAny.BaseFurniture as HouseDecoration;
				HouseAppliance closestUsedAppliance = decoration.GetClosestUsedAppliance(base.transform.position);
				if (closestUsedAppliance != null)
				{
					if (!CheckMoveItemsContains(closestUsedAppliance, out var _) && moveItems.Count < GameGlobals.MoveItemQueueSize)
					{
						ControlState = ControlStates.Moving;
						closestUsedAppliance.OnRemoved += OnMoveApplianceRecycle;
						MoveItemData item = new MoveItemData(closestUsedAppliance);
						moveItems.Add(item);
						if (this.OnAddMovingItem != null)
						{
							this.OnAddMovingItem();
						}
						if (moveItems.Count == 1)
						{
							extraRotation = 0;
							if (this.OnStartMovingItem != null)
							{
								this.OnStartMovingItem(item);
							}
						}
						return true;
					}
					RotateItemBeingPlaced();
					return false;
				}
			}
			if (contentsAny.CanBeMoved)
			{
				if (!CheckMoveItemsContains(currentHouseTile, out var _) && moveItems.Count < GameGlobals.MoveItemQueueSize)
				{
					ControlState = ControlStates.Moving;
					MoveItemData item = new MoveItemData(currentHouseTile);
					moveItems.Add(item);
					if (this.OnAddMovingItem != null)
					{
						this.OnAddMovingItem();
					}
					currentHouseTile.OnChangeContents += OnMoveTileChangeContents;
					if (moveItems.Count == 1)
					{
						extraRotation = 0;
						if (this.OnStartMovingItem != null)
						{
							this.OnStartMovingItem(item);
						}
					}
					return true;
				}
			}
			else
			{
				return false;
			}
		}
		RotateItemBeingPlaced();
		return false;
	}

	/// <summary>
	/// Linear search matching both the tag and the reference. index is -1 when nothing matches. The
	/// other overloads below work the same way for their own item kind.
	/// </summary>
	private bool CheckMoveItemsContains(FarmTile tile, out int index)
	{
		for (int i = 0; i < moveItems.Count; i++)
		{
			MoveItemData moveItemData = moveItems[i];
			if (moveItemData.itemType != MoveItemData.ItemType.FarmTile || moveItemData.farmTile != tile)
			{
				continue;
			}
			index = i;
			return true;
		}
		index = -1;
		return false;
	}

	private bool CheckMoveItemsContains(HouseTile tile, out int index)
	{
		for (int i = 0; i < moveItems.Count; i++)
		{
			MoveItemData moveItemData = moveItems[i];
			if (moveItemData.itemType != MoveItemData.ItemType.HouseTile || moveItemData.houseTile != tile)
			{
				continue;
			}
			index = i;
			return true;
		}
		index = -1;
		return false;
	}

	private bool CheckMoveItemsContains(FarmFence fence, out int index)
	{
		for (int i = 0; i < moveItems.Count; i++)
		{
			MoveItemData moveItemData = moveItems[i];
			if (moveItemData.itemType != MoveItemData.ItemType.Fence || moveItemData.fence != fence)
			{
				continue;
			}
			index = i;
			return true;
		}
		index = -1;
		return false;
	}

	private bool CheckMoveItemsContains(HouseAppliance appliance, out int index)
	{
		for (int i = 0; i < moveItems.Count; i++)
		{
			MoveItemData moveItemData = moveItems[i];
			if (moveItemData.itemType != MoveItemData.ItemType.Appliance || moveItemData.appliance != appliance)
			{
				continue;
			}
			index = i;
			return true;
		}
		index = -1;
		return false;
	}

	/// <summary>
	/// An index out of range is ignored. The handler matching the item kind is removed before the
	/// entry is dropped.
	/// </summary>
	private void RemoveMoveItem(int index)
	{
		if (index < 0 || index >= moveItems.Count)
		{
			return;
		}
		MoveItemData moveItemData = moveItems[index];
		switch (moveItemData.itemType)
		{
		case MoveItemData.ItemType.FarmTile:
			moveItemData.farmTile.OnChangeContents -= OnMoveTileChangeContents;
			break;
		case MoveItemData.ItemType.HouseTile:
			moveItemData.houseTile.OnChangeContents -= OnMoveTileChangeContents;
			break;
		case MoveItemData.ItemType.Fence:
			moveItemData.fence.OnRecycle -= OnMoveFenceRecycle;
			break;
		}
		moveItems.RemoveAt(index);
	}

	/// <summary>
	/// Any change of contents on a queued tile, such as another player moving or recycling it,
	/// drops that tile from the queue and ends moving once the queue is empty. A call for a tile
	/// that is no longer queued just removes the handler.
	/// </summary>
	private void OnMoveTileChangeContents(FarmTile tile, FarmTileContents contents)
	{
		if (ControlState == ControlStates.Moving && CheckMoveItemsContains(tile, out var index))
		{
			RemoveMoveItem(index);
			if (moveItems.Count == 0)
			{
				EndMove();
			}
		}
		else
		{
			tile.OnChangeContents -= OnMoveTileChangeContents;
		}
	}

	private void OnMoveTileChangeContents(HouseTile tile, HouseTileContents contents)
	{
		if (ControlState == ControlStates.Moving && CheckMoveItemsContains(tile, out var index))
		{
			RemoveMoveItem(index);
			if (moveItems.Count == 0)
			{
				EndMove();
			}
		}
		else
		{
			tile.OnChangeContents -= OnMoveTileChangeContents;
		}
	}

	private void OnMoveApplianceRecycle(HouseAppliance appliance)
	{
		if (ControlState == ControlStates.Moving && CheckMoveItemsContains(appliance, out var index))
		{
			RemoveMoveItem(index);
			if (moveItems.Count == 0)
			{
				EndMove();
			}
		}
		else
		{
			appliance.OnRemoved -= OnMoveApplianceRecycle;
		}
	}

	private void OnMoveFenceRecycle(FarmFence fence)
	{
		if (ControlState == ControlStates.Moving && CheckMoveItemsContains(fence, out var index))
		{
			RemoveMoveItem(index);
			if (moveItems.Count == 0)
			{
				EndMove();
			}
		}
		else
		{
			fence.OnRecycle -= OnMoveFenceRecycle;
		}
	}

	/// <summary>
	/// Works out what the farm action would be, and starts it when performWork (press) or openShop
	/// (release) is set. Without a tile, Default offers the shop, Moving is denied, and Planting
	/// continues only for fences, because a fence is placed on a border and needs no tile under the
	/// player.
	/// </summary>
	private bool ContextualAction(bool performWork, bool openShop, out FailedActionReason failReason, out PlayerAvailableAction availableAction)
	{
		FarmTile farmTile = currentTile;
		if (farmTile == null)
		{
			switch (controlState)
			{
			case ControlStates.Default:
				if (CheckPermissions(PlayerPermissions.Quests, out failReason))
				{
					availableAction = PlayerAvailableAction.Shop;
					if (openShop)
					{
						Shop(goToPlantsCategory: false);
					}
					failReason = FailedActionReason.None;
					return true;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			case ControlStates.Moving:
				failReason = FailedActionReason.NoTile;
				availableAction = PlayerAvailableAction.MoveDenied;
				return false;
			case ControlStates.Planting:
				if (selectedShopItem == null || selectedShopItem.Category != ShopItemType.Fence)
				{
					failReason = FailedActionReason.NoTile;
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				break;
			}
		}
		switch (controlState)
		{
		case ControlStates.Default:
			// An empty tile is plowed first. Once it is plowed, the action becomes opening the
			// shop on the Crop category.
			if (farmTile.IsEmpty)
			{
				if (farmTile.Floor != FarmTileState.Plow)
				{
					// Work is called with false as its second argument. Here it serves as the
					// check for whether plowing is possible, and the plowing itself starts through
					// StartWorking over all workable tiles.
					if (StageScript.Instance.FarmData.Work(this, false, farmTile, WorkType.Plow, out failReason, null, -1))
					{
						availableAction = PlayerAvailableAction.Plow;
						if (performWork)
						{
							StartWorking(WorkType.Plow, WorkableTiles);
						}
						return true;
					}
					availableAction = PlayerAvailableAction.PlowDenied;
					return false;
				}
				if (CheckPermissions(PlayerPermissions.Quests, out failReason))
				{
					availableAction = PlayerAvailableAction.Shop;
					if (openShop)
					{
						Shop(goToPlantsCategory: true);
					}
					failReason = FailedActionReason.None;
					return true;
				}
				availableAction = PlayerAvailableAction.Shop;
				return false;
			}
			switch (farmTile.Contents.Category)
			{
			case FarmTileContentsType.Crop:
			{
				FarmCrop farmCrop = farmTile.Contents as FarmCrop;
				switch (farmCrop.State)
				{
				// A growing crop is watered with Refill work, and a ripe one is harvested. Both
				// need Harvest permission.
				case FarmCrop.PlantState.Growing:
					if (CheckPermissions(PlayerPermissions.Harvest, out failReason))
					{
						availableAction = PlayerAvailableAction.Water;
						if (performWork)
						{
							StartWorking(WorkType.Refill, WorkableTiles);
						}
						failReason = FailedActionReason.None;
						return true;
					}
					availableAction = PlayerAvailableAction.WaterDenied;
					return false;
				case FarmCrop.PlantState.ReadyToHarvest:
					if (CheckPermissions(PlayerPermissions.Harvest, out failReason))
					{
						availableAction = PlayerAvailableAction.Harvest;
						if (performWork)
						{
							StartWorking(WorkType.Harvest, WorkableTiles);
						}
						failReason = FailedActionReason.None;
						return true;
					}
					availableAction = PlayerAvailableAction.HarvestDenied;
					return false;
				}
				break;
			}
			case FarmTileContentsType.Tree:
			{
				FarmTree farmTree = farmTile.Contents as FarmTree;
				switch (farmTree.State)
				{
				case FarmTree.TreeState.ReadyToGather:
					if (CheckPermissions(PlayerPermissions.Harvest, out failReason))
					{
						availableAction = PlayerAvailableAction.Harvest;
						if (performWork)
						{
							StartWorking(WorkType.Harvest, WorkableTiles);
						}
						failReason = FailedActionReason.None;
						return true;
					}
					availableAction = PlayerAvailableAction.HarvestDenied;
					return false;
				case FarmTree.TreeState.WaitingSeason:
					availableAction = PlayerAvailableAction.HarvestDenied;
					failReason = FailedActionReason.TreeNotReady;
					return false;
				}
				break;
			}
			case FarmTileContentsType.Animal:
			{
				AnimalFieldContents animalFieldContents = farmTile.Contents as AnimalFieldContents;
				switch (animalFieldContents.State)
				{
				case AnimalFieldContents.AnimalState.ReadyToHarvest:
					if (CheckPermissions(PlayerPermissions.Harvest, out failReason))
					{
						availableAction = PlayerAvailableAction.Harvest;
						if (performWork)
						{
							StartWorking(WorkType.Harvest, WorkableTiles);
						}
						failReason = FailedActionReason.None;
						return true;
					}
					availableAction = PlayerAvailableAction.HarvestDenied;
					return false;
				case AnimalFieldContents.AnimalState.Growing:
					availableAction = PlayerAvailableAction.FeedDenied;
					// Feeding starts out as denied and becomes Feed only when Quests permission
					// and the field's CanBeFilled both pass. A press while riding gets off the
					// vehicle first and retries afterwards.
					if (CheckPermissions(PlayerPermissions.Quests, out failReason) && animalFieldContents.Field.CanBeFilled(out failReason))
					{
						availableAction = PlayerAvailableAction.Feed;
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Refill, WorkableTiles);
							}
						}
						return true;
					}
					return false;
				}
				break;
			}
			case FarmTileContentsType.Pond:
				switch ((farmTile.Contents as PondContents).Pond.State)
				{
				case Pond.PondState.ReadyToHarvest:
					if (CheckPermissions(PlayerPermissions.Harvest, out failReason))
					{
						availableAction = PlayerAvailableAction.Fish;
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Harvest, WorkableTiles);
							}
						}
						failReason = FailedActionReason.None;
						return true;
					}
					availableAction = PlayerAvailableAction.FishDenied;
					return false;
				case Pond.PondState.Waiting:
					availableAction = PlayerAvailableAction.FishDenied;
					failReason = FailedActionReason.PondNotReady;
					return false;
				}
				break;
			case FarmTileContentsType.Flower:
			{
				FarmFlower farmFlower = farmTile.Contents as FarmFlower;
				// Permission is checked once. A ready flower is harvested, and a flower in any
				// other state is watered.
				if (CheckPermissions(PlayerPermissions.Harvest, out failReason))
				{
					switch (farmFlower.State)
					{
					case FarmFlower.FlowerState.ReadyToHarvest:
						availableAction = PlayerAvailableAction.Harvest;
						if (performWork)
						{
							StartWorking(WorkType.Harvest, WorkableTiles);
						}
						break;
					default:
						availableAction = PlayerAvailableAction.Water;
						if (performWork)
						{
							StartWorking(WorkType.Refill, WorkableTiles);
						}
						break;
					}
					failReason = FailedActionReason.None;
					return true;
				}
				availableAction = PlayerAvailableAction.WaterDenied;
				return false;
			}
			case FarmTileContentsType.InternalBuilding:
			{
				InternalBuildingTileContents internalBuildingTileContents = farmTile.Contents as InternalBuildingTileContents;
				switch (internalBuildingTileContents.Building.InternalType)
				{
				// Unlocking a chunk opens a confirmation on release, which shows the price.
				// Confirming starts Harvest work on the tile.
				case InternalBuildingTypes.UnlockChunk:
					if (CheckPermissions(PlayerPermissions.Full, out failReason))
					{
						if (internalBuildingTileContents.Building.CanInteract(this, out failReason))
						{
							availableAction = PlayerAvailableAction.BuyChunk;
							if (openShop)
							{
								if (UsingVehicle)
								{
									SwitchVehicle(contextualActionAfter: true);
								}
								else
								{
									ShowChunkUnlockConfirmationDialog(farmTile);
								}
							}
							return true;
						}
						availableAction = PlayerAvailableAction.BuyChunkDenied;
						return false;
					}
					availableAction = PlayerAvailableAction.BuyChunkDenied;
					return false;
				case InternalBuildingTypes.SpawnPoint:
					availableAction = PlayerAvailableAction.Teleport;
					failReason = FailedActionReason.None;
					if (openShop)
					{
						ShowTeleportDialog(internalBuildingTileContents.BaseBuilding);
					}
					return true;
				}
				break;
			}
			case FarmTileContentsType.Building:
			{
				BuildingTileContents buildingTileContents = farmTile.Contents as BuildingTileContents;
				// Each interaction kind maps to its own action, allowed or denied. Teleport and
				// SellGold open a panel on release. Every other interaction starts Harvest work on
				// a press, after getting off any vehicle.
				if (CheckPermissions(buildingTileContents.Building.RequiredPermissions, out failReason))
				{
					bool canInteract = buildingTileContents.Building.CanInteract(this, out failReason);
					switch (buildingTileContents.Building.Definition.Interaction)
					{
					case BuildingDefinition.BuildingInteractions.PurchaseResources:
					case BuildingDefinition.BuildingInteractions.ExchangeCurrency:
					case BuildingDefinition.BuildingInteractions.ExchangeResources:
						availableAction = ((!canInteract) ? PlayerAvailableAction.MakeRecipeDenied : PlayerAvailableAction.MakeRecipe);
						break;
					case BuildingDefinition.BuildingInteractions.RefillFuel:
						availableAction = ((!canInteract) ? PlayerAvailableAction.FillFuelDenied : PlayerAvailableAction.FillFuel);
						break;
					case BuildingDefinition.BuildingInteractions.SellResources:
					case BuildingDefinition.BuildingInteractions.SellGold:
						availableAction = ((!canInteract) ? PlayerAvailableAction.SellResourcesDenied : PlayerAvailableAction.SellResources);
						break;
					case BuildingDefinition.BuildingInteractions.Teleport:
						availableAction = ((!canInteract) ? PlayerAvailableAction.TeleportDenied : PlayerAvailableAction.Teleport);
						break;
					default:
						availableAction = ((!canInteract) ? PlayerAvailableAction.InteractDenied : PlayerAvailableAction.Interact);
						break;
					}
					if (canInteract)
					{
						if (buildingTileContents.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport)
						{
							if (openShop)
							{
								ShowTeleportDialog(buildingTileContents.Building);
							}
						}
						else if (buildingTileContents.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.SellGold)
						{
							if (openShop)
							{
								ShowSellGoldDialog(buildingTileContents.Building);
							}
						}
						else if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Harvest, farmTile);
							}
						}
						return true;
					}
					return false;
				}
				availableAction = PlayerAvailableAction.HarvestDenied;
				return false;
			}
			case FarmTileContentsType.Decoration:
			{
				DecorationTileContents decorationTileContents = farmTile.Contents as DecorationTileContents;
				// Only gesture decorations require getting off the vehicle, and only on a press.
				// Decoration.Interact gets both flags and decides what they do. Listeners are told
				// only when it returns true.
				if (decorationTileContents.Decoration.Definition.IsInteractable && CheckPermissions(decorationTileContents.Decoration.Definition.RequiredInteractionPermissions, out failReason))
				{
					availableAction = PlayerAvailableAction.Interact;
					if (performWork || openShop)
					{
						if (decorationTileContents.Decoration.Definition.IsGesture && UsingVehicle && performWork)
						{
							SwitchVehicle(contextualActionAfter: true);
						}
						else
						{
							if (decorationTileContents.Decoration.Interact(this, performWork, openShop) && this.OnDecorationInteract != null)
							{
								this.OnDecorationInteract(decorationTileContents.Decoration);
							}
						}
					}
					return true;
				}
				break;
			}
			case FarmTileContentsType.House:
			{
				HouseBuildingTileContents houseBuildingTileContents = farmTile.Contents as HouseBuildingTileContents;
				// A finished house is entered on release. An unfinished house needs Full
				// permission and takes resources through Harvest work on a press.
				if (houseBuildingTileContents.House.IsComplete)
				{
					availableAction = PlayerAvailableAction.Interact;
					if (openShop)
					{
						if (UsingVehicle)
						{
							SwitchVehicle(contextualActionAfter: true);
						}
						else
						{
							EnterHouse(houseBuildingTileContents.House);
						}
					}
					failReason = FailedActionReason.None;
					return true;
				}
				if (CheckPermissions(PlayerPermissions.Full, out failReason))
				{
					bool canInteract = houseBuildingTileContents.House.CanInteract(this, out failReason);
					availableAction = ((!canInteract) ? PlayerAvailableAction.BuyResourcesDenied : PlayerAvailableAction.BuyResources);
					if (canInteract)
					{
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Harvest, farmTile);
							}
						}
						return true;
					}
					return false;
				}
				availableAction = PlayerAvailableAction.BuyResourcesDenied;
				return false;
			}
			}
			// A kind of contents that was not handled above falls through to offering the shop,
			// which returns false.
			break;
		case ControlStates.Planting:
			switch (selectedShopItem.Category)
			{
			case ShopItemType.Fence:
				if (CheckPermissions(PlayerPermissions.Build, out failReason))
				{
					FarmMoney price;
					Border border;
					// The fence goes on the tile border the player faces. An odd number of rotate
					// presses flips it.
					FarmTileId borderTileId = StageScript.Instance.FarmData.GetPosToBorder(base.transform.position, base.OrientationRotation, out border);
					bool flip = extraRotation % 2 == 1;
					if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out price, out failReason) && StageScript.Instance.FarmData.CanPlaceFence(borderTileId, border, out failReason))
					{
						availableAction = PlayerAvailableAction.BuyShopItem;
						if (farmTile == null)
						{
							// When the player stands on no tile, GetFenceSafeTile supplies a tile
							// for the work and may change the border so that it is relative to
							// that tile.
							farmTile = StageScript.Instance.FarmData.GetFenceSafeTile(borderTileId, border, out border);
						}
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Place, farmTile, BorderHelper.EncodeBorderFlip(border, flip), selectedShopItem);
							}
						}
						return true;
					}
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			case ShopItemType.Building:
			case ShopItemType.House:
			case ShopItemType.Decoration:
			case ShopItemType.InternalBuilding:
			{
				// Houses need Full permission and the other multi-tile items need Build.
				// CanPlaceBuilding returns the anchor tile into farmTile, and StartWorking uses
				// that tile.
				PlayerPermissions additionalPermissions = PlayerPermissions.Build;
				if (selectedShopItem.Category == ShopItemType.House)
				{
					additionalPermissions = PlayerPermissions.Full;
				}
				if (CheckPermissions(additionalPermissions, out failReason))
				{
					FarmMoney price2;
					if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out price2, out failReason) && StageScript.Instance.FarmData.CanPlaceBuilding(selectedShopItem as BaseBuildingDefinition, base.transform.position, PlacementRotation, out farmTile, out failReason))
					{
						availableAction = PlayerAvailableAction.BuyShopItem;
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Place, farmTile, PlacementRotation, selectedShopItem);
							}
						}
						return true;
					}
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			}
			case ShopItemType.Tree:
			case ShopItemType.Animal:
			case ShopItemType.Pond:
			case ShopItemType.Road:
			case ShopItemType.Flower:
				if (CheckPermissions(PlayerPermissions.Build, out failReason))
				{
					FarmMoney price3;
					// These items take a single empty tile under the player. They are placed with
					// StartWorking's default rotation.
					if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out price3, out failReason) && farmTile.CheckEmpty(out failReason))
					{
						availableAction = PlayerAvailableAction.BuyShopItem;
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorking(WorkType.Place, farmTile, selectedShopItem);
							}
						}
						return true;
					}
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			// Crops are planted on every workable tile. When the only problem is unplowed land,
			// the same press plows instead, so holding the button plows first and then plants.
			case ShopItemType.Crop:
				if (CheckQuestPermissions(PlayerPermissions.Plant, selectedShopItem, out failReason))
				{
					FarmMoney price4;
					if (StageScript.Instance.FarmData.CanBuy(this, selectedShopItem, out price4, out failReason) && farmTile.CanPlant(out failReason))
					{
						availableAction = PlayerAvailableAction.BuyShopItem;
						if (performWork)
						{
							StartWorking(WorkType.Place, WorkableTiles, selectedShopItem);
						}
						return true;
					}
					if (failReason == FailedActionReason.LandNotPlowed)
					{
						if (StageScript.Instance.FarmData.Work(this, false, farmTile, WorkType.Plow, out failReason, null, -1))
						{
							availableAction = PlayerAvailableAction.Plow;
							if (performWork)
							{
								StartWorking(WorkType.Plow, WorkableTiles);
							}
							return true;
						}
						availableAction = PlayerAvailableAction.BuyShopItemDenied;
						return false;
					}
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			}
			break;
		case ControlStates.Moving:
		{
			// Moving with an empty queue breaks out to the shop fallback at the end of the method.
			if (moveItems.Count == 0)
			{
				break;
			}
			MoveItemData moveItemData = moveItems[0];
			// When the player stands on contents other than the queued item itself, a teleport
			// building or spawn point there takes priority over placing, and its dialog opens on
			// release.
			if (!farmTile.IsEmpty && (moveItemData.itemType != MoveItemData.ItemType.FarmTile || moveItemData.farmTile.Contents != farmTile.Contents))
			{
				switch (farmTile.Contents.Category)
				{
				case FarmTileContentsType.Building:
				{
					BuildingTileContents buildingTileContents = farmTile.Contents as BuildingTileContents;
					if (buildingTileContents.Building.Definition.Interaction == BuildingDefinition.BuildingInteractions.Teleport && CheckPermissions(buildingTileContents.Building.RequiredPermissions, out failReason))
					{
						bool canInteract = buildingTileContents.Building.CanInteract(this, out failReason);
						availableAction = ((!canInteract) ? PlayerAvailableAction.TeleportDenied : PlayerAvailableAction.Teleport);
						if (canInteract)
						{
							if (openShop)
							{
								ShowTeleportDialog(buildingTileContents.Building);
							}
							return true;
						}
						return false;
					}
					break;
				}
				case FarmTileContentsType.InternalBuilding:
				{
					InternalBuildingTileContents internalBuildingTileContents = farmTile.Contents as InternalBuildingTileContents;
					if (internalBuildingTileContents.Building.InternalType == InternalBuildingTypes.SpawnPoint)
					{
						availableAction = PlayerAvailableAction.Teleport;
						failReason = FailedActionReason.None;
						if (openShop)
						{
							ShowTeleportDialog(internalBuildingTileContents.BaseBuilding);
						}
						return true;
					}
					break;
				}
				}
			}
			// The head of the queue decides the placement rule. After a successful move starts,
			// that item leaves the queue, and moving ends once the queue is empty.
			switch (moveItemData.itemType)
			{
			case MoveItemData.ItemType.Fence:
				if (moveItemData.fence != null)
				{
					if (CheckPermissions(PlayerPermissions.Full, out failReason))
					{
						availableAction = PlayerAvailableAction.Move;
						Border fenceBorder;
						FarmTileId borderTileId = StageScript.Instance.FarmData.GetPosToBorder(base.transform.position, base.OrientationRotation, out fenceBorder);
						bool flip = extraRotation % 2 == 1;
						if (StageScript.Instance.FarmData.CanMoveFence(this, moveItemData.fence, borderTileId, fenceBorder, out failReason))
						{
							availableAction = PlayerAvailableAction.Move;
							if (performWork)
							{
								if (UsingVehicle)
								{
									SwitchVehicle(contextualActionAfter: true);
								}
								else
								{
									StartMoving(moveItemData.fence, farmTile, fenceBorder, flip);
									RemoveMoveItem(0);
									if (moveItems.Count == 0)
									{
										EndMove();
									}
								}
							}
							return true;
						}
					}
					availableAction = PlayerAvailableAction.MoveDenied;
					return false;
				}
				break;
			case MoveItemData.ItemType.FarmTile:
				if (moveItemData.farmTile != null)
				{
					if (CheckPermissions(PlayerPermissions.Full, out failReason))
					{
						if (!moveItemData.farmTile.IsEmpty)
						{
							if (moveItemData.farmTile.Contents is BaseBuildingTileContents)
							{
								FarmTile toTile;
								// Buildings are checked against the player's position and
								// PlacementRotation. CanMoveBuilding returns the destination tile.
								if (StageScript.Instance.FarmData.CanMoveBuilding(((BaseBuildingTileContents)moveItemData.farmTile.Contents).BaseBuilding, base.transform.position, PlacementRotation, out toTile, out failReason))
								{
									availableAction = PlayerAvailableAction.Move;
									if (performWork)
									{
										if (UsingVehicle)
										{
											SwitchVehicle(contextualActionAfter: true);
										}
										else
										{
											StartMoving(moveItemData.farmTile, toTile);
											RemoveMoveItem(0);
											if (moveItems.Count == 0)
											{
												EndMove();
											}
										}
									}
									return true;
								}
								availableAction = PlayerAvailableAction.MoveDenied;
								return false;
							}
							if (moveItemData.farmTile.Contents is FarmCrop)
							{
								// A crop can only move onto an empty, plowed tile. Other
								// single-tile contents, handled below, need an empty grass tile.
								if (farmTile.IsEmpty && farmTile.Floor == FarmTileState.Plow)
								{
									availableAction = PlayerAvailableAction.Move;
									if (performWork)
									{
										StartMoving(moveItemData.farmTile, farmTile);
										RemoveMoveItem(0);
										if (moveItems.Count == 0)
										{
											EndMove();
										}
									}
									return true;
								}
								availableAction = PlayerAvailableAction.MoveDenied;
								failReason = FailedActionReason.LandNotEmpty;
								return false;
							}
							if (farmTile.IsEmpty && farmTile.IsGrass)
							{
								availableAction = PlayerAvailableAction.Move;
								if (performWork)
								{
									StartMoving(moveItemData.farmTile, farmTile);
									RemoveMoveItem(0);
									if (moveItems.Count == 0)
									{
										EndMove();
									}
								}
								return true;
							}
							availableAction = PlayerAvailableAction.MoveDenied;
							failReason = FailedActionReason.LandNotEmpty;
							return false;
						}
					}
					else
					{
						availableAction = PlayerAvailableAction.MoveDenied;
						return false;
					}
				}
				break;
			}
			// The queued item has no usable reference, or its tile is empty, or the item kind has
			// no farm rule. In each case the move is denied.
			availableAction = PlayerAvailableAction.MoveDenied;
			failReason = FailedActionReason.NoTile;
			return false;
		}
		}
		// Used when no case above returned. The HUD offers the shop, the shop opens on the Crop
		// category on release, and the method still returns false.
		availableAction = PlayerAvailableAction.Shop;
		if (openShop)
		{
			Shop(goToPlantsCategory: true);
		}
		failReason = FailedActionReason.None;
		return false;
	}

	/// <summary>
	/// With doIt false, this only checks. With doIt true, tiles are refreshed for recycling first
	/// and a confirmation is shown. A fence on the facing border takes priority over the tile, and
	/// its border is passed to StartWorking as the rotation value.
	/// </summary>
	private bool Recycle(bool doIt, out FailedActionReason failReason)
	{
		if (doIt)
		{
			UpdateTiles(forRecycle: true);
		}
		FarmTile farmTile = currentTile;
		failReason = FailedActionReason.None;
		if (farmTile == null)
		{
			return false;
		}
		Border fenceBorder;
		FarmTileId borderTileId = StageScript.Instance.FarmData.GetPosToBorder(base.transform.position, base.OrientationRotation, out fenceBorder);
		FarmFence fence = StageScript.Instance.FarmData.GetFence(borderTileId, fenceBorder);
		if (fence != null)
		{
			if (CheckPermissions(PlayerPermissions.Full, out failReason))
			{
				if (doIt)
				{
					ShowRecycleConfirmationDialog(fence.Definition, delegate
					{
						StartWorking(WorkType.Recycle, farmTile, (int)fenceBorder);
					});
				}
				return true;
			}
			return false;
		}
		if (farmTile.IsEmpty)
		{
			if (farmTile.CanRecycle() && CheckPermissions(PlayerPermissions.Full, out failReason))
			{
				if (StageScript.Instance.FarmData.Work(this, false, farmTile, WorkType.Recycle, out failReason, null, -1))
				{
					if (doIt)
					{
						if (UsingVehicle && WorkableTiles.Count > 1)
						{
							// The list is copied because the confirmation callback runs later,
							// after UpdateTiles or StartMoving may already have cleared and
							// refilled workableTiles.
							List<FarmTile> workableTilesCopy = new List<FarmTile>(WorkableTiles);
							ShowRecycleConfirmationDialog(workableTilesCopy.Count, delegate
							{
								StartWorking(WorkType.Recycle, workableTilesCopy, -1);
							});
						}
						else
						{
							// Recycling an empty tile passes a null definition, so the dialog uses
							// the generic tile text.
							ShowRecycleConfirmationDialog(null, delegate
							{
								StartWorking(WorkType.Recycle, farmTile, -1);
							});
						}
					}
					return true;
				}
				return false;
			}
			return false;
		}
		if (CheckPermissions(PlayerPermissions.Full, out failReason))
		{
			if (farmTile.Contents.CanBeRecycled)
			{
				if (StageScript.Instance.FarmData.Work(this, false, farmTile, WorkType.Recycle, out failReason, null, -1))
				{
					if (doIt)
					{
						if (UsingVehicle && WorkableTiles.Count > 1)
						{
							List<FarmTile> workableTilesCopy = new List<FarmTile>(WorkableTiles);
							ShowRecycleConfirmationDialog(workableTilesCopy.Count, delegate
							{
								StartWorking(WorkType.Recycle, workableTilesCopy, -1);
							});
						}
						else
						{
							ShowRecycleConfirmationDialog(farmTile.Contents.ShopItemDefinition, delegate
							{
								StartWorking(WorkType.Recycle, farmTile, -1);
							});
						}
					}
					failReason = FailedActionReason.None;
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// A surface decoration that holds an appliance gives up that appliance first, identified by
	/// its slot index. Only when no appliance is held is the decoration itself recycled.
	/// </summary>
	private bool RecycleHouse(bool doIt, out FailedActionReason failReason)
	{
		if (doIt)
		{
			UpdateHouseTiles(true);
		}
		HouseTile houseTile = currentHouseTile;
		failReason = FailedActionReason.None;
		if (houseTile == null)
		{
			return false;
		}
		if (houseTile.IsEmptyAny)
		{
			return false;
		}
		if (CheckPermissions(PlayerPermissions.Full, out failReason))
		{
			HouseTileContents contentsAny = houseTile.ContentsAny;
			if (contentsAny.Category == HouseTileContentsType.Decoration)
			{
				HouseDecoration houseDecoration = (HouseDecoration)contentsAny.BaseFurniture;
				if (houseDecoration.Definition.IsSurface)
				{
					HouseAppliance closestUsedAppliance = houseDecoration.GetClosestUsedAppliance(base.transform.position);
					if (closestUsedAppliance != null)
					{
						if (doIt)
						{
							ShowRecycleConfirmationDialog(closestUsedAppliance.Definition, delegate
							{
								StartWorkingHouse(WorkType.Recycle, currentHouseTile, closestUsedAppliance.SlotIndex);
							});
						}
						failReason = FailedActionReason.None;
						return true;
					}
				}
			}
			if (contentsAny.CanBeRecycled)
			{
				if (houseTile.HouseData.Work(this, false, houseTile, WorkType.Recycle, out failReason, null, -1))
				{
					if (doIt)
					{
						ShowRecycleConfirmationDialog(contentsAny.Definition, delegate
						{
							StartWorkingHouse(WorkType.Recycle, currentHouseTile, -1);
						});
					}
					failReason = FailedActionReason.None;
					return true;
				}
				return false;
			}
			return false;
		}
		return false;
	}

	/// <summary>
	/// Used when the vehicle recycles several tiles at once, and it shows the tile count. When
	/// confirmations are turned off in the config, the action runs at once with no dialog.
	/// </summary>
	private void ShowRecycleConfirmationDialog(int itemCount, Action recycleAction)
	{
		if (Config.GameConfig.GameConfigSection.ShowRecycleConfirm)
		{
			ShowConfirmationDialog(Localization.Get("RecycleConfirmTitle", true), string.Format(Localization.Get("RecycleConfirmMultiTileText", true), itemCount), recycleAction);
		}
		else
		{
			recycleAction();
		}
	}

	public override bool SetHouseRoomMaterial(HouseBuilding house, int roomIndex, HouseRoomMaterialDefinition definition, out FailedActionReason failReason)
	{
		if (base.SetHouseRoomMaterial(house, roomIndex, definition, out failReason))
		{
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendSetRoomMaterial(this, house, roomIndex, definition);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// With no definition, the generic tile text is shown. Farm and house definitions show the
	/// category snippet with " tint=1/&gt;" put into its closing tag, followed by the localized
	/// item name, all in colour. Any other definition type runs the action without asking.
	/// </summary>
	private void ShowRecycleConfirmationDialog(ShopItemDefinition itemDefinition, Action recycleAction)
	{
		if (Config.GameConfig.GameConfigSection.ShowRecycleConfirm)
		{
			if (itemDefinition == null)
			{
				ShowConfirmationDialog(Localization.Get("RecycleConfirmTitle", true), Localization.Get("RecycleConfirmTileText", true), recycleAction);
			}
			else if (itemDefinition is FarmItemDefinition)
			{
				FarmItemDefinition farmItemDefinition = itemDefinition as FarmItemDefinition;
				ShowConfirmationDialog(Localization.Get("RecycleConfirmTitle", true), string.Format(Localization.Get("RecycleConfirmItemText", true), "<color=#AB1836>" + FarmHelper.GetSnippet(farmItemDefinition.Category).Replace("/>", " tint=1/>") + " " + Localization.Get(itemDefinition.FullId, true) + "</color>"), recycleAction);
			}
			else if (itemDefinition is HouseItemDefinition)
			{
				HouseItemDefinition houseItemDefinition = itemDefinition as HouseItemDefinition;
				ShowConfirmationDialog(Localization.Get("RecycleConfirmTitle", true), string.Format(Localization.Get("RecycleConfirmItemText", true), "<color=#AB1836>" + FarmHelper.GetSnippet(houseItemDefinition.Category).Replace("/>", " tint=1/>") + " " + Localization.Get(itemDefinition.FullId, true) + "</color>"), recycleAction);
			}
			else
			{
				recycleAction();
			}
		}
		else
		{
			recycleAction();
		}
	}

	private void ShowChunkUnlockConfirmationDialog(FarmTile farmTile)
	{
		// The price shown comes from the number of chunks already unlocked. Confirming starts
		// Harvest work on the unlock tile.
		ShowConfirmationDialog(Localization.Get("ChunkUnlockConfirmTitle", true), string.Format(Localization.Get("ChunkUnlockConfirmText", true), GameGlobals.ChunkPrice(StageScript.Instance.FarmData.UnlockedChunks).ToString()), delegate
		{
			StartWorking(WorkType.Harvest, farmTile);
		});
	}

	/// <summary>
	/// The player stays busy while the dialog is open. On confirm, Resume runs before the action,
	/// so the work starts with the player no longer busy. On cancel, Resume waits until the end of
	/// the frame, as it does for the quest log.
	/// </summary>
	private void ShowConfirmationDialog(string title, string text, Action confirmationAction)
	{
		Busy(BusyStates.Dialog);
		StartCoroutine(Coroutines.DelayUntilEndOfFrame(delegate
		{
			PanelManager.Instance.ShowDialog(title, text, true, delegate(bool b)
			{
				if (b)
				{
					Resume();
					confirmationAction();
				}
				else
				{
					StartCoroutine(Coroutines.DelayUntilEndOfFrame(delegate
					{
						Resume();
					}));
				}
			});
		}));
	}

	/// <summary>
	/// The house version of the contextual action, where released plays the role that openShop
	/// plays on the farm. Unlike on the farm, Planting with no tile is denied, and in Default the
	/// house shop offer checks Plant permission.
	/// </summary>
	private bool HouseContextualAction(bool performWork, bool released, out FailedActionReason failReason, out PlayerAvailableAction availableAction)
	{
		HouseTile houseTile = currentHouseTile;
		if (houseTile == null)
		{
			switch (controlState)
			{
			case ControlStates.Default:
				if (CheckPermissions(PlayerPermissions.Plant, out failReason))
				{
					availableAction = PlayerAvailableAction.Shop;
					if (released)
					{
						ShopHouse();
					}
					failReason = FailedActionReason.None;
					return true;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			case ControlStates.Moving:
				failReason = FailedActionReason.NoTile;
				availableAction = PlayerAvailableAction.MoveDenied;
				return false;
			case ControlStates.Planting:
				failReason = FailedActionReason.NoTile;
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			}
		}
		switch (controlState)
		{
		case ControlStates.Default:
			if (!houseTile.IsEmptyMid)
			{
				// Only the middle layer of the tile is examined here. A door leads out of the
				// house on release.
				switch (houseTile.ContentsMid.Category)
				{
				case HouseTileContentsType.InternalBuilding:
				{
					HouseInternalBuilding houseInternalBuilding = houseTile.ContentsMid.BaseFurniture as HouseInternalBuilding;
					if (houseInternalBuilding.Definition.InternalBuildingType == HouseInternalBuildingDefinition.HouseInternalBuildingType.Door)
					{
						availableAction = PlayerAvailableAction.Teleport;
						failReason = FailedActionReason.None;
						if (released)
						{
							ExitHouse();
						}
						return true;
					}
					break;
				}
				case HouseTileContentsType.Decoration:
				{
					HouseDecorationTileContents houseDecorationTileContents = houseTile.ContentsMid as HouseDecorationTileContents;
					if (houseDecorationTileContents.Decoration.Definition.IsInteractable)
					{
						failReason = FailedActionReason.None;
						availableAction = PlayerAvailableAction.Interact;
						if (performWork || released)
						{
							if (houseDecorationTileContents.Decoration.Definition.IsGesture && UsingVehicle && performWork)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								if (houseDecorationTileContents.Decoration.Interact(this, performWork, released) && this.OnDecorationInteract != null)
								{
									this.OnDecorationInteract(houseDecorationTileContents.Decoration);
								}
							}
						}
						return true;
					}
					break;
				}
				case HouseTileContentsType.Tool:
				{
					HouseToolTileContents houseToolTileContents = houseTile.ContentsMid as HouseToolTileContents;
					// An idle tool handles its own interaction and reports success. A busy tool,
					// if the player may interact with it, is harvested when ready and otherwise
					// advanced with Recipe work.
					if (houseToolTileContents.Tool.State == HouseTool.ToolStates.Idle)
					{
						if (houseToolTileContents.Tool.Interact(this, performWork, released, out failReason))
						{
							availableAction = PlayerAvailableAction.AdvanceJob;
							return true;
						}
						availableAction = PlayerAvailableAction.AdvanceJobDenied;
						return false;
					}
					if (houseToolTileContents.Tool.CanInteract(this, out failReason))
					{
						if (houseToolTileContents.Tool.IsReadyToHarvest)
						{
							availableAction = PlayerAvailableAction.SellResources;
						}
						else
						{
							availableAction = PlayerAvailableAction.AdvanceJob;
						}
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorkingHouse(houseToolTileContents.Tool.IsReadyToHarvest ? WorkType.Harvest : WorkType.Recipe, houseTile);
							}
						}
						return true;
					}
					availableAction = PlayerAvailableAction.AdvanceJobDenied;
					return false;
				}
				}
			}
			break;
		case ControlStates.Planting:
			switch (selectedHouseShopItem.Category)
			{
			case HouseItemType.Tools:
			case HouseItemType.Decoration:
			case HouseItemType.InternalBuilding:
				if (CheckPermissions(PlayerPermissions.Full, out failReason))
				{
					FarmMoney price;
					// CanPlaceFurniture returns the anchor tile into houseTile, which is then used
					// for the work.
					if (StageScript.Instance.FarmData.CanBuy(this, selectedHouseShopItem, house.HouseData, out price, out failReason) && House.HouseData.CanPlaceFurniture(selectedHouseShopItem as HouseFurnitureDefinition, HousePlacementPosition, PlacementRotation, out houseTile, out failReason))
					{
						availableAction = PlayerAvailableAction.BuyShopItem;
						if (performWork)
						{
							if (UsingVehicle)
							{
								SwitchVehicle(contextualActionAfter: true);
							}
							else
							{
								StartWorkingHouse(WorkType.Place, houseTile, PlacementRotation, selectedHouseShopItem);
							}
						}
						return true;
					}
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			case HouseItemType.Appliance:
				if (CheckPermissions(PlayerPermissions.Full, out failReason))
				{
					FarmMoney price2;
					if (StageScript.Instance.FarmData.CanBuy(this, selectedHouseShopItem, house.HouseData, out price2, out failReason))
					{
						// An appliance needs a surface decoration with a free slot on the current
						// tile. The slot nearest the player is encoded together with the rotation
						// from rotate presses.
						if (!houseTile.IsEmptyMid && houseTile.ContentsMid.BaseFurniture.Definition.Category == HouseItemType.Decoration)
						{
							HouseDecoration houseDecoration = houseTile.ContentsMid.BaseFurniture as HouseDecoration;
							if (!houseDecoration.Definition.IsSurface || !houseDecoration.HasFreeApplianceSlots)
							{
								failReason = FailedActionReason.NotEnoughSpace;
								availableAction = PlayerAvailableAction.BuyShopItemDenied;
								return false;
							}
							availableAction = PlayerAvailableAction.BuyShopItem;
							if (performWork)
							{
								if (UsingVehicle)
								{
									SwitchVehicle(contextualActionAfter: true);
								}
								else
								{
									int slotIndex = houseDecoration.GetClosestFreeApplianceSlot(base.transform.position);
									StartWorkingHouse(WorkType.Place, houseTile, ApplianceHelper.EncodeApplianceSlot(slotIndex, extraRotation % 4), selectedHouseShopItem);
								}
							}
							return true;
						}
						failReason = FailedActionReason.TileEmpty;
						availableAction = PlayerAvailableAction.BuyShopItemDenied;
						return false;
					}
					availableAction = PlayerAvailableAction.BuyShopItemDenied;
					return false;
				}
				availableAction = PlayerAvailableAction.BuyShopItemDenied;
				return false;
			}
			break;
		case ControlStates.Moving:
			if (moveItems.Count == 0)
			{
				break;
			}
			// The head of the queue decides between moving furniture to a tile and moving an
			// appliance into a slot. As on the farm, it leaves the queue once the move starts.
			switch (moveItems[0].itemType)
			{
			case MoveItemData.ItemType.HouseTile:
				if (moveItems[0].houseTile != null)
				{
					if (CheckPermissions(PlayerPermissions.Full, out failReason) && !moveItems[0].houseTile.IsEmptyAny)
					{
						HouseTile toTile;
						if (House.HouseData.CanMoveFurniture(moveItems[0].houseTile.ContentsAny.BaseFurniture, HousePlacementPosition, PlacementRotation, out toTile, out failReason))
						{
							availableAction = PlayerAvailableAction.Move;
							if (performWork)
							{
								if (UsingVehicle)
								{
									SwitchVehicle(contextualActionAfter: true);
								}
								else
								{
									StartMoving(moveItems[0].houseTile, toTile);
									RemoveMoveItem(0);
									if (moveItems.Count == 0)
									{
										EndMove();
									}
								}
							}
							return true;
						}
						availableAction = PlayerAvailableAction.MoveDenied;
						return false;
					}
				}
				else
				{
					availableAction = PlayerAvailableAction.MoveDenied;
					failReason = FailedActionReason.NoTile;
					return false;
				}
				break;
			case MoveItemData.ItemType.Appliance:
				if (moveItems[0].appliance != null)
				{
					if (CheckPermissions(PlayerPermissions.Full, out failReason))
					{
						// CanMoveAppliance uses the tile under HousePlacementPosition and the
						// player's position to return the target slot index.
						if (House.HouseData.CanMoveAppliance(this, moveItems[0].appliance, currentHouseTileId, base.transform.position, out var slotIndex, out failReason))
						{
							availableAction = PlayerAvailableAction.Move;
							if (performWork)
							{
								if (UsingVehicle)
								{
									SwitchVehicle(contextualActionAfter: true);
								}
								else
								{
									StartMoving(moveItems[0].appliance, currentHouseTile, slotIndex, extraRotation % 4);
									RemoveMoveItem(0);
									if (moveItems.Count == 0)
									{
										EndMove();
									}
								}
							}
							return true;
						}
						availableAction = PlayerAvailableAction.MoveDenied;
						return false;
					}
				}
				else
				{
					availableAction = PlayerAvailableAction.MoveDenied;
					failReason = FailedActionReason.NoTile;
					return false;
				}
				break;
			}
			// The queued item kind has no house rule, or its tile is empty. In either case the
			// move is denied.
			availableAction = PlayerAvailableAction.MoveDenied;
			failReason = FailedActionReason.NoTile;
			return false;
		}
		// Nothing matched in the house. The HUD offers the house shop, which opens on release, and
		// the method returns false.
		availableAction = PlayerAvailableAction.Shop;
		if (released)
		{
			ShopHouse();
		}
		failReason = FailedActionReason.None;
		return false;
	}

	/// <summary>
	/// Puts a single tile into the shared tempList and forwards it. The list is cleared on each
	/// call, so a later StartWorking call overwrites it.
	/// </summary>
	public void StartWorking(WorkType workType, FarmTile workTile, FarmItemDefinition definition = null)
	{
		tempList.Clear();
		tempList.Add(workTile);
		StartWorking(workType, tempList, definition);
	}

	public void StartWorking(WorkType workType, FarmTile workTile, int rotation, FarmItemDefinition definition = null)
	{
		tempList.Clear();
		tempList.Add(workTile);
		StartWorking(workType, tempList, rotation, definition);
	}

	public void StartWorking(WorkType workType, List<FarmTile> workTiles, FarmItemDefinition definition = null)
	{
		StartWorking(workType, workTiles, base.OrientationRotation, definition);
	}

	/// <summary>
	/// Only starts from Idle. For the duration, the contents already on the first tile take
	/// priority over the selected shop item. The item definition to place is passed on separately
	/// as definition.
	/// </summary>
	public void StartWorking(WorkType workType, List<FarmTile> workTiles, int rotation, FarmItemDefinition definition = null)
	{
		if (state == PlayerState.Idle)
		{
			State = PlayerState.Working;
			FarmItemDefinition workItemDefinition = null;
			if (selectedShopItem != null)
			{
				workItemDefinition = selectedShopItem;
			}
			if (workTiles.Count > 0 && workTiles[0].Contents != null)
			{
				workItemDefinition = workTiles[0].Contents.ShopItemDefinition;
			}
			float animationDuration;
			float duration = GameGlobals.WorkDuration(workType, workItemDefinition, UsingVehicle, out animationDuration);
			workState.StartFarm(workType, definition, workTiles, Time.time, duration, animationDuration, rotation);
			workPerformed = false;
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendStartWork(this, workType, rotation, definition, workState.WorkTiles);
			}
			InvokeStartWork();
		}
	}

	/// <summary>
	/// Reuses workableTiles as a [from, to] pair, with the player's PlacementRotation.
	/// </summary>
	private void StartMoving(FarmTile fromTile, FarmTile toTile)
	{
		workableTiles.Clear();
		workableTiles.Add(fromTile);
		workableTiles.Add(toTile);
		StartWorking(WorkType.Move, workableTiles, PlacementRotation);
	}

	private void StartMoving(HouseTile fromTile, HouseTile toTile)
	{
		tempListHouse.Clear();
		tempListHouse.Add(fromTile);
		tempListHouse.Add(toTile);
		StartWorkingHouse(WorkType.Move, tempListHouse, PlacementRotation);
	}

	/// <summary>
	/// The fence's current tile and border come from GetFenceSafeTile. They are encoded together
	/// with the target border and flip into the rotation argument.
	/// </summary>
	private void StartMoving(FarmFence fromFence, FarmTile toTile, Border fenceBorder, bool flip)
	{
		Border border;
		FarmTile fenceTile = StageScript.Instance.FarmData.GetFenceSafeTile(fromFence, out border);
		workableTiles.Clear();
		workableTiles.Add(fenceTile);
		workableTiles.Add(toTile);
		StartWorking(WorkType.MoveFence, workableTiles, BorderHelper.EncodeBorder_Move(border, fenceBorder, flip));
	}

	/// <summary>
	/// The source is named by the top-left tile of the appliance's decoration. The from slot, the
	/// to slot and the rotation are packed into the rotation argument.
	/// </summary>
	private void StartMoving(HouseAppliance fromAppliance, HouseTile toTile, int slotIndex, int rotation)
	{
		HouseTile topLeftTile = fromAppliance.Decoration.HouseData.GetTile(fromAppliance.Decoration.TopLeftTile);
		tempListHouse.Clear();
		tempListHouse.Add(topLeftTile);
		tempListHouse.Add(toTile);
		StartWorkingHouse(WorkType.MoveAppliance, tempListHouse, ApplianceHelper.EncodeApplianceMove(fromAppliance.SlotIndex, slotIndex, rotation));
	}

	/// <summary>
	/// Online, a request is sent, and offline the work is applied directly. workPerformed is set in
	/// both cases, so Update does not trigger the work a second time.
	/// </summary>
	protected void PerformWork()
	{
		if (workState.WorkSite == WorkStateInfo.WorkSites.Farm)
		{
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendPerformWork(this, workState.WorkType, workState.WorkItemDefinition, workState.WorkTiles, workState.WorkRotation, UsingVehicle);
			}
			else
			{
				PerformWork(workState.WorkType, workState.WorkItemDefinition, workState.WorkTiles, workState.WorkRotation, UsingVehicle);
			}
		}
		else if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendPerformWorkHouse(this, workState.WorkType, workState.WorkHouseItemDefinition, workState.HouseTiles, workState.WorkRotation);
		}
		else
		{
			PerformWorkHouse(workState.WorkType, workState.WorkHouseItemDefinition, workState.HouseTiles, workState.WorkRotation);
		}
		workPerformed = true;
	}

	/// <summary>
	/// After the base ends the work, the player gets off a nearly empty vehicle, and listeners are
	/// told which queued item comes next. A house that has just been placed clears the shop
	/// selection.
	/// </summary>
	protected override void EndWork()
	{
		base.EndWork();
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendEndWork(this);
		}
		if (UsingVehicle && base.Fuel <= 1)
		{
			SwitchVehicle();
		}
		if (ControlState == ControlStates.Moving && moveItems.Count > 0 && this.OnStartMovingItem != null)
		{
			this.OnStartMovingItem(GetNextMoveItem().Value);
		}
		WorkType workType = workState.WorkType;
		if (ControlState == ControlStates.Planting && !base.IsInHouse && selectedShopItem is HouseDefinition && workType == WorkType.Place)
		{
			ChangeSelectedItem(null);
		}
		// While Interact is held, refill, harvest and placement work repeats on the next tile. A
		// check with both flags false comes first, so when nothing is left to do, no failure
		// message appears.
		if (input.InteractStatus && (workType == WorkType.Refill || workType == WorkType.Harvest || (ControlState == ControlStates.Planting && workType == WorkType.Place)))
		{
			UpdateTiles();
			if (ContextualAction(false, false))
			{
				ContextualAction(true, false);
			}
		}
	}

	public void StartWorkingHouse(WorkType workType, HouseTile workTile, HouseItemDefinition definition = null)
	{
		tempListHouse.Clear();
		tempListHouse.Add(workTile);
		StartWorkingHouse(workType, tempListHouse, definition);
	}

	public void StartWorkingHouse(WorkType workType, HouseTile workTile, int rotation, HouseItemDefinition definition = null)
	{
		tempListHouse.Clear();
		tempListHouse.Add(workTile);
		StartWorkingHouse(workType, tempListHouse, rotation, definition);
	}

	public void StartWorkingHouse(WorkType workType, List<HouseTile> workTiles, HouseItemDefinition definition = null)
	{
		StartWorkingHouse(workType, workTiles, base.OrientationRotation, definition);
	}

	/// <summary>
	/// Works like the farm StartWorking, except that Recipe work plays a location gesture at the
	/// tool, at slot 0 for slotted tools and -1 otherwise, instead of setting Working directly.
	/// </summary>
	public void StartWorkingHouse(WorkType workType, List<HouseTile> workTiles, int rotation, HouseItemDefinition definition = null)
	{
		if (state == PlayerState.Idle)
		{
			HouseItemDefinition workHouseItemDefinition = null;
			if (selectedHouseShopItem != null)
			{
				workHouseItemDefinition = selectedHouseShopItem;
			}
			if (workTiles.Count > 0 && workTiles[0].ContentsAny != null)
			{
				workHouseItemDefinition = workTiles[0].ContentsAny.Definition;
			}
			if (workType == WorkType.Recipe && workTiles.Count > 0)
			{
				HouseToolTileContents houseToolTileContents = workTiles[0].ContentsAny as HouseToolTileContents;
				StartLocationGesture(houseToolTileContents.Tool, houseToolTileContents.Tool.Definition.IsSlotted ? 0 : (-1), isWork: true);
			}
			else
			{
				State = PlayerState.Working;
			}
			float animationDuration;
			float duration = GameGlobals.WorkDuration(workType, workHouseItemDefinition, out animationDuration);
			workState.StartHouse(workType, definition, workTiles, Time.time, duration, animationDuration, rotation);
			workPerformed = false;
			if (StageScript.Instance.IsOnline)
			{
				StageScript.Instance.NetworkLogic.SendStartWorkHouse(this, workType, rotation, definition, workState.HouseTiles);
			}
			InvokeStartWork();
		}
	}

	/// <summary>
	/// Recipe work starts at the tool's top-left tile once the base has started the recipe and the
	/// change has been sent.
	/// </summary>
	public override void StartRecipe(HouseTool tool, RecipeDefinition recipe)
	{
		base.StartRecipe(tool, recipe);
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendStartRecipe(this, tool, recipe);
		}
		StartWorkingHouse(WorkType.Recipe, tool.HouseData.GetTile(tool.TopLeftTile));
	}

	public override void EnterHouse(HouseBuilding house)
	{
		// The house is shown before the base starts the enter transition.
		StageScript.Instance.ShowHouse(house);
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendEnterHouse(this, house);
		}
		base.EnterHouse(house);
	}

	protected override void EndedHouseTransition(bool isInHouse)
	{
		base.EndedHouseTransition(isInHouse);
		if (isInHouse)
		{
			// The facing on the horizontal plane, with X mirrored, is turned into a camera angle.
			// The factor 57.29578 converts radians to degrees. Inside, the camera comes closer
			// (0.7) and sounds are heard up to 4 units.
			Vector2 inwardDirection = GameMath._XZ(base.transform.forward);
			inwardDirection.x *= -1f;
			controller.ThirdPersonCamera.SetRotation(GameMath.VectorAngle(inwardDirection) * 57.29578f);
			controller.ThirdPersonCamera.OverallDistanceFactor = 0.7f;
			controller.ThirdPersonCamera.ListenerMaxDistance = 4f;
			controller.ThirdPersonCamera.Reset();
			return;
		}
		Vector2 outwardDirection = GameMath._XZ(base.transform.forward);
		outwardDirection.x *= -1f;
		// The direction is reversed again after mirroring. Outside, the camera distance factor and
		// the listener range (7) are restored, and the house is hidden.
		outwardDirection *= -1f;
		controller.ThirdPersonCamera.Reset();
		controller.ThirdPersonCamera.OverallDistanceFactor = 1f;
		controller.ThirdPersonCamera.ListenerMaxDistance = 7f;
		controller.ThirdPersonCamera.SetRotation(GameMath.VectorAngle(outwardDirection) * 57.29578f);
		StageScript.Instance.HideHouse();
	}

	public override void ExitHouse()
	{
		if (StageScript.Instance.IsOnline)
		{
			StageScript.Instance.NetworkLogic.SendExitHouse(this);
		}
		base.ExitHouse();
	}
}
