using System;
using System.IO;
using System.Linq;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.Contents;
using Logic.Farm.House.Furniture;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using SDL2;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;
using Button = UnityEngine.UI.Button;
using Pad = SDL2.SDL.SDL_GameControllerButton;

namespace Lorrevia.Tests
{
	// The in-game panels open from their shipped views on a new
	// local farm, played by a player who signed in with a pad; the test presses the pad's buttons between frames and
	// clicks the panels' buttons, as a player does.
	public class GamePanelTests : PadFarmTest
	{
		static MilkPanel Panel => PanelManager.Instance.CurrentPanel;

		static string Text(string path)
		{
			return Panel.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
		}

		// The buttons that a panel made for its list.
		static Button[] Items(string list)
		{
			return Panel.transform.Find(list).GetComponentsInChildren<Button>();
		}

		T Place<T>(string fullId, int x, int y) where T : BaseBuilding
		{
			FarmTile tile = farm.GetTile(new FarmTileId(start + new Int2(x, y)));
			Assert.True(farm.Work(player, true, tile, WorkType.Place, out FailedActionReason reason, ShopManager.GetFarmItem<FarmItemDefinition>(fullId), 0), reason.ToString());
			return farm.Buildings.OfType<T>().Last();
		}

		// The HUD is up over the farm with the farm's money and the tile under the player, and its per-frame code
		// (and the stage's tile icons, selection lines and weather) runs without errors.
		[Fact]
		public void HudShowsTheFarmAndTheTileUnderThePlayer()
		{
			Assert.Equal("UI/Game/GameHud", Panel.name);
			TextMeshProUGUI coins = Widget<TextMeshProUGUI>("Coins");
			Assert.Equal(FarmMoney.ToStringPretty(farm.Money.Coins) + Localization.GetSnippet("{Coins}"), coins.text);
			StringWriter errors = new StringWriter();
			TextWriter console = Console.Error;
			Console.SetError(errors);
			try
			{
				farm.EarnMoney(new FarmMoney(coins: 500), null);
				EngineLoop.Run(30);
				StandOn(0, 2);
				EngineLoop.Run(30);
			}
			finally
			{
				Console.SetError(console);
			}
			Assert.Equal("", errors.ToString());
			Assert.Equal(FarmMoney.ToStringPretty(farm.Money.Coins) + Localization.GetSnippet("{Coins}"), coins.text);
			Assert.Equal(Localization.Get("TileGrass"), Text("SelectedItem/Name/Label"));
			Assert.Equal("ActionPlow", Panel.transform.Find("Actions/Main/Icon").GetComponent<Image>().sprite.name);
		}

		// Start pauses the player under the Pause panel, which opens the settings (the anti-aliasing applied there
		// reaches the stage camera's effects) and the farm settings (an offline farm offers only the clearing of its
		// contents); Resume lets the player go again at the end of the frame.
		[Fact]
		public void StartPausesThePlayerAndResumeLetsThemGo()
		{
			Press(Pad.SDL_CONTROLLER_BUTTON_START);
			Assert.Equal("UI/Game/Pause", Panel.name);
			Assert.True(player.IsBusy);
			Assert.Equal(LocalPlayerScript.BusyStates.Pause, player.BusyState);
			Assert.False(player.Controller.EnableInput);

			Click("Settings");
			Top<SettingsScreen>();
			Click("VideoAdvanced");
			Widget<MilkUISelector>("Antialiasing").Value = (int)Config.AntiAliasQuality.High;
			Click("Apply");
			Assert.Equal(PostProcessLayer.Antialiasing.TemporalAntialiasing, player.Controller.ThirdPersonCamera.GetComponent<PostProcessLayer>().antialiasingMode);
			Click("Back");
			Click("Back");
			Click("FarmSettings");
			Top<FarmSettingsScreen>();
			Assert.False(Panel.gameObject.GetComponentInChildWithSuffix<MilkUISelector>("GuestPermissions", true).gameObject.activeSelf);
			Assert.Equal("Button|ClearContents", EventSystem.current.currentSelectedGameObject.name);
			Click("Back");
			Assert.Equal("UI/Game/Pause", Panel.name);

			Click("Resume");
			EngineLoop.Step();
			Assert.Equal("UI/Game/GameHud", Panel.name);
			Assert.False(player.IsBusy);
			Assert.True(player.Controller.EnableInput);
		}

