/*
 * Machine-wide settings in global_config.xml, created eagerly by the static constructor so
 * Instance exists from first use. The config holds general, graphics and sound sections, plus
 * top-level graphics, cursor and framerate parameters exposed as typed properties. Saving and
 * loading depend on storage. With machine storage the file is saved and loaded on its own.
 * Otherwise GameConfig carries this config as an item, SaveConfig goes through GameConfig, and
 * LoadConfig only applies defaults and reports loaded one frame later.
 */
using System;
using Lorrevia;
using Lorrevia.Game.Core;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Config;
using Lorrevia.Input;
using Lorrevia.Utils;

namespace Config
{
    internal class GlobalConfig : ConfigFile
    {
        private const float DefaultSoundVolume = 0.8f;
        private const float DefaultMusicVolume = 0.5f;
        
        /// <summary>
        /// Parameter keys used for registration and GetItem lookups alike; each property must use
        /// the key and type the parameter was created with.
        /// </summary>
        private const string ANTIALIASING = "Antialiasing";
        private const string AMBIENT_OCCLUSION = "AmbientOcclusion";
        private const string MOTION_BLUR = "MotionBlur";
        private const string DEPTH_OF_FIELD = "DepthOfField";
        private const string RENDER_SIZE = "RenderSize";
        private const string INITIAL_CONFIG = "InitialConfig";
        private const string LOCK_CURSOR = "LockCursor";
        private const string TARGET_FRAMERATE = "TargetFramerate";
        private const string BG_FRAMERATE = "BGFramerate";

        private static GlobalConfig instance;

        private GraphicsConfigSection graphicsConfig;
        private GeneralConfigSection generalConfig;
        private SoundConfigSection soundConfig;

        /// <summary>
        /// Runs once before the first access to any static member, so instance is set before
        /// Instance or the static section getters are read.
        /// </summary>
        static GlobalConfig()
        {
            instance = new GlobalConfig();
        }

        public GlobalConfig()
            : base("global_config.xml", "Config")
        {
            this.generalConfig = new GeneralConfigSection();
            AddItem(generalConfig);
            this.graphicsConfig = new GraphicsConfigSection();
            AddItem(graphicsConfig);
            this.soundConfig = new SoundConfigSection(DefaultSoundVolume, DefaultMusicVolume);
            AddItem(soundConfig);

            // Enum settings are stored as ints. The remaining defaults are a render size of 1.0,
            // framerate targets of 200 and 60, cursor lock on, and the initial-config flag set.
            AddItem(ConfigParameter.CreateIntParameter(AMBIENT_OCCLUSION, (int)AmbientOcclusionLevel.Optimal));
            AddItem(ConfigParameter.CreateIntParameter(ANTIALIASING, (int)AntiAliasQuality.Optimal));
            AddItem(ConfigParameter.CreateIntParameter(DEPTH_OF_FIELD, (int)DepthOfFieldLevel.Enabled));
            AddItem(ConfigParameter.CreateIntParameter(MOTION_BLUR, (int)MotionBlurQuality.Enabled));
            AddItem(ConfigParameter.CreateFloatParameter(RENDER_SIZE, 1.0f));
            AddItem(ConfigParameter.CreateBoolParameter(INITIAL_CONFIG, true));
            AddItem(ConfigParameter.CreateBoolParameter(LOCK_CURSOR, true));
            AddItem(ConfigParameter.CreateIntParameter(TARGET_FRAMERATE, 200));
            AddItem(ConfigParameter.CreateIntParameter(BG_FRAMERATE, 60));
        }

        /// <summary>
        /// Also added to GameConfig by its InitInstance when machine storage is unavailable.
        /// </summary>
        public static GlobalConfig Instance
        {
            get
            {
                return instance;
            }
        }

        public static GraphicsConfigSection GraphicsConfig
        {
            get
            {
                return instance.graphicsConfig;
            }
        }

