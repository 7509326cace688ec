/*
 * Keeps one building's farmhand in step across the network. The side with authority samples the
 * farmhand's position, heading and velocity and sends them to the server, which relays each
 * snapshot to every other ready client that has a player. Receivers push the snapshot forward by
 * half the combined round-trip time. Each frame they then dead-reckon from its velocity and ease
 * the visible farmhand toward that estimate, snapping it when the gap grows too large.
 */
using System;
using Logic.Farm.Buildings;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(sendInterval = 0.02f)]
public partial class NetworkFarmhandTransform : MilkNetworkBehaviour
{
    public uint BuildingId
    {
        get { return buildingId; }
    }

    /// <summary>
    /// As a SyncVar, a value assigned on the server is replicated to clients. CheckFarmhand looks
    /// the building up by this id, and until that succeeds Update does nothing.
    /// </summary>
    [SyncVar]
    private uint buildingId = 0;

    public void OnSetBuildingId(uint buildingId)
    {
        this.buildingId = buildingId;
    }

    private FarmhandScript farmhand;
    private NetworkIdentity identity;

    private float simulatedRotation;
    private Vector3 simulatedPosition;
    private Vector3 positionLerp;
    private FarmhandSnapshot lastSnapshot;
    /// <summary>
    /// Stays 0 until the first snapshot arrives, and the shown code only tests it against 0, so
    /// ApplyTransform extrapolates nothing before then.
    /// </summary>
    private float lastUpdate = 0;
    private const float TeleportDistance = 5;
    private float rotationLerp;

    /// <summary>
    /// Minimum gap in seconds between outgoing snapshots, about five a second. It is also the
    /// SmoothDamp smoothing time on receivers.
    /// </summary>
    private const float SendInterval = 0.2f;
    private float lastSendTime;

    private float lastRTT = 0;

    private void Awake()
    {
        identity = GetComponent<NetworkIdentity>();
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        CheckFarmhand();
    }

    /// <summary>
    /// Returns false while there is no stage instance, no Building for buildingId, or no farmhand
    /// yet, and Update calls it again on later frames. Success links the farmhand back to this
    /// component.
    /// </summary>
    private bool CheckFarmhand()
    {
        if (BaseStageScript.HasInstance)
        {
            Building building = StageScript.Instance.FarmData.GetBuilding(buildingId) as Building;
            if (building == null)
            {
                return false;
            }
            if (building.Farmhand == null)
            {
                return false;
            }
            farmhand = (FarmhandScript) building.Farmhand;
            farmhand.SetNetworkTransform(this);
            return true;
        }
        return false;
    }

    private void ApplyTransform()
    {
        if (farmhand == null)
        {
            return;
        }
        float delta = Time.deltaTime;

        if (lastUpdate != 0)
        {
            // Dead reckoning: a speed of (2,0,0) over a 0.05 s frame adds (0.1,0,0) to the
            // estimate.
            simulatedPosition += lastSnapshot.speed * delta;

            // Snaps instead of smoothing when the farmhand is more than 5 units off the estimate
            // or the frame took over 2 seconds. Both smoothing velocities are cleared so no stale
            // momentum carries into the next SmoothDamp.
            if (Vector3.Distance(farmhand.transform.position, simulatedPosition) > TeleportDistance || delta > 2)
            {
                farmhand.SetPosition(simulatedPosition);
                positionLerp = Vector3.zero;

                simulatedRotation = lastSnapshot.rotation;
                rotationLerp = 0;
            }
            else
            {
                simulatedRotation = Mathf.SmoothDampAngle(simulatedRotation, lastSnapshot.rotation, ref rotationLerp, SendInterval);
                Vector3 pos = Vector3.SmoothDamp(farmhand.transform.position, simulatedPosition, ref positionLerp, SendInterval);

                if (farmhand.gameObject.activeInHierarchy)
                {
                    farmhand.SetPosition(pos, true);
                }
            }

            farmhand.SetRotation(Quaternion.Euler(0, simulatedRotation, 0));
        }
    }

