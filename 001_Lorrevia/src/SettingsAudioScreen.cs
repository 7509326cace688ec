/*
 * Drives the audio settings panel: sound, music, menu and voice chat volume sliders, plus a voice
 * chat mode selector. Awake finds the controls by name suffix, wires value listeners, and hides
 * the voice controls when the network reports no voice support. Start loads the stored 0–1
 * volumes, scaled by each slider's maxValue. Each slider change writes the normalised value into
 * the game config, and pushes it to the Jukebox at once. Sound, music and menu changes are also
 * written into the global sound config. ActionBack writes every value again, applies and saves
 * both configs, resets Jukebox volumes and broadcasts OnSettingsChanged.
 */
using Lorrevia.Game.Network;
using Lorrevia.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SettingsAudioScreen : MilkPanel
{
    /// <summary>
    /// Found in Awake from the tags below. Later code uses them without null checks, so each suffix
    /// must match a child of this panel.
    /// </summary>
    private Slider soundSlider;
    private Slider musicSlider;
    private Slider menuSlider;
    private Slider chatSlider;
    private MilkUISelector chatSettingsSelector;

    [Space(12)]
	public string SoundSliderTag = "Sound";
	public string MusicSliderTag = "Music";
    public string MenuSliderTag = "Menu";
    public string ChatSliderTag = "Chat";
    public string ChatSelectorTag = "ChatSettings";

    public override void Awake()
    {
        base.Awake();

        soundSlider = SceneUtils.GetComponentInChildrenWithSuffix<Slider>(gameObject, SoundSliderTag);
        soundSlider.onValueChanged.AddListener(SoundChange);

        musicSlider = SceneUtils.GetComponentInChildrenWithSuffix<Slider>(gameObject, MusicSliderTag);
        musicSlider.onValueChanged.AddListener(MusicChange);

        menuSlider = SceneUtils.GetComponentInChildrenWithSuffix<Slider>(gameObject, MenuSliderTag);
        menuSlider.onValueChanged.AddListener(MenuChange);

        chatSlider = SceneUtils.GetComponentInChildrenWithSuffix<Slider>(gameObject, ChatSliderTag);
        chatSlider.onValueChanged.AddListener(VoiceChatChange);

        chatSettingsSelector = SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, ChatSelectorTag);

        // The option order sets the index that Start and ActionBack cast to and from
        // VoiceChatSettingsValues, so it must follow that enum's order.
        List<string> chatOptions = new List<string>();
        chatOptions.Add(Localization.Get("Voice_OpenMic"));
        chatOptions.Add(Localization.Get("Voice_PushToTalk"));
        chatOptions.Add(Localization.Get("Voice_ReceiveOnly"));
        chatOptions.Add(Localization.Get("Voice_Disabled"));
        chatSettingsSelector.Options = chatOptions;

        //If voice is not available, don't allow it
        if(NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.None)
        {
            // Hidden controls are still set in Start and saved in ActionBack, so their stored
            // values are kept unchanged.
            chatSlider.gameObject.SetActive(false);
            chatSettingsSelector.gameObject.SetActive(false);
        }
    }

    public override void Start()
    {
        base.Start();

        //Setup values
        soundSlider.value = Config.GameConfig.SoundVolume * soundSlider.maxValue;
        musicSlider.value = Config.GameConfig.MusicVolume * musicSlider.maxValue;
        menuSlider.value = Config.GameConfig.MenuVolume * menuSlider.maxValue;

        chatSlider.value = Config.GameConfig.GameConfigSection.VoiceChatVolume * chatSlider.maxValue;
        chatSettingsSelector.Value = (int)Config.GameConfig.GameConfigSection.VoiceChatSettings;
    }

    private void SoundChange(float value)
    {
        Lorrevia.GameUtils.Config.SoundConfigSection globalSoundConfig = Config.GlobalConfig.SoundConfig;

        // Maps back to 0–1. For example, 7 on a slider with maxValue 10 stores 0.7 in both the
        // game and the global sound section.
        float newVal = value / soundSlider.maxValue;
        Config.GameConfig.SoundConfig.SoundVolume = newVal;
        globalSoundConfig.SoundVolume = newVal;
        
        //Set the value on Jukebox
        JukeboxScript.SetSoundVolume(Config.GameConfig.SoundConfig.SoundVolume);
    }

    private void MenuChange(float value)
    {
        Lorrevia.GameUtils.Config.SoundConfigSection globalSoundConfig = Config.GlobalConfig.SoundConfig;

        float newVal = value / menuSlider.maxValue;
        // Same scaling as SoundChange, but for the menu channel.
        Config.GameConfig.SoundConfig.MenuVolume = newVal;
        globalSoundConfig.MenuVolume = newVal;

        //Set the value on Jukebox
        JukeboxScript.SetMenuVolume(Config.GameConfig.SoundConfig.MenuVolume);
    }

    private void VoiceChatChange(float value)
    {
        //Set the value in the config file
        Config.GameConfig.GameConfigSection.VoiceChatVolume = value / chatSlider.maxValue;

        //Set the value immediately in Network Interface
        NetworkInterface.Instance.VoiceVolume = value;

        //Set the value on Jukebox
        JukeboxScript.SetChatVolume(Config.GameConfig.GameConfigSection.VoiceChatVolume);
    }

    private void MusicChange(float value)
    {
        Lorrevia.GameUtils.Config.SoundConfigSection globalSoundConfig = Config.GlobalConfig.SoundConfig;

        float newVal = value / musicSlider.maxValue;
        // Same scaling as SoundChange, but for the music channel.
        Config.GameConfig.SoundConfig.MusicVolume = newVal;
        globalSoundConfig.MusicVolume = newVal;

        //Set the value on Jukebox
        JukeboxScript.SetMusicVolume(Config.GameConfig.SoundConfig.MusicVolume);
    }

	void OnDestroy()
	{
		soundSlider.onValueChanged.RemoveListener(SoundChange);
		musicSlider.onValueChanged.RemoveListener(MusicChange);
	}

	public override void ActionBack()
	{
        //Save the slider positions
        Lorrevia.GameUtils.Config.SoundConfigSection globalSoundConfig = Config.GlobalConfig.SoundConfig;

        // Recomputed from the slider positions, so the saved values match what is shown whether or
        // not each change handler fired.
        float newVal = soundSlider.value / soundSlider.maxValue;
        Config.GameConfig.SoundConfig.SoundVolume = newVal;
        globalSoundConfig.SoundVolume = newVal;

        newVal = musicSlider.value / musicSlider.maxValue;
        Config.GameConfig.SoundConfig.MusicVolume = newVal;
        globalSoundConfig.MusicVolume = newVal;

        newVal = menuSlider.value / menuSlider.maxValue;
        Config.GameConfig.SoundConfig.MenuVolume = newVal;
        globalSoundConfig.MenuVolume = newVal;

        Config.GameConfig.GameConfigSection.VoiceChatVolume = chatSlider.value / chatSlider.maxValue;
        // The selector index is cast straight to the enum, which relies on the option order set in
        // Awake.
        Config.GameConfig.GameConfigSection.VoiceChatSettings = (Config.GameConfigSection.VoiceChatSettingsValues)chatSettingsSelector.Value;

        //Save the config
        Config.GameConfig.Instance.Apply();
        // Both configs are applied before either is written, and the global one holds the shared
        // sound values.
        Config.GlobalConfig.Instance.Apply();
        Config.GameConfig.SaveConfig();
        Config.GlobalConfig.SaveConfig();

        //Reset Jukebox volumes
        JukeboxScript.SetSoundVolume(Config.GameConfig.SoundConfig.SoundVolume);
        JukeboxScript.SetMusicVolume(Config.GameConfig.SoundConfig.MusicVolume);
        JukeboxScript.SetMenuVolume(Config.GameConfig.SoundConfig.MenuVolume);

        JukeboxScript.SetChatVolume(Config.GameConfig.GameConfigSection.VoiceChatVolume);

        // Other objects get OnSettingsChanged before the base back action runs.
        SceneUtils.BroadcastAll("OnSettingsChanged");

		base.ActionBack();
	}
}
