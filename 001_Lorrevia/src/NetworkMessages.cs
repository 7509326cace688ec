/*
 * Defines the network messages for joining a game: a new player's spawn data, farm data split into
 * numbered chunks, the farm's players with one recipient's permissions and farmhand selection, and
 * quick chat picks. In each message type, Deserialize reads fields in the same order that
 * Serialize writes them, so the two must change together. Farm data is sent as a sequence of
 * messages numbered from 0, and only message 0 carries the total byte count. DataBufferOffset
 * tells the receiver where each chunk belongs in the whole buffer.
 */
using System;
using System.Collections.Generic;
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Networking;

public class NewPlayerDataMsg : MessageBase {

	public const short MessageID = FWFMsgType.FWF_NewPlayerData;

	public NewPlayerDataMsg(PlayerAvatar avatar, byte slot, Experience experience, Effort effort, Logic.Mode.PlayerSpawnInfo spawnInfo) {
		spawnData = new Logic.Mode.RemotePlayerSpawnData(avatar, false, slot, experience, effort, spawnInfo);
	}

	public NewPlayerDataMsg() { }

	public Logic.Mode.RemotePlayerSpawnData SpawnData {
		get { return spawnData; }
	}

	public override void Serialize(NetworkWriter writer) {
		spawnData.Write(writer);
		base.Serialize(writer);
	}

	public override void Deserialize(NetworkReader reader) {
		spawnData = Logic.Mode.RemotePlayerSpawnData.Read(reader);
		base.Deserialize(reader);
	}

	private Logic.Mode.RemotePlayerSpawnData spawnData;

}

public class FarmDataMsg : MessageBase {

	public const short MessageID = FWFMsgType.FWF_FarmData;

	public FarmDataMsg(StageScript stage, byte[] data, ushort messageIndex, ushort totalMessageCount) {
		this.data = data;
		farmData = stage.FarmData;
		this.messageIndex = messageIndex;
		this.totalMessageCount = totalMessageCount;
	}

	public FarmDataMsg() { }

	public byte[] DataBuffer {
		get { return data; }
	}

	public bool IsFirstMessage { get { return messageIndex == 0; } }

	public ushort MessageIndex { get { return messageIndex; } }

	/// <summary>
	/// With totalMessageCount 3, message 2 is the last one. The subtraction is done in int, so a
	/// count of 0 gives -1, and no ushort index equals -1.
	/// </summary>
	public bool IsLastMessage { get { return messageIndex == (totalMessageCount - 1); } }

	public ushort MessageCount { get { return totalMessageCount; } }

	public int FarmDataSize { get { return dataSize; } }

	public ushort DataRead { get { return dataRead; } }

	/// <summary>
	/// Byte offset of this chunk within the whole farm buffer. For example, index 2 gives 2 * 32768
	/// = 65536. The product is computed as an int, so it does not wrap at the ushort range.
	/// </summary>
	public int DataBufferOffset { get { return messageIndex * FarmDataContentsSize; } }

	public override void Serialize(NetworkWriter writer) {
		writer.Write(messageIndex);
		writer.Write(totalMessageCount);

		// First message tells the client how large the data is.
		if (messageIndex == 0) {
			// Only message 0 carries this length, so on the receiving side FarmDataSize stays 0
			// for every later chunk.
			writer.Write(data.Length);
		}

		int placement = messageIndex * FarmDataContentsSize;
		// Every chunk is full size except the last. For a 70000-byte buffer, index 2 starts at
		// 65536 and sends 4464 bytes. The sender must therefore pass the whole buffer to each
		// message.
		ushort size = (ushort) Math.Min(FarmDataContentsSize, data.Length - placement);
		writer.Write(size);
		Debug.Log("Sending data: " + data.Length + " - " + placement + " - " + size);
		// Copies the chunk into the static scratch buffer, which is one chunk long and shared by
		// all instances, because this writer overload writes a count of bytes from the start of an
		// array.
		Array.Copy(data, placement, tempBuffer, 0, (int)size);
		writer.Write(tempBuffer, (int)size);

		base.Serialize(writer);
	}

