/*
 * Represents a Steam friend whose name and avatars can be reloaded once Steam delivers profile
 * data. The platform interface queues instances created with needsRefresh set, and calls
 * RefreshProfile from its persona-state callback. RefreshProfile rereads the name and refills
 * avatar textures that GetTexture already handed out, so callers holding those textures see the
 * new image.
 */
#region Using Directives

using System;
using Steamworks;
using UnityEngine;

#endregion

namespace Lorrevia.Game.Steam {
    public class SteamFriendGamer : SteamGamer, IFriendGamer {
        public SteamFriendGamer(CSteamID steamID, string gamertag = null, bool needsRefresh = false) 
            : base(gamertag ?? SteamFriends.GetFriendPersonaName(steamID), steamID, needsRefresh) {
        }

        #region IFriendGamer Members

        internal void RefreshProfile() {
            gamertag = SteamFriends.GetFriendPersonaName(steamId);
            pendingProfileRefresh = false;
            // Only slots that GetTexture has already created are reloaded; empty slots are left
            // for GetTexture to build on demand.
            for (int i = 0; i < textures.Length; i++) {
                Texture2D t = textures[i];
                if (t != null) {
                    int iAvatar;
                    switch ((GamerTextureSize)i) {
                        default:
                        case GamerTextureSize.Medium:
                            iAvatar = SteamFriends.GetMediumFriendAvatar(steamId);
                            break;
                    }
                    if (iAvatar > 0) {
                        // Passing the cached texture makes the helper resize and refill it in
                        // place. On failure the helper returns null and only the local variable
                        // changes.
                        t = SteamPlatformInterface.GetSteamImageAsTexture2D(iAvatar, t);
                    } else if (iAvatar == -1) {
                        // A -1 handle means the image is still downloading. The handler starts as
                        // null so it can unsubscribe itself after the first event for this ID, and
                        // each loop pass captures its own t.
                        Action<AvatarImageLoaded_t> avatarLoaded = null;
                        avatarLoaded = delegate(AvatarImageLoaded_t avatar) {
                            if (avatar.m_steamID != steamId) {
                                return;
                            }
                            SteamPlatformInterface.GetSteamImageAsTexture2D(avatar, t);
                            SteamPlatformInterface.Instance.OnAvatarLoaded -= avatarLoaded;
                        };
                        SteamPlatformInterface.Instance.OnAvatarLoaded += avatarLoaded;
                    } else {
                        Debug.LogWarning("Could not get avatar for SteamId " + steamId.ToString());
                    }
                }
            }
        }

        #endregion
    }
}
