/*
 * Runs one of three network flows when the menu panel starts: hosting a session (private, public
 * or dedicated), joining a listed session, or joining from an accepted invite. Each flow first
 * creates or joins a platform session through NetworkInterface, collecting the outcome in Future
 * objects. It then hands the session to SetupServer or JoinServer, which tear down any running
 * UNet server or client, instantiate the MilkNetworkManager prefab, configure its channels and
 * wait for it to become usable. Success ends in LoadGame; failure is turned into a localized
 * message box. Static handlers registered on each new manager deal with session loss and shutdown
 * later, without this panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Lorrevia.Game.Network;
using Lorrevia.Game.Stats;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

public class NetworkMenuScript : MilkPanel
{
	/// <summary>
	/// The flow Start will run. SetMode or SetJoinGame must set it before Start, which reads it
	/// once; left alone it is CreatePrivateGame, the enum's zero value, which is also the switch
	/// default.
	/// </summary>
	private NetworkMenuScript.Mode mode;

	/// <summary>
	/// Target for the JoinGame flow; only SetJoinGame assigns it.
	/// </summary>
	private IAvailableSession joinSession;

	public TextMeshProUGUI MessageLabel;

	/// <summary>
	/// Optional panel; Start shows it for the dedicated, invite and join flows and hides it for
	/// private and public creation.
	/// </summary>
	public GameObject CancelPanel;

	public static readonly string FacilitatorIP = "match.facilitator.example";

	private const float MatchWait = 8f;

	private const float FacilitatorWait = 8f;

	/// <summary>
	/// Cancellation flag shared between ActionCancel and the running coroutine. It starts false,
	/// and only JoinServer's waiting loops read it.
	/// </summary>
	private Future<bool> cancel = new Future<bool>(false);

	public enum Mode
	{
		CreatePrivateGame,
		CreatePublicGame,
		JoinGame
	}

	/// <summary>
	/// Only stores the mode; it has effect only if called before Start.
	/// </summary>
	public void SetMode(NetworkMenuScript.Mode mode)
	{
		this.mode = mode;
	}

	public override void Awake()
	{
		base.Awake();
	}

	/// <summary>
	/// Sets both the mode and its target, so the JoinGame flow has a session to join.
	/// </summary>
	public void SetJoinGame(IAvailableSession session)
	{
		this.mode = NetworkMenuScript.Mode.JoinGame;
		this.joinSession = session;
	}

	/// <summary>
	/// Priority is fixed: a dedicated server always hosts, then a pending invite is handled, and
	/// only otherwise is the chosen mode used.
	/// </summary>
	public override void Start()
	{
		base.Start();
		if (GameInit.Instance.DedicatedServer)
		{
			Debug.Log("QuickJoinScript mode: Dedicated");
			if (this.CancelPanel != null)
			{
				this.CancelPanel.SetActive(true);
			}
			// A dedicated host is always public and asks CreateGame for one player slot more.
			base.StartCoroutine(this.CreateGame(true, true));
		}
		else if (GameInit.Instance.InviteAccepted != null)
		{
			Debug.Log("QuickJoinScript mode: InviteAccepted");
			if (this.CancelPanel != null)
			{
				this.CancelPanel.SetActive(true);
			}
			// The invite's gamer and parameters are read before ClearInviteAccepted runs, so
			// clearing it does not affect this join and a later Start will not handle the same
			// invite again.
			base.StartCoroutine(this.JoinInvited(GameInit.Instance.InviteAccepted.Gamer, GameInit.Instance.InviteAccepted.Parameters));
			GameInit.Instance.ClearInviteAccepted();
		}
		else
		{
			switch (this.mode)
			{
			case NetworkMenuScript.Mode.CreatePrivateGame:
			default:
				Debug.Log("QuickJoinScript mode: CreatePrivateGame");
				if (this.CancelPanel != null)
				{
					this.CancelPanel.SetActive(false);
				}
				base.StartCoroutine(this.CreateGame(false, false));
				break;
			case NetworkMenuScript.Mode.CreatePublicGame:
				Debug.Log("QuickJoinScript mode: CreatePublicGame");
				if (this.CancelPanel != null)
				{
					this.CancelPanel.SetActive(false);
				}
				base.StartCoroutine(this.CreateGame(true, false));
				break;
			case NetworkMenuScript.Mode.JoinGame:
				Debug.Log("QuickJoinScript mode: JoinGame");
				if (this.CancelPanel != null)
				{
					this.CancelPanel.SetActive(true);
				}
				base.StartCoroutine(this.JoinGame(this.joinSession));
				break;
			}
		}
	}

	/// <summary>
	/// Only raises the flag; the join coroutine sees it on its next frame and reports Cancelled.
	/// </summary>
	public void ActionCancel()
	{
		Debug.Log("Cancelled");
		this.cancel.Value = true;
	}

	/// <summary>
	/// Comparison for sorting sessions: more players first, then lower ping bucket. A missing
	/// roundtrip counts as 0.5 s (500 ms). A time below Ping_Good is bucket 0, below Ping_Medium
	/// bucket 1, otherwise 2. With s1 at 3 players in bucket 2 and s2 at 1 player in bucket 0, the
	/// result is -1*10 + 1*2 = -8, so s1 sorts first and the player count outweighs the ping.
	/// </summary>
	public static int CompareSessions(IAvailableSession s1, IAvailableSession s2)
	{
		int gamerCount1 = s1.CurrentGamerCount;
		int gamerCount2 = s2.CurrentGamerCount;
		int gamerCountOrder = gamerCount2.CompareTo(gamerCount1);
		float roundtrip1 = (!s1.IsAverageRoundtripTimeAvailable) ? 0.5f : s1.AverageRoundtripTime;
		float roundtrip2 = (!s2.IsAverageRoundtripTimeAvailable) ? 0.5f : s2.AverageRoundtripTime;
		int pingBucket1 = (roundtrip1 * 1000f >= GameGlobals.Ping_Good) ? ((roundtrip1 * 1000f >= GameGlobals.Ping_Medium) ? 2 : 1) : 0;
		int pingBucket2 = (roundtrip2 * 1000f >= GameGlobals.Ping_Good) ? ((roundtrip2 * 1000f >= GameGlobals.Ping_Medium) ? 2 : 1) : 0;
		int pingOrder = pingBucket1.CompareTo(pingBucket2);
		return gamerCountOrder * 10 + pingOrder * 2;
	}

	/// <summary>
	/// Creates a session for the local gamer alone, or for the current party, then starts hosting
	/// through SetupServer. LoadGame runs only when SetupServer leaves a manager in
	/// networkManager.Value. Every failure shows a message box whose OK pops this panel.
	/// </summary>
	private IEnumerator CreateGame(bool isPublic, bool isDedicated = false)
	{
		Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
		List<ISignedInGamer> gamers = new List<ISignedInGamer>();
		ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		gamers.Add(localGamer);
		ISessionProperties sessionProperties = NetworkInterface.Instance.CreateSessionProperties();
		// Slot 0 carries the network version; every join flow reads it back and refuses a
		// mismatch.
		sessionProperties[0] = new int?(GameGlobals.NETWORK_VERSION);
		FarmWithFriendsGameData gameData;
		if (!GameManager.TryGetGameData<FarmWithFriendsGameData>(out gameData))
		{
			Debug.LogError("Persistent game data not found");
			yield break;
		}
		LocalFarmHeader farmHeader = gameData.Farm as LocalFarmHeader;
		// The farm header writes its own entries into the same properties before the session is
		// created.
		farmHeader.FillSessionProperties(sessionProperties);
		this.MessageLabel.text = Localization.Get("CreatingLobby", true);
		Debug.Log("Creating session");
		Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
		SessionVisibility visibility = (!isPublic) ? SessionVisibility.Private : SessionVisibility.Public;
		bool asParty = MilkParty.HasParty;
		if (!asParty)
		{
			// Capacity is MaxPlayerCount, or MaxPlayerCount + 1 for a dedicated host.
			yield return NetworkInterface.Instance.Create(SessionType.Multiplayer, visibility, gamers, GameGlobals.MaxPlayerCount + ((!isDedicated) ? 0 : 1), sessionProperties, false, created);
		}
		else
		{
			yield return NetworkInterface.Instance.CreateAsParty(SessionType.Multiplayer, visibility, MilkParty.Instance.Party, GameGlobals.MaxPlayerCount + ((!isDedicated) ? 0 : 1), sessionProperties, false, created);
		}
		// A null session means creation failed. The message then uses the generic
		// SessionJoinError.Error text.
		if (created.Value != null)
		{
			this.MessageLabel.text = Localization.Get("CreatingGame", true);
			// Server name is the gamertag, or a random number from 0 to 99999 as text when the
			// gamertag is empty.
			string serverName = localGamer.Gamertag;
			if (string.IsNullOrEmpty(serverName))
			{
				serverName = GameMath.Random.Next(100000).ToString();
			}
			// SetupServer sets networkManager.Value only on success; otherwise
			// networkManager.Value2 holds the reason shown below.
			yield return this.SetupServer(serverName, created.Value, isDedicated, networkManager);
			this.MessageLabel.text = Localization.Get("GameCreated", true);
		}
		else
		{
			Debug.LogError("Could not create lobby!");
			string error = this.GetJoinError(SessionJoinError.Error);
			PanelManager.Instance.ShowMessageBox(Localization.Get("CreateErrorTitle", true).ToUpper(), string.Format(Localization.Get("CreateErrorText", true), error), delegate(bool b)
			{
				PanelManager.Instance.Pop();
			});
			yield break;
		}
		if (networkManager.Value != null)
		{
			this.LoadGame();
		}
		else
		{
			string error = this.GetJoinError(networkManager.Value2);
			PanelManager.Instance.ShowMessageBox(Localization.Get("CreateErrorTitle", true).ToUpper(), string.Format(Localization.Get("CreateErrorText", true), error), delegate(bool b)
			{
				PanelManager.Instance.Pop();
			});
		}
		yield break;
	}

	/// <summary>
	/// Joins a listed session, checks its network version, then connects through JoinServer. The
	/// session is left again if either step fails. A cancelled connection pops the panel without a
	/// message box.
	/// </summary>
	private IEnumerator JoinGame(IAvailableSession joinSession)
	{
		ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		// Without a local gamer nothing can be joined, so the panel is popped at once.
		if (localGamer == null)
		{
			Debug.LogError("Gamer is null!");
			PanelManager.Instance.Pop();
			yield break;
		}
		if (this.MessageLabel == null)
		{
			Debug.LogError("Label is null!");
		}
		Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
		this.MessageLabel.text = Localization.Get("JoiningLobby", true);
		List<ISignedInGamer> gamers = new List<ISignedInGamer>();
		gamers.Add(localGamer);
		Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
		bool asParty = MilkParty.HasParty;
		if (!asParty)
		{
			yield return NetworkInterface.Instance.Join(gamers, joinSession, joined);
		}
		else
		{
			yield return NetworkInterface.Instance.JoinAsParty(MilkParty.Instance.Party, joinSession, joined);
		}
		if (joined.Value != null)
		{
			// A missing slot 0 reads as 0 through GetValueOrDefault, so it matches only if
			// NETWORK_VERSION is 0.
			int? version = joined.Value.SessionProperties[0];
			if (version.GetValueOrDefault() != GameGlobals.NETWORK_VERSION)
			{
				Debug.LogError("Tried to join a game with a different network version!");
				// Leaving and recording VersionMismatch routes the failure to the version message
				// below.
				joined.Value.Leave();
				networkManager.Value2 = ConnectionError.VersionMismatch;
			}
			else
			{
				this.MessageLabel.text = Localization.Get("JoiningGame", true);
				yield return this.JoinServer(joined.Value, networkManager);
				// A null manager means JoinServer failed or was cancelled, so the joined session
				// is left.
				if (networkManager.Value == null)
				{
					joined.Value.Leave();
				}
			}
		}
		yield return null;
		if (networkManager.Value != null)
		{
			this.LoadGame();
		}
		else
		{
			// The error comes from the connection stage when a session was joined, and from the
			// session join otherwise. Only a user cancel skips the message box.
			bool goBack = true;
			string error;
			if (joined.Value != null)
			{
				error = this.GetJoinError(networkManager.Value2);
				if (networkManager.Value2 == ConnectionError.Cancelled)
				{
					goBack = false;
				}
			}
			else
			{
				error = this.GetJoinError(joined.Value2);
			}
			Debug.LogError("Could not join game! " + ((joined.Value == null) ? joined.Value2.ToString() : networkManager.Value2.ToString()));
			if (goBack)
			{
				PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle", true).ToUpper(), string.Format(Localization.Get("JoinErrorText", true), error), delegate(bool b)
				{
					PanelManager.Instance.Pop();
				});
			}
			else
			{
				PanelManager.Instance.Pop();
			}
		}
		yield break;
	}

	/// <summary>
	/// Uses the static MilkNetworkManager.singleton rather than the future's value. Prepares the
	/// next round and its stage before the loader section is set and the Loading panel is pushed.
	/// </summary>
	private void LoadGame()
	{
		MilkNetworkManager.singleton.InitVoice();
		GameManager.PrepareNextRound();
		GameManager.GetCurrentRound<FarmWithFriendsGameRound>().PrepareStage();
		StageLoader.LoadSection = StageLoader.Sections.Stage;
		PanelManager.Instance.Push("UI/Menu/Loading");
	}

	/// <summary>
	/// Same steps as JoinGame, but joins through the invite's parameters with the invite's gamer
	/// and never as a party. On any failure, cancel included, the message box returns to the main
	/// menu instead of popping this panel.
	/// </summary>
	private IEnumerator JoinInvited(ISignedInGamer localGamer, object parameters)
	{
		Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
		this.MessageLabel.text = Localization.Get("JoiningLobby", true);
		List<ISignedInGamer> gamers = new List<ISignedInGamer>();
		gamers.Add(localGamer);
		Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
		yield return NetworkInterface.Instance.JoinInvited(gamers, parameters, joined);
		if (joined.Value != null)
		{
			// Same version check on slot 0 as in JoinGame.
			int? version = joined.Value.SessionProperties[0];
			if (version.GetValueOrDefault() != GameGlobals.NETWORK_VERSION)
			{
				Debug.LogError("Tried to join a game with a different network version!");
				joined.Value.Leave();
				networkManager.Value2 = ConnectionError.VersionMismatch;
			}
			else
			{
				this.MessageLabel.text = Localization.Get("JoiningGame", true);
				yield return this.JoinServer(joined.Value, networkManager);
				if (networkManager.Value == null)
				{
					joined.Value.Leave();
				}
			}
		}
		yield return null;
		if (networkManager.Value != null)
		{
			this.LoadGame();
		}
		else
		{
			string error;
			if (joined.Value != null)
			{
				error = this.GetJoinError(networkManager.Value2);
			}
			else
			{
				error = this.GetJoinError(joined.Value2);
			}
			Debug.LogError("Could not join game! " + ((joined.Value == null) ? joined.Value2.ToString() : networkManager.Value2.ToString()));
			PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle", true).ToUpper(), string.Format(Localization.Get("JoinErrorText", true), error), delegate(bool b)
			{
				PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
			});
		}
		yield break;
	}

	/// <summary>
	/// Same steps as JoinInvited, but the whole party joins through the given parameters and no
	/// gamer list is built.
	/// </summary>
	private IEnumerator JoinPartyGame(IParty party, object parameters)
	{
		Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
		this.MessageLabel.text = Localization.Get("JoiningLobby", true);
		Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
		yield return NetworkInterface.Instance.JoinPartyGame(party, parameters, joined);
		if (joined.Value != null)
		{
			// Same version check on slot 0 as the other join flows.
			int? version = joined.Value.SessionProperties[0];
			if (version.GetValueOrDefault() != GameGlobals.NETWORK_VERSION)
			{
				Debug.LogError("Tried to join a game with a different network version!");
				joined.Value.Leave();
				networkManager.Value2 = ConnectionError.VersionMismatch;
			}
			else
			{
				this.MessageLabel.text = Localization.Get("JoiningGame", true);
				yield return this.JoinServer(joined.Value, networkManager);
				if (networkManager.Value == null)
				{
					joined.Value.Leave();
				}
			}
		}
		yield return null;
		if (networkManager.Value != null)
		{
			this.LoadGame();
		}
		else
		{
			string error;
			if (joined.Value != null)
			{
				error = this.GetJoinError(networkManager.Value2);
			}
			else
			{
				error = this.GetJoinError(joined.Value2);
			}
			Debug.LogError("Could not join game! " + ((joined.Value == null) ? joined.Value2.ToString() : networkManager.Value2.ToString()));
			PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle", true).ToUpper(), string.Format(Localization.Get("JoinErrorText", true), error), delegate(bool b)
			{
				PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
			});
		}
		yield break;
	}

	/// <summary>
	/// Maps a session join failure to a localized text; any value not listed gets the Unknown text.
	/// </summary>
	private string GetJoinError(SessionJoinError error)
	{
		switch (error)
		{
		case SessionJoinError.Error:
			return Localization.Get("JoinError_Error", true);
		case SessionJoinError.NotAllowed:
			return Localization.Get("JoinError_NotAllowed", true);
		case SessionJoinError.SessionFull:
			return Localization.Get("JoinError_SessionFull", true);
		case SessionJoinError.SessionNotFound:
			return Localization.Get("JoinError_SessionNotFound", true);
		case SessionJoinError.SessionNotJoinable:
			return Localization.Get("JoinError_SessionNotJoinable", true);
		default:
			return Localization.Get("JoinError_Unknown", true);
		}
	}

	/// <summary>
	/// Maps a connection failure to a localized text, reusing the session texts. VersionMismatch
	/// and CRCMismatch share the version text, WrongHost and Timeout show "session not found", and
	/// values not listed, such as Ok and UnexpectedError, get the Unknown text.
	/// </summary>
	private string GetJoinError(ConnectionError error)
	{
		switch (error)
		{
		case ConnectionError.VersionMismatch:
		case ConnectionError.CRCMismatch:
			return Localization.Get("JoinError_VersionMismatch", true);
		case ConnectionError.WrongHost:
		case ConnectionError.Timeout:
			return Localization.Get("JoinError_SessionNotFound", true);
		case ConnectionError.ClientError:
		case ConnectionError.ServerError:
			return Localization.Get("JoinError_Error", true);
		case ConnectionError.Cancelled:
			return Localization.Get("JoinError_Cancelled", true);
		case ConnectionError.WrongConnection:
			return Localization.Get("JoinError_NotAllowed", true);
		default:
			return Localization.Get("JoinError_Unknown", true);
		}
	}

	/// <summary>
	/// Connects this client to the session's host in stages. First it tears down previous
	/// networking, then it creates and configures a new manager and starts the connection. It then
	/// waits for the connection, then for player objects, then for the remote farm header.
	/// result.Value is left null on every failure and holds the manager only at the end;
	/// result.Value2 carries the reason.
	/// </summary>
	private IEnumerator JoinServer(ISession session, Future<MilkNetworkManager, ConnectionError> result)
	{
		FarmWithFriendsGameData gameData;
		if (!GameManager.TryGetGameData<FarmWithFriendsGameData>(out gameData))
		{
			Debug.LogError("Persistent game data not found");
			result.Value2 = ConnectionError.UnexpectedError;
			yield break;
		}
		// Each active piece is shut down with a 0.25 s pause before the next step.
		// NetworkServer.Reset always runs.
		if (gameData.StopOnline())
		{
			yield return new WaitForSeconds(0.25f);
		}
		if (NetworkServer.active)
		{
			NetworkServer.Shutdown();
			yield return new WaitForSeconds(0.25f);
		}
		NetworkServer.Reset();
		if (NetworkClient.active)
		{
			NetworkClient.ShutdownAll();
			yield return new WaitForSeconds(0.25f);
		}
		yield return null;
		result.Value2 = ConnectionError.Ok;
		if (session == null)
		{
			Debug.LogError("Session is null!");
			result.Value2 = ConnectionError.UnexpectedError;
			yield break;
		}
		// Only Steam session properties are accepted; any other kind fails with UnexpectedError.
		SteamSessionProperties ssp = session.SessionProperties as SteamSessionProperties;
		if (ssp == null)
		{
			Debug.LogError("Session Properties is null!");
			result.Value2 = ConnectionError.UnexpectedError;
			yield break;
		}
		GameObject managerPrefab = Resources.Load<GameObject>("Network/MilkNetworkManager");
		GameObject instance = UnityEngine.Object.Instantiate<GameObject>(managerPrefab);
		// The manager must survive the scene load that LoadGame starts.
		UnityEngine.Object.DontDestroyOnLoad(instance);
		MilkNetworkManager nm = instance.GetComponent<MilkNetworkManager>();
		if (nm == null)
		{
			Debug.LogError("NetworkManager is null!");
			result.Value2 = ConnectionError.UnexpectedError;
			yield break;
		}
		nm.SetSession(session);
		this.SetupConnection(nm);
		gameData.SetOnline(nm);
		float time = Time.realtimeSinceStartup;
		EndPoint serverEndPoint = null;
		bool connected = false;
		bool error = false;
		// An error code of 0 becomes ClientError; any other code is cast directly to
		// ConnectionError.
		Action<NetworkConnection, int> onError = delegate(NetworkConnection conn, int errorCode)
		{
			error = true;
			result.Value2 = ((errorCode == 0) ? ConnectionError.ClientError : ((ConnectionError)errorCode));
		};
		Action<NetworkConnection> onConnected = delegate(NetworkConnection conn)
		{
			connected = true;
		};
		Action<NetworkConnection, int> onDisconnected = delegate(NetworkConnection conn, int errorCode)
		{
			error = true;
			result.Value2 = ((errorCode == 0) ? ConnectionError.ClientError : ((ConnectionError)errorCode));
		};
		nm.Client_OnError += onError;
		nm.Client_OnConnected += onConnected;
		nm.Client_OnDisconnected += onDisconnected;
		try
		{
			// Sessions with their own transport connect through it; otherwise a NetworkClient
			// built from the manager's config is attached and connected.
			if (session.HasCustomTransport)
			{
				session.InitializeTransport(nm);
			}
			else
			{
				NetworkClient networkClient = new NetworkClient();
				networkClient.Configure(nm.connectionConfig, nm.maxConnections);
				nm.UseExternalClient(networkClient);
				networkClient.Connect(serverEndPoint);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("StartClientAll Exception: " + ex.Message + " - " + ex.StackTrace);
			error = true;
			result.Value2 = ConnectionError.ClientError;
		}
		time = Time.realtimeSinceStartup;
		// The time limit is recomputed each frame from the config. With the 3 attempts set by
		// SetupConnection and, say, a 500 ms ConnectTimeout, it is (3+1)*500*0.001+4 = 6 s.
		while (!connected && !error && !this.cancel.Value)
		{
			float timeLimit = (nm.connectionConfig.MaxConnectionAttempt + 1) * (long)nm.connectionConfig.ConnectTimeout * 0.001f + 4f;
			if (Time.realtimeSinceStartup - time >= timeLimit)
			{
				Debug.LogError("Haven't managed to connect in a while ( " + timeLimit + " ), time out!");
				error = true;
				result.Value2 = ConnectionError.Timeout;
			}
			yield return null;
		}
		// onDisconnected stays subscribed through the next wait, so a drop while player objects
		// are awaited still counts as an error.
		nm.Client_OnError -= onError;
		nm.Client_OnConnected -= onConnected;
		time = Time.realtimeSinceStartup;
		// Waits at least 1 s and at most 8 s for LocalPlayer and ServerBehaviour. If they are
		// ready at 0.3 s the loop still runs to 1 s. If they are still missing at 8 s the loop
		// ends without an error and the join continues.
		while (!error && (Time.realtimeSinceStartup - time < 1f || (Time.realtimeSinceStartup - time < 8f && (nm.LocalPlayer == null || nm.ServerBehaviour == null))) && !this.cancel.Value)
		{
			yield return null;
		}
		nm.Client_OnDisconnected -= onDisconnected;
		// A cancel overrides any error code with Cancelled. The manager is stopped, the client
		// shut down and the object destroyed, with a frame between steps.
		if (error || this.cancel.Value)
		{
			if (!this.cancel.Value)
			{
				Debug.LogError("Could not join server. Reason: " + result.Value2);
			}
			else
			{
				result.Value2 = ConnectionError.Cancelled;
			}
			if (error)
			{
				this.doLog("Join game", "Error - " + result.Value2);
			}
			else
			{
				this.doLog("Join game", "Cancel");
			}
			if (nm != null)
			{
				nm.StopClient();
			}
			yield return null;
			if (NetworkClient.active)
			{
				NetworkClient.ShutdownAll();
			}
			yield return null;
			if (nm != null)
			{
				UnityEngine.Object.Destroy(nm.gameObject);
			}
			nm = null;
			yield return null;
			result.Value = nm;
			yield break;
		}
		// Shutdown, migration and session-left handlers are attached only on this path; the
		// managers destroyed above never had them.
		this.registerEvents(nm);
		time = Time.realtimeSinceStartup;
		this.MessageLabel.text = Localization.Get("ReceivingFarmData", true);
		// Waits up to 30 s for the farm header. A cancel also ends the wait, and unless the header
		// has already succeeded it is then reported as ServerError, not Cancelled.
		while (!gameData.NetworkLogic.RemoteFarmHeader.Finished && Time.realtimeSinceStartup - time < 30f && !this.cancel.Value)
		{
			yield return null;
		}
		// Without a successful header the connection is torn down and result.Value stays null. The
		// log says whether the header failed or timed out.
		if (!gameData.NetworkLogic.RemoteFarmHeader.Success)
		{
			if (NetworkClient.active)
			{
				NetworkClient.ShutdownAll();
			}
			yield return null;
			if (nm != null)
			{
				UnityEngine.Object.Destroy(nm.gameObject);
			}
			nm = null;
			yield return null;
			result.Value2 = ConnectionError.ServerError;
			if (gameData.NetworkLogic.RemoteFarmHeader.Error)
			{
				Debug.LogError("Disconnecting because an error was found while processing the remote farm header");
			}
			else
			{
				Debug.LogError("Disconnecting because the remote farm header was not received in time");
			}
		}
		result.Value = nm;
		yield break;
	}

	/// <summary>
	/// Host and client both call this, so they build the same channel list. Ids follow insertion
	/// order: 0 reliable sequenced, 1 unreliable sequenced, 2 unreliable fragmented. Clearing first
	/// keeps the prefab's channels from adding to these. MaxConnectionAttempt here also feeds
	/// JoinServer's time limit.
	/// </summary>
	private void SetupConnection(MilkNetworkManager nm)
	{
		nm.connectionConfig.Channels.Clear();
		nm.connectionConfig.Channels.Add(new ChannelQOS(QosType.ReliableSequenced));
		nm.connectionConfig.Channels.Add(new ChannelQOS(QosType.UnreliableSequenced));
		nm.connectionConfig.Channels.Add(new ChannelQOS(QosType.UnreliableFragmented));
		nm.maxConnections = 4;
		nm.connectionConfig.PingTimeout = 500u;
		nm.connectionConfig.NetworkDropThreshold = 90;
		nm.connectionConfig.MaxSentMessageQueueSize = 512;
		nm.connectionConfig.MaxConnectionAttempt = 3;
		nm.connectionConfig.PacketSize = 1100;
		Debug.Log("Connection set up");
	}

	/// <summary>
	/// Hosts the created session. It tears down previous networking, instantiates and configures a
	/// manager, then starts hosting through the session's transport or StartHost. It opens the
	/// session for joining, then waits before putting the manager into result.Value. Failures set
	/// ServerError or UnexpectedError and leave result.Value null.
	/// </summary>
	private IEnumerator SetupServer(string name, ISession session, bool isDedicated, Future<MilkNetworkManager, ConnectionError> result)
	{
		FarmWithFriendsGameData gameData;
		if (!GameManager.TryGetGameData<FarmWithFriendsGameData>(out gameData))
		{
			Debug.LogError("Persistent game data not found");
			result.Value2 = ConnectionError.UnexpectedError;
			yield break;
		}
		if (gameData.StopOnline())
		{
			yield return new WaitForSeconds(0.25f);
		}
		if (NetworkServer.active)
		{
			NetworkServer.Shutdown();
			yield return new WaitForSeconds(0.25f);
		}
		if (NetworkClient.active)
		{
			NetworkClient.ShutdownAll();
			yield return new WaitForSeconds(0.25f);
		}
		NetworkServer.Reset();
		MilkNetworkManager nm = null;
		result.Value2 = ConnectionError.Ok;
		Debug.Log("Configuring server");
		// A manager left from an earlier game gets another StopOnline call and pause before the
		// new one is made.
		if (MilkNetworkManager.singleton != null)
		{
			Debug.LogWarning("Server still alive!");
			if (gameData.StopOnline())
			{
				yield return new WaitForSeconds(0.25f);
			}
		}
		try
		{
			if (ClientScene.readyConnection != null)
			{
				Debug.LogError("Client scene has a readyconnection");
			}
			GameObject managerPrefab = Resources.Load<GameObject>("Network/MilkNetworkManager");
			GameObject managerObject = UnityEngine.Object.Instantiate<GameObject>(managerPrefab);
			UnityEngine.Object.DontDestroyOnLoad(managerObject);
			nm = managerObject.GetComponent<MilkNetworkManager>();
			nm.SetSession(session);
		}
		catch (Exception ex)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"NetworkManager.Instantiate Exception: ",
				ex.Message,
				" - ",
				ex.StackTrace
			}));
		}
		gameData.SetOnline(nm);
		this.SetupConnection(nm);
		float time = Time.realtimeSinceStartup;
		bool finishedMatch = false;
		Action<bool, MatchInfo> matchCreated = delegate(bool _success, MatchInfo m)
		{
			finishedMatch = true;
		};
		nm.Match_OnMatchCreated += matchCreated;
		bool success = false;
		try
		{
			if (session.HasCustomTransport)
			{
				session.InitializeTransport(nm);
				success = true;
			}
			else
			{
				// Hosting without a custom transport uses an empty MatchInfo; a null client counts
				// as failure.
				NetworkClient networkClient = nm.StartHost(new MatchInfo());
				success = (networkClient != null);
			}
		}
		catch (Exception ex)
		{
			// After an exception the new manager object is destroyed and the failure is sent to
			// analytics.
			Debug.LogError("StartHostAll Exception: " + ex.Message + " - " + ex.StackTrace);
			result.Value = null;
			result.Value2 = ConnectionError.ServerError;
			UnityEngine.Object.Destroy(nm.gameObject);
			this.doLog("Host game", "Error - " + result.Value2);
			yield break;
		}
		if (!success)
		{
			Debug.LogError("StartHost error!");
			result.Value = null;
			result.Value2 = ConnectionError.ServerError;
			this.doLog("Host game", "Error - " + result.Value2);
			yield break;
		}
		time = Time.realtimeSinceStartup;
		nm.Match_OnMatchCreated -= matchCreated;
		ISessionProperties ssp = session.SessionProperties;
		if (ssp == null)
		{
			Debug.LogError("SessionProperties is null!");
		}
		nm.SetBannedPlayers(FarmManager.Instance.BannedPlayers);
		// The session is marked joinable both before and after the one-second pause.
		session.SetJoinable(true);
		yield return new WaitForSeconds(1f);
		session.SetJoinable(true);
		this.registerEvents(nm);
		// A non-dedicated host waits each frame until the manager counts at least one player; a
		// dedicated host waits one real-time second instead.
		if (!isDedicated)
		{
			while (nm.numPlayers == 0)
			{
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSecondsRealtime(1f);
		}
		result.Value = nm;
		yield break;
	}

	/// <summary>
	/// Handlers are static, so they keep working after this panel is gone. Each new manager gets
	/// them once, on the success path of SetupServer or JoinServer.
	/// </summary>
	private void registerEvents(MilkNetworkManager nm)
	{
		nm.OnShutdown += NetworkMenuScript.nm_OnShutdown;
		nm.OnHostMigration += NetworkMenuScript.nm_OnHostMigration;
		nm.OnSessionLeft += NetworkMenuScript.nm_OnSessionLeft;
	}

	/// <summary>
	/// Sends a Connection-category event with the given action and label through GoogleAnalyticsV4.
	/// </summary>
	private void doLog(string action, string label = "")
	{
		EventHitBuilder eventHitBuilder = new EventHitBuilder();
		eventHitBuilder.SetEventCategory("Connection");
		eventHitBuilder.SetEventAction(action);
		eventHitBuilder.SetEventLabel(label);
		GoogleAnalyticsV4.getInstance().LogEvent(eventHitBuilder);
	}

	/// <summary>
	/// Does work only when this machine becomes the server: it builds a server name the same way
	/// CreateGame does and casts the singleton to MilkNetworkManager.
	/// </summary>
	private static void nm_OnHostMigration(bool isServer)
	{
		if (isServer)
		{
			ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
			string serverName = gamer.Gamertag;
			if (string.IsNullOrEmpty(serverName))
			{
				serverName = GameMath.Random.Next(100000).ToString();
			}
			MilkNetworkManager milkNetworkManager = NetworkManager.singleton as MilkNetworkManager;
			if (milkNetworkManager.matchMaker != null)
			{
			}
		}
	}

	/// <summary>
	/// Returns early when there is no MilkNetworkManager singleton or it has no session; otherwise
	/// removes itself from the manager's match-created event.
	/// </summary>
	private static void OnMatchCreated(bool success, MatchInfo matchInfo)
	{
		MilkNetworkManager milkNetworkManager = NetworkManager.singleton as MilkNetworkManager;
		if (milkNetworkManager == null)
		{
			return;
		}
		if (milkNetworkManager.Session == null)
		{
			return;
		}
		milkNetworkManager.Match_OnMatchCreated -= new Action<bool, MatchInfo>(NetworkMenuScript.OnMatchCreated);
	}

	/// <summary>
	/// Stops the host side on the hosting machine and the client side everywhere else.
	/// </summary>
	private static void nm_OnSessionLeft(MilkNetworkManager manager)
	{
		if (manager.IsHost)
		{
			manager.StopHost();
		}
		else
		{
			manager.StopClient();
		}
	}

	/// <summary>
	/// When the manager shuts down, it removes the session-left handler before leaving and clearing
	/// the session, then destroys the manager. If online play was not already marked stopped, the
	/// shutdown counts as a disconnect. A running stage is exited and disabled, awards and stats
	/// are saved, the game is cleared, and the main menu loads on its Disconnected panel.
	/// </summary>
	private static void nm_OnShutdown(MilkNetworkManager nm)
	{
		Debug.Log("OnShutdown!");
		if (nm != null)
		{
			if (nm.Session != null)
			{
				nm.OnSessionLeft -= NetworkMenuScript.nm_OnSessionLeft;
				nm.LeaveSession();
				nm.ClearSession();
			}
			UnityEngine.Object.Destroy(nm.gameObject);
			FarmWithFriendsGameData farmWithFriendsGameData;
			if (!GameManager.TryGetGameData<FarmWithFriendsGameData>(out farmWithFriendsGameData))
			{
				Debug.LogWarning("Persistent game data not found");
				return;
			}
			if (!farmWithFriendsGameData.OnlineStopped)
			{
				if (BaseStageScript.HasInstance)
				{
					if (StageScript.Instance.BaseState == BaseStageScript.BaseStageState.Playing)
					{
						StageScript.Instance.ExitGame(true);
					}
					StageScript.Instance.Disable();
				}
				AwardManager.Instance.Save();
				StatManager.Instance.Save();
				GameManager.Clear();
				MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Disconnected;
				SceneManager.LoadScene("MainMenu");
			}
		}
	}
}
