/*
 * Network message carrying one SessionState, written as a 32-bit int and cast back on read; the
 * empty constructor starts it as Unknown before Deserialize fills it.
 */
using UnityEngine.Networking;
using Lorrevia.Game.Network;

public class SessionInfoMessage : MessageBase {
    public SessionState sessionState;

    public SessionInfoMessage() {
        sessionState = SessionState.Unknown;
    }

    public SessionInfoMessage(SessionState state) {
        sessionState = state;
    }

    public override void Serialize(NetworkWriter writer) {
        writer.Write((int) sessionState);
    }

    public override void Deserialize(NetworkReader reader) {
        sessionState = (SessionState) reader.ReadInt32();
    }
}
