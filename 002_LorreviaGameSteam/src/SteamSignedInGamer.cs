/*
 * Represents the local Steam user signed into a player slot, with the name and ID read from Steam
 * when constructed. Friend checks and friend lists query Steam's immediate-friends list on every
 * call rather than caching it.
 */
#region Using Directives

using System.Collections.Generic;
using Steamworks;
using Lorrevia.Input;
using Lorrevia.Utils;
using PlayerIndex = Lorrevia.PlayerIndex;
using System.Collections;

#endregion

namespace Lorrevia.Game.Steam {
    public class SteamSignedInGamer : SteamGamer, ISignedInGamer {

        private PlayerIndex playerIndex;
        /// <summary>
        /// Null until SetMainGamepad is called, and null again after ClearMainGamepad.
        /// </summary>
        private GamepadIndex? mainGamepad;

        public SteamSignedInGamer(PlayerIndex playerIndex) : base(SteamFriends.GetPersonaName(), SteamUser.GetSteamID()) {
            this.playerIndex = playerIndex;
        }

        public GamepadIndex? MainGamepad {
            get {
                return mainGamepad;
            }
        }

        public void ClearMainGamepad() {
            mainGamepad = null;
        }

        public void SetMainGamepad(GamepadIndex gamepadIndex) {
            mainGamepad = gamepadIndex;
        }

        #region ISignedInGamer Members

        public PlayerIndex PlayerIndex {
            get {
                return playerIndex;
            }
        }

        public bool IsGamepadPaired(GamepadIndex gamepadIndex) {
            return true;
        }

        public bool IsGuest {
            get {
                return false;
            }
        }

        /// <summary>
        /// Reflects Steam's live logon state; ShowOnlineRestrictionMessage denies online play when
        /// it is false.
        /// </summary>
        public bool AllowOnlineSessions {
            get {
                return SteamUser.BLoggedOn();
            }
        }

        /// <summary>
        /// A gamer with this user's own Steam ID counts as a friend. Otherwise the
        /// immediate-friends list is scanned linearly, and a non-Steam gamer is never a friend.
        /// </summary>
        public bool IsFriend(IGamer gamer) {
            var gamer2 = gamer as SteamGamer;
            if (gamer2 == null) {
                return false;
            }
            if (gamer2.SteamID == SteamID) {
                return true;
            }
            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            for (int i = 0; i < friendCount; ++i) {
                CSteamID accountID = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                if (gamer2.SteamID == accountID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lazy iterator: the friend count is read when enumeration starts. Each pass creates new
        /// SteamFriendGamer objects named from Steam's persona data, without queueing a profile
        /// refresh.
        /// </summary>
        public IEnumerable<IFriendGamer> GetFriends() {
            if (IsSignedInToService) {
                int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
                for (int i = 0; i < friendCount; ++i) {
                    yield return  new SteamFriendGamer(SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate));
                }
            }
        }

        public bool IsSignedInToService {
            get {
                return true;
            }
        }

        #endregion
    }
}
