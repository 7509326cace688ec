using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Steam.Network.Transport;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Lorrevia.Tests
{
	// The text chat on UNET inside one process: the game's network manager (the shipped prefab) hosting over the Steam transport
	// with its local client, and the chat carried through it.
	public class NetworkTests : IDisposable
	{
		readonly string steamDir = Directory.CreateTempSubdirectory("lorrevia-steam").FullName;
		readonly string dataDir = Directory.CreateTempSubdirectory("lorrevia-data").FullName;
		PlatformPump pump;

		public NetworkTests()
		{
			// Each test gets its own Steam and data folders, so nothing saved carries over between
			// tests.
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_DIR", steamDir);
			Environment.SetEnvironmentVariable("LORREVIA_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_APPID", null);
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_USER_ID", "76561190000000042");
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_USER_NAME", "Tester");
			// Sends the external IP lookup to a local address, so no outside service is contacted.
			Environment.SetEnvironmentVariable("LORREVIA_EXTERNAL_IP_URL", "http://127.0.0.1:9/");
			EngineLoop.Reset();
		}

		public void Dispose()
		{
			// Clears the config and main player that HostSession set, before the platform and
			// storage they rest on are disposed.
			Config.GameConfig.ClearInstance();
			GameManager.Clear();
			if (PlatformInterface.Instance != null)
				PlatformInterface.Instance.Dispose();
			if (StorageManager.Instance != null)
				StorageManager.Instance.Dispose();
			EngineLoop.Reset();
			// The folders are deleted last, once everything that could still be writing to them
			// has been disposed.
			Directory.Delete(steamDir, true);
			Directory.Delete(dataDir, true);
		}

		// BaseGameInit.InitializePlatform's steps, then a hosted lobby as NetworkMenuScript.CreateGame makes it.
		ISession HostSession()
		{
			pump = new GameObject("GameInit").AddComponent<PlatformPump>();
			Assert.Equal(SteamPlatformInterface.InitResult.Correct, SteamPlatformInterface.Init(pump, 0));
			SteamNetworkInterface.Init();
			ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(PlayerIndex.One);
			StorageManager.Instance.AskForStorageDevice(gamer.PlayerIndex, (device, who) => { });
			// PressAToStart.PlayerChosen: the main player and its config.
			GameManager.Clear();
			GameManager.SetMainPlayer(gamer.PlayerIndex);
			Config.GameConfig.InitInstance(gamer.PlayerIndex);
			// The config loads asynchronously, so the lobby is only created once it reports
			// Initialized.
			PlayerRun.RunUntil(() => Config.GameConfig.Initialized);
			List<ISignedInGamer> players = new List<ISignedInGamer> { gamer };
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[0] = 79;
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			PlayerRun.RunCoroutine(pump, NetworkInterface.Instance.Create(SessionType.Multiplayer, SessionVisibility.Private, players, 16, properties, false, created));
			// RunCoroutine has run Create to the end, so a null here means the lobby was never
			// made.
			Assert.NotNull(created.Value);
			return created.Value;
		}

		// NetworkMenuScript.SetupServer with the shipped "Network/MilkNetworkManager" prefab: the Steam transport starts the
		// UNET host, whose local client joins and gets its player object.
		FWFNetworkLogic HostFarm(out MilkNetworkManager manager)
		{
			ISession session = HostSession();
			manager = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Network/MilkNetworkManager")).GetComponent<MilkNetworkManager>();
			FWFNetworkLogic logic = new FWFNetworkLogic(manager);
			manager.SetSession(session);
			session.InitializeTransport(manager);
			MilkNetworkManager host = manager;
			// Hosting is ready only when the local client's player has a gamer and the server side
			// exists. The wait is capped at 30.
			Assert.True(EngineLoop.RunUntil(() => host.LocalPlayer != null && host.LocalPlayer.HasGamer && host.ServerBehaviour != null, 30));
			return logic;
		}

		[Fact]
		public void ChatOnTheHostReachesItsChatLog()
		{
			FWFNetworkLogic logic = HostFarm(out MilkNetworkManager manager);

			logic.SendChat("Hello farm");
			// The chat makes a round trip through the UNET host, so the loop must run before the
			// log is read.
			EngineLoop.Run(2);

			FWFNetworkLogic.ChatEntry entry = logic.ChatEntries.Last();
			Assert.Equal(FWFNetworkLogic.ChatMsgTypes.Text, entry.msgType);
			Assert.Equal("Hello farm", entry.Text);
			Assert.Equal("Tester", entry.Gamertag);
			Assert.True(entry.isLocal);
		}

		[Fact]
		public void FifthChatWithinEightSecondsIsHeldBackWithAWarning()
		{
			FWFNetworkLogic logic = HostFarm(out MilkNetworkManager manager);

			for (int i = 0; i < 5; i++)
				logic.SendChat("Chat " + i);
			EngineLoop.Run(2);

			// Only the first four chats within the window go through.
			Assert.Equal(4, logic.ChatEntries.Count(e => e.msgType == FWFNetworkLogic.ChatMsgTypes.Text));
			FWFNetworkLogic.ChatEntry warning = Assert.Single(logic.ChatEntries, e => e.msgType == FWFNetworkLogic.ChatMsgTypes.ChatLimitWarning);
			// The warning entry carries the window length, 8, in its Gamertag field.
			Assert.Equal("8", warning.Gamertag);
			Assert.DoesNotContain(logic.ChatEntries, e => e.Text == "Chat 4");
		}
	}
}
