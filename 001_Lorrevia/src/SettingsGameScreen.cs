/*
 * Drives the game settings panel: language, tutorial, recycle confirmation, expert mode, 3D icon
 * size, and a button that clears banned players. Awake finds the controls by name suffix. Start
 * fills the language and icon selectors, loads the toggles from config, and shows the clear-bans
 * button only when a farm exists with at least one ban. ActionBack sets the chosen language when
 * its index is in range, stores the other values, applies and saves, then broadcasts
 * OnSettingsChanged.
 */
using Lorrevia;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;

public class SettingsGameScreen : MilkPanel
{
    private MilkUISelector languageSelector;
    private MilkUISelector tutorialToggle;
    private MilkUISelector recycleConfirmToggle;
    private MilkUISelector expertModeToggle;
    private MilkUISelector show3DIconsSelector;
    private GameObject clearBansButton;
    private TextMeshProUGUI clearBansText;

    /// <summary>
    /// Suffixes matched against child object names in Awake.
    /// </summary>
    public string LanguageSelectorTag = "Language";
    public string TutorialTag = "Tutorial";
    public string RecycleConfirmTag = "RecycleConfirm";
    public string ClearBansTag = "ClearBans";
    public string ExpertModeTag = "ExpertMode";
    public string Show3DIconsTag = "Show3DIcons";

    public override void Awake()
    {
        base.Awake();

        languageSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, LanguageSelectorTag);
        tutorialToggle = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, TutorialTag);
        recycleConfirmToggle = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, RecycleConfirmTag);
        expertModeToggle = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, ExpertModeTag);
        show3DIconsSelector = SceneUtils.GetComponentInChildWithSuffix<MilkUISelector>(gameObject, Show3DIconsTag);
        clearBansButton = SceneUtils.GetChildWithSuffix(gameObject, ClearBansTag, true);
        // The text inside the ban button, shared by Start and ClearBannedPlayers.
        clearBansText = SceneUtils.GetComponentInChildren<TextMeshProUGUI>(clearBansButton, true);
    }

	public override void Start()
	{
		base.Start();

		//Get all supported languages
		GetLanguages();

		//Setup the toggle
		tutorialToggle.MakeToggle();
		tutorialToggle.Toggle = Config.GameConfig.GameConfigSection.ShowTutorial;

        recycleConfirmToggle.MakeToggle();
        recycleConfirmToggle.Toggle = Config.GameConfig.GameConfigSection.ShowRecycleConfirm;

        expertModeToggle.MakeToggle();
        expertModeToggle.Toggle = Config.GameConfig.GameConfigSection.ExpertMode;

        Get3DIcons();

        //Do we have any banned players? If so, show the clear button
        if(Logic.Mode.FarmManager.HasInstance && Logic.Mode.FarmManager.Instance.BannedPlayers.Count > 0)
        {
            clearBansButton.SetActive(true);
            clearBansText.text = string.Format(Localization.Get("ClearBannedPlayers"), Logic.Mode.FarmManager.Instance.BannedPlayers.Count);
        }
        else
        {
            clearBansButton.SetActive(false);
        }
	}

	private void GetLanguages()
	{
		if (languageSelector == null)
		{
			return;
		}

        //Get the languages; setup the current one
        languageSelector.Options.Clear();
        // Each selector index equals the position in knownLanguages, which ActionBack uses to map
        // back. If the current language is not listed, Value is left as it was.
        for (int i = 0, il = Localization.knownLanguages.Length; i < il; ++i)
		{
			string languageName = Localization.knownLanguages[i];
            languageSelector.Options.Add(languageName);

			if (languageName == Localization.language)
			{
                languageSelector.Value = i;
			}
		}
		
        languageSelector.Refresh();
	}

    private void Get3DIcons()
    {
        if (show3DIconsSelector == null)
            return;

        // The order No, Small, Yes gives indices 0, 1 and 2, which are cast to and from IconSize.
        show3DIconsSelector.Options.Clear();
        show3DIconsSelector.Options.Add(Localization.Get("No"));
        show3DIconsSelector.Options.Add(Localization.Get("Small"));
        show3DIconsSelector.Options.Add(Localization.Get("Yes"));

        show3DIconsSelector.Value = (int)Config.GameConfig.GameConfigSection.Show3DIcons;
        show3DIconsSelector.Refresh();
    }

    public override void ActionBack()
	{
		//Apply settings
		if(GameMath.Between(0, Localization.knownLanguages.Length - 1, languageSelector.Value))
		{
			Localization.language = Localization.knownLanguages[languageSelector.Value];
		}

		Config.GameConfig.GameConfigSection.ShowTutorial = tutorialToggle.AsToggle;
        Config.GameConfig.GameConfigSection.ShowRecycleConfirm = recycleConfirmToggle.AsToggle;
        Config.GameConfig.GameConfigSection.ExpertMode = expertModeToggle.AsToggle;
        Config.GameConfig.GameConfigSection.Show3DIcons = (Config.GameConfigSection.IconSize)show3DIconsSelector.Value;

        //Save the config
        Config.GameConfig.Instance.Apply();
        Config.GameConfig.SaveConfig();
        Config.GlobalConfig.SaveConfig();

        SceneUtils.BroadcastAll("OnSettingsChanged");

        //Call the base method
        base.ActionBack();
	}

    public void ClearBannedPlayers()
    {
        if(Logic.Mode.FarmManager.HasInstance)
        {
            Logic.Mode.FarmManager.Instance.ClearBannedPlayers();
        }

        // The label is refreshed with the count after clearing.
        clearBansText.text = string.Format(Localization.Get("ClearBannedPlayers"), Logic.Mode.FarmManager.Instance.BannedPlayers.Count);
    }
}
