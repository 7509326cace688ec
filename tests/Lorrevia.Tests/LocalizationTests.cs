using System.Text;
using ArabicSupport;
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

        // Choosing a language switches the table column and tells the labels to refresh.
        [Fact]
        public void SwitchingLanguageChangesTextsAndNotifiesLabels()
        {
            Assert.Contains("Deutsch", Localization.knownLanguages);
            int notified = 0;
            System.Action onLocalize = () => notified++;
            Localization.onLocalize += onLocalize;
            try
            {
                Localization.language = "Deutsch";

                Assert.Equal(1, notified);
                Assert.Equal("Belohnung", Localization.Get("Reward"));
                Assert.Equal("Sunny", Localization.Get("FarmName1", true));
                Assert.Equal("FarmName1", Localization.Get("FarmName1"));
                Assert.Equal("NoSuchKey", Localization.Get("NoSuchKey", true));
                Assert.False(Localization.IsRTL);

                Localization.language = "Klingon";
                Assert.Equal("Deutsch", Localization.language);
            }
            finally
            {
                Localization.onLocalize -= onLocalize;
                Localization.language = "English";
            }
            Assert.Equal("Reward", Localization.Get("Reward"));
        }

        // The Arabic language name in GeneralConfigSection is the fixed (shaped, display-ordered) form of "العربية".
        [Fact]
        public void ArabicWordsAreShapedForDisplay()
        {
            Assert.Equal("ﺔﻴﺑﺮﻌﻟﺍ", ArabicFixer.Fix("العربية"));
            Assert.Equal("Farm 42", ArabicFixer.Fix("Farm 42"));
            Assert.Contains("ﺔﻴﺑﺮﻌﻟﺍ", Localization.knownLanguages);
        }

        // Marks are dropped unless asked for, and numbers keep their reading order (in Hindu digits when asked).
        [Fact]
        public void ArabicFixKeepsNumbersInOrderAndDropsMarks()
        {
            Assert.Equal(ArabicFixer.Fix("باب"), ArabicFixer.Fix("بَاب", false, false));
            Assert.Equal("\u0661\u0662 \uFE8F\uFE8E\uFE91", ArabicFixer.Fix("باب 12", false, true));
            Assert.Equal("\uFE8F\uFE8E\uFE91\u064E", ArabicFixer.Fix("بَاب", true, false));
        }
    }
}
