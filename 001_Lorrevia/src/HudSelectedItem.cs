/*
 * Drives a HUD panel that shows whatever the local player is standing on, placing or moving: its
 * name, icon, level, progress rings and a one-line status such as time left, price or harvest
 * reward. Update is throttled. On each run it resets every widget to a default, then dispatches on
 * the player's control state to per-kind methods for land, chunks, farm contents, house contents,
 * rooms and shop items. These methods share one StringBuilder that each writer appends to and then
 * clears. They also share a pair of item hashes, shifted by setCurrentItem, so that name, icon and
 * animations refresh only when the selection changes. A farm action event replays the info
 * animation when the action happens on the player's tile.
 */
using Logic.Farm;
using Logic.Farm.Contents;
using Logic.Farm.Buildings;
using Logic.Farm.House;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using TMPro;
using System.Text;
using Logic.Farm.House.Contents;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;

public class HudSelectedItem : MonoBehaviour
{
	[Header("Icon Properties")]
	public SpriteAtlas ShopItemsAtlas;
	public Image ItemIcon;
	public SpriteAtlas WidgetsAtlas;
	[Header("Info Properties")]
	public RectTransform ItemNamePanel;
	public CanvasGroup ItemInfoPanel;
	public HudRoundProgress QualityProgress;
	public HudRoundProgress ItemProgress;
	public HudRoundProgress ItemLevel;
	public CanvasGroup BuildModePanel;
	[Header("Item Progress")]
	public HudRoundProgress WaterProgress;
	public HudRoundProgress FeedProgress;
	public CanvasGroup FeedInfo;
	public HudRoundProgress ResourceProgress;

	/// <summary>
	/// Cleared at the start of every Update and set by the Planting and Moving states. While it is
	/// true, setLevel and the feed ring are skipped, and setProgress hides the main ring.
	/// </summary>
	private bool buildModeEnabled;
	private TextMeshProUGUI itemNameLabel;
	private Animation itemNameAnimation;
	private TextMeshProUGUI itemInfoLabel;
	private Animation itemInfoAnimation;
	private TextMeshProUGUI feedInfoLabel;
	private TextMeshProUGUI buildModeLabel;
	private Animation buildModeAnimation;
	private CanvasGroup canvasGroup;
	/// <summary>
	/// Real-time stamp of the last refresh. Update compares against it to skip runs closer than
	/// 0.05 seconds apart.
	/// </summary>
	private float lastUpdate;

	/// <summary>
	/// Hash from the previous setCurrentItem call. When it differs from currentItemHash, the
	/// selection has changed.
	/// </summary>
	private int lastItemHash;
	private int currentItemHash;
	/// <summary>
	/// Builder shared by most label writers. Each writer appends, passes it to SetLabelText, and
	/// the builder is cleared by setting Length to zero before the next writer appends.
	/// </summary>
	private StringBuilder stringBuilder = new StringBuilder();
	private Dictionary<string, Sprite> spriteAtlas = new Dictionary<string, Sprite>(10);

	/// <summary>
	/// Returns the cached sprite for a name, or fetches it from the given atlas and caches it. The
	/// cache is keyed by name alone, so once a name is stored, later calls return that entry
	/// whichever atlas they pass.
	/// </summary>
	private Sprite GetSpriteAtlas(string name, SpriteAtlas atlas)
	{
		Sprite s;
		if (!spriteAtlas.TryGetValue(name, out s))
		{
			s = atlas.GetSprite(name);
			spriteAtlas[name] = s;
		}

		return s;
	}

	/// <summary>
	/// Resolves labels and animations from the serialized panels once. GetComponent gives null for
	/// a panel without an Animation, so the animation fields are checked before use, or gate the
	/// event subscription.
	/// </summary>
	void Awake()
	{
		itemNameLabel = ItemNamePanel.GetComponentInChildren<TextMeshProUGUI>();
		itemNameAnimation = ItemNamePanel.GetComponent<Animation>();

		itemInfoLabel = ItemInfoPanel.GetComponentInChildren<TextMeshProUGUI>();
		itemInfoAnimation = ItemInfoPanel.GetComponent<Animation>();

		FeedProgress.SmoothWhenHigherValue = false;

		feedInfoLabel = FeedInfo.GetComponentInChildren<TextMeshProUGUI>();

		buildModeLabel = BuildModePanel.GetComponentInChildren<TextMeshProUGUI>();
		buildModeAnimation = BuildModePanel.GetComponent<Animation>();

		canvasGroup = GetComponent<CanvasGroup>();
	}

	/// <summary>
	/// Subscribes only when the info panel has an Animation, because the handler plays it
	/// unchecked. OnDestroy unsubscribes under the same condition.
	/// </summary>
	void Start()
	{
		if (itemInfoAnimation != null)
		{
			StageScript.Instance.FarmData.OnActionPerformed += FarmData_OnActionPerformed;
		}
	}

	/// <summary>
	/// Converts the action's world position to a tile id and replays the info animation only when
	/// that id matches the local player's current tile. Actions on any other tile are ignored.
	/// </summary>
	void FarmData_OnActionPerformed(Vector3 position, uint xpIncrease, FarmMoney money, List<FarmResource> resourceVariation, bool resourceDecrease)
	{
		if (BaseStageScript.HasInstance && StageScript.Instance.LocalPlayer != null && StageScript.Instance.LocalPlayer.CurrentTile != null && StageScript.Instance.LocalPlayer.CurrentTile.TileId == FarmData.GetPosToTile(position))
		{
			itemInfoAnimation.Play(UnityEngine.PlayMode.StopAll);
		}
	}

