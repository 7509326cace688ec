using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// The jobs on a farm made by the new-farm path (FarmTest).
	public class SlipFarmTests : FarmTest
	{
		bool Do(WorkType work, FarmTile tile, FarmItemDefinition item = null, int rotation = 0)
		{
			return farm.Work(owner, true, tile, work, out reason, item, rotation);
		}

		// Taking away the fence between two pens (ponds) of one race leaves one pen (pond) on the farm, as
		// placing an animal between them does.
		[Fact]
		public void RemovingTheFenceBetweenTwoPensOrPondsLeavesOne()
		{
			var removed = new List<object>();
			farm.OnAnimalFieldRemoved += removed.Add;
			farm.OnPondRemoved += removed.Add;
			int left = BorderHelper.EncodeBorderFlip(Border.Left, false);
			foreach (int y in new[] { 3, 5 })
			{
				Assert.True(Do(WorkType.Place, Tile(11, y), Item<FenceDefinition>("FenceWood"), left));
				Assert.True(Do(WorkType.Place, Tile(10, y), y == 3 ? Item<AnimalDefinition>("AnimalChicken") : Item<PondDefinition>("PondTrout")));
				Assert.True(Do(WorkType.Place, Tile(11, y), y == 3 ? Item<AnimalDefinition>("AnimalChicken") : Item<PondDefinition>("PondTrout")));
			}
			Assert.Equal(2, farm.AnimalFields.Count);
			Assert.Equal(2, farm.Ponds.Count);

			Assert.True(Do(WorkType.Recycle, Tile(11, 3), null, (int)Border.Left));
			Assert.True(Do(WorkType.Recycle, Tile(11, 5), null, (int)Border.Left));
			Assert.Equal(2, Assert.Single(farm.AnimalFields).TileCount);
			Assert.Equal(2, Assert.Single(farm.Ponds).Tiles.Count);
			Assert.Equal(2, removed.Count);
		}

		// Emptying the farm takes its pens and ponds away with their tiles.
		[Fact]
		public void EmptyFarmRemovesPensAndPonds()
		{
			Assert.True(Do(WorkType.Place, Tile(10, 3), Item<AnimalDefinition>("AnimalChicken")));
			Assert.True(Do(WorkType.Place, Tile(11, 3), Item<AnimalDefinition>("AnimalChicken")));
			Assert.True(Do(WorkType.Place, Tile(12, 5), Item<PondDefinition>("PondTrout")));
			Assert.True(farm.EmptyFarm(owner, true, out FarmMoney refund, out reason));
			Assert.Empty(farm.AnimalFields);
			Assert.Empty(farm.Ponds);
		}

		// The contextual action at a building: the action chosen for the fuel depot and the farmhand shed is one that the HUD
		// (HudActions, SelectedTiles) shows. The tile under the player comes from the stage (null on the stand-ins),
		// so it is set here.
		[Fact]
		public void BuildingActionsAreOnesTheHudShows()
		{
			while (farm.Experience.Level < 3)
				farm.EarnXp(100, null, false);
			LocalPlayerScript player = Player(PlayerPermissions.Full, true);
			FieldInfo currentTile = typeof(LocalPlayerScript).GetField("currentTile", BindingFlags.NonPublic | BindingFlags.Instance);
			PlayerAvailableAction At(FarmTile tile)
			{
				currentTile.SetValue(player, tile);
				player.ContextualAction(false, false);
				return player.AvailableAction;
			}

			Assert.True(Do(WorkType.Place, Tile(10, 10), Item<BuildingDefinition>("BuildingFuelDepot")));
			Assert.Equal(PlayerAvailableAction.Refuel, At(Tile(10, 10)));
			Assert.True(Do(WorkType.Place, Tile(3, 3), Item<BuildingDefinition>("BuildingFarmhand")));
			Assert.Equal(PlayerAvailableAction.Interact, At(Tile(3, 3)));
		}
	}

	// The jobs on a booted game in its MainMenu scene (MenuTest), the main player signed in.
	public class SlipMenuTests : MenuTest
	{
		public SlipMenuTests()
		{
			Menu();
			PressStart();
		}

		// The farmhand screen shows the same generated farmhand each time it opens, and the farmhand applied
		// there is saved in farms.xml beside the avatar, where the next start reads it.
		[Fact]
		public void FarmhandScreenShowsOneLookAndSavesTheChoice()
		{
			string Look()
			{
				Click("Farmhand");
				var look = new XElement("Look");
				((CharacterSelection)typeof(CustomizeFarmhandScreen).GetField("selection", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(Top<CustomizeFarmhandScreen>())).ToXml(look);
				return look.ToString();
			}
			Click("Customize");
			string first = Look();
			Click("Back");
			GameMath.Random.NextUInt();
			Assert.Equal(first, Look());
			Click("Apply");
			WaitForStorage();
			XElement farmhand = XDocument.Load(run.CloudFile("farms.xml")).Root.Element("Farmhand");
			Assert.Equal(FarmManager.Instance.Farmhand.Body.FullId, (string)farmhand.Attribute("body"));
		}

		// The main menu shows Continue once a farm exists and New farm once none does, each time it regains focus.
		[Fact]
		public void MainMenuSwitchesContinueAndNewFarmWithTheFarmCount()
		{
			MainScreen screen = Top<MainScreen>();
			Assert.True(Widget<Button>("NewFarm") != null && Widget<Button>("Resume") == null);

			screen.Interactable = false;
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			screen.Interactable = true;
			Assert.True(Widget<Button>("Resume") != null && Widget<Button>("NewFarm") == null);

			screen.Interactable = false;
			FarmManager.Instance.DeleteFarm(farm);
			screen.Interactable = true;
			Assert.True(Widget<Button>("NewFarm") != null && Widget<Button>("Resume") == null);
		}
	}
}
