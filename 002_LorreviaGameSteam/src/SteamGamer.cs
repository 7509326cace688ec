/*
 * Holds a Steam user's name, 64-bit ID and lazily created avatar textures. GetTexture fills a
 * per-size cache on first request. The texture comes either straight from Steam or as a black
 * placeholder, which a later avatar-loaded event or a derived class's profile refresh writes into
 * in place. FillArray supplies the placeholder pixels.
 */
#region Using Directives

using System;
using Steamworks;
using UnityEngine;
using Lorrevia.Utils;

#endregion

namespace Lorrevia.Game.Steam {
    public class SteamGamer : IGamer {

        protected string gamertag;
        protected CSteamID steamId;

        public CSteamID SteamID {
            get {
                return steamId;
            }
        }

        private string uniqueId;

        /// <summary>
        /// One slot per GamerTextureSize, indexed by the enum value cast to int; a null slot means
        /// not yet created.
        /// </summary>
        protected Texture2D[] textures = new Texture2D[2];

        /// <summary>
        /// True while profile data is still being fetched, so GetTexture returns a placeholder
        /// instead of nothing when Steam has no avatar yet.
        /// </summary>
        protected bool pendingProfileRefresh = false;

        public SteamGamer(string gamertag, CSteamID steamId, bool pendingProfileRefresh = false) {
            this.gamertag = gamertag;
            this.steamId = steamId;
            uniqueId = steamId.m_SteamID.ULongToString();
            this.pendingProfileRefresh = pendingProfileRefresh;
        }

        #region IGamer Members

        public string Gamertag {
            get {
                return gamertag;
            }
        }

        public string UniqueId {
            get {
                return uniqueId;
            }
        }

        /// <summary>
        /// Fills by doubling: it writes element 0, copies the filled prefix onto the next block of
        /// equal size, then copies the remainder. For length 10 the prefix grows 1, 2, 4, 8, the
        /// loop stops because 16 exceeds half (5), and the last copy moves 2 elements. The array
        /// must not be empty, since index 0 is written first.
        /// </summary>
        public static void FillArray<T>(T[] destinationArray, T value) {
            destinationArray[0] = value;
            var arrayToFillHalfLength = destinationArray.Length / 2;
            int copyLength;

            for (copyLength = 1; copyLength <= arrayToFillHalfLength; copyLength <<= 1) {
                System.Array.Copy(destinationArray, 0, destinationArray, copyLength, copyLength);
            }

            System.Array.Copy(destinationArray, 0, destinationArray, copyLength, destinationArray.Length - copyLength);

        }

        /// <summary>
        /// Medium maps to a 64-pixel avatar and any other size to the large 184-pixel one. A slot
        /// stays null when Steam has no avatar and no refresh is pending, so a later call tries
        /// again.
        /// </summary>
        public virtual Texture GetTexture(GamerTextureSize size) {
            if (textures[(int)size] == null) {
                int iAvatar;
                int wAndH = 64;
                switch (size) {
                    case GamerTextureSize.Medium:
                        wAndH = 64;
                        iAvatar = SteamFriends.GetMediumFriendAvatar(steamId);
                        break;
                    default:
                        wAndH = 184;
                        iAvatar = SteamFriends.GetLargeFriendAvatar(steamId);
                        break;
                }
                if (iAvatar > 0) {
                    textures[(int)size] = SteamPlatformInterface.GetSteamImageAsTexture2D(iAvatar);
                } else if (iAvatar == -1) {
                    // A -1 handle means Steam is still downloading. An opaque black texture is
                    // cached now, and the handler loads the pixels into that same object when the
                    // event for this ID arrives.
                    Texture2D texture = new Texture2D(wAndH, wAndH, TextureFormat.RGBA32, false);
                    textures[(int)size] = texture;
                    texture.filterMode = FilterMode.Bilinear;
                    var pixels = new UnityEngine.Color[wAndH * wAndH];
                    FillArray(pixels, new UnityEngine.Color(0, 0, 0, 1));
                    texture.SetPixels(0, 0, wAndH, wAndH, pixels);
                    Action<AvatarImageLoaded_t> avatarLoaded = null;
                    avatarLoaded = delegate(AvatarImageLoaded_t avatar) {
                        if (avatar.m_steamID != steamId) {
                            return;
                        }
                        SteamPlatformInterface.GetSteamImageAsTexture2D(avatar, texture);
                        SteamPlatformInterface.Instance.OnAvatarLoaded -= avatarLoaded;
                    };
                    SteamPlatformInterface.Instance.OnAvatarLoaded += avatarLoaded;
                } else if (pendingProfileRefresh) {
                    Debug.Log("Waiting for profile refresh for SteamId " + steamId.ToString());
                    // The placeholder is cached so that RefreshProfile, which only reloads
                    // existing slots, has a texture to fill.
                    Texture2D texture = new Texture2D(wAndH, wAndH, TextureFormat.RGBA32, false);
                    textures[(int)size] = texture;
                    texture.filterMode = FilterMode.Bilinear;
                    var pixels = new UnityEngine.Color[wAndH * wAndH];
                    FillArray(pixels, new UnityEngine.Color(0, 0, 0, 1));
                    texture.SetPixels(0, 0, wAndH, wAndH, pixels);
                } else {
                    Debug.LogWarning("Could not get avatar for SteamId " + steamId.ToString());
                }
            }
            return textures[(int)size];
        }

        private void Instance_OnAvatarLoaded(AvatarImageLoaded_t obj) {
        }
        #endregion
    }
}