	void OnDestroy()
	{
		if (StageScript.Instance != null && itemInfoAnimation != null)
		{
			StageScript.Instance.FarmData.OnActionPerformed -= FarmData_OnActionPerformed;
		}
	}

	/// <summary>
	/// Shows a bare tile: the info panel and both rings are hidden, and the name and icon come from
	/// the floor state. Any floor other than Gravel or Plow falls to the grass default.
	/// </summary>
	private void updateLand(FarmTile tile)
	{
		ItemProgress.ShowProgress = false;
		QualityProgress.ShowProgress = false;
		ItemInfoPanel.alpha = 0.0f;
		setProgress(0.0f);

		switch (tile.Floor)
		{
			default:
				itemNameLabel.text = Localization.Get("TileGrass");
				ItemIcon.sprite = GetSpriteAtlas("LandGrass", ShopItemsAtlas);
				break;
			case FarmTileState.Gravel:
				itemNameLabel.text = Localization.Get("TileGravel");
				ItemIcon.sprite = GetSpriteAtlas("LandGravel", ShopItemsAtlas);
				break;
			case FarmTileState.Plow:
				itemNameLabel.text = Localization.Get("TilePlow");
				ItemIcon.sprite = GetSpriteAtlas("LandPlowed", ShopItemsAtlas);
				break;
		}
	}

	/// <summary>
	/// Shows the offer to unlock the next chunk. Both hashes are zeroed, so the next selection
	/// compares against 0. If the player's level is below the unlock level, the line shows that
	/// level plus the level snippet; for example, unlock level 12 at player level 9 gives "12" and
	/// the snippet. Otherwise it shows the chunk price.
	/// </summary>
	private void updateChunk()
	{
		currentItemHash = lastItemHash = 0;

		ItemProgress.ShowProgress = false;
		QualityProgress.ShowProgress = false;
		setProgress(0.0f);

		stringBuilder.Length = 0;

		itemNameLabel.text = Localization.Get("UnlockChunk");
		ItemIcon.sprite = GetSpriteAtlas("UnlockChunk", ShopItemsAtlas);

		uint level = GameGlobals.ChunkUnlockLevel(StageScript.Instance.FarmData.UnlockedChunks);

		bool levelRequired = StageScript.Instance.FarmData.Experience.Level < level;

		if (levelRequired)
		{
			stringBuilder.AppendNumber(level);
			stringBuilder.Append(Localization.GetSnippet("{Level}"));
		}
		else
		{
			GameGlobals.ChunkPrice(StageScript.Instance.FarmData.UnlockedChunks).ToString(stringBuilder);
		}

		itemInfoLabel.SetLabelText(stringBuilder);
	}

	/// <summary>
	/// Shows the level badge with its number and fill. It does nothing in build mode, where Update
	/// has already disabled the badge. The builder is cleared before and after, so callers call
	/// this before appending their own text.
	/// </summary>
	private void setLevel(uint level, float progress)
	{
		if (!buildModeEnabled)
		{
			ItemLevel.enabled = true;
			ItemLevel.value = progress;

			stringBuilder.Length = 0;
			stringBuilder.AppendNumber(level);
			ItemLevel.Label.SetLabelText(stringBuilder);

			stringBuilder.Length = 0;
		}
	}

