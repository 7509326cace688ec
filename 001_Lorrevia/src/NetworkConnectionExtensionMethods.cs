/*
 * Looks up the connection's player controller with a given id, returning true and the first match,
 * or false and a default controller when none matches.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class NetworkConnectionExtensionMethods
{
    public static bool GetPlayerController(this NetworkConnection value, short playerControllerId, out PlayerController playerController)
    {
        foreach (var component in value.playerControllers)
        {
            if (component.playerControllerId == playerControllerId) {
                playerController = component;
                return true;
            }
        }
        playerController = default(PlayerController);
        return false;
    }
}
