/*
 * Carries a lobby slot number and its ready flag as a network message, written and read as one
 * byte followed by one boolean.
 */
using UnityEngine;
using UnityEngine.Networking;

class LobbyReadyToBeginMessage : MessageBase
{
	public byte slotId;
	public bool readyState;

	public LobbyReadyToBeginMessage() {}
	// for deserialization.
	override public void Deserialize(NetworkReader reader)
	{
		slotId = reader.ReadByte();
		readyState = reader.ReadBoolean();
	}
	
	// for serialization
	override public void Serialize(NetworkWriter writer)
	{
		writer.Write(slotId);
		writer.Write(readyState);
	}
}
