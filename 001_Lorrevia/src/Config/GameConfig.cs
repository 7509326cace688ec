/*
 * Per-player settings stored in config.xml. GameConfig is a singleton built by InitInstance with a
 * Game section and a Sound section. When storage has no machine storage it also carries
 * GlobalConfig, so the global values are saved in this same file. Static accessors expose the
 * sections and volumes: the volume getters fall back to defaults before initialization, while
 * GameConfigSection and SoundConfig need an instance. GameConfigSection registers each parameter
 * with its default and wraps it in a typed property; Gather pulls the live vibration flag from
 * Gamepad and Apply pushes vibration and voice chat settings out.
 */
using Lorrevia;
using Lorrevia.Game.Core;
using Lorrevia.Game.Network;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Config;
using Lorrevia.Input;
using Lorrevia.Utils;

namespace Config
{
    internal class GameConfig : ConfigFile
    {
        /// <summary>
        /// Fallback values used by the static volume getters while no instance exists; they are
        /// also passed to the SoundConfigSection.
        /// </summary>
        private const float DefaultSoundVolume = 0.8f;
        private const float DefaultMusicVolume = 0.5f;
        private const float DefaultChatVolume = 0.8f;

        private static GameConfig instance;

        private GameConfigSection gameConfig;
        private SoundConfigSection soundConfig;

        /// <summary>
        /// This SoundConfigSection is a distinct object from the one GlobalConfig builds.
        /// </summary>
        public GameConfig(PlayerIndex playerIndex)
            : base("config.xml", "Config", playerIndex)
        {
            // game config
            this.gameConfig = new GameConfigSection();
            AddItem(gameConfig);

            // sound section
            this.soundConfig = new SoundConfigSection(DefaultSoundVolume, DefaultMusicVolume);
            AddItem(this.soundConfig);
        }

        public static GameConfig Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Only the first call builds the instance; later calls, even with another playerIndex, do
        /// nothing until ClearInstance. Without machine storage, GlobalConfig is added as an item
        /// so its values travel in this file. Load gets no callback.
        /// </summary>
        public static void InitInstance(PlayerIndex playerIndex)
        {
            if (instance == null)
            {
                instance = new GameConfig(playerIndex);
                if (!StorageManager.Instance.SupportsMachineStorage)
                {
                    instance.AddItem(GlobalConfig.Instance);
                }
                instance.Load(null);
            }
        }

        /// <summary>
        /// Saves before dropping the instance, so settings are written on clear. With no instance,
        /// it only resets the field to null.
        /// </summary>
        public static void ClearInstance()
        {
            if (instance != null)
            {
                instance.Save();
            }

            instance = null;
        }

        /// <summary>
        /// Requires both an instance and a finished load, as reported by ConfigLoaded.
        /// </summary>
        public static bool Initialized
        {
            get
            {
                return instance != null && instance.ConfigLoaded;
            }
        }

        /// <summary>
        /// No null check here or in SoundConfig, so reading either before InitInstance or after
        /// ClearInstance throws NullReferenceException.
        /// </summary>
        public static GameConfigSection GameConfigSection
        {
            get
            {
                return instance.gameConfig;
            }
        }

        public static SoundConfigSection SoundConfig
        {
            get
            {
                return instance.soundConfig;
            }
        }

        /// <summary>
        /// Returns the constant default until InitInstance has run, for example 0.8 with no
        /// instance.
        /// </summary>
        public static float SoundVolume
        {
            get
            {
                if (instance == null)
                {
                    return DefaultSoundVolume;
                }

                return instance.soundConfig.SoundVolume;
            }
        }

        public static float MusicVolume
        {
            get
            {
                if (instance == null)
                {
                    return DefaultMusicVolume;
                }

                return instance.soundConfig.MusicVolume;
            }
        }

        /// <summary>
        /// Menu volume falls back to the sound default (0.8), since there is no separate menu
        /// constant.
        /// </summary>
        public static float MenuVolume
        {
            get
            {
                if (instance == null)
                {
                    return DefaultSoundVolume;
                }

                return instance.soundConfig.MenuVolume;
            }
        }

        public static void SaveConfig()
        {
            if (instance != null)
            {
                instance.Save();
            }
        }
    }

    /// <summary>
    /// Game section of config.xml. Each key constant below is both the registration name and the
    /// GetItem lookup name, so the two uses must stay equal.
    /// </summary>
    public class GameConfigSection : ConfigSection
    {
        private const string SECTION_TITLE = "Game";

