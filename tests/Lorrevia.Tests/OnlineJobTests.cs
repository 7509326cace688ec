using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logic.Events;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Steam.Network.Transport;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Lorrevia.Tests
{
	// Jobs 74, 76 and 77: a hosted farm (the game's MilkNetworkManager over the Steam transport, as
	// NetworkMenuScript.SetupServer starts it with the "Network/MilkNetworkManager" prefab's objects) and the
	// player's profile (farms.xml), with a guest's connection handed in as the Steam transport hands it in.
	public partial class OnlineHostJobTests : SteamStorageTest
	{
		// The host's end of a guest's link: what the host sends is kept as message ids (the guest has no client here).
		class GuestConnection : NetworkConnection
		{
			public readonly List<short> Received = new List<short>();

			public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
			{
				error = 0;
				for (int at = 0; at + 4 <= numBytes; at += 4 + (bytes[at] | bytes[at + 1] << 8))
					Received.Add((short)(bytes[at + 2] | bytes[at + 3] << 8));
				return true;
			}

			// A message from the guest, framed as UNET frames it ([ushort size][short id][payload]).
			public void FromGuest(short msgType, params byte[] payload)
			{
				byte[] bytes = new byte[4 + payload.Length];
				bytes[0] = (byte)payload.Length;
				bytes[1] = (byte)(payload.Length >> 8);
				bytes[2] = (byte)msgType;
				bytes[3] = (byte)(msgType >> 8);
				payload.CopyTo(bytes, 4);
				TransportReceive(bytes, bytes.Length, 0);
			}
		}

		// UNET's MsgType.AddPlayer: what a guest's ClientScene.AddPlayer sends (a short playerControllerId).
		const short AddPlayerMsg = 37;

		class Runner : MonoBehaviour
		{
		}

		readonly GameObject prefabs;
		MilkNetworkManager manager;

		public OnlineHostJobTests()
		{
			Environment.SetEnvironmentVariable("LORREVIA_EXTERNAL_IP_URL", "http://127.0.0.1:9/");
			// Prefabs are not shipped: they are built here, under an inactive holder so the originals never run.
			prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			// GameInit.Preload's catalogs, then PressAToStart.PlayerChosen's main player, config and farm index.
			ShopManager.RefreshCollection();
			CharacterManager.RefreshCollection();
			VehicleManager.RefreshCollection();
			PetManager.RefreshCollection();
			EventManager.RefreshCollection();
			GameManager.Clear();
			GameManager.SetMainPlayer(PlayerIndex.One);
			Config.GameConfig.InitInstance(PlayerIndex.One);
			WaitForStorage();
			FarmManager.Initialize(PlayerIndex.One);
			RunUntil(() => Config.GameConfig.Initialized && FarmManager.Instance.Initialized);
		}

		public override void Dispose()
		{
			WaitForStorage();
			FarmManager.ClearInstance();
			GameManager.Clear();
			base.Dispose();
		}

		// NetworkMenuScript.CreateGame's lobby, then SetupServer's steps: the manager from the prefab, the session,
		// the farm's ban list, the Steam transport that starts the UNET host whose local client joins.
		void HostFarm()
		{
			List<ISignedInGamer> players = new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[0] = 79;
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			PlayerRun.RunCoroutine(new GameObject("Runner").AddComponent<Runner>(), NetworkInterface.Instance.Create(SessionType.Multiplayer, SessionVisibility.Private, players, 16, properties, false, created));
			Assert.NotNull(created.Value);

			manager = NetworkTests.NewManager(prefabs);
			new FWFNetworkLogic(manager);
			manager.SetSession(created.Value);
			created.Value.InitializeTransport(manager);
			manager.SetBannedPlayers(FarmManager.Instance.BannedPlayers);
			Assert.True(EngineLoop.RunUntil(() => manager.LocalPlayer != null && manager.LocalPlayer.HasGamer && manager.ServerBehaviour != null, 30));
		}

		// A guest's connection, handed to UNET as SteamTransport hands in a new P2P peer.
		static GuestConnection Connect()
		{
			GuestConnection guest = new GuestConnection();
			guest.ForceInitialize(NetworkServer.hostTopology);
			Assert.True(NetworkServer.AddExternalConnection(guest));
			return guest;
		}

		// Job 77: MilkNetworkManager.OnServerConnect refuses a guest when every player slot is taken.
		[Fact]
		public void FullFarmRefusesANewGuest()
		{
			HostFarm();
			manager.maxPlayers = 2;
			GuestConnection first = Connect();
			first.FromGuest(AddPlayerMsg, 0, 0);
			Assert.Equal(2, manager.numPlayers);
			Assert.Same(first, NetworkServer.connections[first.connectionId]);

			GuestConnection second = Connect();
			EngineLoop.Run(2);
			Assert.DoesNotContain(second, NetworkServer.connections);
			Assert.Equal(2, manager.numPlayers);
		}

		// Job 74: a player on the farm's ban list is kicked as soon as their gamer id arrives.
		[Fact]
		public void BannedGuestIsKickedWhenTheirIdArrives()
		{
			IGamer rude = PlatformInterface.Instance.ReadGamer(PlayerIndex.One, "76561190000000078:Rude");
			FarmManager.Instance.BanPlayer(rude);
			HostFarm();
			GuestConnection guest = Connect();
			guest.FromGuest(AddPlayerMsg, 0, 0);
			MilkNetworkPlayerBehaviour player = manager.Slots.Last(p => p != null);
			Assert.NotSame(manager.LocalPlayer, player);

			// What the guest's CmdUpdateUniqueId sets on a host.
			player.NetworkUniqueId = PlatformInterface.Instance.WriteGamer(rude);
			EngineLoop.Run(3);

			Assert.DoesNotContain(guest, NetworkServer.connections);
			Assert.Equal(1, manager.numPlayers);
			Assert.Contains(MsgType.Disconnect, guest.Received);
		}

		// Job 76: the persistent recent-player list keeps the 25 latest, oldest first, without repeats.
		[Fact]
		public void RecentPlayersKeepTheLatestTwentyFive()
		{
			for (int i = 0; i < 27; i++)
				FarmManager.Instance.AddRecentPlayer("7656119000000" + (1000 + i));
			FarmManager.Instance.AddRecentPlayer("76561190000001005");

			List<string> recent = FarmManager.Instance.RecentPlayers.ToList();
			Assert.Equal(25, recent.Count);
			Assert.Equal("76561190000001002", recent[0]);
			Assert.Equal("76561190000001005", recent[24]);
			Assert.Single(recent, id => id == "76561190000001005");
		}
	}

	// Jobs 66-69 and 78 from the menu of a booted game (as ScreenTests boots it), with the shipped menu views.
	// "Network/MilkNetworkManager" is a prefab that Resources does not have, so hosting and joining stop where
	// NetworkMenuScript instantiates it, and the tests check what the lobby holds up to there.
	public class OnlineMenuJobTests : MenuTest
	{
		class Runner : MonoBehaviour
		{
		}

		readonly Runner runner;

		public OnlineMenuJobTests()
		{
			Menu();
			runner = new GameObject("Runner").AddComponent<Runner>();
		}

		public override void Dispose()
		{
			WaitForStorage();
			GameManager.Clear();
			run.Dispose();
		}

		void RunCoroutine(IEnumerator routine)
		{
			PlayerRun.RunCoroutine(runner, routine);
		}

		static List<ISignedInGamer> Me()
		{
			return new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(PlayerIndex.One) };
		}

		// The listed (public, joinable) lobbies of the given network version, as a farm search finds them.
		List<SteamAvailableSession> FindLobbies(int version)
		{
			SessionFindProperties find = new SessionFindProperties();
			find[0] = new FindCondition(FindCondition.Conditions.Equals, version);
			Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
			RunCoroutine(NetworkInterface.Instance.Find(SessionType.Multiplayer, SearchRange.Far, Me(), find, found));
			return found.Value.Cast<SteamAvailableSession>().ToList();
		}

		// The lobby a user is in, found through their "lobby" rich presence (the Favorites/Recent search).
		List<SteamAvailableSession> FindUserLobbies(string uniqueId)
		{
			Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
			RunCoroutine(NetworkInterface.Instance.FindUsers(Me(), new SessionFindProperties(), new List<string> { uniqueId }, found));
			return found.Value.Cast<SteamAvailableSession>().ToList();
		}

		ISession CreateLobby(SessionVisibility visibility, int version)
		{
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[0] = version;
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			RunCoroutine(NetworkInterface.Instance.Create(SessionType.Multiplayer, visibility, Me(), 16, properties, true, created));
			Assert.NotNull(created.Value);
			return created.Value;
		}

		// Job 66: playing a public farm opens a public lobby with 16 slots, network version 79 and the farm's badges.
		[Fact]
		public void PlayingAPublicFarmOpensItsLobby()
		{
			PressStart();
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out LocalFarmHeader farm));
			farm.SetPermissions(PlayMode.Public, PlayerPermissions.Plant, PlayerPermissions.Quests);
			WaitForStorage();
			MainScreen.PlayFarm(farm);
			NetworkMenuScript panel = Top<NetworkMenuScript>();
			PlayerRun.RunUntil(() => panel.MessageLabel.text == Localization.Get("CreatingGame", true));

			// A public farm's lobby is a friends-only Steam lobby, so it is looked up through the host's presence.
			SteamAvailableSession lobby = Assert.Single(FindUserLobbies(PlayerRun.UserId));
			Assert.Equal("Tester", lobby.HostGamertag);
			Assert.Equal(15, lobby.OpenPublicGamerSlots);
			Assert.Equal(79, lobby.SessionProperties[(int)SessionProperties.Version]);
			Assert.Equal((int)PlayerPermissions.Quests, lobby.SessionProperties[(int)SessionProperties.PublicPermissions]);
			Assert.Equal(farm.Money.ToReducedInt(MoneyTypes.Coins), lobby.SessionProperties[(int)SessionProperties.Money1]);
			Assert.Same(farm, GameManager.GetGameData<FarmWithFriendsGameData>().Farm);
		}

		// Job 68: joining a farm whose host runs another network version leaves its lobby again. The stand-in has one
		// Steam user, so the "older host" lobby is made by the same user, and leaving it as its last member closes it.
		[Fact]
		public void JoiningAnotherNetworkVersionLeavesTheLobby()
		{
			PressStart();
			CreateLobby(SessionVisibility.Private, 78);
			SteamAvailableSession session = Assert.Single(FindLobbies(78));

			NetworkMenuScript panel = PanelManager.Instance.Push("UI/Menu/NetworkStatus").GetComponent<NetworkMenuScript>();
			panel.SetJoinGame(session);
			// Two seconds of frames: the join waits half a second for the lobby data.
			EngineLoop.Run(120);

			Assert.Empty(FindLobbies(78));
			Assert.Equal(Localization.Get("JoiningLobby", true), panel.MessageLabel.text);
		}

		// Job 69: an accepted invite joins the inviter's lobby (NetworkMenuScript.JoinInvited calls this with the
		// invite's lobby id). The stand-in cannot deliver a friend's invite or a +connect_lobby command line, so the
		// test starts here.
		[Fact]
		public void InviteJoinsTheInvitersLobby()
		{
			PressStart();
			SteamSession hosted = (SteamSession)CreateLobby(SessionVisibility.Private, 79);

			Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
			RunCoroutine(NetworkInterface.Instance.JoinInvited(Me(), hosted.Lobby, joined));
			SteamSession session = Assert.IsType<SteamSession>(joined.Value);
			Assert.Equal(hosted.Lobby, session.Lobby);
			Assert.Equal(79, session.SessionProperties[(int)SessionProperties.Version]);

			RunCoroutine(NetworkInterface.Instance.JoinInvited(Me(), "not a lobby", joined));
			Assert.Null(joined.Value);
		}

		// Job 78: the dedicated server signs in without a gamepad and plays the farm of slot 0 (no "-slot" argument),
		// creating it. PlayFarm then opens the NetworkStatus panel, which hosts it.
		[Fact]
		public void DedicatedServerCreatesAndPlaysTheFarmOfItsSlot()
		{
			List<Lorrevia.Input.GamepadIndex> pads = Lorrevia.Input.InputManager.PlayerIndices.ToList();
			try
			{
				PanelManager.Instance.Push("UI/Menu/DedicatedServer");
				PlayerRun.RunUntil(() => GameManager.TryGetGameData<FarmWithFriendsGameData>(out _));

				LocalFarmHeader farm = FarmManager.Instance.GetSlot(0);
				Assert.NotNull(farm);
				Assert.Same(farm, GameManager.GetGameData<FarmWithFriendsGameData>().Farm);
				Assert.Equal(PlayerIndex.One, GameManager.MainPlayerIndex);
				Assert.Equal(Lorrevia.Input.GamepadIndex.Invalid, PlatformInterface.Instance.GetGamer(PlayerIndex.One).MainGamepad);
				Assert.Equal(new[] { Lorrevia.Input.GamepadIndex.Invalid }, Lorrevia.Input.InputManager.PlayerIndices);
				WaitForStorage();
				Assert.Single(Directory.GetFiles(run.SteamDir, "farm_0.data", SearchOption.AllDirectories));
			}
			finally
			{
				// The input binding is process-wide: the next test's player starts with the bindings of before.
				Lorrevia.Input.InputManager.SetIndices(pads);
			}
		}
	}
}