        public static GeneralConfigSection GeneralConfig
        {
            get
            {
                return instance.generalConfig;
            }
        }

        public static SoundConfigSection SoundConfig
        {
            get
            {
                return instance.soundConfig;
            }
        }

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

        /// <summary>
        /// Cast from the stored int without a range check, like the other enum properties below.
        /// </summary>
        public AntiAliasQuality Antialiasing
        {
            get
            {
                return (AntiAliasQuality)this.GetItem<int>(ANTIALIASING).Value;
            }

            set
            {
                this.GetItem<int>(ANTIALIASING).Value = (int)value;
            }
        }

        public MotionBlurQuality MotionBlur
        {
            get
            {
                return (MotionBlurQuality)this.GetItem<int>(MOTION_BLUR).Value;
            }

            set
            {
                this.GetItem<int>(MOTION_BLUR).Value = (int)value;
            }
        }

        public AmbientOcclusionLevel AmbientOcclusion
        {
            get
            {
                return (AmbientOcclusionLevel)this.GetItem<int>(AMBIENT_OCCLUSION).Value;
            }

            set
            {
                this.GetItem<int>(AMBIENT_OCCLUSION).Value = (int)value;
            }
        }

        public DepthOfFieldLevel DepthOfField
        {
            get
            {
                return (DepthOfFieldLevel)this.GetItem<int>(DEPTH_OF_FIELD).Value;
            }

            set
            {
                this.GetItem<int>(DEPTH_OF_FIELD).Value = (int)value;
            }
        }

        public bool LockCursor
        {
            get
            {
                return this.GetItem<bool>(LOCK_CURSOR).Value;
            }

            set
            {
                this.GetItem<bool>(LOCK_CURSOR).Value = value;
            }
        }

        public int TargetFramerate
        {
            get
            {
                return this.GetItem<int>(TARGET_FRAMERATE).Value;
            }

            set
            {
                this.GetItem<int>(TARGET_FRAMERATE).Value = value;
            }
        }

        public int BGFramerate
        {
            get
            {
                return this.GetItem<int>(BG_FRAMERATE).Value;
            }

            set
            {
                this.GetItem<int>(BG_FRAMERATE).Value = value;
            }
        }

        public bool DoInitialConfig
        {
            get
            {
                return this.GetItem<bool>(INITIAL_CONFIG).Value;
            }

            set
            {
                this.GetItem<bool>(INITIAL_CONFIG).Value = value;
            }
        }

        public float RenderSize
        {
            get
            {
                return this.GetItem<float>(RENDER_SIZE).Value;
            }

            set
            {
                this.GetItem<float>(RENDER_SIZE).Value = value;
            }
        }

        /// <summary>
        /// With machine storage the global file is written directly. Otherwise it is written inside
        /// GameConfig's file, and nothing is saved if GameConfig has no instance.
        /// </summary>
        public static void SaveConfig()
        {
            if (StorageManager.Instance.SupportsMachineStorage)
            {
                instance.Save();
            }
            else if (GameConfig.Instance != null)
            {
                GameConfig.Instance.Save();
            }
        }

        /// <summary>
        /// With machine storage, configLoaded is handed to Load. Otherwise defaults are set, and
        /// one frame later, through a BaseGameInit coroutine, the loaded flag is set and
        /// configLoaded is invoked without a null check, so callers must pass a callback on that
        /// path.
        /// </summary>
        public static void LoadConfig(Action configLoaded)
        {
            if (StorageManager.Instance.SupportsMachineStorage)
            {
                instance.Load(configLoaded);
            }
            else
            {
                // Stored values are not read here; without machine storage, this config is saved
                // only as part of GameConfig's file.
                instance.SetDefaults();
                BaseGameInit.Instance.StartCoroutine(Coroutines.DelayOneFrame(() =>
                {
                    instance.configLoaded = true;
                    configLoaded();
                }, false));
            }
        }
    }
}
