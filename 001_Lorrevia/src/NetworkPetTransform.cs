/*
 * Replicates the pet of the player in this object's owner slot. The side with authority sends
 * position, heading and velocity to the server up to about twenty times a second, and the server
 * relays each snapshot to every other ready client that has a player. Receivers project it forward
 * by half the combined round-trip time. Each frame they then dead-reckon and ease the pet toward
 * that estimate, snapping it when it drifts more than 5 units.
 */
using System;
using Logic.Farm.Buildings;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(sendInterval = 0.02f)]
public partial class NetworkPetTransform : MilkNetworkBehaviour
{
    private PetScript pet;
    private NetworkIdentity identity;

    private float simulatedRotation;
    private Vector3 simulatedPosition;
    private Vector3 positionLerp;
    private PetSnapshot lastSnapshot;
    private float lastUpdate = 0;
    private const float TeleportDistance = 5;
    private float rotationLerp;

    /// <summary>
    /// A 0.05 s interval allows up to about 20 sends a second. The same value serves as the
    /// SmoothDamp smoothing time on receivers.
    /// </summary>
    private const float SendInterval = 0.05f;
    private float lastSendTime;

    private float lastRTT = 0;

    private void Awake()
    {
        identity = GetComponent<NetworkIdentity>();
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        CheckPet();
    }

    /// <summary>
    /// Clears pet first, so a failed lookup leaves it null and Update retries next frame. It
    /// succeeds only when a stage exists, the owner slot holds a player and that player has a pet.
    /// </summary>
    private bool CheckPet()
    {
        pet = null;
        if (BaseStageScript.HasInstance)
        {
            PlayerScript player = StageScript.Instance.GetPlayerFromSlot(OwnerSlot);
            if (player != null)
            {
                pet = (PetScript) player.Pet;
            }
        }
        if (pet == null)
        {
            return false;
        }
        return true;
    }

    private void ApplyTransform()
    {
        if (pet == null)
        {
            return;
        }
        float delta = Time.deltaTime;

        if (lastUpdate != 0)
        {
            // Advances the estimate by the last speed times the frame time. SmoothDamp below then
            // eases the visible pet toward it over roughly SendInterval.
            simulatedPosition += lastSnapshot.speed * delta;

            // For example, a pet at (0,0,0) with the estimate at (6,0,0) is 6 units off, over the
            // 5-unit limit, so it is placed on the estimate at once.
            if (Vector3.Distance(pet.transform.position, simulatedPosition) > TeleportDistance || delta > 2)
            {
                pet.SetPosition(simulatedPosition);
                positionLerp = Vector3.zero;

                simulatedRotation = lastSnapshot.rotation;
                rotationLerp = 0;
            }
            else
            {
                simulatedRotation = Mathf.SmoothDampAngle(simulatedRotation, lastSnapshot.rotation, ref rotationLerp, SendInterval);
                Vector3 pos = Vector3.SmoothDamp(pet.transform.position, simulatedPosition, ref positionLerp, SendInterval);

                if (pet.gameObject.activeInHierarchy)
                {
                    pet.SetPosition(pos, true);
                }
            }

            pet.SetRotation(Quaternion.Euler(0, simulatedRotation, 0));
        }
    }

    /// <summary>
    /// Rebases the estimate after a local teleport, so smoothing or a snap does not pull the pet
    /// back toward where it was.
    /// </summary>
    public void WasTeleported(Vector3 position, Quaternion rotation)
    {
        simulatedPosition = position;
        simulatedRotation = rotation.eulerAngles.y;
    }

    private void Update()
    {
        if (pet == null && (!CheckPet()))
        {
            return;
        }

        if (hasAuthority)
        {
            if (!localPlayerAuthority)
            {
                return;
            }

            // With a last send at 3.00 s, a frame at 3.04 waits and one at 3.06 sends.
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
    public struct PetSnapshot
    {
        public Vector3 position;
        public float rotation;
        public Vector3 speed;
    }

    private PetSnapshot GetSnapshot()
    {
        return new PetSnapshot {
            position = pet.transform.position,
            rotation = pet.transform.localEulerAngles.y,
            speed = pet.Velocity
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
    void CmdSetTransform(PetSnapshot snapshot)
    {
        // Executes on the server. Without a client owner there is nobody to exclude and no sender
        // round-trip time, so nothing is relayed.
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
    void TargetReceiveTransform(NetworkConnection nc, PetSnapshot snapshot, float clientRTT)
    {
        if (hasAuthority)
        {
            // don't update transforms (done with predictions on the others)
            return;
        }

        // ApplyTransform dead-reckons with this snapshot's speed and eases toward its rotation
        // every frame until the next one arrives.
        lastSnapshot = snapshot;

        // find the RTT of the receiver -> the sender (not the compounding RTT of relaying the sender's data)
        float serverClientRTT = MilkNetworkManager.singleton.GetRTT(MilkNetworkManager.singleton.client.connection);

        // because we receive the sender's estimated RTT, we half this to get the approximate ping to the sender
        float receiverClientRTT = serverClientRTT + clientRTT;
        // For example, an own round trip of 0.06 plus the sender's 0.10 gives 0.16, so the
        // snapshot is advanced by 0.08.
        lastRTT = receiverClientRTT;

        float advancement = receiverClientRTT / 2f;

        // A NaN position or speed keeps the previous estimate, but the snapshot is still stored
        // and lastUpdate still set.
        if (!IsNaN(snapshot.position) && !IsNaN(snapshot.speed))
        {
            // we can now work out where the position is at this moment in time (assuming no hacks and not far out of sync)
            simulatedPosition = snapshot.position + snapshot.speed * advancement;
        }

        // The first snapshot is taken as-is, overwriting the extrapolated position just computed.
        if (lastUpdate == 0)
        {
            simulatedPosition = snapshot.position;
            simulatedRotation = snapshot.rotation;
        }
        // Approximate time the snapshot was taken. Being nonzero is what enables ApplyTransform.
        lastUpdate = Time.time - advancement;
    }
}
