/*
 * Holds sound, music and menu volumes as float parameters in a Sound section; it only stores them
 * and pushes nothing to audio itself.
 */
using UnityEngine;

namespace Lorrevia.GameUtils.Config
{
    public class SoundConfigSection : ConfigSection
    {
        const string SOUND = "Sound";
        /// <summary>
        /// Same text as the section name, so the saved XML has a Sound element nested inside the
        /// Sound section element.
        /// </summary>
        const string SOUND_VOLUME = "Sound";
        const string MUSIC_VOLUME = "Music";
        const string MENU_VOLUME = "Menu";
        public float MusicVolume { get { return GetItem<float>(MUSIC_VOLUME).Value; } set { GetItem<float>(MUSIC_VOLUME).Value = value; } }
        public float SoundVolume { get { return GetItem<float>(SOUND_VOLUME).Value; } set { GetItem<float>(SOUND_VOLUME).Value = value; } }
        public float MenuVolume { get { return GetItem<float>(MENU_VOLUME).Value; } set { GetItem<float>(MENU_VOLUME).Value = value; } }

        public SoundConfigSection(float defaultSoundVolume, float defaultMusicVolume) : base(SOUND)
        {
            AddItem(ConfigParameter.CreateFloatParameter(SOUND_VOLUME, defaultSoundVolume));
            AddItem(ConfigParameter.CreateFloatParameter(MUSIC_VOLUME, defaultMusicVolume));
            // The menu volume starts from the sound volume default; no separate default is taken.
            AddItem(ConfigParameter.CreateFloatParameter(MENU_VOLUME, defaultSoundVolume));
        }

        protected override void Gather()
        {
            base.Gather();
        }

        public override void Apply()
        {
            base.Apply();
        }
    }
}
