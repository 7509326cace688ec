/*
 * Implements the platform interface on top of the Steamworks API as a singleton. Init creates the
 * instance, which loads rich-presence templates from the SteamConfig resource, then starts Steam.
 * Startup registers callbacks, checks the app ID, signs in the local user and requests stats.
 * Update must run regularly: it pumps Steam's callbacks under a shared lock, driving the overlay,
 * avatar, persona and text-input handlers and the OnAvatarLoaded event the gamer classes use.
 * Static helpers turn Steam RGBA images into Unity textures and deliver async call results at once
 * when they are already complete.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Steamworks;

using UnityEngine;
using Lorrevia.Game.Steam.Network;
using Lorrevia.Game.Steam.Scores;
using Lorrevia.Game.Tasks;
using Lorrevia.Input;
using Lorrevia.Utils;
using System.Collections;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Lorrevia.Game.Steam.Storage;
using Lorrevia.Game.Steam.Stats;
using Lorrevia.Game.Steam.Awards;
using Lorrevia.Game.Steam.DLC;

#endregion

namespace Lorrevia.Game.Steam {
    public class SteamPlatformInterface : PlatformInterface {
        public enum InitResult {
            Correct,
            ErrorInitializing,
            CloseProcess
        }
        /// <summary>
        /// Only logged next to the wrapper's own pack size, so a mismatch shows up in the log.
        /// </summary>
        const int PackSize = 8;
        /// <summary>
        /// Dialog names passed to ActivateGameOverlayToUser, for a profile page and an achievements
        /// page.
        /// </summary>
        private const string EGameOverlayToUserSteamId = "steamid";
        private const string EGameOverlayToUserAchievements = "achievements";

        /// <summary>
        /// Null when no platform is set or the current one is not this Steam implementation.
        /// </summary>
        public static new SteamPlatformInterface Instance {
            get {
                return PlatformInterface.instance as SteamPlatformInterface;
            }
        }

        /// <summary>
        /// Shared by Update and SetCallResult, so Steam's callback pump never runs while a call
        /// result is being checked and registered.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Only the first call creates the instance. It is stored before _Init runs and stays
        /// stored if _Init fails, so any later call returns ErrorInitializing without retrying.
        /// </summary>
        public static InitResult Init(MonoBehaviour monoBehaviour, uint appId) {
            if (PlatformInterface.instance == null) {
                PlatformInterface.instance = new SteamPlatformInterface(monoBehaviour);
                InitResult result = Instance._Init(appId);
                return result;
            }
            return InitResult.ErrorInitializing;
        }

        public override void InitStatManager() {
            //Initializing statistics 
            SteamStatManager.Init();
        }

        public override void InitAwardManager() {
            //Initializing Awards 
            SteamAwardManager.Init();
        }

        public override void InitDLCManager() {
            //Initializing DLCs
            SteamDLCManager.Init();
        }

        public override void ShowSignIn(int PaneCount, bool onlineOnly) {
            //Steam Guide's Sign In does nothing (yet)
        }

        /// <summary>
        /// There is no sign-in UI: the callback receives whatever gamer holds player one, which may
        /// be null, and onlineOnly is ignored.
        /// </summary>
        public override void ShowSignIn(GamepadIndex gamepadIndex, bool onlineOnly, Action<ISignedInGamer, GamepadIndex> callback) {
            if (callback != null) {
                callback(GetGamer(PlayerIndex.One), gamepadIndex);
            }
        }

        /// <summary>
        /// Friend gamers whose profile data Steam is still fetching; ceSDK_PersonaStateChanged
        /// refreshes them and removes them from this list.
        /// </summary>
        private List<SteamFriendGamer> pendingProfileRequests = new List<SteamFriendGamer>();
        /// <summary>
        /// Maps each child element name under the Presence root of SteamConfig to its value
        /// attribute, later used as a string.Format template.
        /// </summary>
        private Dictionary<string, string> presenceKeys = new Dictionary<string, string>();

        private SteamPlatformInterface(MonoBehaviour monoBehaviour) : base(monoBehaviour) {

            //Read config file once
            LoadConfig();
        }

        /// <summary>
        /// The resource's root element must be named Presence. A missing resource or bad XML is
        /// caught and logged, leaving no templates. A repeated element name makes Add throw, which
        /// stops loading but keeps the keys already added.
        /// </summary>
        private void LoadConfig() {
            try {
                TextAsset textAsset = (TextAsset)Resources.Load("SteamConfig");
                XDocument doc = XDocument.Parse(textAsset.text);
                XElement presenceRoot = doc.Element("Presence");
                if (presenceRoot != null) {
                    foreach (XElement element in presenceRoot.Elements()) {
                        presenceKeys.Add(element.Name.LocalName, element.GetAttribute("value"));
                    }
                }
            } catch (Exception e) {
                Debug.LogError("[Steam]Couldn't load config file");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Severity 1 is logged as an error with a warning prefix; every other severity goes to the
        /// normal log.
        /// </summary>
        private void SteamAPIDebugTextHook(int nSeverity, System.Text.StringBuilder pchDebugText) {
            if (nSeverity == 1) {
                Debug.LogError("Steam Warning:" + pchDebugText);
            } else {
                Debug.Log(pchDebugText);
            }
        }

        /// <summary>
        /// Returns ErrorInitializing if Steam cannot start or the running app ID differs from
        /// appId. Returns CloseProcess when Steam will relaunch the game itself, so the caller
        /// should exit. The Callback objects are stored in fields so they stay referenced while
        /// registered.
        /// </summary>
        private InitResult _Init(uint appId) {
            Debug.Log("Initializing Steam API");
            bool steamActive = SteamAPI.Init();
            if (steamActive == false) {
                Debug.Log("Error on SteamAPI.Init()");
                return InitResult.ErrorInitializing;
            } else {
                Debug.Log("Steam API Initialized");
                SteamClient.SetWarningMessageHook(SteamAPIDebugTextHook);

                shutdownRequestedCallback = Callback<SteamShutdown_t>.Create(ceSDK_ShutdownRequested);
                avatarImageLoadedCallback = Callback<AvatarImageLoaded_t>.Create(ceSDK_AvatarImageLoaded);
                personaStateChangedCallback = Callback<PersonaStateChange_t>.Create(ceSDK_PersonaStateChanged);
                Debug.Log("Compiled Packsize: " + PackSize + " Steamworks Packsize: " + CWrapperHelper.PackSize);

                AppId_t actualAppId = SteamUtils.GetAppID();
                if (new AppId_t(appId) != actualAppId) {
                    Debug.Log("Wrong AppID! " + actualAppId);
                    return InitResult.ErrorInitializing;
                }
                if (SteamAPI.RestartAppIfNecessary(new AppId_t(appId))) {
                    return InitResult.CloseProcess;
                }
                // Sign-in runs only after both checks pass, and before the leaderboard manager,
                // which is given this instance.
                SignIn();
                leaderboardManager = new SteamLeaderboardManager(this);

                overlayActivatedCallback = Callback<GameOverlayActivated_t>.Create(GameOverlayActivated);
                gamepadTextInputDismissedCallback = Callback<GamepadTextInputDismissed_t>.Create(GamepadTextInputEntered);

                userStatsReceivedCallback = CallResult<UserStatsReceived_t>.Create(UserStatsReceived);
                //inicializa cloud
                SteamStorageManager.Init(this);


                //Evento que llama cuando se trajo estadisticas externas y logros externos.
                SteamAPICall_t steamAPICall = SteamUserStats.RequestUserStats(SteamUser.GetSteamID());
                // Either invokes UserStatsReceived now, if Steam already has the result, or
                // registers it to fire from a later Update.
                SetCallResult(steamAPICall, userStatsReceivedCallback, UserStatsReceived_t.k_iCallback, UserStatsReceived);



                return InitResult.Correct;
            }
        }

        #region Steam Statistics
        public event Action<UserStatsReceived_t> OnUserStatsReceived;
        CallResult<UserStatsReceived_t> userStatsReceivedCallback;

        /// <summary>
        /// Forwards the stats to subscribers; the ioFailure flag is dropped, so they only see the
        /// struct.
        /// </summary>
        private void UserStatsReceived(UserStatsReceived_t args, bool ioFailure) {
            if (OnUserStatsReceived != null) {
                OnUserStatsReceived(args);
            }
        }
        #endregion

        #region Steam Callbacks
        Callback<SteamShutdown_t> shutdownRequestedCallback;

        private void ceSDK_ShutdownRequested(SteamShutdown_t sender) {
            Debug.Log("Shutdown requested! Quitting application");
            UnityEngine.Application.Quit();
        }

        public event Action<AvatarImageLoaded_t> OnAvatarLoaded;
        Callback<AvatarImageLoaded_t> avatarImageLoadedCallback;

        /// <summary>
        /// Re-raised as OnAvatarLoaded for every avatar download; subscribers filter by Steam ID
        /// themselves.
        /// </summary>
        private void ceSDK_AvatarImageLoaded(AvatarImageLoaded_t args) {
            if (OnAvatarLoaded != null) {
                OnAvatarLoaded(args);
            }
        }

        Callback<PersonaStateChange_t> personaStateChangedCallback;

        private void ceSDK_PersonaStateChanged(PersonaStateChange_t args) {
            // RemoveAt(i--) keeps the index on the element that slides into the freed slot. With
            // [A, B, C] and B matching at index 1, i becomes 0 and then 1, which now holds C.
            // Every queued entry with the ID is refreshed, duplicates included.
            for (int i = 0; i < pendingProfileRequests.Count; i++) {
                if (pendingProfileRequests[i].SteamID.m_SteamID == args.m_ulSteamID) {
                    Debug.Log("Got profile data for " + pendingProfileRequests[i].Gamertag);
                    pendingProfileRequests[i].RefreshProfile();
                    pendingProfileRequests.RemoveAt(i--);
                }
            }
        }

        Callback<GameOverlayActivated_t> overlayActivatedCallback;
        private void GameOverlayActivated(GameOverlayActivated_t state) {
            // Input is enabled only while the app has focus and the overlay is closed.
            isGuideVisible = state.m_bActive != 0;
            InputManager.Instance.Enabled = Application.isFocused && !isGuideVisible;
        }
        #endregion

        #region Common Methods

        private void SignIn() {
            // Any current player-one gamer is signed out first, raising its SignedOut event,
            // before the new profile is added and SignedIn is raised.
            SteamSignedInGamer profile = new SteamSignedInGamer(PlayerIndex.One);
            this.SignOut(PlayerIndex.One);
            AddGamer(profile);
            InvokeSignedIn(profile.PlayerIndex, profile);
        }

        public void SignOut(PlayerIndex who) {
            // Only a SteamSignedInGamer in that slot is removed; anything else, or an empty slot,
            // leaves state and events unchanged.
            SteamSignedInGamer gamer = GetGamer(who) as SteamSignedInGamer;
            if (gamer != null) {
                RemoveGamer(gamer);
                InvokeSignedOut(who, gamer);
            }
        }

        /// <summary>
        /// Parses the text written by WriteGamer: digits before the first colon are the Steam ID
        /// and the rest, colons included, is the gamertag. For "42:Ann:B" the ID is 42 and the tag
        /// is "Ann:B". With no colon, the name comes from Steam.
        /// </summary>
        public override IGamer ReadGamer(PlayerIndex playerIndex, string data) {
            int separatorIndex = data.IndexOf(':');
            ulong steamId;
            string gamertag;
            if (separatorIndex != -1) {
                steamId = data.Substring(0, separatorIndex).ParseULong();
                gamertag = data.Substring(separatorIndex + 1);
            } else {
                steamId = data.ParseULong();
                gamertag = null;
            }
            var profileId = new CSteamID(steamId);
            // Passing false asks for avatar data as well as the name. A true result means Steam
            // must fetch it, so the gamer is flagged and queued until the persona-state callback
            // refreshes it.
            var browsing = SteamFriends.RequestUserInformation(profileId, false);
            var foundGamer = new SteamFriendGamer(profileId, gamertag, browsing);
            if (browsing) {
                pendingProfileRequests.Add(foundGamer);
            }
            
            return foundGamer;
        }

        /// <summary>
        /// Writes the ID's decimal text, a colon and the gamertag, e.g. "42:Ann"; anything that is
        /// not a SteamGamer yields an empty string.
        /// </summary>
        public override string WriteGamer(IGamer gamer) {
            var steamGamer = gamer as SteamGamer;
            if (steamGamer != null) {
                return steamGamer.SteamID.m_SteamID.ULongToString() + ':' + steamGamer.Gamertag;
            }
            return string.Empty;
        }

        public override void ShowGamerCard(PlayerIndex who, IGamer gamer) {
            SteamFriends.ActivateGameOverlayToUser(EGameOverlayToUserSteamId, (gamer as SteamGamer).SteamID);
        }

        public override void ShowAchievements(PlayerIndex who) {
            // Does nothing when no gamer is signed in at that index.
            ISignedInGamer gamer = GetGamer(who);
            if (gamer != null) {
                SteamFriends.ActivateGameOverlayToUser(EGameOverlayToUserAchievements, (gamer as SteamGamer).SteamID);
            }
        }

        public override bool CanSendMessages(PlayerIndex who) {
            return true;
        }

        public override bool SendToFriends(PlayerIndex who, string message) {
            return true;
        }

        internal void ShowGameInvite(SteamSession session) {
            SteamFriends.ActivateGameOverlayInviteDialog(session.Lobby);
        }

        internal void ShowPartyInvite(SteamParty party) {
            SteamFriends.ActivateGameOverlayInviteDialog(party.Lobby);
        }

        private bool isGuideVisible = false;
        public override bool IsGuideVisible {
            get {
                return isGuideVisible;
            }
        }

        public override bool HasMessaging {
            get {
                return false;
            }
        }

        public override bool SupportsFriends {
            get {
                return true;
            }
        }

        public override DateTime CurrentTime {
            get {
                // Steam's server clock, given in seconds since the Unix epoch.
                return SteamPlatformInterface.FromUnixTime(SteamUtils.GetServerRealTime());
            }
        }

        /// <summary>
        /// Adds the seconds to a UTC epoch, so 86400 gives exactly one day after it.
        /// ToUniversalTime leaves the already-UTC value unchanged.
        /// </summary>
        public static DateTime FromUnixTime(long unixTime) {
            return epoch.AddSeconds(unixTime).ToUniversalTime();
        }

        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public string AvailableLanguages {
            get {
                return SteamApps.GetAvailableGameLanguages();
            }
        }

        public string CurrentLanguage {
            get {
                return SteamApps.GetCurrentGameLanguage();
            }
        }

        /// <summary>
        /// Steam callbacks registered by this class are dispatched from this call, including
        /// overlay state and avatar events, so it has to run every frame. Exceptions thrown by
        /// handlers are logged instead of reaching the caller.
        /// </summary>
        public override void Update() {
            try {
                lock (lockObject) {
                    SteamAPI.RunCallbacks();
                }
            } catch (Exception e) {
                Debug.LogError(e);
            }
        }

        public override void Dispose() {
            // Steam is shut down before the base class releases its own state.
            SteamAPI.Shutdown();
            base.Dispose();
        }

        /// <summary>
        /// Unknown keys are ignored. The template is filled with the values and set as the "status"
        /// rich-presence value, so "Level {0}" with "3" gives "Level 3". A template needing more
        /// values than given makes string.Format throw.
        /// </summary>
        public override void SetPresence(PlayerIndex player, string presenceKey, params string[] values) {
            string template;
            if (presenceKeys.TryGetValue(presenceKey, out template)) {
                string value = string.Format(template, values);
                Debug.Log("Setting presence: " + value);
                SteamFriends.SetRichPresence("status", value);
            }
        }

        public override void SetPresence(PlayerIndex player, string presenceKey, params int[] values) {
            string template;
            if (presenceKeys.TryGetValue(presenceKey, out template)) {
                // The ints are boxed for string.Format, so "{0}/{1}" with 2 and 5 gives "2/5". A
                // null array becomes one null argument, which formats as an empty string.
                string value = string.Format(template, values != null ? values.Cast<object>().ToArray() : new object[1]);
                Debug.Log("Setting presence: " + value);
                SteamFriends.SetRichPresence("status", value);
            }
        }

        /// <summary>
        /// The single pending text-input request, cleared after GamepadTextInputEntered reports it.
        /// </summary>
        private TextInputResult textInputHandler;
        Callback<GamepadTextInputDismissed_t> gamepadTextInputDismissedCallback;

        public override InputResult ShowTextInput(PlayerIndex who, string title, string message, string defaultText, TextInputResult handler, uint maxTextLength = 25) {
            // An earlier request still waiting while the overlay is open makes this one Busy. If
            // the overlay has closed, the stale request is reported as cancelled with empty text
            // and dropped.
            if (textInputHandler != null) {
                if (isGuideVisible) {
                    return InputResult.Busy;
                }
                textInputHandler(false, PlayerIndex.One, string.Empty);
                textInputHandler = null;
            }
            // The gamepad keyboard is only used in Big Picture mode. Elsewhere, or when Steam
            // refuses to show it, no handler is stored.
            if (SteamUtils.IsSteamInBigPictureMode() == false) {
                return InputResult.NotImplemented;
            }
            if (SteamUtils.ShowGamepadTextInput(EGamepadTextInputMode.k_EGamepadTextInputModeNormal, EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine, message, maxTextLength, defaultText) == false) {
                return InputResult.NotImplemented;
            }
            textInputHandler = handler;
            return InputResult.Ok;
        }

        private void GamepadTextInputEntered(GamepadTextInputDismissed_t value) {
            string text = string.Empty;
            if (value.m_bSubmitted) {
                // m_unSubmittedText is the text length; one more byte is allowed for the
                // terminator.
                SteamUtils.GetEnteredGamepadTextInput(out text, value.m_unSubmittedText + 1);
            }
            if (textInputHandler != null) {
                textInputHandler(
                    value.m_bSubmitted,
                    PlayerIndex.One, 
                    text
                );
            }
            // Cleared whether the text was submitted or cancelled, so each dismissal is reported
            // only once.
            textInputHandler = null;
        }

        /// <summary>
        /// Denies only when the signed-in Steam user is not logged on; with no such gamer the
        /// answer is Allow.
        /// </summary>
        public override OnlineRestrictionNotifyResult ShowOnlineRestrictionMessage(PlayerIndex who) {
            SteamSignedInGamer gamer = GetGamer(who) as SteamSignedInGamer;
            if (gamer != null) {
                if (gamer.AllowOnlineSessions == false) {
                    return OnlineRestrictionNotifyResult.Deny;
                }
            }
            return OnlineRestrictionNotifyResult.Allow;
        }


        #region WEB RELATED
        /// <summary>
        /// Returns true once the coroutine has started; any exception while starting it is
        /// swallowed and gives false.
        /// </summary>
        public override bool OpenURL(string url) {
            try {
                TaskManager.Instance.StartCoroutine(_OpenURL(url));
                return true;
            } catch {
            }
            return false;
        }

        private IEnumerator _OpenURL(string url) {
            Debug.Log("Opening URL " + url);
            SteamFriends.ActivateGameOverlayToWebPage(url);
            // Waits up to two seconds of real time, unaffected by timeScale, for the overlay
            // callback to report it open. If it never opens, the URL is handed to the operating
            // system instead.
            float startTime = Time.realtimeSinceStartup;
            while (isGuideVisible == false && Time.realtimeSinceStartup - startTime < 2) {
                yield return null;
            }
            if (isGuideVisible == false) {
                System.Diagnostics.Process.Start(url);
            }
        }
        #endregion
        #endregion
        #region Statics
        /// <summary>
        /// Returns a texture holding the Steam image, or null with a warning if the size or pixels
        /// cannot be read; a passed-in texture is then left untouched. A given texture is resized
        /// and reused, which lets cached avatars update in place.
        /// </summary>
        public static Texture2D GetSteamImageAsTexture2D(int iImage, Texture2D texture = null) {
            Texture2D ret = null;
            uint ImageWidth;
            uint ImageHeight;
            bool success = SteamUtils.GetImageSize(iImage, out ImageWidth, out ImageHeight);

            if (success) {
                byte[] Image = new byte[ImageWidth * ImageHeight * 4];
                byte[] temp = new byte[ImageWidth * 4];

                success = SteamUtils.GetImageRGBA(iImage, Image, (int)(ImageWidth * ImageHeight * 4));

                if (success) {
                    //OpenGL textures are upsidedown in DX... flip them around.
                    for (var y = 0; y < ImageHeight / 2; y++) {
                        // Rows are swapped top to bottom through a one-row buffer. For a 64x64
                        // image each row is 256 bytes and row y swaps with row 63 - y for y from 0
                        // to 31. An odd height leaves the middle row in place.
                        System.Array.Copy(Image, y * ImageWidth * 4, temp, 0, ImageWidth * 4);
                        System.Array.Copy(Image, (ImageHeight - y - 1) * ImageWidth * 4, Image, y * ImageWidth * 4, ImageWidth * 4);
                        System.Array.Copy(temp, 0, Image, (ImageHeight - y - 1) * ImageWidth * 4, ImageWidth * 4);
                    }
                    if (texture != null) {
                        ret = texture;
                        ret.Resize((int)ImageWidth, (int)ImageHeight);
                    } else {
                        ret = new Texture2D((int)ImageWidth, (int)ImageHeight, TextureFormat.RGBA32, false, false);
                    }
                    ret.LoadRawTextureData(Image);
                    ret.Apply();
                } else {
                    Debug.LogWarning("Invalid Steam RGBA image! " + iImage);
                }

            } else {
                Debug.LogWarning("Invalid Steam image! " + iImage);
            }
            return ret;
        }

        /// <summary>
        /// The same conversion for an avatar-loaded event. The event supplies the size, so no size
        /// query is made, and the given texture, which must not be null, is always the target.
        /// </summary>
        public static void GetSteamImageAsTexture2D(AvatarImageLoaded_t image, Texture2D texture) {
            int ImageWidth = image.m_iWide;
            int ImageHeight = image.m_iTall;
            byte[] Image = new byte[ImageWidth * ImageHeight * 4];
            byte[] temp = new byte[ImageWidth * 4];
            bool ret = SteamUtils.GetImageRGBA(image.m_iImage, Image, ImageWidth * ImageHeight * 4);
            if (ret) {
                //OpenGL textures are upsidedown in DX... flip them around.
                for (var y = 0; y < ImageHeight / 2; y++) {
                    System.Array.Copy(Image, y * ImageWidth * 4, temp, 0, ImageWidth * 4);
                    System.Array.Copy(Image, (ImageHeight - y - 1) * ImageWidth * 4, Image, y * ImageWidth * 4, ImageWidth * 4);
                    System.Array.Copy(temp, 0, Image, (ImageHeight - y - 1) * ImageWidth * 4, ImageWidth * 4);
                }
                texture.Resize(ImageWidth, ImageHeight, TextureFormat.RGBA32, false);
                texture.LoadRawTextureData(Image);
                texture.Apply();
            } else {
                Debug.LogWarning("Invalid Steam RGBA image! " + image.m_iImage);
            }
        }

        //Set Callback while lock protecting
        internal static bool SetCallResult<T>(SteamAPICall_t call, CallResult<T> callResult, int k_iCallback, CallResult<T>.APIDispatchDelegate callback) {
            // Returns true only when the callback has already run. An invalid handle invokes it at
            // once with a default result and the failure flag set. Otherwise a completed call has
            // its result copied through an unmanaged buffer of T's size and delivered here. An
            // incomplete call is registered on callResult, so RunCallbacks delivers it later. A
            // completed call whose result cannot be read is also registered, logged and reported
            // as false.
            if (call == SteamAPICall_t.Invalid) {
                callback(default(T), true);
                return true;
            }

            bool bCompleted;
            bool bFailed;
            IntPtr ptr = IntPtr.Zero;
            bool ret = false;
            T result;
            // Holding the lock keeps Update's RunCallbacks from running between the completion
            // check and the registration.
            lock (SteamPlatformInterface.lockObject) {
                bCompleted = SteamUtils.IsAPICallCompleted(call, out bFailed);
                if (bCompleted) {
                    //Load result here
                    ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
                    ret = SteamUtils.GetAPICallResult(call, ptr, Marshal.SizeOf(typeof(T)), k_iCallback, out bFailed);
                    if (!ret) {
                        callResult.Set(call, callback);
                    }
                }
            }
            if (bCompleted) {
                if (ret) {
                    result = (T)Marshal.PtrToStructure(ptr, typeof(T));
                    callback(result, bFailed);
                    return true;
                } else {
                    Debug.LogError("Error on GetAPICallResult! " + SteamUtils.GetAPICallFailureReason(call));
                    return false;
                }
            } else {
                callResult.Set(call, callback);
                return false;
            }
        }
        #endregion
    }
}