		// Clear contents in the farm settings asks twice; after two Yes the player's building and fence (with its
		// view) are gone and their prices refunded. A No leaves the farm as it was.
		[Fact]
		public void ClearContentsEmptiesTheFarmAfterTwoYes()
		{
			Building silo = Place<Building>("BuildingSilo", -4, 4);
			FenceDefinition wood = ShopManager.GetFarmItem<FenceDefinition>("FenceWood");
			Assert.True(farm.Work(player, true, farm.GetTile(new FarmTileId(start + new Int2(2, 5))), WorkType.Place, out FailedActionReason reason, wood, BorderHelper.EncodeBorderFlip(Border.Left, false)), reason.ToString());
			Assert.Single(UnityEngine.Object.FindObjectsOfType<FarmFenceView>());
			long coins = farm.Money.Coins;
			Press(Pad.SDL_CONTROLLER_BUTTON_START);
			Click("FarmSettings");
			Click("ClearContents");
			Answer("No");
			Assert.Contains(silo, farm.Buildings);
			Click("ClearContents");
			Answer("Yes");
			Top<UIMessageBoxContainer>();
			Answer("Yes");
			Top<FarmSettingsScreen>();
			Assert.DoesNotContain(silo, farm.Buildings);
			Assert.Empty(UnityEngine.Object.FindObjectsOfType<FarmFenceView>());
			Assert.Equal(coins + silo.Definition.Price.Coins + wood.Price.Coins, farm.Money.Coins);
		}

		// The farm settings' welcome message screen (its button shows on an online farm) fills a line from the
		// preset lines' dialog and stores the message on Back; the welcome dialog shows it as a visitor sees it on joining.
		[Fact]
		public void WelcomeMessageEditedInTheFarmSettingsIsShownToVisitors()
		{
			Press(Pad.SDL_CONTROLLER_BUTTON_START);
			Click("FarmSettings");
			Top<FarmSettingsScreen>().ActionWelcomeMessage();
			EngineLoop.Run(3);
			Top<EditWelcomeMessageScreen>();
			Button[] lines = Items("Content");
			Assert.Equal(4, lines.Length);
			Assert.Equal(Localization.Get("Empty"), Text("Content/WelcomeMessageButton(Clone)/Name"));

			lines[0].onClick.Invoke();
			EngineLoop.Run(3);
			Top<EditWelcomeMessageTextDialog>();
			Button[] presets = Items("List/Content");
			Assert.Equal(WelcomeMessageManager.LinesCount, presets.Length);
			presets[1].onClick.Invoke();
			EngineLoop.Run(3);
			Top<EditWelcomeMessageScreen>();
			string line = WelcomeMessageManager.GetLine(1).GetDefaultText();
			Assert.Equal(line, Text("Content/WelcomeMessageButton(Clone)/Name"));
			Click("Back");
			Assert.Equal(line, farm.WelcomeMessage.GetText());
		}

		// On a plowed tile, letting go of A opens the shop on its crops; picking the crop closes the shop and puts the
		// player in planting mode, where A plants and pays for it. Y closes the shop unchanged.
		[Fact]
		public void ShopItemPickedIsPlantedWithA()
		{
			FarmTile tile = StandOn(0, 2);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			Assert.Equal(FarmTileState.Plow, tile.Floor);

			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<FarmShopHud>();
			Assert.Equal(Localization.Get("CategoryCropName"), Text("CategoryTitle/Label"));
			Button broccoli = Assert.Single(Items("Items/Content"));
			Press(Pad.SDL_CONTROLLER_BUTTON_Y);
			Assert.Equal("UI/Game/GameHud", Panel.name);
			Assert.False(player.IsBusy);

			Press(Pad.SDL_CONTROLLER_BUTTON_Y);
			Top<FarmShopHud>();
			broccoli.onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Equal("UI/Game/GameHud", Panel.name);
			Assert.Equal(LocalPlayerScript.ControlStates.Planting, player.ControlState);
			Assert.Equal("CropBroccoli", player.SelectedShopItem.FullId);
			// The HUD refreshes the selected item every twentieth of a second.
			PlayerRun.RunUntil(() => Text("SelectedItem/BuildMode/Label") == Localization.Get("Buy"));

			long coins = farm.Money.Coins;
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			Assert.IsType<FarmCrop>(tile.Contents);
			Assert.Equal(coins - player.SelectedShopItem.Price.Coins, farm.Money.Coins);
		}