    /// <summary>
    /// Rebases the estimate on a local teleport, so the next ApplyTransform does not drag or snap
    /// the farmhand back toward the old spot.
    /// </summary>
    public void WasTeleported(Vector3 position, Quaternion rotation)
    {
        simulatedPosition = position;
        simulatedRotation = rotation.eulerAngles.y;
    }

    private void Update()
    {
        if (farmhand == null && (!CheckFarmhand()))
        {
            return;
        }

        if (hasAuthority)
        {
            if (!localPlayerAuthority)
            {
                return;
            }

            if (Time.time - lastSendTime > SendInterval)
            {
                SendData();
                lastSendTime = Time.time;
            }
        }
        else
        {
            ApplyTransform();
        }
    }

    [Serializable]
    public struct FarmhandSnapshot
    {
        public Vector3 position;
        public float rotation;
        public Vector3 speed;
    }

    private FarmhandSnapshot GetSnapshot()
    {
        return new FarmhandSnapshot {
            position = farmhand.transform.position,
            rotation = farmhand.transform.localEulerAngles.y,
            speed = farmhand.Velocity
        };
    }

    private void SendData()
    {
        if (ClientScene.readyConnection == null)
        {
            return;
        }

        CmdSetTransform(GetSnapshot());
    }

    [Command(channel = 1)]
    void CmdSetTransform(FarmhandSnapshot snapshot)
    {
        NetworkConnection sender = identity.clientAuthorityOwner;

        if (sender == null)
        {
            return;
        }

        float senderRTT = MilkNetworkManager.singleton.GetRTT(sender);

        for (int i = 0, s = NetworkServer.connections.Count; i < s; i++)
        {
            NetworkConnection connection = NetworkServer.connections[i];

            if (connection == null || connection == sender || !connection.isReady || connection.playerControllers.Count == 0)
            {
                continue;
            }

            // send the TargetRPC with the client RTT of the sender
            TargetReceiveTransform(connection, snapshot, senderRTT);
        }
    }

    public float LastRTT
    {
        get { return lastRTT; }
    }

    private bool IsNaN(Vector3 v)
    {
        return float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
    }

    [TargetRpc(channel = 1)]
    void TargetReceiveTransform(NetworkConnection nc, FarmhandSnapshot snapshot, float clientRTT)
    {
        if (hasAuthority)
        {
            // don't update transforms (done with predictions on the others)
            return;
        }

        lastSnapshot = snapshot;

        // find the RTT of the receiver -> the sender (not the compounding RTT of relaying the sender's data)
        float serverClientRTT = MilkNetworkManager.singleton.GetRTT(MilkNetworkManager.singleton.client.connection);

        // because we receive the sender's estimated RTT, we half this to get the approximate ping to the sender
        float receiverClientRTT = serverClientRTT + clientRTT;
        // The total is this client's round trip to the server plus the sender's. For example, 0.08
        // + 0.12 gives 0.2, so the advancement below is 0.1.
        lastRTT = receiverClientRTT;

        float advancement = receiverClientRTT / 2f;

        // A NaN position or speed leaves the previous estimate in place. Otherwise, position
        // (10,0,0) with speed (3,0,0) and advancement 0.1 gives (10.3,0,0).
        if (!IsNaN(snapshot.position) && !IsNaN(snapshot.speed))
        {
            // we can now work out where the position is at this moment in time (assuming no hacks and not far out of sync)
            simulatedPosition = snapshot.position + snapshot.speed * advancement;
        }

        if (farmhand != null)
        {
            farmhand.SetVelocity(snapshot.speed);
        }

        // On the very first snapshot the raw position and rotation replace the extrapolated value
        // just computed.
        if (lastUpdate == 0)
        {
            simulatedPosition = snapshot.position;
            simulatedRotation = snapshot.rotation;
        }
        // Stamped as the approximate time the snapshot was taken. Its being nonzero is what lets
        // ApplyTransform run.
        lastUpdate = Time.time - advancement;
    }
}
