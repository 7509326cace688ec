using System;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// "Find farms" from the booted menu, the screen and its filter from their shipped views, over
	// lobbies hosted in the Steam stand-in (by its one user, as NetworkMenuScript.CreateGame hosts a farm).
	public class FindFarmsTests : MenuTest
	{
		class Runner : MonoBehaviour
		{
		}

		public FindFarmsTests()
		{
			Menu();
			PressStart();
		}

		public override void Dispose()
		{
			GameManager.Clear();
			base.Dispose();
		}

		static void Host(uint level, PlayerPermissions permissions)
		{
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[(int)SessionProperties.Version] = 79;
			properties[(int)SessionProperties.Level] = FarmHelper.EncodeExperience(level, 0.5f);
			properties[(int)SessionProperties.PublicPermissions] = (int)permissions;
			List<ISignedInGamer> players = new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			PlayerRun.RunCoroutine(new GameObject("Runner").AddComponent<Runner>(), NetworkInterface.Instance.Create(SessionType.Multiplayer, SessionVisibility.Public, players, 16, properties, true, created));
			Assert.NotNull(created.Value);
		}

		// "Find farms" on the main menu.
		static Transform Open()
		{
			Click("FindFarms");
			return Top<FindFarmsScreen>().GetComponentInChildren<UICenterOnSelected>().transform.Find("Content");
		}

		// The filter button, then the filter screen's choices and its back button; the search then runs again.
		static void Filter(PlayerPermissions minimum, FindFarmsScreen.FindParameters.SortModes sort, FindFarmsScreen.FindParameters.SearchFilters search = FindFarmsScreen.FindParameters.SearchFilters.All)
		{
			PanelManager.Instance.CurrentPanel.gameObject.GetComponentInChildWithSuffix<Button>("Filter").onClick.Invoke();
			EngineLoop.Step();
			GameObject filter = PanelManager.Instance.CurrentPanel.gameObject;
			filter.GetComponentInChildWithSuffix<MilkUISelector>("Permissions").Value = (int)minimum;
			filter.GetComponentInChildWithSuffix<MilkUISelector>("Sort").Value = (int)sort;
			filter.GetComponentInChildWithSuffix<MilkUISelector>("SearchFilter").Value = (int)search;
			filter.GetComponentInChildWithSuffix<Button>("Back").onClick.Invoke();
		}

		static string Level(Transform rows, int index)
		{
			return rows.GetChild(index).gameObject.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Level").text;
		}

		[Fact]
		public void FindsFiltersSortsAndJoinsHostedFarms()
		{
			Host(3, PlayerPermissions.Plant);
			Host(12, PlayerPermissions.Harvest);
			Transform rows = Open();
			PlayerRun.RunUntil(() => rows.childCount == 2);

			Filter(PlayerPermissions.Plant, FindFarmsScreen.FindParameters.SortModes.Ping);
			PlayerRun.RunUntil(() => rows.childCount == 1);
			Assert.Equal(Localization.GetSnippet("{Level}") + "3", Level(rows, 0));

			// No recent players: an empty search, which clears the rows of the last one.
			Filter(PlayerPermissions.None, FindFarmsScreen.FindParameters.SortModes.Level, FindFarmsScreen.FindParameters.SearchFilters.Recent);
			PlayerRun.RunUntil(() => rows.childCount == 0);
			EngineLoop.Run(60);
			Assert.Equal(0, rows.childCount);

			Filter(PlayerPermissions.None, FindFarmsScreen.FindParameters.SortModes.Level);
			PlayerRun.RunUntil(() => rows.childCount == 2);
			Assert.Equal(Localization.GetSnippet("{Level}") + "12", Level(rows, 0));
			Assert.Equal(Localization.GetSnippet("{Level}") + "3", Level(rows, 1));
			Assert.Equal("Tester", rows.GetChild(0).gameObject.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Name").text);
			Assert.Equal("1/16", rows.GetChild(0).gameObject.GetComponentInChildrenWithSuffix<TextMeshProUGUI>("Players").text);

			// The pick sets up the game and joins the session through the network status panel.
			rows.GetChild(1).GetComponent<Button>().onClick.Invoke();
			Assert.True(GameManager.TryGetGameData<FarmWithFriendsGameData>(out _));
			NetworkMenuScript status = Top<NetworkMenuScript>();
			Assert.Equal(NetworkMenuScript.Mode.JoinGame, typeof(NetworkMenuScript).GetField("mode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(status));
		}
	}
}