	private void updateCrop(FarmCrop crop)
	{
		setLevel(crop.Level, crop.LevelProgress);
		// The water ring shows only while the crop is growing. States other than the two below
		// leave the info label unchanged.
		WaterProgress.enabled = crop.State == FarmCrop.PlantState.Growing;

		switch (crop.State)
		{
			case FarmCrop.PlantState.Growing:
				WaterProgress.value = crop.WaterProgress;
				setProgress(crop.GrowthProgress);
				FarmHelper.FormatTime(crop.RemainingTime, stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case FarmCrop.PlantState.ReadyToHarvest:
				setProgress(1.0f);
				crop.HarvestMoney.ToString(stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
		}
	}

	private void updateAnimal(AnimalFieldContents afc)
	{
		setLevel(afc.Level, afc.LevelProgress);

		if (!buildModeEnabled)
		{
			FeedProgress.enabled = true;

			// Fill values above 1 show the excess over the next two units, reversed on a white
			// background. For example, 2.0 gives (2.0 - 1) / 2 = 0.5, and 3.0 or more clamps to 1.
			// Values up to 1 are shown unchanged on a clear background.
			float fillProgress = afc.Field.FillProgress(afc.Definition, true);

			if (fillProgress > 1.0f)
			{
				FeedProgress.BackgroundColor = Color.white;
				FeedProgress.value = Mathf.Min((fillProgress - 1.0f) / 2.0f, 1.0f);
				FeedProgress.Reverse = true;
			}
			else
			{
				FeedProgress.BackgroundColor = Color.clear;
				FeedProgress.value = fillProgress;
				FeedProgress.Reverse = false;
			}

			stringBuilder.Length = 0;
			FailedActionReason reason;
			// The feed price label is visible only when CanBeFilled succeeds; the failure reason
			// is not used.
			FeedInfo.alpha = afc.Field.CanBeFilled(out reason) ? 1 : 0;

			afc.Definition.FeedMoney.ToString(stringBuilder);
			feedInfoLabel.SetLabelText(stringBuilder);

			stringBuilder.Length = 0;
		}

		switch (afc.State)
		{
			case AnimalFieldContents.AnimalState.ReadyToHarvest:
				setProgress(1.0f);

				stringBuilder.Append(Localization.GetSnippet("{Harvest}"));
				afc.HarvestMoney.ToString(stringBuilder);

				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case AnimalFieldContents.AnimalState.Growing:
				setProgress(afc.FoodProgress);

				uint feeds = afc.Field.PendingFeeds;
				// With pending feeds, the label alternates in three-second windows. At Time.time
				// 7, floor(7/3) = 2 is even, so "x N" shows; at Time.time 4 the result is 1, which
				// is odd, so the remaining time shows instead.
				if (feeds >= 1 && Mathf.FloorToInt(Time.time / 3.0f) % 2 == 0)
				{
					stringBuilder.Append(Localization.GetSnippet("{Feed}"));
					stringBuilder.Append(" x");
					stringBuilder.AppendNumber(feeds);

					itemInfoLabel.SetLabelText(stringBuilder);
				}
				else if (FeedProgress.value > 0.0f)
				{
					FarmHelper.FormatTime(afc.RemainingTime, stringBuilder);
					itemInfoLabel.SetLabelText(stringBuilder);
				}
				else
				{
					itemInfoLabel.text = Localization.Get("No food");
				}
				break;
		}
	}

	private void updatePond(PondContents pc)
	{
		setLevel(pc.Level, pc.LevelProgress);

		switch (pc.Pond.State)
		{
			case Logic.Farm.Pond.PondState.ReadyToHarvest:
				setProgress(1.0f);

				stringBuilder.Append(Localization.GetSnippet("{Harvest}"));
				uint harvests = pc.Pond.PendingHarvests;
				// More than one pending harvest shows only the count, e.g. 3 gives "x3". A count
				// of 0 or 1 shows the harvest money after a space.
				if (harvests > 1)
				{
					stringBuilder.Append(" x");
					stringBuilder.AppendNumber(harvests);
				}
				else
				{
					stringBuilder.Append(' ');
					pc.Pond.HarvestMoney.ToString(stringBuilder);
				}

				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case Logic.Farm.Pond.PondState.Waiting:
				setProgress(pc.WaitProgress);

				FarmHelper.FormatTime(pc.RemainingTime, stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
		}
	}

	private void updateFlower(FarmFlower flower)
	{
		setLevel(flower.Level, flower.LevelProgress);
		// The water ring is hidden once the flower is ready to harvest, but its value is still
		// written in every state.
		WaterProgress.enabled = flower.State != FarmFlower.FlowerState.ReadyToHarvest;

		WaterProgress.value = flower.WaterProgress;
		// In both states, the quality ring receives GrowthProgress and the main ring, through
		// setProgress, receives QualityProgress.
		switch (flower.State)
		{
			case FarmFlower.FlowerState.ReadyToHarvest:
				QualityProgress.SetProgress(flower.GrowthProgress);
				flower.HarvestMoney.ToString(stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				setProgress(flower.QualityProgress);
				break;
			case FarmFlower.FlowerState.Growing:
				FarmHelper.FormatTime(flower.RemainingTime, stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				setProgress(flower.QualityProgress);
				QualityProgress.SetProgress(flower.GrowthProgress);
				stringBuilder.Length = 0;
				break;
		}
	}

	/// <summary>
	/// A sign that holds contents shows the attached item's name instead of the decoration's own.
	/// Every decoration or internal building then hides the info panel and rings.
	/// </summary>
	private void updateDecoration(BaseBuildingTileContents tileContents)
	{
		if (tileContents is DecorationTileContents)
		{
			DecorationTileContents dtc = tileContents as DecorationTileContents;
			Logic.Farm.Buildings.Decoration decoration = dtc.Decoration;
			if (decoration.Definition.Interaction == DecorationDefinition.DecorationInteractionTypes.Sign && decoration.SignContents != null)
			{
				setItemName(decoration.SignContents.Item);
			}
		}

		ItemInfoPanel.alpha = 0.0f;
		ItemProgress.ShowProgress = false;
		QualityProgress.ShowProgress = false;
		setProgress(0.0f);
	}

	/// <summary>
	/// Roads get only the name and icon set by updateContents; the rest of the panel is hidden.
	/// </summary>
	private void updateRoad(FarmRoad tileContents)
	{
		ItemInfoPanel.alpha = 0.0f;
		ItemProgress.ShowProgress = false;
		QualityProgress.ShowProgress = false;
		setProgress(0.0f);
	}

	/// <summary>
	/// Works in two passes. The first pass, by interaction, sets up the resource ring, plus the
	/// feed cost label for feeders. The second pass, by state, sets the main ring and the info
	/// line.
	/// </summary>
	private void updateBuilding(BuildingTileContents btc)
	{
		Building building = btc.Building;

		switch (building.Definition.Interaction)
		{
			case BuildingDefinition.BuildingInteractions.SellResources:
			case BuildingDefinition.BuildingInteractions.RefillFuel:
			case BuildingDefinition.BuildingInteractions.ExchangeResources:
				{
					ResourceProgress.enabled = true;
					ResourceProgress.value = building.ResourceProgress;
					if (building.Definition.Interaction == BuildingDefinition.BuildingInteractions.RefillFuel)
					{
						ResourceProgress.Icon.sprite = GetSpriteAtlas("IconGas", WidgetsAtlas);
					}

					else
					{
						// The icon is taken from the first ResourceVariation entry only.
						ResourceProgress.Icon.sprite = GetSpriteAtlas(FarmHelper.GetSprite(building.Definition.ResourceVariation[0].Type), WidgetsAtlas);
					}
				}
				break;
			case BuildingDefinition.BuildingInteractions.Feeder:
				if (building.Feeder_AnimalField != null)
				{
					FarmMoney money;
					uint feedCount;
					FailedActionReason reason;
					FarmResource? resource;
					// Asks the feeder what feeding costs the local player. The ring shows how much
					// of the required resource the farm holds: a need of 10 with 4 held gives 0.4,
					// and 25 held clamps to 1. The Amount > 0 check keeps the division defined.
					building.Feeder_InteractionMoney(StageScript.Instance.LocalPlayer, out money, out resource, out feedCount, out reason);
					if (resource.HasValue && resource.Value.Amount > 0)
					{
						ResourceProgress.enabled = true;
						long resourceAmount = StageScript.Instance.FarmData.GetResource(resource.Value.Type).Amount;
						float progress = (float)System.Math.Min(resourceAmount, resource.Value.Amount) / (float)resource.Value.Amount;
						ResourceProgress.value = progress;

						ResourceProgress.Icon.sprite = GetSpriteAtlas(FarmHelper.GetSprite(resource.Value.Type), WidgetsAtlas);

						FeedInfo.alpha = 1.0f;
						// The feed label is built from the amount followed by the resource
						// snippet. The builder is then cleared so the state pass below starts
						// empty.
						stringBuilder.Append(resource.Value.Amount);
						stringBuilder.Append(FarmHelper.GetSnippet(resource.Value.Type));
						feedInfoLabel.SetLabelText(stringBuilder);
						stringBuilder.Length = 0;
					}
				}
				break;
		}

		switch (building.State)
		{
			// All three waiting states share the wait progress and the remaining-time text.
			case Building.BuildingState.Waiting:
			case Building.BuildingState.FuelWaiting:
			case Building.BuildingState.Farmhand:
				setProgress(building.WaitProgress);

				FarmHelper.FormatTime(building.RemainingTime, stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case Building.BuildingState.Ready:
				// Case order inside this switch does not affect matching. default catches unlisted
				// interactions, and the resource exchange cases jump to it with goto.
				switch (building.Definition.Interaction)
				{
					// For these interactions, the info panel is hidden and the label receives the
					// builder as it stands. The builder is empty here, because updateContents
					// cleared it and the interaction pass writes nothing for these kinds.
					case BuildingDefinition.BuildingInteractions.Teleport:
					case BuildingDefinition.BuildingInteractions.SellGold:
						ItemInfoPanel.alpha = 0.0f;
						setProgress(1.0f);

						itemInfoLabel.SetLabelText(stringBuilder);
						break;
					case BuildingDefinition.BuildingInteractions.Feeder:
						{
							setProgress(1.0f);
							FarmMoney money;
							uint feedCount;
							FarmResource? resource;
							FailedActionReason reason;
							// When feeding is possible, the label shows the feed snippet and
							// price. On failure, two reasons get their own words, and any other
							// reason still shows the feed price.
							if (building.Feeder_InteractionMoney(StageScript.Instance.LocalPlayer, out money, out resource, out feedCount, out reason))
							{
								stringBuilder.Append(Localization.GetSnippet("{Feed}"));
								stringBuilder.Append(' ');
								money.ToString(stringBuilder);
							}
							else
							{
								if (reason == FailedActionReason.AnimalHasEnoughFood)
								{
									stringBuilder.Append(Localization.Get("Full"));
								}
								else if (reason == FailedActionReason.AnimalNotReady)
								{
									stringBuilder.Append(Localization.Get("No animals"));
								}
								else
								{
									stringBuilder.Append(Localization.GetSnippet("{Feed}"));
									stringBuilder.Append(' ');
									money.ToString(stringBuilder);
								}
							}

							itemInfoLabel.SetLabelText(stringBuilder);
						}
						break;
					default:
						{
							setProgress(1.0f);
							stringBuilder.Append(Localization.GetSnippet("{Harvest}"));
							stringBuilder.Append(' ');
							building.InteractionMoney(StageScript.Instance.LocalPlayer).ToString(stringBuilder);

							itemInfoLabel.SetLabelText(stringBuilder);
						}
						break;
					case BuildingDefinition.BuildingInteractions.Farmhand:
						{
							// A farmhand in the Ready state shows an empty main ring together with
							// the harvest money.
							setProgress(0.0f);
							stringBuilder.Append(Localization.GetSnippet("{Harvest}"));
							stringBuilder.Append(' ');
							building.InteractionMoney(StageScript.Instance.LocalPlayer).ToString(stringBuilder);

							itemInfoLabel.SetLabelText(stringBuilder);
						}
						break;
					case BuildingDefinition.BuildingInteractions.ExchangeResources:
					case BuildingDefinition.BuildingInteractions.SellResources:
						FailedActionReason reason2;

						// If Work with these arguments returns false, the label shows the resource
						// snippet and the held and required counts, e.g. "3/10". If it returns
						// true, control jumps to default's harvest text.
						if (!building.Work(StageScript.Instance.LocalPlayer, false, WorkType.Harvest, out reason2))
						{
							stringBuilder.Append(FarmHelper.GetSnippet(building.Definition.ResourceVariation[0].Type));
							stringBuilder.AppendNumber(StageScript.Instance.FarmData.GetResource(building.Definition.ResourceVariation[0].Type).Amount);
							stringBuilder.Append('/');
							stringBuilder.AppendNumber(building.Definition.ResourceVariation[0].Amount);

							itemInfoLabel.SetLabelText(stringBuilder);
						}
						else
						{
							goto default;
						}
						break;
				}
				break;
			// Fuel-ready buildings show full progress and the fuel snippet with the interaction
			// money.
			case Building.BuildingState.FuelReady:
				setProgress(1.0f);
				stringBuilder.Append(Localization.GetSnippet("{Fuel}"));
				stringBuilder.Append(' ');
				building.InteractionMoney(StageScript.Instance.LocalPlayer).ToString(stringBuilder);

				itemInfoLabel.SetLabelText(stringBuilder);
				break;
		}
	}

	/// <summary>
	/// The waiting and upgrade states show construction progress. Complete hides the rings and info
	/// panel, leaving only name and icon.
	/// </summary>
	private void updateHouse(HouseBuildingTileContents btc)
	{
		HouseBuilding house = btc.House;

		switch (house.State)
		{
			case HouseBuilding.HouseConstructionState.Waiting:
				setProgress(house.WaitProgress);
				FarmHelper.FormatTime(house.RemainingTime, stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case HouseBuilding.HouseConstructionState.ReadyToUpgrade:
				setProgress(house.WaitProgress);
				stringBuilder.Append(Localization.GetSnippet("{Harvest}"));
				stringBuilder.Append(' ');
				house.ConstructionStepPrice.ToString(stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case HouseBuilding.HouseConstructionState.Complete:
				ItemProgress.ShowProgress = false;
				QualityProgress.ShowProgress = false;
				ItemInfoPanel.alpha = 0.0f;
				break;
		}
	}

	private void updateTree(Logic.Farm.Contents.FarmTree tree)
	{
		setLevel(tree.Level, tree.LevelProgress);

		switch (tree.State)
		{
			// Waiting trees show an empty ring and the time until the next fruit; ready trees show
			// a full ring and the harvest money.
			case FarmTree.TreeState.WaitingSeason:
				setProgress(0.0f);
				FarmHelper.FormatTime(tree.TimeUntilNextFruit, stringBuilder);
				itemInfoLabel.SetLabelText(stringBuilder);
				break;
			case FarmTree.TreeState.ReadyToGather:
				setProgress(1.0f);
				stringBuilder.Append(Localization.GetSnippet("Harvest"));
				stringBuilder.Append(' ');
				tree.HarvestMoney.ToString(stringBuilder);
				this.itemInfoLabel.SetLabelText(stringBuilder);
				break;
		}
	}

	/// <summary>
	/// Runs at most once every 0.05 s of real time, about 20 refreshes a second. Each run first
	/// restores defaults: main and quality rings shown, info panel opaque, the level, feed, water
	/// and resource widgets disabled, and build mode off. The state handlers then hide or fill what
	/// applies.
	/// </summary>
	void Update()
	{
		if (Time.realtimeSinceStartup - lastUpdate < 0.05f)
		{
			return;
		}

		lastUpdate = Time.realtimeSinceStartup;

		stringBuilder.Length = 0;

		LocalPlayerScript localPlayer = StageScript.Instance.LocalPlayer;

		ItemProgress.ShowProgress = true;
		QualityProgress.ShowProgress = true;
		ItemInfoPanel.alpha = 1.0f;
		ItemLevel.enabled = false;
		buildModeEnabled = false;
		FeedProgress.enabled = false;
		WaterProgress.enabled = false;
		ResourceProgress.enabled = false;

		QualityProgress.SetProgress(0.0f);
		FeedInfo.alpha = 0.0f;

		switch (localPlayer.ControlState)
		{
			case LocalPlayerScript.ControlStates.Default:
				FarmTile tile = localPlayer.CurrentTile;

				// A chunk purchase offer takes precedence over whatever the tile holds.
				if (localPlayer.AvailableAction == PlayerAvailableAction.BuyChunk || localPlayer.AvailableAction == PlayerAvailableAction.BuyChunkDenied)
				{
					canvasGroup.alpha = 1f;
					updateChunk();
				}
				else if (tile == null)
				{
					if (localPlayer.CurrentHouseTile != null && !localPlayer.CurrentHouseTile.IsEmptyAny)
					{
						canvasGroup.alpha = 1f;
						updateHouseContents(localPlayer.CurrentHouseTile.ContentsAny);
					}
					else if (localPlayer.CurrentHouseTile != null)
					{
						canvasGroup.alpha = 1f;
						updateHouseRoom(localPlayer.CurrentHouseTile.Room);
					}
					else
					{
						canvasGroup.alpha = 0f;
					}
				}
				else
				{
					canvasGroup.alpha = 1f;

					if (tile.IsEmpty)
					{
						updateLand(tile);

						// The negated floor value serves as the hash, so moving between floor
						// kinds registers as a change and replays the name animation.
						setCurrentItem(-(int)tile.Floor);

						if (currentItemHash != lastItemHash && itemNameAnimation != null)
						{
							itemNameAnimation.Play();
						}
					}
					else
					{
						updateContents(tile.Contents);
					}
				}
				break;
			// Build mode labelled "Buy". The label builder is cleared before updateItem appends
			// the price. A farm shop item takes precedence over a house one, and having neither
			// hides the panel.
			case LocalPlayerScript.ControlStates.Planting:
				this.buildModeEnabled = true;
				stringBuilder.Append(Localization.Get("Buy"));
				this.buildModeLabel.SetLabelText(this.stringBuilder);
				stringBuilder.Length = 0;

				if (localPlayer.SelectedShopItem != null)
				{
					updateItem(localPlayer.SelectedShopItem);
				}
				else if (localPlayer.SelectedHouseShopItem != null)
				{
					updateItem(localPlayer.SelectedHouseShopItem);
				}
				else
				{
					canvasGroup.alpha = 0;
				}
				break;
			// Build mode labelled "Move", with a count when more than one item is selected; for
			// example, 3 items gives "Move (3)". Only the next item to move is displayed, each
			// type routed to its update method. A fence goes through its definition with the price
			// hidden.
			case LocalPlayerScript.ControlStates.Moving:
				buildModeEnabled = true;
				stringBuilder.Append(Localization.Get("Move"));
				if (localPlayer.MoveItems.Count > 1)
				{
					stringBuilder.Append(" (");
					stringBuilder.AppendNumber(localPlayer.MoveItems.Count);
					stringBuilder.Append(")");
				}

				buildModeLabel.SetLabelText(stringBuilder);
				stringBuilder.Length = 0;

				LocalPlayerScript.MoveItemData? nextItem = localPlayer.GetNextMoveItem();

				if (nextItem.HasValue)
				{
					switch (nextItem.Value.itemType)
					{
						case LocalPlayerScript.MoveItemData.ItemType.FarmTile:
							if (nextItem.Value.farmTile != null)
							{
								updateContents(nextItem.Value.farmTile.Contents);
							}
							break;
						case LocalPlayerScript.MoveItemData.ItemType.Fence:
							if (nextItem.Value.fence != null)
							{
								updateItem((FarmItemDefinition)nextItem.Value.fence.Definition, false);
							}
							break;
						case LocalPlayerScript.MoveItemData.ItemType.HouseTile:
							if (nextItem.Value.houseTile != null)
							{
								updateHouseContents(nextItem.Value.houseTile.ContentsAny);
							}
							break;
						case LocalPlayerScript.MoveItemData.ItemType.Appliance:
							if (nextItem.Value.appliance != null)
							{
								updateHouseContents(nextItem.Value.appliance);
							}
							break;
					}
				}

				// After the item's own update, the info line is overwritten with zero coins and
				// made visible, so the Moving state always shows a cost of 0.
				StringBuilder text = new StringBuilder("0");
				text.Append(Localization.GetSnippet("{Coins}"));
				itemInfoLabel.SetLabelText(text);
				ItemInfoPanel.alpha = 1;
				break;
		}

		// The build mode animation plays only on the refresh where build mode turns on while the
		// panel is still hidden.
		if (BuildModePanel.alpha < 1.0f && buildModeEnabled && buildModeAnimation != null)
		{
			buildModeAnimation.Play();
		}

		BuildModePanel.alpha = buildModeEnabled ? 1 : 0;
	}

	/// <summary>
	/// Records the item hash and shows the price, or hides the info panel when showPrice is false.
	/// The typed overloads call this one through an explicit cast, so overload resolution does not
	/// pick themselves.
	/// </summary>
	private void updateItem(ShopItemDefinition shopItem, bool showPrice = true)
	{
		setCurrentItem(shopItem.FullIdHash);
		canvasGroup.alpha = 1f;
		setProgress(0.0f);

		if (showPrice)
		{
			StageScript.Instance.FarmData.GetPrice(shopItem).ToString(stringBuilder);
			itemInfoLabel.SetLabelText(stringBuilder);
			stringBuilder.Length = 0;
			ItemInfoPanel.alpha = 1;
		}
		else
		{
			ItemInfoPanel.alpha = 0;
		}
	}

	/// <summary>
	/// Adds to the base display: the name and icon refresh when the hash changed, and crops also
	/// show the player's level for that crop.
	/// </summary>
	private void updateItem(FarmItemDefinition shopItem, bool showPrice = true)
	{
		updateItem((ShopItemDefinition) shopItem, showPrice);

		if (currentItemHash != lastItemHash)
		{
			updateCurrentItem(shopItem);
		}

		if (shopItem.Category == ShopItemType.Crop)
		{
			CropDefinition cp = shopItem as CropDefinition;

			setLevel(StageScript.Instance.FarmData.GetItemLevel(cp), StageScript.Instance.FarmData.GetItemLevelProgress(cp));
		}
	}

	private void updateItem(HouseItemDefinition shopItem, bool showPrice = true)
	{
		updateItem((ShopItemDefinition)shopItem, showPrice);

		if (currentItemHash != lastItemHash)
		{
			updateCurrentItem(shopItem);
		}
	}

	/// <summary>
	/// The name is the category snippet, a space, then the localized full id. Decoration and
	/// internal building items also hide the main ring.
	/// </summary>
	private void setItemName(FarmItemDefinition item)
	{
		switch (item.Category)
		{
			case ShopItemType.Decoration:
			case ShopItemType.InternalBuilding:
				ItemProgress.ShowProgress = false;
				break;
		}

		stringBuilder.Append(FarmHelper.GetSnippet(item.Category));
		stringBuilder.Append(' ');
		stringBuilder.Append(Localization.Get(item.FullId, true));

		itemNameLabel.SetLabelText(stringBuilder);
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// House items always hide the main ring and are named by their shop category.
	/// </summary>
	private void setItemName(HouseItemDefinition item)
	{
		ItemProgress.ShowProgress = false;

		stringBuilder.Append(FarmHelper.GetSnippet(item.ShopCategory));
		stringBuilder.Append(' ');
		stringBuilder.Append(Localization.Get(item.FullId, true));

		itemNameLabel.SetLabelText(stringBuilder);
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Recipes are labelled with the tools snippet in front of their name.
	/// </summary>
	private void setItemName(RecipeDefinition item)
	{
		stringBuilder.Append(FarmHelper.GetSnippet(HouseItemType.Tools));
		stringBuilder.Append(' ');
		stringBuilder.Append(Localization.Get(item.FullId, true));

		itemNameLabel.SetLabelText(stringBuilder);
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Room floors are labelled with the floor material snippet.
	/// </summary>
	private void setItemName(HouseRoomFloorDefinition item)
	{
		stringBuilder.Append(FarmHelper.GetSnippet(HouseMaterialType.Floor));
		stringBuilder.Append(' ');
		stringBuilder.Append(Localization.Get(item.FullId, true));

		itemNameLabel.SetLabelText(stringBuilder);
		stringBuilder.Length = 0;
	}

	/// <summary>
	/// Refreshes the name and icon and replays the name animation. Callers invoke it only when the
	/// hash changed, so the animation plays once per new selection.
	/// </summary>
	private void updateCurrentItem(FarmItemDefinition shopItemDefinition)
	{
		setItemName(shopItemDefinition);
		ItemIcon.sprite = SpriteLibrary.GetSprite(shopItemDefinition.SpriteId);

		if (itemNameAnimation != null)
		{
			itemNameAnimation.Play();
		}
	}

	private void updateCurrentItem(HouseItemDefinition shopItemDefinition)
	{
		setItemName(shopItemDefinition);
		ItemIcon.sprite = SpriteLibrary.GetSprite(shopItemDefinition.SpriteId);

		if (itemNameAnimation != null)
		{
			itemNameAnimation.Play();
		}
	}

	private void updateCurrentItem(RecipeDefinition shopItemDefinition)
	{
		setItemName(shopItemDefinition);
		ItemIcon.sprite = SpriteLibrary.GetSprite(shopItemDefinition.SpriteId);

		if (itemNameAnimation != null)
		{
			itemNameAnimation.Play();
		}
	}

	/// <summary>
	/// Updates the hash and identity from the shop definition, then clears the builder so each
	/// per-kind method starts empty. Decoration and internal building contents share
	/// updateDecoration.
	/// </summary>
	private void updateContents(FarmTileContents contents)
	{
		setCurrentItem(contents.ShopItemDefinition.FullIdHash);

		if (currentItemHash != lastItemHash)
		{
			updateCurrentItem(contents.ShopItemDefinition);
		}

		stringBuilder.Length = 0;

		switch (contents.Category)
		{
			case FarmTileContentsType.Crop:
				updateCrop(contents as FarmCrop);
				break;
			case FarmTileContentsType.Animal:
				updateAnimal(contents as Logic.Farm.Contents.AnimalFieldContents);
				break;
			case FarmTileContentsType.Pond:
				updatePond(contents as Logic.Farm.Contents.PondContents);
				break;
			case FarmTileContentsType.Flower:
				updateFlower(contents as FarmFlower);
				break;
			case FarmTileContentsType.Decoration:
				updateDecoration(contents as BaseBuildingTileContents);
				break;
			case FarmTileContentsType.InternalBuilding:
				updateDecoration(contents as BaseBuildingTileContents);
				break;
			case FarmTileContentsType.Building:
				updateBuilding(contents as BuildingTileContents);
				break;
			case FarmTileContentsType.Tree:
				updateTree(contents as FarmTree);
				break;
			case FarmTileContentsType.Road:
				updateRoad(contents as FarmRoad);
				break;
			case FarmTileContentsType.House:
				updateHouse(contents as Logic.Farm.Contents.HouseBuildingTileContents);
				break;
		}
	}

	/// <summary>
	/// Appliances show only name and icon; the info panel and rings are hidden.
	/// </summary>
	private void updateHouseContents(HouseAppliance appliance)
	{
		setCurrentItem(appliance.Definition.FullIdHash);

		if (currentItemHash != lastItemHash)
		{
			updateCurrentItem(appliance.Definition);
		}

		stringBuilder.Length = 0;

		ItemInfoPanel.alpha = 0.0f;
		ItemProgress.ShowProgress = false;
		QualityProgress.ShowProgress = false;
		setProgress(0.0f);
	}

	/// <summary>
	/// A room shows its floor's name and icon only, refreshed when the floor hash changes.
	/// </summary>
	private void updateHouseRoom(HouseRoom room)
	{
		setCurrentItem(room.Floor.FullIdHash);
		ItemInfoPanel.alpha = 0.0f;

		if (currentItemHash != lastItemHash)
		{
			setItemName(room.Floor);
			ItemIcon.sprite = SpriteLibrary.GetSprite(room.Floor.SpriteId);

			if (itemNameAnimation != null)
			{
				itemNameAnimation.Play();
			}
		}
	}

	/// <summary>
	/// Tools skip this first hash update because the item shown depends on the tool state below.
	/// Calling setCurrentItem twice in one refresh would copy the first value into lastItemHash and
	/// could hide a real change.
	/// </summary>
	private void updateHouseContents(HouseTileContents contents)
	{
		if (contents.Category != HouseTileContentsType.Tool)
		{
			setCurrentItem(contents.Definition.FullIdHash);

			if (currentItemHash != lastItemHash)
			{
				updateCurrentItem(contents.Definition);
			}
		}

		stringBuilder.Length = 0;

		switch (contents.Category)
		{
			case HouseTileContentsType.Decoration:
			case HouseTileContentsType.InternalBuilding:
				ItemInfoPanel.alpha = 0.0f;
				ItemProgress.ShowProgress = false;
				QualityProgress.ShowProgress = false;
				setProgress(0.0f);
				break;
			case HouseTileContentsType.Tool:
				ItemProgress.ShowProgress = true;

				HouseToolTileContents htc = contents as HouseToolTileContents;
				setProgress(htc.Tool.WaitProgress);

				if (htc.Tool.State == HouseTool.ToolStates.Idle)
				{
					setCurrentItem(contents.Definition.FullIdHash);

					if (currentItemHash != lastItemHash)
					{
						updateCurrentItem(contents.Definition);
					}
				}
				else
				{
					setCurrentItem(htc.Tool.CurrentRecipe.FullIdHash);

					if (currentItemHash != lastItemHash)
					{
						updateCurrentItem(htc.Tool.CurrentRecipe);
					}
				}

				// Idle shows "Ready" with rings hidden, and in-progress shows the time left.
				// NeedsInteraction shows the harvest reward when ready; otherwise it alternates,
				// in the same three-second windows, between the required resources and the
				// interaction price.
				switch (htc.Tool.State)
				{
					case HouseTool.ToolStates.Idle:
						stringBuilder.Append(Localization.Get("Ready"));
						ItemProgress.ShowProgress = false;
						QualityProgress.ShowProgress = false;
						break;
					case HouseTool.ToolStates.InProgress:
						FarmHelper.FormatTime(htc.Tool.RemainingTime, stringBuilder);
						break;
					case HouseTool.ToolStates.NeedsInteraction:
						if (htc.Tool.IsReadyToHarvest)
						{
							stringBuilder.Append(Localization.GetSnippet("{Harvest}"));
							stringBuilder.Append(' ');
							htc.Tool.CurrentRecipe.RewardMoney.ToString(stringBuilder);
						}
						else if (htc.Tool.CurrentRecipe.InteractionResources.Count > 0 && Mathf.FloorToInt(Time.time / 3.0f) % 2 == 0)
						{
							int index = 0;

							foreach (var interactionResource in htc.Tool.CurrentRecipe.InteractionResources)
							{
								// The post-increment test puts a space before every resource
								// except the first, e.g. "A B C" for three.
								if (index++ > 0)
								{
									stringBuilder.Append(' ');
								}

								interactionResource.ToString(stringBuilder, false, false);
							}
						}
						else
						{
							htc.Tool.CurrentRecipe.InteractionPrice.ToString(stringBuilder);
						}
						break;
				}

				itemInfoLabel.SetLabelText(stringBuilder);
				break;
		}
	}

	/// <summary>
	/// Shifts the current hash into last. Each display path calls this once per refresh for the
	/// item it shows, so the pair holds the previous and the current selection.
	/// </summary>
	private void setCurrentItem(int itemHash)
	{
		lastItemHash = currentItemHash;
		currentItemHash = itemHash;
	}

	/// <summary>
	/// Sets the main ring's visibility to the inverse of build mode, overriding any ShowProgress
	/// assignment made earlier in the same refresh. The second argument is true when the selection
	/// changed or progress dropped, e.g. a crop at 0.8 followed by one at 0.2, or a pond going from
	/// 1.0 back to 0.
	/// </summary>
	private void setProgress(float progress)
	{
		ItemProgress.ShowProgress = !buildModeEnabled;
		ItemProgress.SetProgress(progress, (lastItemHash != currentItemHash || progress < ItemProgress.value));
	}
}
