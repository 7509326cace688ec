/*
 * Network message carrying one chat line and the sender's slot. Serialize and Deserialize handle
 * the slot first and the text second, so the two orders must match.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ChatNetworkMsg : MessageBase {

	public const short MessageID = FWFMsgType.FWF_ChatMsg;

	public ChatNetworkMsg() {
		this.slot = 0;
		this.text = string.Empty;
	}

	public ChatNetworkMsg(string text) {
		// Takes the slot from the network manager's singleton, which must already exist.
		this.slot = MilkNetworkManager.singleton.LocalSlot;
		this.text = text;
	}

	public ChatNetworkMsg(byte slot, string text) {
		this.slot = slot;
		this.text = text;
	}

	public override void Serialize(NetworkWriter writer) {
		writer.WritePackedUInt32(slot);
		writer.Write(text);
	}

	public override void Deserialize(NetworkReader reader) {
		slot = (byte) reader.ReadPackedUInt32();
		text = reader.ReadString();
	}

	public byte slot;
	public string text;
}
