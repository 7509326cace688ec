/*
 * Wraps player data received over the network into a PlayerSelection of type Network. The gamer is
 * looked up by slot on the MilkNetworkManager singleton.
 */
using Logic.Farm;
using Logic.Mode;
using Lorrevia.Game;
using UnityEngine;

public class NetworkPlayerSelection : PlayerSelection
{
    public NetworkPlayerSelection(byte slot, bool isFarmOwner, PlayerAvatar avatar, Experience experience, Effort effort, PlayerPermissions permissions, PlayerSpawnInfo spawnInfo) :
        base(PlayerType.Network, isFarmOwner, GetGamer(slot), slot, avatar, experience, effort, permissions, spawnInfo)
    {
    }

    /// <summary>
    /// Logs an error and returns null when the manager or the slot's player is missing. The
    /// selection is still created, but with a null Gamer and an empty Gamertag.
    /// </summary>
    private static IGamer GetGamer(byte slot)
    {
        if (MilkNetworkManager.singleton == null)
        {
            Debug.LogError("Trying to create NetworkPlayerSelection, but MilkNetworkManager.singleton is null!");
            return null;
        }

        MilkNetworkPlayerBehaviour player = MilkNetworkManager.singleton.GetPlayerFromSlot(slot);
        if (player == null)
        {
            Debug.LogError("Trying to create NetworkPlayerSelection, but no player with slot " + slot + " is available!");
            return null;
        }

        return player.Gamer;
    }
}