		// A on a sign, a flag pole, a planter and a guest book opens its panel; the item picked (or the text signed)
		// is stored on the decoration once the panel has closed, and the player is let go.
		[Fact]
		public void DecorationPanelsChangeWhatTheDecorationShows()
		{
			Decoration sign = Place<Decoration>("DecorationSign", -4, 3);
			Decoration flag = Place<Decoration>("DecorationFlagpole", -1, 3);
			Decoration planter = Place<Decoration>("DecorationPlanter", 2, 3);
			Decoration book = Place<Decoration>("DecorationGuestBook", -4, 7);

			StandOn(-4, 3);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<SignEditPanel>();
			Assert.True(player.IsBusy);
			Items("Grid")[0].onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Equal("CropBroccoli", sign.SignContents.Item.FullId);
			Assert.False(player.IsBusy);

			StandOn(-1, 3);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<FlagEditPanel>();
			Items("Grid")[0].onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Same(ShopManager.FlagList.First(), flag.FlagContents.Flag);

			StandOn(2, 3);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<PlanterEditPanel>();
			Items("Grid")[0].onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Same(ShopManager.GetPlanterItems().First(), planter.PlanterContents.Item);

			StandOn(-4, 7);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<GuestBookPanel>();
			Click("Guestbook2");
			Assert.Equal(2, Assert.Single(book.GuestBookContents.Entries).EntryText);
			Assert.Equal("UI/Game/GameHud", Panel.name);
			Assert.False(player.IsBusy);
		}

		// A at a teleporter opens the map with a numbered button for each teleporter; the other one's button takes
		// the player there. Back from the map of the spawn point lets the player go where they stood.
		[Fact]
		public void TeleportMapTakesThePlayerToTheTeleporterPicked()
		{
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<TeleportPanel>();
			Click("Back");
			Assert.False(player.IsBusy);

			Building first = Place<Building>("BuildingTeleport", -4, 4);
			Building second = Place<Building>("BuildingTeleport", 3, 4);
			StandOn(-4, 4);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Assert.Equal(0, Top<TeleportPanel>().CurrentTeleportIndex);
			Button[] teleporters = Items("Map/Buttons");
			Assert.Equal(new[] { "1", "2" }, teleporters.Select(b => b.GetComponentInChildren<TextMeshProUGUI>().text).OrderBy(t => t));
			teleporters.Single(b => b.GetComponentInChildren<TextMeshProUGUI>().text == "2").onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Equal("UI/Game/GameHud", Panel.name);
			Assert.False(player.IsBusy);
			Assert.Equal(second.WorldPosition, player.transform.position);
		}

		// A at the gold buyer lists the exchanges with the farm's nuggets; coins for two nuggets, set on the amount
		// panel, are paid once the player's work at the buyer is done.
		[Fact]
		public void GoldBuyerExchangesTheNuggetsSetOnTheAmountPanel()
		{
			Place<Building>("BuildingGoldBuyer", -4, 4);
			farm.EarnResources(new FarmResource(FarmResourceType.GoldNugget, 5));
			StandOn(-4, 4);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<SellGoldScreen>();
			Assert.StartsWith("5", Text("Inventory/Label"));
			Button coins = Items("List/Content")[0];
			Assert.Equal(FarmMoney.ToStringPretty(10000) + Localization.GetSnippet("{Coins}"), coins.transform.Find("Right").GetComponent<TextMeshProUGUI>().text);

			coins.onClick.Invoke();
			EngineLoop.Run(3);
			Top<SellGoldAmountPanel>();
			Widget<UISliderEx>("GoldAmountSlider").value = 2;
			Assert.Equal(FarmMoney.ToStringPretty(20000) + Localization.GetSnippet("{Coins}"), Text("ResourceAmountLabel"));
			long before = farm.Money.Coins;
			Click("Submit");
			Assert.Equal("UI/Game/GameHud", Panel.name);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle && !player.IsBusy);
			Assert.Equal(before + 20000, farm.Money.Coins);
			Assert.Equal(3, farm.GetResource(FarmResourceType.GoldNugget).Amount);
		}

