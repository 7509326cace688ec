/*
 * Stores the UI language as a single Language parameter in a General section. The constructor
 * derives the default from the system language that Unity reports. It falls back to English when
 * that name is not among Localization.knownLanguages. Gather copies the language currently active
 * in Localization into the parameter before a save. Apply pushes the stored value back into
 * Localization after a load.
 */
using UnityEngine;
using System.Linq;

namespace Lorrevia.GameUtils.Config
{
    public class GeneralConfigSection : ConfigSection
    {

        const string GENERAL = "General";
        const string LANGUAGE = "Language";

        public GeneralConfigSection() : base(GENERAL)
        {
            string defaultLanguage = "English";

            // Maps each listed system language to a language name; any unlisted language keeps the
            // English default, and the three Chinese variants share one name.
            switch (Application.systemLanguage)
            {

                case SystemLanguage.Hungarian:
                    defaultLanguage = "Magyar";
                    break;
                case SystemLanguage.Russian:
                    defaultLanguage = "Русский";
                    break;
                case SystemLanguage.Swedish:
                    defaultLanguage = "Svenska";
                    break;
                case SystemLanguage.Finnish:
                    defaultLanguage = "Suomi";
                    break;
                case SystemLanguage.Norwegian:
                    defaultLanguage = "Norsk";
                    break;
                case SystemLanguage.Portuguese:
                    defaultLanguage = "Português Brasileiro";
                    break;
                case SystemLanguage.Italian:
                    defaultLanguage = "Italiano";
                    break;
                case SystemLanguage.Spanish:
                    defaultLanguage = "Español";
                    break;
                case SystemLanguage.German:
                    defaultLanguage = "Deutsch";
                    break;
                case SystemLanguage.French:
                    defaultLanguage = "Français";
                    break;
                case SystemLanguage.Japanese:
                    defaultLanguage = "日本語";
                    break;
                case SystemLanguage.Estonian:
                    defaultLanguage = "Eesti";
                    break;
                case SystemLanguage.Thai:
                    defaultLanguage = "ภาษาไทย";
                    break;
                case SystemLanguage.Turkish:
                    defaultLanguage = "Türkçe";
                    break;
                case SystemLanguage.Romanian:
                    defaultLanguage = "Română";
                    break;
                case SystemLanguage.Dutch:
                    defaultLanguage = "Dutch";
                    break;
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.ChineseTraditional:
                case SystemLanguage.Chinese:
                    defaultLanguage = "中文";
                    break;
                case SystemLanguage.Arabic:
                    defaultLanguage = "ﺔﻴﺑﺮﻌﻟﺍ";
                    break;
                case SystemLanguage.Danish:
                    defaultLanguage = "Dansk";
                    break;
                case SystemLanguage.Vietnamese:
                    defaultLanguage = "Tiếng  Việt";
                    break;
                case SystemLanguage.Polish:
                    defaultLanguage = "Polski";
                    break;
                case SystemLanguage.Czech:
                    defaultLanguage = "Czech";
                    break;
            }
            // Only checked when the known list exists; with a null list the mapped name is kept as
            // is. For example, a Hungarian system gives Magyar, which turns back into English if
            // that name is not in the list.
            if ((global::Localization.knownLanguages != null) &&
                (!global::Localization.knownLanguages.Contains(defaultLanguage))) //we don't know this language yet
            {
                defaultLanguage = "English";
            }
            // The computed name becomes the default that SetDefaults and Load restore.
            AddItem(ConfigParameter.CreateStringParameter(LANGUAGE, defaultLanguage));
        }

        protected override void Gather()
        {
            // Reads the live language so a save records any change made elsewhere since the last
            // Apply.
            GetItem<string>(LANGUAGE).Value = global::Localization.language;
            base.Gather();
        }

        public override void Apply()
        {
            base.Apply();
            var newLanguage = GetItem<string>(LANGUAGE).Value;
            // A stored name that is not in the list is ignored, leaving the current language in
            // place; a null list also skips the change.
            if ((global::Localization.knownLanguages != null) &&
                (global::Localization.knownLanguages.Contains(newLanguage)))
            {
                // Logs only on an actual change, but the assignment below still runs each time.
                if (global::Localization.language != newLanguage)
                {
                    Debug.Log("Setting Language: " + newLanguage);
                }
                global::Localization.language = newLanguage;
            }
        }
    }
}
