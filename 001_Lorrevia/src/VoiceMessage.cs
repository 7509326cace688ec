/*
 * Network message carrying a player slot byte and a voice buffer. Serialize writes the slot and
 * then the first Length bytes of VoiceData with a size prefix. Deserialize reads them in that
 * order and sets Length to the received array size.
 */
using UnityEngine.Networking;

class VoiceMessage : MessageBase {

    #region Variables
    private byte[] voiceData;

    public byte[] VoiceData {
        get {
            return voiceData;
        }

        set {
            voiceData = value;
        }
    }

    private byte slot;

    public byte Slot {
        get {
            return slot;
        }

        set {
            slot = value;
        }
    }

    private int length;

    public int Length {
        get {
            return length;
        }

        set {
            length = value;
        }
    }
    #endregion

    public VoiceMessage() {
    }

    public override void Serialize(NetworkWriter writer) {
        writer.Write(slot);
        writer.WriteBytesAndSize(voiceData, length);
    }

    public override void Deserialize(NetworkReader reader) {
        slot = reader.ReadByte();
        voiceData = reader.ReadBytesAndSize();
        length = voiceData.Length;
    }
}
