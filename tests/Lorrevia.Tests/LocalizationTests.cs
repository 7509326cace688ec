using System;
using System.Text;
using TMPro;
using UnityEngine.UI;
using Xunit;

namespace Lorrevia.Tests
{
    public class LocalizationTests
    {
        // GameInit.Preload maps tokens such as {Coins} to sprites; money and time texts show them.
        [Fact]
        public void MoneyAndTimeTextShowTheirSprites()
        {
            Localization.SetSpriteAlias("{Coins}", "Game_Coins");
            Localization.SetSpriteAlias("{Clock}", "Game_Clock");

            Assert.Equal("1.50K<sprite name=\"Game_Coins\">", new FarmMoney(1500L).ToString());
            Assert.Equal("0<sprite name=\"Game_Coins\">", FarmMoney.zero.ToString());

            var sb = new StringBuilder();
            FarmHelper.FormatTime(90061, sb);
            Assert.Equal("1d 01h<sprite name=\"Game_Clock\">", sb.ToString());
        }

        // Texts and key names may hold tokens; a sprite alias becomes a sprite tag, a snippet alias its text.
        [Fact]
        public void TokensInTextsAreReplaced()
        {
            Localization.SetSpriteAlias("{Gamepad_ButtonB}", "XboxOne_Gamepad_B");
            Localization.SetSnippetAlias("{ActionMove}", "WASD");

            Assert.Equal("Hold <sprite name=\"XboxOne_Gamepad_B\"> to skip", Localization.Get("Hold {Gamepad_ButtonB} to skip"));
            Assert.Equal("WASD: Reward {Unknown}", Localization.GetTags("{ActionMove}: {Reward} {Unknown}", true));
            Assert.Equal("WASD", Localization.GetSnippet("{ActionMove}"));
            Assert.Equal(string.Empty, Localization.GetSnippet("{NoSuchToken}"));
        }
    }

    // A language chosen on the Settings screen relabels the menu's captions; an untranslated text shows its English.
    public class LanguageSwitchTests : MenuTest
    {
        public override void Dispose()
        {
            Localization.language = "English";
            base.Dispose();
        }

        // Settings > Game > language, Back, Back: the main menu comes back in that language.
        static void ChooseLanguage(string language)
        {
            Menu();
            PressStart();
            Click("Settings");
            Click("Game");
            Widget<MilkUISelector>("Language").Value = Array.IndexOf(Localization.knownLanguages, language);
            Click("Back");
            Click("Back");
            Top<MainScreen>();
        }

        static TextMeshProUGUI Caption(string button)
        {
            return Widget<Button>(button).GetComponentInChildren<TextMeshProUGUI>();
        }

        [Fact]
        public void GermanRelabelsTheMenuAndShowsEnglishWhereItHasNoText()
        {
            ChooseLanguage("Deutsch");
            Assert.Equal("Einstellungen", Caption("Settings").text);
            Assert.False(Caption("Settings").isRightToLeftText);

            Click("Settings");
            Click("Video");
            Widget<MilkUISelector>("Quality").Value++;
            Click("Back");
            UIMessageBoxContainer dialog = Top<UIMessageBoxContainer>();
            Assert.Equal("Discard changes", dialog.Title.text);
            Assert.Equal("You have unsaved changes. Leave without applying them?", dialog.Body.text);

            Assert.Equal("NoSuchKey", Localization.Get("NoSuchKey"));
            Localization.language = "Klingon";
            Assert.Equal("Deutsch", Localization.language);
        }

        [Fact]
        public void ArabicShowsTheMenuRightToLeftAndReshaped()
        {
            ChooseLanguage("ﺔﻴﺑﺮﻌﻟﺍ");
            TextMeshProUGUI customize = Caption("Customize");
            Assert.True(customize.isRightToLeftText);
            // "تخصيص" in its joined letter forms, in display order.
            Assert.Equal("\uFEBA\uFEF4\uFEBC\uFEA8\uFE97", customize.text);
        }
    }
}