		// The quest log (opened by the player's quest-log key, which only a keyboard binds) lists the running event
		// and the farm's quests; a quest picked shows its story, and Pin pins it, closes the log, lets the player go and puts
		// the quest on the HUD.
		[Fact]
		public void QuestLogPinsTheQuestPickedOnTheHud()
		{
			typeof(LocalPlayerScript).GetMethod("QuestLog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(player, null);
			EngineLoop.Run(3);
			Top<QuestLogScreen>();
			Assert.True(player.IsBusy);
			Button[] entries = Items("List/Content");
			Assert.Equal(FarmManager.Instance.ActiveEvents.Count + farm.ActiveQuests.Count, entries.Length);
			Quest quest = farm.ActiveQuests.First(q => entries.Last().GetComponentInChildren<TextMeshProUGUI>().text.Contains(q.Lore.Title));
			EventSystem.current.SetSelectedGameObject(entries.Last().gameObject);
			Assert.Equal(quest.Lore.Title, Text("Title"));

			Click("Pin");
			Assert.Same(quest, farm.PinnedQuest);
			Assert.Equal("UI/Game/GameHud", Panel.name);
			Assert.False(player.IsBusy);
			Assert.Equal(quest.Lore.Title, Text("Quest/Title"));
		}

		// Letting go of A at a built house takes the player in; Y there opens the house shop, whose stove
		// A places and pays for; B leaves placing, and A at the stove opens its recipes, where the soup picked starts cooking.
		[Fact]
		public void HouseShopStovePlacedCooksTheRecipePicked()
		{
			farm.EarnXp(100000, null);
			HouseBuilding house = Place<HouseBuilding>("HouseCottage", 3, 3);
			while (!house.IsComplete)
			{
				farm.Tick(house.Definition.ConstructionStepInterval);
				house.Work(player, true, WorkType.Harvest, out FailedActionReason reason);
			}
			StandOn(3, 3);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => player.IsInHouse);

			Press(Pad.SDL_CONTROLLER_BUTTON_Y);
			Top<HouseShopHud>();
			Assert.Equal(Localization.Get("CategoryToolsName"), Text("CategoryTitle/Label"));
			long coins = farm.Money.Coins;
			Assert.Single(Items("Items/Content")).onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Equal("Stove", player.SelectedHouseShopItem.Id);
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			HouseTool stove = Assert.Single(house.HouseData.Furniture.OfType<HouseTool>());
			Assert.Equal(coins - stove.Definition.Price.Coins, farm.Money.Coins);
			Press(Pad.SDL_CONTROLLER_BUTTON_B);
			Assert.Equal(LocalPlayerScript.ControlStates.Default, player.ControlState);

			farm.EarnResources(new FarmResource(FarmResourceType.Vegetable, 2));
			Press(Pad.SDL_CONTROLLER_BUTTON_A);
			Top<RecipeSelectPanel>();
			Assert.Equal(Localization.Get("RecipesFood"), Text("Title"));
			Assert.Single(Items("Items/Content")).onClick.Invoke();
			EngineLoop.Run(3);
			Assert.Equal("UI/Game/GameHud", Panel.name);
			PlayerRun.RunUntil(() => player.State == PlayerScript.PlayerState.Idle);
			Assert.Equal("VegetableSoup", stove.CurrentRecipe.Id);
			Assert.Equal(HouseTool.ToolStates.InProgress, stove.State);
			Assert.Equal(0, farm.GetResource(FarmResourceType.Vegetable).Amount);
		}
	}
}
