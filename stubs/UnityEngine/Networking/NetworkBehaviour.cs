// Stand-in for UNET's NetworkBehaviour: the object's network state, SyncVar dirty bits, and the weaver-output entry points (command/RPC delegate tables, Send*Internal) that carry calls through the message path.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour
    {
        public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

        internal class Invoker
        {
            internal Type invokeClass;
            internal CmdDelegate invokeFunction;
        }

        static readonly Dictionary<int, Invoker> commands = new Dictionary<int, Invoker>();
        static readonly Dictionary<int, Invoker> rpcs = new Dictionary<int, Invoker>();

        uint dirtyBits;

        NetworkIdentity Identity { get { return GetComponent<NetworkIdentity>(); } }

        public bool isServer { get { NetworkIdentity id = Identity; return id != null && id.isServer; } }
        public bool isClient { get { NetworkIdentity id = Identity; return id != null && id.m_IsClient; } }
        public bool isLocalPlayer { get { NetworkIdentity id = Identity; return id != null && id.m_IsLocalPlayer; } }
        public bool hasAuthority { get { NetworkIdentity id = Identity; return id != null && id.m_HasAuthority; } }
        public bool localPlayerAuthority { get { NetworkIdentity id = Identity; return id != null && id.localPlayerAuthority; } }
        public NetworkInstanceId netId { get { NetworkIdentity id = Identity; return id != null ? id.netId : default(NetworkInstanceId); } }
        public NetworkConnection connectionToServer { get { NetworkIdentity id = Identity; return id != null ? id.m_ConnectionToServer : null; } }
        public NetworkConnection connectionToClient { get { NetworkIdentity id = Identity; return id != null ? id.m_ConnectionToClient : null; } }
        public short playerControllerId { get { NetworkIdentity id = Identity; return id != null ? id.m_PlayerId : (short)-1; } }

        protected uint syncVarDirtyBits { get { return dirtyBits; } }

        internal uint syncVarDirtyBitsInternal { get { return dirtyBits; } }

        /// <summary>Set by the weaver-generated SyncVar setters while they run a hook, so the hook does not re-enter.</summary>
        protected bool syncVarHookGuard { get; set; }

        /// <summary>Stores a SyncVar; a changed value marks its dirty bit, and the server sends it to remote clients on the next frame.</summary>
        protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
        {
            if (!EqualityComparer<T>.Default.Equals(value, fieldValue)) dirtyBits |= dirtyBit;
            fieldValue = value;
        }

        internal void ClearAllDirtyBits()
        {
            dirtyBits = 0;
        }

        protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            if (!commands.ContainsKey(cmdHash)) commands[cmdHash] = new Invoker { invokeClass = invokeClass, invokeFunction = func };
        }

        protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
        {
            if (!rpcs.ContainsKey(cmdHash)) rpcs[cmdHash] = new Invoker { invokeClass = invokeClass, invokeFunction = func };
        }

        internal static Invoker FindInvoker(bool command, int hash)
        {
            Invoker invoker;
            return (command ? commands : rpcs).TryGetValue(hash, out invoker) ? invoker : null;
        }

        /// <summary>Sends a command the weaver output wrote into writer (header, hash, netId, arguments) to the server.</summary>
        protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
        {
            if (!isLocalPlayer && !hasAuthority)
            {
                Debug.LogWarning("Trying to send command for object without authority.");
                return;
            }
            if (ClientScene.readyConnection == null)
            {
                Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "].");
                return;
            }
            writer.FinishMessage();
            ClientScene.readyConnection.SendWriter(writer, channelId);
        }

        /// <summary>Sends an RPC to every ready client.</summary>
        protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("ClientRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            NetworkServer.SendWriterToReady(writer, channelId);
        }

        /// <summary>Sends an RPC to one client's connection.</summary>
        protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
        {
            if (!isServer)
            {
                Debug.LogWarning("TargetRpc call on un-spawned object");
                return;
            }
            writer.FinishMessage();
            conn.SendWriter(writer, channelId);
        }

        /// <summary>Without a weaver, a behaviour with no hand-written serializer sends an empty dirty mask.</summary>
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
        {
            if (!initialState) writer.WritePackedUInt32(0);
            return false;
        }

        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            if (!initialState) reader.ReadPackedUInt32();
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }
    }
}