        private const string VIBRATION_ENABLED = "Vibration";
        private const string MOUSE_SENSITIVITY = "MouseSensitivity";
        private const string GAMEPAD_SENSITIVITY = "GamepadSensitivity";
        private const string INVERT_X = "InvertX";
        private const string INVERT_Y = "InvertY";
        private const string SHOW_TUTORIAL = "ShowTutorial";
        private const string SHOW_RECYCLE_CONFIRM = "ShowRecycleConfirm";
        private const string DEFAULT_CAMERA = "DefaultCamera";
        private const string EXPERT_MODE = "ExpertMode";
        private const string RUN_TOGGLE = "RunToggle";
        private const string SHOW_3D_ICONS = "Show3DIcons";
        private const string VOICE_CHAT_VOLUME = "VoiceChatVolume";
        private const string VOICE_CHAT_SETTINGS = "VoiceChatSettings";

        /// <summary>
        /// Registers every parameter with its default. Enum settings are stored as ints; for
        /// example, VoiceChatSettings defaults to PushToTalk = 1 and Show3DIcons to Enabled = 2.
        /// </summary>
        public GameConfigSection()
            : base(SECTION_TITLE)
        {
            // general
            AddItem(ConfigParameter.CreateBoolParameter(VIBRATION_ENABLED, true));

            // controls
            AddItem(ConfigParameter.CreateBoolParameter(INVERT_X, false));
            AddItem(ConfigParameter.CreateBoolParameter(INVERT_Y, false));
            AddItem(ConfigParameter.CreateBoolParameter(EXPERT_MODE, false));
            AddItem(ConfigParameter.CreateFloatParameter(MOUSE_SENSITIVITY, 4f));
            AddItem(ConfigParameter.CreateFloatParameter(GAMEPAD_SENSITIVITY, 0.5f));
            AddItem(ConfigParameter.CreateFloatParameter(VOICE_CHAT_VOLUME, 0.8f));
            AddItem(ConfigParameter.CreateIntParameter(VOICE_CHAT_SETTINGS, (int)VoiceChatSettingsValues.PushToTalk));

            // player
            AddItem(ConfigParameter.CreateBoolParameter(SHOW_TUTORIAL, true));
            AddItem(ConfigParameter.CreateBoolParameter(SHOW_RECYCLE_CONFIRM, true));
            AddItem(ConfigParameter.CreateBoolParameter(RUN_TOGGLE, false));
            // The camera mode is stored as an int, where 0 picks the CameraModes member whose
            // value is 0.
            AddItem(ConfigParameter.CreateIntParameter(DEFAULT_CAMERA, 0));
            AddItem(ConfigParameter.CreateIntParameter(SHOW_3D_ICONS, (int)IconSize.Enabled));
        }

        /// <summary>
        /// Each property reads and writes with the same type the parameter was created with: bool
        /// here, float for sensitivities and volume, int for enums.
        /// </summary>
        public bool VibrationEnabled
        {
            get
            {
                return this.GetItem<bool>(VIBRATION_ENABLED).Value;
            }

            set
            {
                this.GetItem<bool>(VIBRATION_ENABLED).Value = value;
            }
        }

        public float GamepadSensitivity
        {
            get
            {
                return this.GetItem<float>(GAMEPAD_SENSITIVITY).Value;
            }

            set
            {
                this.GetItem<float>(GAMEPAD_SENSITIVITY).Value = value;
            }
        }

        public float MouseSensitivity
        {
            get
            {
                return this.GetItem<float>(MOUSE_SENSITIVITY).Value;
            }

            set
            {
                this.GetItem<float>(MOUSE_SENSITIVITY).Value = value;
            }
        }

        public bool InvertX
        {
            get
            {
                return this.GetItem<bool>(INVERT_X).Value;
            }

            set
            {
                this.GetItem<bool>(INVERT_X).Value = value;
            }
        }

        public bool InvertY
        {
            get
            {
                return this.GetItem<bool>(INVERT_Y).Value;
            }

            set
            {
                this.GetItem<bool>(INVERT_Y).Value = value;
            }
        }

        public bool ExpertMode
        {
            get
            {
                return this.GetItem<bool>(EXPERT_MODE).Value;
            }

            set
            {
                this.GetItem<bool>(EXPERT_MODE).Value = value;
            }
        }

        public bool RunToggle
        {
            get
            {
                return this.GetItem<bool>(RUN_TOGGLE).Value;
            }

            set
            {
                this.GetItem<bool>(RUN_TOGGLE).Value = value;
            }
        }