	public override void Deserialize(NetworkReader reader) {
		messageIndex = reader.ReadUInt16();
		totalMessageCount = reader.ReadUInt16();

		// First message tells us the total size of the message.
		if (messageIndex == 0) {
			dataSize = reader.ReadInt32();
		}
		dataRead = reader.ReadUInt16();
		// After a read, data holds only this chunk, whereas on the sender it holds the whole farm
		// buffer. DataBuffer therefore means different things on each side.
		data = reader.ReadBytes((int) dataRead);

		base.Deserialize(reader);
	}

	private static byte[] tempBuffer = new byte[FarmDataContentsSize];

	private FarmData farmData;

	private byte[] data;
	private ushort messageIndex;
	private ushort totalMessageCount;
	private int dataSize;
	private ushort dataRead;

	public const ushort FarmDataContentsSize = 32768;

	/// <summary>
	/// Chunk size the sender splits the farm data by; the same as FarmDataContentsSize.
	/// </summary>
	public const ushort MaxDataBufferSize = FarmDataContentsSize;

}

public class FarmPlayerDataMsg : MessageBase {

	public const short MessageID = FWFMsgType.FWF_FarmPlayerData;

	public FarmPlayerDataMsg(StageScript stage, MilkNetworkPlayerBehaviour targetPlayer) {
		spawnData = new List<Logic.Mode.RemotePlayerSpawnData>(stage.Players.Count);
		foreach (PlayerScript player in stage.Players) {
			if (player == null) {
				continue;
			}

			spawnData.Add(new Logic.Mode.RemotePlayerSpawnData(player));
		}
		// Permissions are computed for targetPlayer, so each recipient needs its own instance of
		// this message.
		permissions = stage.FarmData.GetPermissionsForPlayer(targetPlayer.Gamer);
		farmhandSelection = stage.FarmData.FarmHeader.FarmhandSelection;
	}

	public FarmPlayerDataMsg() { }

	public List<Logic.Mode.RemotePlayerSpawnData> SpawnData {
		get { return spawnData; }
	}

	public PlayerPermissions Permissions {
		get { return permissions; }
	}

	public FarmhandSelection FarmhandSelection {
		get { return farmhandSelection; }
	}

	public override void Serialize(NetworkWriter writer) {
		writer.Write((byte) permissions);
		writer.Write((short) spawnData.Count);
		foreach (var spawn in spawnData) {
			spawn.Write(writer);
		}
		farmhandSelection.Write(writer);
		base.Serialize(writer);
	}

	public override void Deserialize(NetworkReader reader) {
		permissions = (PlayerPermissions) reader.ReadByte();
		short len = reader.ReadInt16();
		spawnData = new List<Logic.Mode.RemotePlayerSpawnData>(len);
		for (int i = 0; i < len; i++) {
			spawnData.Add(Logic.Mode.RemotePlayerSpawnData.Read(reader));
		}
		farmhandSelection = global::FarmhandSelection.Read(reader);
		base.Deserialize(reader);
	}

	private FarmData farmData;

	private List<Logic.Mode.RemotePlayerSpawnData> spawnData;
	private PlayerPermissions permissions;
	private FarmhandSelection farmhandSelection;
}

public class QuickChatNetworkMessage : MessageBase {
	public const short MessageID = FWFMsgType.FWF_QuickChatMsg;

	public QuickChatNetworkMessage() {
		this.slot = 0;
		this.category = 0;
		this.chat = 0;
	}

	public QuickChatNetworkMessage(int category, int chat) {
		this.slot = MilkNetworkManager.singleton.LocalSlot;
		// Both values are narrowed to a byte, so for example 300 becomes 44.
		this.category = (byte)category;
		this.chat = (byte)chat;
	}

	public override void Serialize(NetworkWriter writer) {
		writer.WritePackedUInt32((uint) slot);
		writer.WritePackedUInt32((uint)category);
		writer.WritePackedUInt32((uint)chat);
	}

	public override void Deserialize(NetworkReader reader) {
		slot = (byte) reader.ReadPackedUInt32();
		category = (byte) reader.ReadPackedUInt32();
		chat = (byte) reader.ReadPackedUInt32();
	}

	public byte slot;
	public byte category;
	public byte chat;
}
