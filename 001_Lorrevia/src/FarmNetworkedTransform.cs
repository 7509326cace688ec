/*
 * Mirrors the rigidbody of a farm building's network view across clients. The client with
 * authority samples position, rotation and both velocities every SendInterval and sends them as a
 * command. The server relays each snapshot to every other ready client whose player is within
 * MaxDistance. Receivers push the snapshot forward by half the combined round trip, then each
 * frame advance that target by the sent velocities and smooth the rigidbody toward it.
 */
using Logic.Farm.Buildings;
using UnityEngine;
using UnityEngine.Networking;

[NetworkSettings(sendInterval = 0.011111111f)]
public partial class FarmNetworkedTransform : NetworkBehaviour {

    #region References

    /// <summary>
    /// Synced from server to clients, so it must be set on the server for clients to resolve the
    /// building in CheckBuilding.
    /// </summary>
    [SyncVar]
    private uint buildingId;

    public uint BuildingId {
        get {
            return buildingId;
        }
    }

    public void OnSetBuildingId(uint buildingId) {
        this.buildingId = buildingId;
    }

    private FarmNetworkView farmNetworkView;
    private NetworkIdentity identity;

    #endregion

    #region Config

    public float MaxDistance = 50;

    #endregion

    #region MonoBehaviour

    private void Awake() {
        identity = GetComponent<NetworkIdentity>();
        // Survives scene loads; because Update retries CheckBuilding whenever the view is null, it
        // can reattach once a stage has the building.
        DontDestroyOnLoad(gameObject);
    }

    private void Start() {
        CheckBuilding();
    }

    private bool CheckBuilding() {
        // Cleared first so any failed step leaves it null and Update retries next frame; a view
        // without a FarmNetworkView child still returns true but also triggers a retry.
        farmNetworkView = null;

        if(!BaseStageScript.HasInstance) {
            return false;
        }
        BaseBuilding building = StageScript.Instance.FarmData.GetBuilding(buildingId);
        if(building == null) {
            return false;
        }

        if(StageScript.Instance.FarmScript == null ||
            StageScript.Instance.FarmScript.FarmDataView == null) {
            return false;
        }

        BaseBuildingView view = StageScript.Instance.FarmScript.FarmDataView.GetBuildingView(building);
        if(view == null) {
            return false;
        }

        farmNetworkView = view.GetComponentInChildren<FarmNetworkView>();

        return true;
    }

    #endregion

    #region Interpolation

    #region Variables

    /// <summary>
    /// Zero until the first snapshot arrives; ApplyTransform does nothing before then.
    /// </summary>
    private float lastUpdate;

    private const float TeleportDistance = 5f;

    private PlayerSnapshot lastSnapshot;
    private Vector3 simulatedPosition;
    private Vector3 positionLerp;
    private Vector3 simulatedRotation;
    private Vector3 rotationLerp;

    #endregion

    /// <summary>
    /// Interpolates using velocity, and calculates new rotaiton
    /// using rotation speed
    /// </summary>
    private void ApplyTransform() {
        if(farmNetworkView == null) {
            return;
        }

        float delta = Time.deltaTime;

        if(lastUpdate == 0) {
            return;
        }

        //Use passed time to simulate next client position
        simulatedPosition += lastSnapshot.speed * delta;
        // Chases the moving target with a smoothing time of one SendInterval (0.05 s), so
        // corrections blend over about one update; positionLerp carries SmoothDamp's velocity
        // between frames.
        farmNetworkView.RigidBody.position = Vector3.SmoothDamp(
            farmNetworkView.RigidBody.position,
            simulatedPosition,
            ref positionLerp,
            SendInterval);

        farmNetworkView.RigidBody.velocity = lastSnapshot.speed;
        farmNetworkView.RigidBody.angularVelocity = lastSnapshot.rotationSpeed;

        //Euler angles is not a good practice but for such a small calculation now
        // we should go at it
        simulatedRotation += lastSnapshot.rotationSpeed * delta;

        Vector3 angle = farmNetworkView.RigidBody.rotation.eulerAngles;
        // SmoothDampAngle handles wrap-around, so going from 350 to 10 degrees moves 20 degrees,
        // not 340.
        angle.x = Mathf.SmoothDampAngle(angle.x, simulatedRotation.x, ref rotationLerp.x, SendInterval);
        angle.y = Mathf.SmoothDampAngle(angle.y, simulatedRotation.y, ref rotationLerp.y, SendInterval);
        angle.z = Mathf.SmoothDampAngle(angle.z, simulatedRotation.z, ref rotationLerp.z, SendInterval);
        farmNetworkView.RigidBody.rotation = Quaternion.Euler(angle);
    }

    #endregion

    #region Networking

    #region Variables
    private float lastRTT;
    #endregion

    #region Send

    /// <summary>
    /// Time delay from last message to next
    /// </summary>
    private const float SendInterval = 0.05f; //20fps
    private float lastSendTime;

