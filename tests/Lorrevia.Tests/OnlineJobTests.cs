using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Logic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Steam.Network.Transport;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
	// A guest of a hosted farm. The host's end of their link is handed to UNET as SteamTransport hands in a P2P peer; the
	// guest's own end is a client that handles only what a test reads (the guest's scene is not this process's).
	sealed class Guest : NetworkConnection
	{
		sealed class End : NetworkConnection
		{
			internal Guest Host;

			public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
			{
				error = 0;
				Host.TransportReceive(bytes, numBytes, channelId);
				return true;
			}
		}

		// A message the guest writes as UNET's client or the weaver output writes it.
		sealed class Message : MessageBase
		{
			readonly Action<NetworkWriter> write;

			internal Message(Action<NetworkWriter> write)
			{
				this.write = write;
			}

			public override void Serialize(NetworkWriter writer)
			{
				write?.Invoke(writer);
			}
		}

		// UNET's MsgType.AddPlayer and the weaver's hash of MilkNetworkPlayerBehaviour.CmdUpdateUniqueId.
		const short AddPlayerMsg = 37;
		const uint CmdUpdateUniqueId = 526621246;

		public readonly NetworkClient Client;
		public readonly List<short> Received = new List<short>();
		public readonly List<FarmDataMsg> FarmChunks = new List<FarmDataMsg>();
		public FarmPlayerDataMsg PlayerData;

		public Guest()
		{
			this.ForceInitialize(NetworkServer.hostTopology);
			Client = new NetworkClient(new End { Host = this });
			Client.handlers.Clear();
			Client.RegisterHandler(FarmDataMsg.MessageID, msg => FarmChunks.Add(msg.ReadMessage<FarmDataMsg>()));
			Client.RegisterHandler(FarmPlayerDataMsg.MessageID, msg => PlayerData = msg.ReadMessage<FarmPlayerDataMsg>());
			NetworkServer.AddExternalConnection(this);
		}

		public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			error = 0;
			for (int at = 0, size; at + 4 <= numBytes; at += size)
			{
				size = 4 + (bytes[at] | bytes[at + 1] << 8);
				short id = (short)(bytes[at + 2] | bytes[at + 3] << 8);
				Received.Add(id);
				if (Client.connection != null && Client.handlers.ContainsKey(id))
					Client.connection.TransportReceive(bytes.Skip(at).Take(size).ToArray(), size, channelId);
			}
			return true;
		}

		public void Send(short msgType, Action<NetworkWriter> write = null)
		{
			Client.Send(msgType, new Message(write));
		}

		// What the guest's client does once connected: ready, ask for a player object; the player object's
		// OnStartLocalPlayer then sends the gamer's id (CmdUpdateUniqueId). Returns the guest's player on the host.
		public MilkNetworkPlayerBehaviour Join(string gamerData)
		{
			Send(MsgType.Ready);
			Send(AddPlayerMsg, w => w.Write((short)0));
			MilkNetworkPlayerBehaviour player = MilkNetworkManager.singleton.GetPlayerFromConnection(this);
			if (gamerData != null)
				Send(MsgType.Command, w => { w.WritePackedUInt32(CmdUpdateUniqueId); w.Write(player.netId); w.Write(gamerData); });
			EngineLoop.Step();
			return player;
		}

		// The farm as the guest's FWFNetworkLogic.FarmDataReceived puts its chunks together.
		public global::Logic.Farm.FarmData Farm()
		{
			byte[] data = new byte[FarmChunks[0].FarmDataSize];
			foreach (FarmDataMsg chunk in FarmChunks)
				Array.Copy(chunk.DataBuffer, 0, data, chunk.DataBufferOffset, chunk.DataRead);
			return global::Logic.Farm.FarmData.FromBinary(new MemoryStream(data));
		}

		// What the guest's FWFNetworkLogic sends once the farm is in: their avatar, which the host puts on the stage.
		public void Enter(MilkNetworkPlayerBehaviour player)
		{
			FarmManager profile = FarmManager.Instance;
			Client.Send(NewPlayerDataMsg.MessageID, new NewPlayerDataMsg(profile.Avatar, player.slot, profile.PlayerExperience, profile.PlayerEffort, new PlayerSpawnInfo(Vector3.zero, 0)));
			EngineLoop.Step();
		}
	}

	// A public farm hosted from the main menu (MainScreen.PlayFarm, then
	// NetworkMenuScript's CreateGame and SetupServer with the shipped "Network/MilkNetworkManager" prefab) up to its stage,
	// and guests who come in on the Steam transport's path.
	public class HostedFarmTests : MenuTest
	{
		const string Alice = "76561190000000401:Alice";
		const string Bob = "76561190000000402:Bob";

		readonly LocalFarmHeader farm;
		readonly StageScript stage;
		readonly MilkNetworkManager manager;

		public HostedFarmTests()
		{
			Menu();
			PressStart();
			Assert.True(FarmManager.Instance.CreateFarm("Meadow", out farm));
			farm.SetPermissions(PlayMode.Public, PlayerPermissions.Plant, PlayerPermissions.Quests);
			stage = PlayFarm(farm);
			manager = MilkNetworkManager.singleton;
		}

		// A guest who joins and whose avatar is put on the stage.
		MilkNetworkPlayerBehaviour Visit(Guest guest, string gamerData)
		{
			MilkNetworkPlayerBehaviour player = guest.Join(gamerData);
			guest.Enter(player);
			Assert.NotNull(stage.GetPlayerFromSlot(player.slot));
			return player;
		}

		static T Open<T>(string view) where T : MilkPanel
		{
			PanelManager.Instance.Push(view);
			EngineLoop.Run(3);
			return Top<T>();
		}

		// Yes on the confirmation dialog, once its half-second delay has passed.
		static void Confirm()
		{
			EngineLoop.Run(31);
			Click("Yes");
		}

		static GameObject[] Rows(Component list)
		{
			Transform content = list.transform.Find("List/Content");
			return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).gameObject).ToArray();
		}

		static string Text(GameObject row, string child)
		{
			return row.transform.Find(child).GetComponent<TextMeshProUGUI>().text;
		}

		// The farm plays online as the host, in a public Steam lobby (found through the host's presence and by the
		// search) of 16 slots with network version 79 and the farm's badges, which the server object rewrites every 20 s.
		[Fact]
		public void PublicFarmIsHostedWithItsLobbyOpen()
		{
			Assert.True(stage.IsOnline && stage.IsHost);
			Assert.Same(manager.LocalPlayer, manager.GetHostPlayer());
			Assert.Same(manager.ServerBehaviour.GetComponent<FWFNetworkLogicBehaviour>(), stage.NetworkLogic);
			Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
			PlayerRun.RunCoroutine(stage, NetworkInterface.Instance.FindUsers(new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(Lorrevia.PlayerIndex.One) }, new SessionFindProperties(), new List<string> { PlayerRun.UserId }, found));
			SteamAvailableSession lobby = Assert.IsType<SteamAvailableSession>(Assert.Single(found.Value));
			Assert.Equal("Tester", lobby.HostGamertag);
			Assert.Equal(15, lobby.OpenPublicGamerSlots);
			Assert.Equal(79, lobby.SessionProperties[(int)SessionProperties.Version]);
			Assert.Equal((int)PlayerPermissions.Quests, lobby.SessionProperties[(int)SessionProperties.PublicPermissions]);
			PlayerRun.RunCoroutine(stage, NetworkInterface.Instance.Find(SessionType.Multiplayer, SearchRange.Far, new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(Lorrevia.PlayerIndex.One) }, new SessionFindProperties(), found));
			Assert.Single(found.Value);

			stage.FarmData.EarnMoney(new FarmMoney(2000000), stage.LocalPlayer);
			EngineLoop.Run(20 * 60);
			Assert.Equal(stage.FarmData.Money.ToReducedInt(MoneyTypes.Coins), manager.Session.SessionProperties[(int)SessionProperties.Money1]);
		}

		// Once a guest's gamer id arrives, FWFNetworkLogic.SendFarmData sends them the farm in 32 KB chunks (with
		// its welcome message, job 75) and the player list with their permissions; their avatar then joins the stage and
		// the farm's recent players (job 76).
		[Fact]
		public void GuestReceivesTheFarmAndComesOnTheStage()
		{
			stage.FarmData.SetWelcomeMessage(new WelcomeMessage(new[] { new WelcomeMessage.WelcomeMessageLineData(WelcomeMessageManager.GetLine(0)) }));
			Guest guest = new Guest();
			MilkNetworkPlayerBehaviour player = guest.Join(Alice);

			Assert.Equal("Alice", player.Gamer.Gamertag);
			Assert.Equal((stage.FarmData.ToBinary().Length + FarmDataMsg.MaxDataBufferSize - 1) / FarmDataMsg.MaxDataBufferSize, guest.FarmChunks.Count);
			global::Logic.Farm.FarmData copy = guest.Farm();
			Assert.Equal(stage.FarmData.Money, copy.Money);
			Assert.True(copy.WelcomeMessage.IsValid);
			Assert.Equal(stage.FarmData.WelcomeMessage.GetText(), copy.WelcomeMessage.GetText());
			Assert.Equal(PlayerPermissions.Quests, guest.PlayerData.Permissions);
			Assert.Equal(manager.LocalSlot, Assert.Single(guest.PlayerData.SpawnData).Slot);

			guest.Enter(player);
			PlayerScript visitor = stage.GetPlayerFromSlot(player.slot);
			Assert.IsType<RemotePlayerScript>(visitor);
			Assert.Equal(PlayerPermissions.Quests, visitor.Permissions);
			Assert.Equal(2, stage.Players.Count);
			Assert.Contains("76561190000000401", FarmManager.Instance.RecentPlayers);
		}

		// The recent players screen lists the session's guests with their join date and time on the farm; a guest
		// who left opens as a bare gamer, without the kick control.
		[Fact]
		public void RecentPlayersListTheSessionsGuests()
		{
			Guest guest = new Guest();
			Visit(guest, Alice);
			Visit(new Guest(), Bob);
			guest.Send(MsgType.Disconnect);
			EngineLoop.Run(2);
			Assert.Single(stage.Players, p => p is RemotePlayerScript);

			RecentPlayersScreen screen = Open<RecentPlayersScreen>("UI/Game/RecentPlayers");
			GameObject[] rows = Rows(screen);
			Assert.Equal(new[] { "Alice", "Bob" }, rows.Select(r => Text(r, "Name")));
			Assert.True(stage.RecentPlayers[0].HasLeft && !stage.RecentPlayers[1].HasLeft);
			Assert.StartsWith(DateTime.Now.ToString(Localization.Get("DateFormat")), Text(rows[0], "Date"));

			rows[0].GetComponent<Button>().onClick.Invoke();
			Assert.Equal("ALICE", Top<PlayerDetailsMenu>().SectionTitle.text);
			Assert.Null(Widget<Button>("Kick"));
		}

		// The player details of a guest, opened from the recent players list, make them a favourite, kick
		// them, and ban another (farms.xml), who is kicked again as soon as their id arrives on a later visit.
		[Fact]
		public void PlayerDetailsFavouriteKickAndBanGuests()
		{
			Guest alice = new Guest(), bob = new Guest();
			Visit(alice, Alice);
			Visit(bob, Bob);
			RecentPlayersScreen list = Open<RecentPlayersScreen>("UI/Game/RecentPlayers");

			Rows(list)[0].GetComponent<Button>().onClick.Invoke();
			Click("Favorite");
			Assert.Equal(new[] { "76561190000000401" }, FarmManager.Instance.FavoriteUniqueIds);
			Assert.Equal(Localization.Get("RemoveFromFavorites", true), Widget<Button>("Favorite").GetComponentInChildren<TextMeshProUGUI>().text);
			Click("Kick");
			Confirm();
			EngineLoop.Run(2);
			Assert.Contains(MsgType.Disconnect, alice.Received);
			Assert.DoesNotContain(alice, NetworkServer.connections);
			Assert.Same(list, PanelManager.Instance.CurrentPanel);

			Rows(list)[1].GetComponent<Button>().onClick.Invoke();
			Click("Ban");
			Confirm();
			WaitForStorage();
			Assert.DoesNotContain(bob, NetworkServer.connections);
			XElement banned = XDocument.Load(run.CloudFile("farms.xml")).Root.Element("BannedPlayers");
			Assert.Equal("76561190000000402", banned.Element("Player").Attribute("id").Value);

			Guest again = new Guest();
			again.Join(Bob);
			EngineLoop.Run(2);
			Assert.DoesNotContain(again, NetworkServer.connections);
			Assert.Equal(1, manager.numPlayers);
		}

		// A guest's own permission level, set in their player details, is applied to their player, saved with the
		// farm and listed on the custom permissions screen.
		[Fact]
		public void GuestPermissionsAreSetSavedAndListed()
		{
			MilkNetworkPlayerBehaviour player = Visit(new Guest(), Alice);
			Rows(Open<RecentPlayersScreen>("UI/Game/RecentPlayers"))[0].GetComponent<Button>().onClick.Invoke();
			MilkUISelector permissions = Widget<MilkUISelector>("Permissions");
			Assert.Equal(0, permissions.Value);
			permissions.Value = (int)PlayerPermissions.Build + 1;
			Click("Back");
			WaitForStorage();

			Assert.Equal(PlayerPermissions.Build, stage.GetPlayerFromSlot(player.slot).Permissions);
			XElement user = XDocument.Load(run.CloudFile("farms.xml")).Descendants("User").Single();
			Assert.Equal("Build", user.Attribute("permissions").Value);

			GameObject row = Assert.Single(Rows(Open<CustomPermissionsScreen>("UI/Game/CustomPermissions")));
			Assert.Equal("Alice", Text(row, "Name"));
			Assert.Equal(Localization.Get("PermissionBuild"), Text(row, "Permissions"));
		}

		// Permissions for the whole farm: the pause panel's farm settings show a hosted farm's friend and guest levels, and Back
		// saves the ones chosen with the farm.
		[Fact]
		public void FarmSettingsSaveTheFriendAndGuestLevels()
		{
			Open<PausePanel>("UI/Game/Pause");
			Click("FarmSettings");
			Top<FarmSettingsScreen>();
			Assert.Null(Widget<Button>("RecentPlayers"));
			Assert.NotNull(Widget<Button>("WelcomeMessage"));
			MilkUISelector guests = Widget<MilkUISelector>("GuestPermissions");
			MilkUISelector friends = Widget<MilkUISelector>("FriendPermissions");
			Assert.Equal((int)PlayerPermissions.Quests, guests.Value);
			Assert.Equal((int)PlayerPermissions.Plant, friends.Value);
			guests.Value = (int)PlayerPermissions.Harvest;
			friends.Value = (int)PlayerPermissions.Build;
			Click("Back");
			WaitForStorage();

			Assert.Equal(PlayerPermissions.Harvest, farm.PublicPermissions);
			XElement saved = XDocument.Load(run.CloudFile("farms.xml")).Descendants().Single(e => e.Attribute("publicPermissions") != null);
			Assert.Equal("Harvest", saved.Attribute("publicPermissions").Value);
			Assert.Equal("Build", saved.Attribute("friendPermissions").Value);
		}

		// MilkNetworkManager.OnServerConnect refuses a guest once its 17 player slots are taken.
		[Fact]
		public void FullFarmRefusesANewGuest()
		{
			for (int i = 1; i < manager.maxPlayers; i++)
				new Guest().Join(null);
			Assert.Equal(17, manager.numPlayers);

			Guest late = new Guest();
			EngineLoop.Run(2);
			Assert.DoesNotContain(late, NetworkServer.connections);
			Assert.Equal(17, manager.numPlayers);
		}
	}

	// The jobs from the menu of a booted game (as ScreenTests boots it), through the shipped menu views.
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

		void RunCoroutine(System.Collections.IEnumerator routine)
		{
			PlayerRun.RunCoroutine(runner, routine);
		}

		static List<ISignedInGamer> Me()
		{
			return new List<ISignedInGamer> { PlatformInterface.Instance.GetGamer(Lorrevia.PlayerIndex.One) };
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

		ISession CreateLobby(SessionVisibility visibility, int version)
		{
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[0] = version;
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			RunCoroutine(NetworkInterface.Instance.Create(SessionType.Multiplayer, visibility, Me(), 16, properties, true, created));
			Assert.NotNull(created.Value);
			return created.Value;
		}

		// Joining a farm whose host runs another network version leaves its lobby again and says why. The
		// stand-in has one Steam user, so the "older host" lobby is made by the same user, and leaving it as its last
		// member closes it.
		[Fact]
		public void JoiningAnotherNetworkVersionLeavesTheLobby()
		{
			PressStart();
			CreateLobby(SessionVisibility.Public, 78);
			SteamAvailableSession session = Assert.Single(FindLobbies(78));

			PanelManager.Instance.Push("UI/Menu/NetworkStatus").GetComponent<NetworkMenuScript>().SetJoinGame(session);
			// Two seconds of frames: the join waits half a second for the lobby data.
			EngineLoop.Run(120);

			Assert.Empty(FindLobbies(78));
			Assert.Contains(Localization.Get("JoinError_VersionMismatch", true), Top<UIMessageBoxContainer>().Body.text);
		}

		// An accepted invite joins the inviter's lobby (NetworkMenuScript.JoinInvited calls this with the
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

		// The "-dedicated" start mutes the game and reloads the menu with the dedicated server panel, which signs in
		// without a gamepad, creates the farm of slot 0 (no "-slot" argument) and hosts it as a public farm with a
		// 17-member lobby, up to its stage, without a HUD.
		[Fact]
		public void DedicatedServerHostsTheFarmOfItsSlot()
		{
			List<Lorrevia.Input.GamepadIndex> pads = Lorrevia.Input.InputManager.PlayerIndices.ToList();
			try
			{
				StageScript stage = PlayStage(() =>
				{
					bool reloaded = false;
					UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => reloaded |= scene.name == "MainMenu";
					GameInit.Instance.StartDedicated();
					PlayerRun.RunUntil(() => reloaded);
					Menu();
				});

				LocalFarmHeader farm = FarmManager.Instance.GetSlot(0);
				Assert.Same(farm, stage.FarmData.LocalFarmHeader);
				Assert.True(stage.IsOnline && stage.IsHost);
				Assert.Equal(16, ((SteamSession)MilkNetworkManager.singleton.Session).OpenPublicGamerSlots);
				Assert.Equal(Lorrevia.Input.GamepadIndex.Invalid, PlatformInterface.Instance.GetGamer(Lorrevia.PlayerIndex.One).MainGamepad);
				Assert.Equal(new[] { Lorrevia.Input.GamepadIndex.Invalid }, Lorrevia.Input.InputManager.PlayerIndices);
				Assert.Equal(0f, AudioListener.volume);
				Assert.Null(PanelManager.Instance.CurrentPanel);
			}
			finally
			{
				// The input binding and the listener's volume are process-wide: the next test's player starts with those of
				// before.
				Lorrevia.Input.InputManager.SetIndices(pads);
				AudioListener.volume = 1f;
			}
		}
	}
}
