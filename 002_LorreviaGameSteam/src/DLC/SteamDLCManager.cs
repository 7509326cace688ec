/*
 * Steam-backed DLC manager. Init installs it as the shared DLCManager.instance, CreateDLC makes
 * the base build SteamDLC entries, and OpenPurchaseDLC opens the Steam overlay store page for a
 * DLC's app id.
 */
using Lorrevia.Game.DLC;
using Steamworks;

namespace Lorrevia.Game.Steam.DLC
{
    class SteamDLCManager : Lorrevia.Game.DLC.DLCManager
    {
        public static void Init()
        {
            SteamDLCManager sdm = new SteamDLCManager();
            Lorrevia.Game.DLC.DLCManager.instance = sdm;
        }

        protected override Lorrevia.Game.DLC.DLC CreateDLC()
        {
            return new SteamDLC();
        }

        /// <summary>
        /// Opens the purchase dialog for the specified DLC.
        /// </summary>
        public override void OpenPurchaseDLC(PlayerIndex playerIndex, string dlcId)
        {
            // Returns quietly when the id is unknown or the entry isn't a SteamDLC, because the
            // store page needs its AppId.
            SteamDLC dlc = GetDLC(dlcId) as SteamDLC;
            if (dlc == null) return; //can't find this DLC.

            UnityEngine.Debug.Log("Opening DLC Purchase screen for " + dlc.AppId);
            SteamFriends.ActivateGameOverlayToStore(new AppId_t(dlc.AppId), EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }
    }
}
