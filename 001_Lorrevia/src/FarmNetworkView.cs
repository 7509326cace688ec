/*
 * Links a building-attached object, and its Rigidbody if one exists, to a networked counterpart.
 * On Start it acts only when online, as host, with a building on the parent BaseBuildingView: it
 * asks the current round's network logic to spawn a network view and keeps the returned object. On
 * destroy the host asks the same logic to destroy that object, checking the round, its game data
 * and its logic for null first.
 */
using FarmWithFriends.Characters;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using UnityEngine;

public class FarmNetworkView : MonoBehaviour {

    private Rigidbody rigidBody;
    private GameObject networkViewGO;

    public Rigidbody RigidBody {
        get {
            return rigidBody;
        }
    }

    private void Awake() {
        rigidBody = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Reads the id through the parent BaseBuildingView on every call. Without such a parent or
    /// building, the access throws a null reference exception.
    /// </summary>
    public uint BuildingId {
        get {
            return GetComponentInParent<BaseBuildingView>().BaseBuilding.Id;
        }
    }

    private void Start() {
        if (BaseStageScript.HasInstance) {
            if (StageScript.Instance.IsOnline && StageScript.Instance.IsHost && GetComponentInParent<BaseBuildingView>().BaseBuilding != null) {
                networkViewGO = GameManager.GetCurrentRound<FarmWithFriendsGameRound>().GameData.NetworkLogic.SpawnNetworkView(this);
            }
        }
    }

    private void OnDestroy() {
        if (networkViewGO != null) {
            if (BaseStageScript.HasInstance) {
                if (StageScript.Instance.IsOnline && StageScript.Instance.IsHost) {
                    var fwfgr = GameManager.GetCurrentRound<FarmWithFriendsGameRound>();
                    if (fwfgr != null && fwfgr.GameData != null && fwfgr.GameData.NetworkLogic != null) {
                        fwfgr.GameData.NetworkLogic.DestroyNetworkView(networkViewGO);
                    }
                }
            }
        }
    }

    public void SetPosition(Vector3 position) {
        transform.position = position;
    }
}
