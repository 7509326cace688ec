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
	// UNET inside one process: the game's network manager hosting over the Steam transport with its local client,
	// and the game's messages carried to a client on a transport-fed connection.
	public class NetworkTests : IDisposable
	{
		// One end of an in-memory link: what it sends arrives at its peer, as a custom transport delivers it.
		class LinkedConnection : NetworkConnection
		{
			public LinkedConnection Peer;

			public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
			{
				error = 0;
				Peer.TransportReceive(bytes, numBytes, channelId);
				return true;
			}
		}

		readonly string steamDir = Directory.CreateTempSubdirectory("lorrevia-steam").FullName;
		readonly string dataDir = Directory.CreateTempSubdirectory("lorrevia-data").FullName;
		readonly GameObject prefabs;
		PlatformPump pump;

		public NetworkTests()
		{
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_DIR", steamDir);
			Environment.SetEnvironmentVariable("LORREVIA_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_APPID", null);
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_USER_ID", "76561190000000042");
			Environment.SetEnvironmentVariable("LORREVIA_STEAM_USER_NAME", "Tester");
			Environment.SetEnvironmentVariable("LORREVIA_EXTERNAL_IP_URL", "http://127.0.0.1:9/");
			EngineLoop.Reset();
			// Prefabs are not shipped: they are built here, under an inactive holder so the originals never run.
			prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
		}

		public void Dispose()
		{
			Config.GameConfig.ClearInstance();
			GameManager.Clear();
			if (PlatformInterface.Instance != null)
				PlatformInterface.Instance.Dispose();
			if (StorageManager.Instance != null)
				StorageManager.Instance.Dispose();
			EngineLoop.Reset();
			Directory.Delete(steamDir, true);
			Directory.Delete(dataDir, true);
		}

		// A prefab built under the inactive holder prefabs (prefabs are not shipped), so the original never runs.
		internal static GameObject Prefab(GameObject prefabs, string name, params Type[] components)
		{
			GameObject prefab = new GameObject(name);
			prefab.transform.SetParent(prefabs.transform);
			foreach (Type component in components)
				prefab.AddComponent(component);
			return prefab;
		}

		// The manager of the "Network/MilkNetworkManager" prefab, as SetupServer instantiates it, with its player and
		// server object prefabs.
		internal static MilkNetworkManager NewManager(GameObject prefabs)
		{
			GameObject player = Prefab(prefabs, "NetworkPlayer", typeof(MilkNetworkPlayerBehaviour), typeof(FWFNetworkLogicBehaviour));
			player.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
			MilkNetworkManager manager = new GameObject("MilkNetworkManager").AddComponent<MilkNetworkManager>();
			manager.playerPrefab = player;
			manager.ServerObjectPrefab = Prefab(prefabs, "NetworkServer", typeof(MilkNetworkServerBehaviour), typeof(FWFNetworkLogicBehaviour), typeof(FWFNetworkServerBehaviour));
			return manager;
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
			PlayerRun.RunUntil(() => Config.GameConfig.Initialized);
			List<ISignedInGamer> players = new List<ISignedInGamer> { gamer };
			ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
			properties[0] = 79;
			Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
			PlayerRun.RunCoroutine(pump, NetworkInterface.Instance.Create(SessionType.Multiplayer, SessionVisibility.Private, players, 16, properties, false, created));
			Assert.NotNull(created.Value);
			return created.Value;
		}

		// NetworkMenuScript.SetupServer with the prefabs of the "Network/MilkNetworkManager" prefab: the Steam transport
		// starts the UNET host, whose local client joins and gets its player object.
		FWFNetworkLogic HostFarm(out MilkNetworkManager manager)
		{
			ISession session = HostSession();
			manager = NewManager(prefabs);
			FWFNetworkLogic logic = new FWFNetworkLogic(manager);
			manager.SetSession(session);
			session.InitializeTransport(manager);
			MilkNetworkManager host = manager;
			Assert.True(EngineLoop.RunUntil(() => host.LocalPlayer != null && host.LocalPlayer.HasGamer && host.ServerBehaviour != null, 30));
			return logic;
		}

		[Fact]
		public void ChatOnTheHostReachesItsChatLog()
		{
			FWFNetworkLogic logic = HostFarm(out MilkNetworkManager manager);

			logic.SendChat("Hello farm");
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

			Assert.Equal(4, logic.ChatEntries.Count(e => e.msgType == FWFNetworkLogic.ChatMsgTypes.Text));
			FWFNetworkLogic.ChatEntry warning = Assert.Single(logic.ChatEntries, e => e.msgType == FWFNetworkLogic.ChatMsgTypes.ChatLimitWarning);
			Assert.Equal("8", warning.Gamertag);
			Assert.DoesNotContain(logic.ChatEntries, e => e.Text == "Chat 4");
		}

		[Fact]
		public void FarmDataIsSentInChunksAndReadBackWhole()
		{
			new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
			// A guest's connection as the Steam transport hands it in (SteamTransport.CreateP2PConnectionWithPeer).
			LinkedConnection toGuest = new LinkedConnection();
			LinkedConnection toHost = new LinkedConnection { Peer = toGuest };
			toGuest.Peer = toHost;
			toGuest.ForceInitialize(NetworkServer.hostTopology);
			toHost.ForceInitialize(NetworkServer.hostTopology);
			NetworkServer.AddExternalConnection(toGuest);
			NetworkClient guest = new NetworkClient(toHost);

			// The guest's side of FWFNetworkLogic.FarmDataReceived.
			byte[] received = null;
			int chunks = 0;
			bool complete = false;
			guest.RegisterHandler(FarmDataMsg.MessageID, msg =>
			{
				FarmDataMsg chunk = msg.ReadMessage<FarmDataMsg>();
				if (chunk.IsFirstMessage)
					received = new byte[chunk.FarmDataSize];
				Array.Copy(chunk.DataBuffer, 0, received, chunk.DataBufferOffset, chunk.DataRead);
				chunks++;
				complete = chunk.IsLastMessage;
			});

			// The host's side of FWFNetworkLogic.SendFarmData.
			GameObject stageObject = Prefab(prefabs, "Stage", typeof(StageScript));
			byte[] farm = Enumerable.Range(0, 70000).Select(i => (byte)(i * 31 + i / 256)).ToArray();
			ushort count = (ushort)((farm.Length + FarmDataMsg.MaxDataBufferSize - 1) / FarmDataMsg.MaxDataBufferSize);
			for (ushort i = 0; i < count; i++)
				NetworkServer.SendToClient(toGuest.connectionId, FarmDataMsg.MessageID, new FarmDataMsg(stageObject.GetComponent<StageScript>(), farm, i, count));

			Assert.Equal(3, chunks);
			Assert.True(complete);
			Assert.Equal(farm, received);
		}
	}
}
