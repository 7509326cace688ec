/*
 * Replicates a player's position, heading, velocity and vehicle state. The side with authority
 * sends a snapshot up to 60 times a second while the player allows positioning, and the server
 * relays it to every other ready client that has a player. Receivers advance it by half the
 * combined round-trip time and dead-reckon each frame. They move the body through
 * MilkThirdPersonController, smoothing small gaps and snapping large ones. A remote player also
 * takes the sender's vehicle flag.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

#pragma warning disable 108,114

[NetworkSettings(sendInterval = 1f / 90f)]
public partial class NetworkPlayerTransform : MilkNetworkBehaviour
{
    private PlayerScript player;
    /// <summary>
    /// Positions are applied through this controller, and ApplyTransform does nothing while it is
    /// missing.
    /// </summary>
    private MilkThirdPersonController tprController;
    private NetworkIdentity identity;

    private float simulatedRotation;
    private Vector3 simulatedPosition;
    private Vector3 positionLerp;
    private PlayerSnapshot lastSnapshot;
    private float lastUpdate = 0;
    private const float TeleportDistance = 5;
    private float rotationLerp;

    /// <summary>
    /// A 1/60 s interval allows up to 60 sends a second. The same value is also the SmoothDamp
    /// smoothing time on receivers.
    /// </summary>
    private const float SendInterval = 1f / 60f;
    private float lastSendTime;

    private float lastRTT = 0;

    private void Awake()
    {
        identity = GetComponent<NetworkIdentity>();
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        CheckPlayer();
    }

    /// <summary>
    /// Resets both references first, so a failed lookup leaves them null and Update retries on the
    /// next frame.
    /// </summary>
    private bool CheckPlayer()
    {
        player = null;
        tprController = null;
        if (BaseStageScript.HasInstance)
        {
            player = StageScript.Instance.GetPlayerFromSlot(OwnerSlot);
        }
        if (player == null)
        {
            return false;
        }
        tprController = player.GetComponent<MilkThirdPersonController>();
        return true;
    }

    private void ApplyTransform()
    {
        if (player == null || (tprController == null))
        {
            return;
        }
        float delta = Time.deltaTime;

        if (lastUpdate != 0)
        {
            // While the player disallows positioning, the estimate is frozen along with the body,
            // so extrapolation resumes from where it stopped.
            if (!player.AllowSetPosition)
            {
                return;
            }
            simulatedPosition += lastSnapshot.speed * delta;

            // A 2.5 s frame hitch snaps the player even when the body is close to the estimate.
            if (Vector3.Distance(player.transform.position, simulatedPosition) > TeleportDistance || delta > 2)
            {
                tprController.SetPosition(simulatedPosition);
                positionLerp = Vector3.zero;

                simulatedRotation = lastSnapshot.rotation;
                rotationLerp = 0;
            }
            else
            {
                simulatedRotation = Mathf.SmoothDampAngle(simulatedRotation, lastSnapshot.rotation, ref rotationLerp, SendInterval);
                Vector3 pos = Vector3.SmoothDamp(player.transform.position, simulatedPosition, ref positionLerp, SendInterval);

                if (tprController.gameObject.activeInHierarchy)
                {
                    tprController.SetPosition(pos, true);
                }
            }

            // Rotation is written straight to the transform on both branches rather than through
            // the controller.
            player.transform.rotation = Quaternion.Euler(0, simulatedRotation, 0);
        }
    }

    /// <summary>
    /// Rebases the estimate after a local teleport, so the next ApplyTransform does not pull the
    /// player back to the old spot.
    /// </summary>
    public void WasTeleported(Vector3 position, Quaternion rotation)
    {
        simulatedPosition = position;
        simulatedRotation = rotation.eulerAngles.y;
    }

    private void Update()
    {
        if (player == null && (!CheckPlayer()))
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
    public struct PlayerSnapshot
    {
        public Vector3 position;
        public float rotation;
        public Vector3 speed;
        public bool running;
        public bool vehicle;
    }

    private PlayerSnapshot GetSnapshot()
    {
        return new PlayerSnapshot {
            position = player.transform.position,
            rotation = player.transform.localEulerAngles.y,
            speed = tprController.Velocity,
            running = tprController.IsSprinting,
            vehicle = player.UsingVehicle
        };
    }

    private void SendData()
    {
        if (ClientScene.readyConnection == null)
        {
            return;
        }

        // No snapshot leaves while the local player disallows positioning, so receivers keep
        // dead-reckoning the last one they got.
        if (player.AllowSetPosition)
        {
            CmdSetTransform(GetSnapshot());
        }
    }

    [Command(channel = 1)]
    void CmdSetTransform(PlayerSnapshot snapshot)
    {
        NetworkConnection sender = identity.clientAuthorityOwner;

        if (sender == null)
        {
            return;
        }

        // This is the sender's round trip to the server. It is attached to every relayed copy so
        // each receiver can add its own.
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
    void TargetReceiveTransform(NetworkConnection nc, PlayerSnapshot snapshot, float clientRTT)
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
        // For example, 0.05 + 0.07 gives 0.12 and an advancement of 0.06, so speed (0,0,5) moves a
        // reported (0,0,20) to (0,0,20.3).
        lastRTT = receiverClientRTT;

        float advancement = receiverClientRTT / 2f;

        if (!IsNaN(snapshot.position) && !IsNaN(snapshot.speed))
        {
            // we can now work out where the position is at this moment in time (assuming no hacks and not far out of sync)
            simulatedPosition = snapshot.position + snapshot.speed * advancement;

            // The vehicle flag is only applied to a RemotePlayerScript, and only for snapshots
            // that pass the NaN check.
            if (player != null && player is RemotePlayerScript)
            {
                ((RemotePlayerScript) player).SetVehicle(snapshot.vehicle);
            }
        }

        // The first snapshot is used raw, replacing the extrapolated position just computed.
        if (lastUpdate == 0)
        {
            simulatedPosition = snapshot.position;
            simulatedRotation = snapshot.rotation;
        }
        // Approximate send time of the snapshot. Being nonzero is what enables ApplyTransform.
        lastUpdate = Time.time - advancement;
    }
}