        public float VoiceChatVolume
        {
            get
            {
                return this.GetItem<float>(VOICE_CHAT_VOLUME).Value;
            }

            set
            {
                this.GetItem<float>(VOICE_CHAT_VOLUME).Value = value;
            }
        }

        /// <summary>
        /// Cast from the stored int without a range check, so a stored value outside the defined
        /// members becomes an unnamed enum value.
        /// </summary>
        public VoiceChatSettingsValues VoiceChatSettings
        {
            get
            {
                return (VoiceChatSettingsValues)this.GetItem<int>(VOICE_CHAT_SETTINGS).Value;
            }

            set
            {
                this.GetItem<int>(VOICE_CHAT_SETTINGS).Value = (int)value;
            }
        }

        public bool ShowTutorial
        {
            get
            {
                return this.GetItem<bool>(SHOW_TUTORIAL).Value;
            }

            set
            {
                this.GetItem<bool>(SHOW_TUTORIAL).Value = value;
            }
        }

        public bool ShowRecycleConfirm
        {
            get
            {
                return this.GetItem<bool>(SHOW_RECYCLE_CONFIRM).Value;
            }

            set
            {
                this.GetItem<bool>(SHOW_RECYCLE_CONFIRM).Value = value;
            }
        }

        public IconSize Show3DIcons
        {
            get
            {
                return (IconSize) this.GetItem<int>(SHOW_3D_ICONS).Value;
            }
            set
            {
                this.GetItem<int>(SHOW_3D_ICONS).Value = (int)value;
            }
        }

        public MilkThirdPersonCamera.CameraModes DefaultCamera
        {
            get
            {
                return (MilkThirdPersonCamera.CameraModes)this.GetItem<int>(DEFAULT_CAMERA).Value;
            }

            set
            {
                this.GetItem<int>(DEFAULT_CAMERA).Value = (int)value;
            }
        }

        /// <summary>
        /// Stored by position (Disabled 0, EnabledSmall 1, Enabled 2), so reordering the members
        /// changes what stored ints mean.
        /// </summary>
        public enum IconSize
        {
            Disabled,
            EnabledSmall,
            Enabled,
        }

        /// <summary>
        /// Values run from 0 to 3; Count (4) marks the number of real settings.
        /// </summary>
        public enum VoiceChatSettingsValues
        {
            OpenMic,
            PushToTalk,
            ReceiveOnly,
            Disabled,
            Count,
        }
        /// <summary>
        /// base.Gather runs first, then the vibration parameter is overwritten with the live
        /// Gamepad flag, so the gamepad state wins over whatever the base gathered.
        /// </summary>
        protected override void Gather()
        {
            base.Gather();
            this.GetItem<bool>(VIBRATION_ENABLED).Value = Gamepad.VibrationEnabled;
        }

        /// <summary>
        /// base.Apply runs first, then vibration is pushed to Gamepad and voice settings to the
        /// network interface; the voice step is skipped when no NetworkInterface exists.
        /// </summary>
        public override void Apply()
        {
            base.Apply();
            Gamepad.VibrationEnabled = this.GetItem<bool>(VIBRATION_ENABLED).Value;

            if (NetworkInterface.Instance != null)
            {
                // In Mute mode only VoiceEnabled is set, and it is true just for PushToTalk and
                // OpenMic; volume and SendVoice are left unchanged.
                if (NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.Mute)
                {
                    NetworkInterface.Instance.VoiceEnabled = ((VoiceChatSettings == VoiceChatSettingsValues.PushToTalk || VoiceChatSettings == VoiceChatSettingsValues.OpenMic));
                }
                else
                {
                    // Otherwise ReceiveOnly also enables voice, while only OpenMic sends. For
                    // example, ReceiveOnly gives VoiceEnabled true and SendVoice false, and
                    // Disabled gives both false.
                    NetworkInterface.Instance.VoiceEnabled = VoiceChatSettings == VoiceChatSettingsValues.PushToTalk || VoiceChatSettings == VoiceChatSettingsValues.OpenMic || VoiceChatSettings == VoiceChatSettingsValues.ReceiveOnly;
                    NetworkInterface.Instance.VoiceVolume = VoiceChatVolume;
                    NetworkInterface.Instance.SendVoice = VoiceChatSettings == VoiceChatSettingsValues.OpenMic;
                }
            }
        }
    }
}
