/*
 * Represents one connected player: it syncs the player's slot, ready flag and a serialized gamer
 * id, and reports its start, gamer lookup and destruction to the MilkNetworkManager singleton. The
 * local player fetches its platform gamer and sends it to the server through CmdUpdateUniqueId;
 * the server stores it in UniqueId, and OnSetUniqueId turns the string back into an IGamer where
 * it arrives. In streaming voice mode, PlayVoice decompresses packets into float samples,
 * OnNewSample writes them into a looping 10-second clip used as a ring buffer, and Update starts
 * and stops playback by comparing seconds played with seconds received. The server also measures
 * each owner's round-trip time every 3.5 seconds and sends it to clients by RPC, and the second
 * part registers the command and RPC handlers under numeric ids and builds their messages.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Lorrevia;
using Lorrevia.GameUtils.LevelData;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Lorrevia.Game;
using Lorrevia.Level;
using Lorrevia.Game.Network;
using Lorrevia.Game.PlayerInput;
using System.Runtime.InteropServices;
using Config;
using MessageData;
using Missions.States;

public partial class MilkNetworkPlayerBehaviour : UnityEngine.Networking.NetworkBehaviour
{
	/// <summary>
	/// In this file only NotMuted versus any other level matters: SetMute and PlayVoice treat every
	/// non-zero level the same way.
	/// </summary>
	public enum MuteLevels
	{
		NotMuted = 0,
		MuteVoice = 1,
		MuteTextAndVoice = 2,
		MuteEverything = 3,
	}

	private const float PING_INTERVAL = 3.5f;
	/// <summary>
	/// Voice sample rate in Hz; the clip and ring buffer hold Frequency * 10 = 110250 samples,
	/// which is 10 seconds of mono audio, and sample counts divided by it give the seconds tracked
	/// in received.
	/// </summary>
	private const int Frequency = 11025;

	/// <summary>
	/// Holds the string from PlatformInterface.WriteGamer, which OnSetUniqueId turns back into an
	/// IGamer with ReadGamer.
	/// </summary>
	[SyncVar(hook = "OnSetUniqueId")]
	public string UniqueId;

	byte m_Slot;

	bool m_ReadyToBegin;

	/// <summary>
	/// Round-trip time the server measured for this player's connection, delivered by RpcUpdatePing
	/// and zero until the first RPC arrives.
	/// </summary>
	private float serverRTT;
	private ISignedInGamer localGamer;
	private IGamer gamer;
	private MuteLevels muted;

	/// <summary>
	/// Static, so every player instance reuses the same scratch space; the 5120 decompressed bytes
	/// fit inside the 3072 shorts (6144 bytes) they are copied into.
	/// </summary>
	private static byte[] tempVoiceData = new byte[5120];
	private static short[] tempShortVoiceData = new short[3072];
	private float[] audioData = new float[3072];
	/// <summary>
	/// Starts far in the past so IsTalking stays false until SetTalking is first called.
	/// </summary>
	private float lastLocalVoiceTime = -1000f;

	private int audioIndex;
	private int voiceDataLength;
	private AudioSource voiceSource;
	private AudioClip voiceClip;
	private float lastTime;
	/// <summary>
	/// Seconds of clip already looped through; played plus voiceSource.time is the total playback
	/// time, compared against received, the seconds of audio written so far.
	/// </summary>
	private double played;
	private double received;
	/// <summary>
	/// Next write position in voiceData, wrapped back to 0 at its end.
	/// </summary>
	private int voiceIndex;
	private float[] voiceData;
	/// <summary>
	/// Set when a packet arrives while the source is stopped, so Update starts playback on its next
	/// frame.
	/// </summary>
	private bool shouldPlay;
	private float lastPingCheck;

	public byte slot { get { return m_Slot; } set { m_Slot = value; } }
	public bool readyToBegin { get { return m_ReadyToBegin; } set { m_ReadyToBegin = value; } }

	public float ServerRTT
	{
		get { return serverRTT; } 
	}

	/// <summary>
	/// Ignores a value equal to the current UniqueId; otherwise stores it, resolves the gamer for
	/// the main player index and hands it to the manager.
	/// </summary>
	private void OnSetUniqueId(string newValue)
	{
		if (newValue != UniqueId)
		{
			NetworkUniqueId = newValue;
			gamer = PlatformInterface.Instance.ReadGamer(GameManager.MainPlayerIndex.Value, newValue);

			MilkNetworkManager.singleton.PlayerGamerInfoReceived(this, gamer);
		}
	}

	public bool HasGamer
	{
		get { return gamer != null; }
	}

	public IGamer Gamer
	{
		get { return gamer; }
	}

	/// <summary>
	/// True when this player's slot equals the host slot synced by the server behaviour; false
	/// while either object is missing.
	/// </summary>
	public bool IsHost
	{
		get
		{
			if (MilkNetworkManager.singleton == null || MilkNetworkManager.singleton.ServerBehaviour == null)
			{
				return false;
			}
			return slot == MilkNetworkManager.singleton.ServerBehaviour.HostSlot;
		}
	}

	void Start()
	{
		if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.NetworkStreaming)
		{
			StartVoice();
		}

	    DontDestroyOnLoad(this.gameObject);
	    if (!isLocalPlayer)
	    {
		    OnSetUniqueId(UniqueId);
	    }

	    MilkNetworkManager.singleton.PlayerConnected(this);
	}

	public override void OnStartLocalPlayer()
	{
		// The local player reads its gamer straight from the platform instead of waiting for
		// UniqueId to sync back.
		gamer = localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

		// On a host this runs CmdUpdateUniqueId in place, because CallCmdUpdateUniqueId checks
		// isServer.
		CallCmdUpdateUniqueId(PlatformInterface.Instance.WriteGamer(localGamer));

		MilkNetworkManager.singleton.SetLocalPlayer(this);

		// Only the hosting machine records its local player's slot as the host slot, and
		// SetHostSlot checks IsHost again.
		if (MilkNetworkManager.singleton.IsHost)
	    {
		    if (MilkNetworkManager.singleton.ServerBehaviour != null)
		    {
			    MilkNetworkManager.singleton.ServerBehaviour.SetHostSlot(this.slot);
		    }
	    }


		base.OnStartLocalPlayer();
	}

	[Command]
	void CmdUpdateUniqueId(string data)
	{
		// A dedicated server has no local client, so the NetworkUniqueId setter skips its hook;
		// calling the hook here resolves the gamer on the server as well.
		if (MilkNetworkManager.singleton.IsDedicated)
		{
			OnSetUniqueId(data);

		}

		NetworkUniqueId = data;
	}

	/// <summary>
	/// On a host both OnStartServer and OnStartClient run for the same object, so AddPlayer is
	/// reached from each.
	/// </summary>
	public override void OnStartServer()
	{
		MilkNetworkManager lobby = MilkNetworkManager.singleton;

		if (lobby)
		{
			lobby.AddPlayer(this);
		}
		else
		{
			Debug.LogError("LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene.");
		}
	}

	public override void OnStartClient()
	{
		MilkNetworkManager lobby = MilkNetworkManager.singleton;

		if (lobby)
		{
			lobby.AddPlayer(this);
		}
		else
		{
			Debug.LogError("LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene.");
		}
	}

	public void SendReadyToBeginMessage(bool ready)
	{
		MilkNetworkManager lobby = NetworkManager.singleton as MilkNetworkManager;

		if (lobby)
		{
			LobbyReadyToBeginMessage msg = new LobbyReadyToBeginMessage();
			msg.slotId = (byte)slot;
			msg.readyState = ready;
			// Tagged with the library's LobbyReadyToBegin code, inherited through MilkMsgType, and
			// sent over the manager's client connection.
			lobby.client.Send(MilkMsgType.LobbyReadyToBegin, msg);
		}
	}

    /// <summary>
    /// Ignores initialState and dirty bits: every sync writes a mask of 1, then slot, ready flag
    /// and UniqueId, and returns true, in the order OnDeserialize reads them.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
	    writer.WritePackedUInt32(1);

	    writer.Write(m_Slot);
	    writer.Write(m_ReadyToBegin);
	    writer.Write(UniqueId);

	    return true;
	}

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
	    UInt32 dirty = reader.ReadPackedUInt32();
	    // A zero mask means no fields follow; this class's own OnSerialize never writes one.
	    if (dirty == 0)
	    {
		    return;
	    }

	    m_Slot = reader.ReadByte();
	    m_ReadyToBegin = reader.ReadBoolean();
	    string uniqueId = reader.ReadString();
		// Goes through the hook instead of assigning the field, so the gamer is looked up again
		// only when the id changed.
		OnSetUniqueId(uniqueId);

		Debug.Log("MilkNetworkPlayerBehaviour::OnDeserialize " + m_Slot + " " + m_ReadyToBegin + " " + UniqueId);
	}

	public bool IsTalking
	{
		get {
			// Streaming mode counts the local player as talking for 1 second after SetTalking and
			// a remote one while its voice source plays; platform mode asks the session; any other
			// mode gives false.
			if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.NetworkStreaming)
			{
				if (base.isLocalPlayer)
				{
					// last local voice is updated with a delay sometimes when local voice is pressed
					// (maybe because microphone lags or whatever). we increased the time to 1 second so
					// that it stays bright a little bit longer
					return (Time.time - lastLocalVoiceTime < 1.0f);
				}
				else
				{
					// only Unity voice chat supports remote voice
					return (voiceSource != null) ? voiceSource.isPlaying : false;
				}
			} else if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.PlatformSpecific)
			{
				return MilkNetworkManager.singleton != null && MilkNetworkManager.singleton.Session != null &&
					MilkNetworkManager.singleton.Session.IsGamerTalking(gamer);
			}

			return false;
		}
	}

	public void SetMute(MuteLevels mute)
	{
		bool newMute = mute != MuteLevels.NotMuted;
		bool wasMuted = muted != MuteLevels.NotMuted;
		// In streaming mode only the change from unmuted to muted acts, by stopping playback;
		// unmuting restarts nothing, as playback resumes once PlayVoice accepts packets again.
		if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.NetworkStreaming)
		{
			if (wasMuted != newMute)
			{
				if (newMute)
				{
					StopVoice();
				}
			}
		}
		else if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.PlatformSpecific)
		{

			// only platform-specific voice chat supports per-gamer muting
			MilkNetworkManager.singleton.Session.MuteGamer(gamer, newMute);
		}

		// Stored in every voice mode, so PlayVoice drops packets while muted regardless of mode.
		muted = mute;
	}

	public MuteLevels Muted
	{
		get { return muted;  }
	}

	public void SetTalking()
	{
		lastLocalVoiceTime = Time.time;
	}

	public void PlayVoice(byte[] voiceData, int length)
	{

		if (muted != MuteLevels.NotMuted)
		{
			return;
		}

		if (this.voiceSource == null)
		{
			return;
		}

		if (MilkNetworkManager.singleton.VoiceSettings == GameConfigSection.VoiceChatSettingsValues.Disabled)
		{
			return;
		}

		if (voiceData == null || length < 0 || length > voiceData.Length)
		{
			return;
		}

		// Decompress the data
		uint decLength = 0;

		if (NetworkInterface.Instance.DecompressVoice(voiceData, (uint) length, tempVoiceData, out decLength))
		{
			// Capping decLength at 5120 also keeps the byte copy below inside the 6144-byte short
			// buffer.
			if (decLength > 0 && decLength <= (uint)tempVoiceData.Length)
			{
				// Two bytes per 16-bit sample: 1000 decompressed bytes give 500 samples, and the
				// count is capped at 3072.
				int sampleCount = Math.Min((int)decLength / 2, Math.Min(tempShortVoiceData.Length, this.audioData.Length));

				Buffer.BlockCopy(tempVoiceData, 0, tempShortVoiceData, 0, (int)decLength);

				for (int i = 0; i < sampleCount; i++)
				{
					// Scales each 16-bit sample into the -1..1 range AudioClip uses, so 16384
					// becomes 0.5.
					this.audioData[i] = tempShortVoiceData[i] / 32768f;
				}

				OnNewSample(audioData, sampleCount);
			}
		}
	}

	#region voice_chat

	/// <summary>
	/// Adds an unpositioned AudioSource routed to the Chat mixer group and a looping 10-second mono
	/// clip at 11025 Hz; voiceData mirrors the clip and nothing plays until Update sees shouldPlay.
	/// </summary>
	private void StartVoice()
	{

		// create audio source
		this.voiceSource = base.gameObject.AddComponent<AudioSource>();

		this.voiceSource.spatialBlend = 0.0f;
		this.voiceSource.outputAudioMixerGroup = JukeboxScript.GetMixerGroup("Chat");

		this.voiceClip = AudioClip.Create("Voice", Frequency * 10 * 1, 1, Frequency, false, false);

		// add audio source for source
		this.voiceSource.loop = true;
		this.voiceSource.clip = this.voiceClip;
		this.voiceSource.volume = GameConfig.GameConfigSection.VoiceChatVolume;

		// Init buffer
		int length = Frequency * 10 * 1;

		voiceData = new float[length];
	}

	void Update()
	{

		// Check if we should play next chunk
		if (this.voiceSource != null)
		{
			if (this.voiceSource.isPlaying)
			{
				// Source time dropping means the looping clip wrapped, so a full clip length of 10
				// seconds is added to played.
				if (this.lastTime > this.voiceSource.time)
					this.played += this.voiceClip.length;

				this.lastTime = this.voiceSource.time;

				// All written audio has been played, e.g. received 12.0 s with played 10 s after
				// one wrap and time 2.0 s; stopping resets the counters instead of replaying stale
				// data in the loop.
				if (this.played + this.voiceSource.time >= this.received)
				{
					StopVoice();
					this.shouldPlay = false;
				}
			}
			else if (shouldPlay)
				this.voiceSource.Play();
		}

		if (this.isServer)
        {
			// Fires on the first server frame, while lastPingCheck is still 0, and then every
			// PING_INTERVAL seconds.
			if (this.lastPingCheck == 0 || Time.realtimeSinceStartup - this.lastPingCheck > PING_INTERVAL)
            {
				UpdatePing();
            }
        }
	}

	private void UpdatePing()
	{
		// Stamped before the early return, so an object with no owning connection is checked again
		// only after the interval.
		this.lastPingCheck = Time.realtimeSinceStartup;

		NetworkConnection conn = GetComponent<NetworkIdentity>().clientAuthorityOwner;

		if (conn == null)
        {
			return;
        }

		float rtt = MilkNetworkManager.singleton.GetRTT(conn);

		// Broadcast to all clients, so each client holds every player's RTT on that player's
		// object.
		CallRpcUpdatePing(rtt);
	}

	[ClientRpc(channel = 1)]
	private void RpcUpdatePing(float ping)
    {
		serverRTT = ping;
    }

	[Command]
	public void CmdLeave()
	{
        if (MilkNetworkManager.singleton != null) 
        {
            MilkNetworkManager.singleton.PlayerLeaving(this);
        }
    }

	[TargetRpc]
	public void TargetKicked(NetworkConnection nc)
	{
        if (MilkNetworkManager.singleton != null) 
        {
            MilkNetworkManager.singleton.Kicked(this);
        }
	}

	/// <summary>
	/// Resets the write position and time counters together, so the next packet is written at
	/// sample 0 where playback restarts.
	/// </summary>
	void StopVoice()
	{
		this.voiceSource.Stop();
		this.voiceSource.time = 0;
		this.voiceIndex = 0;
		this.played = 0;
		this.received = 0;
		this.lastTime = 0;
	}


	public void OnNewSample(float[] newPacket, int length)
	{
		if (length == 0)
		{
			return;
		}

		float[] packet = newPacket;

		// if we lag more than X seconds, cut playback to current time
		this.received += (length / (float)Frequency);
		// When written audio runs 2.5 seconds or more ahead of playback, StopVoice drops the
		// backlog and zeroes received, so the current packet's duration is added again on its own.
		if (this.received - (this.played + voiceSource.time) >= 2.5f)
		{

			StopVoice();

			this.received += (length / (float)Frequency);
		}


		// Write data to clip in a ring-like buffer fashion
		// Automatically wrap back to 0
		int samplesLeft = length;
		int srcIndex = 0;
		// With voiceIndex 109000 and 2560 samples, 1250 are copied to the end, the index wraps,
		// 1310 go at 0 and voiceIndex ends at 1310.
		while (samplesLeft > 0)
		{
			int dataLeftInBuffer = this.voiceData.Length - this.voiceIndex;

			int toCopy = Math.Min(dataLeftInBuffer, samplesLeft);

			Array.Copy(packet, srcIndex, this.voiceData, this.voiceIndex, toCopy);

			srcIndex += toCopy;

			this.voiceIndex += toCopy;
			samplesLeft -= toCopy;

			// wrap
			if (this.voiceIndex >= this.voiceData.Length)
			{
				this.voiceIndex = 0;
			}
		}

		// Uploads the whole buffer from offset 0, since voiceData and the clip have the same
		// length.
		this.voiceClip.SetData(this.voiceData, 0);

		if (!this.voiceSource.isPlaying)
			this.shouldPlay = true;
	}

	private void OnSettingsChanged()
	{
		if (this.voiceSource != null)
		{
			this.voiceSource.volume = GameConfig.GameConfigSection.VoiceChatVolume;
		}
	}

	#endregion

	void OnDestroy()
	{

		Debug.Log("MilkNetworkPlayerBehaviour::OnDestroy");

	    if (MilkNetworkManager.singleton != null)
	    {
		    MilkNetworkManager.singleton.PlayerDisconnected(this);
	    }
	}
}

public partial class MilkNetworkPlayerBehaviour
{
	/// <summary>
	/// Each command or RPC message is tagged with one of these ids, and the id a Call method writes
	/// must match the one registered for its Invoke handler.
	/// </summary>
	private static int kCmdCmdUpdateUniqueId;
	private static int kRpcRpcUpdatePing;
	private static int kCmdCmdLeave;
	private static int kTargetRpcTargetKicked;

	static MilkNetworkPlayerBehaviour()
	{
		kCmdCmdUpdateUniqueId = 526621246;
		NetworkBehaviour.RegisterCommandDelegate(typeof(MilkNetworkPlayerBehaviour), kCmdCmdUpdateUniqueId, InvokeCmdCmdUpdateUniqueId);

		kCmdCmdLeave = 1859374862;
		NetworkBehaviour.RegisterCommandDelegate(typeof(MilkNetworkPlayerBehaviour), kCmdCmdLeave, InvokeCmdCmdLeave);

		kRpcRpcUpdatePing = -1504079814;
		NetworkBehaviour.RegisterRpcDelegate(typeof(MilkNetworkPlayerBehaviour), kRpcRpcUpdatePing, InvokeRpcRpcUpdatePing);

		kTargetRpcTargetKicked = 196874093;
		NetworkBehaviour.RegisterRpcDelegate(typeof(MilkNetworkPlayerBehaviour), kTargetRpcTargetKicked, InvokeRpcTargetKicked);

		NetworkCRC.RegisterBehaviour("MilkNetworkPlayerBehaviour", 0);
	}

	void UNetVersion()
	{
	}

	/// <summary>
	/// When the server also runs a local client, the setter calls the hook itself so the host side
	/// reacts too; syncVarHookGuard stops the hook's own assignment back to NetworkUniqueId from
	/// re-entering it, and SetSyncVar marks dirty bit 1.
	/// </summary>
	public string NetworkUniqueId
	{
		get {
			return UniqueId;
		}
		[param: In]
		set {
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnSetUniqueId(value);
				syncVarHookGuard = false;
			}
			SetSyncVar<string>(value, ref this.UniqueId, 1);
		}
	}

	protected static void InvokeCmdCmdUpdateUniqueId(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdUpdateUniqueId called on client.");
			return;
		}
		((MilkNetworkPlayerBehaviour)obj).CmdUpdateUniqueId(reader.ReadString());
	}

	protected static void InvokeCmdCmdLeave(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("Command CmdLeave called on client.");
			return;
		}
		((MilkNetworkPlayerBehaviour)obj).CmdLeave();
	}

	/// <summary>
	/// On a host the command runs in place; otherwise the message is a zero short, the Command
	/// type, the command id, this object's netId and the argument, sent on channel 0.
	/// </summary>
	public void CallCmdUpdateUniqueId(string data)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdUpdateUniqueId called on server.");
			return;
		}
		if (isServer)
		{
			CmdUpdateUniqueId(data);
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Command);
		writer.WritePackedUInt32((uint)kCmdCmdUpdateUniqueId);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(data);
		SendCommandInternal(writer, 0, "CmdUpdateUniqueId");
	}

	public void CallCmdLeave()
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("Command function CmdLeave called on server.");
			return;
		}
		if (isServer)
		{
			CmdLeave();
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Command);
		writer.WritePackedUInt32((uint)kCmdCmdLeave);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		SendCommandInternal(writer, 0, "CmdLeave");
	}

	protected static void InvokeRpcRpcUpdatePing(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("RPC RpcUpdatePing called on server.");
			return;
		}
		((MilkNetworkPlayerBehaviour)obj).RpcUpdatePing(reader.ReadSingle());
	}

	/// <summary>
	/// The connection handed to TargetKicked on the client is always its ready connection, not the
	/// one the server targeted.
	/// </summary>
	protected static void InvokeRpcTargetKicked(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("TargetRPC TargetKicked called on server.");
			return;
		}
		((MilkNetworkPlayerBehaviour)obj).TargetKicked(ClientScene.readyConnection);
	}

	/// <summary>
	/// Server-only; sent on channel 1, matching the channel in RpcUpdatePing's attribute.
	/// </summary>
	public void CallRpcUpdatePing(float ping)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function RpcUpdatePing called on client.");
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Rpc);
		writer.WritePackedUInt32((uint)kRpcRpcUpdatePing);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(ping);
		SendRPCInternal(writer, 1, "RpcUpdatePing");
	}

	public void CallTargetKicked(NetworkConnection nc)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("TargetRPC Function TargetKicked called on client.");
			return;
		}
		// A local connection to the server is refused by its type name; otherwise only nc receives
		// the message, on channel 0.
		if (nc != null && nc.GetType().Name == "ULocalConnectionToServer")
		{
			Debug.LogError("TargetRPC Function TargetKicked called on connection to server");
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write(MsgType.Rpc);
		writer.WritePackedUInt32((uint)kTargetRpcTargetKicked);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		SendTargetRPCInternal(nc, writer, 0, "TargetKicked");
	}
}