    /// <summary>
    /// Interpolates and sends if client has authority on this object
    /// </summary>
    private void Update() {
        if(farmNetworkView == null && !CheckBuilding()) {
            return;
        }

        if(hasAuthority) {
            // Authority alone is not enough; without localPlayerAuthority this object neither
            // sends nor interpolates.
            if(!localPlayerAuthority) {
                return;
            }

            //We need to send data frequently
            if(Time.time - lastSendTime > SendInterval) {
                SendData();
                lastSendTime = Time.time;
            }
        } else {
            //Interpolate
            ApplyTransform();
        }
    }

    [System.Serializable]
    public struct PlayerSnapshot
    {
        public Vector3 position;
        public Vector3 speed;
        public Quaternion rotation;
        public Vector3 rotationSpeed;
    }

    /// <summary>
    /// Creates a snapshot of current frame
    /// </summary>
    /// <returns>New snapshot for this client</returns>
    private PlayerSnapshot GetSnapshot() {
        PlayerSnapshot snapshot = new PlayerSnapshot();

        if(farmNetworkView == null ||
            farmNetworkView.transform == null ||
            farmNetworkView.RigidBody == null) {
            return snapshot;
        }

        snapshot.position = farmNetworkView.transform.position;
        snapshot.rotation = farmNetworkView.transform.rotation;
        snapshot.speed = farmNetworkView.RigidBody.velocity;
        snapshot.rotationSpeed = farmNetworkView.RigidBody.angularVelocity;

        return snapshot;
    }

    /// <summary>
    /// Sends current snapshot to server
    /// </summary>
    private void SendData() {
        if(ClientScene.readyConnection == null) {
            return;
        }

        CmdSetTransform(GetSnapshot());
    }
    #endregion

    #region Receive

    /// <summary>
    /// Server directly sends received message to all clients(except this one)
    /// </summary>
    /// <param name="snapshot">Position sent from client</param>
    [Command(channel = 1)]
    private void CmdSetTransform(PlayerSnapshot snapshot) {
        // With no owning connection the snapshot is dropped; the owner is excluded from the relay
        // below.
        NetworkConnection conn = identity.clientAuthorityOwner;

        if(conn == null) {
            return;
        }

        // Server-to-sender round trip; each receiver adds its own to estimate the full delay.
        float rtt = MilkNetworkManager.singleton.GetRTT(conn);

        foreach(NetworkConnection nc in NetworkServer.connections) {
            if(nc == null ||
                nc == conn ||
                !nc.isReady ||
                nc.playerControllers.Count == 0) {
                continue;
            }
            // Distance culling runs only while a stage exists; clients whose player lookup fails
            // are skipped, and with no stage every ready client is sent the update.
            if(BaseStageScript.HasInstance) {
                MilkNetworkPlayerBehaviour player = MilkNetworkManager.singleton.GetPlayerFromConnection(nc);
                if(player == null) {
                    continue;
                }

                PlayerScript playerScript = StageScript.Instance.GetPlayerFromSlot(player.slot);
                if(playerScript == null) {
                    continue;
                }

                if(Vector3.Distance(snapshot.position, playerScript.transform.position) > MaxDistance) {
                    continue;
                }
            }
            TargetReceiveTransform(nc, snapshot, rtt);
        }
    }

    /// <summary>
    /// Calculates next step of this transform: position, velocity, rotation, rotation speed..
    /// </summary>
    /// <param name="snapshot">Position sent from client</param>
    /// <param name="clientRTT">Mesured by server to client</param>
    [TargetRpc(channel = 1)]
    private void TargetReceiveTransform(NetworkConnection nc, PlayerSnapshot snapshot, float clientRTT) {
        if(hasAuthority) {
            return;
        }
        lastSnapshot = snapshot;

        float serverRTT = MilkNetworkManager.singleton.GetRTT(MilkNetworkManager.singleton.client.connection);
        float totalRTT = serverRTT + clientRTT;
        lastRTT = totalRTT;

        // Half the combined round trip estimates the snapshot's age: if the RTTs sum to 0.14, s =
        // 0.07, and speed (2,0,0) puts the target 0.14 along x past the sent position.
        float s = totalRTT * 0.5f;

        //Calcutlate a new position to simulate
        //and measures time
        simulatedPosition = snapshot.position + (lastSnapshot.speed * (s));
        simulatedRotation = snapshot.rotation.eulerAngles + (snapshot.rotationSpeed * (s));

        // First snapshot places this transform directly at the sent pose instead of smoothing
        // toward it.
        if(lastUpdate == 0) {
            transform.position = snapshot.position;
            transform.rotation = snapshot.rotation;
        }
        // Stamped as the estimated send time; once nonzero it enables ApplyTransform, which runs
        // now so the body reacts without waiting for Update.
        lastUpdate = Time.time - s;
        ApplyTransform();
    }
    #endregion

    public float LastRTT {
        get {
            return lastRTT;
        }
    }
    #endregion
}
