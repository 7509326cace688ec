using UnityEngine.Networking;

public class MilkNetworkBehaviour : NetworkBehaviour {

    #region References

    /// <summary>
    /// Player slot of owner, check with network manager to retrieve
    /// the player's serverid
    /// </summary>
    [SyncVar]
    private byte ownerSlot;

    public byte OwnerSlot {
        get {
            return ownerSlot;
        }
    }

    /// <summary>
    /// Synced to clients, so setting it only takes effect across the network when done on the
    /// server.
    /// </summary>
    public void OnSetOwner(byte slot) {
        ownerSlot = slot;
    }

    #endregion
}
