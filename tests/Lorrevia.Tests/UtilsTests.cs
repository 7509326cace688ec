using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Lorrevia.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Lorrevia.Tests
{
    public class UtilsTests
    {
        // A farm stores its generator's CurrentSeed as text (ToString in the player's culture) in the save, and must
        // make the same rolls after a load.
        [Fact]
        public void FarmRollsReplayFromTheStoredSeed()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                var farmRandom = new FastRandom(GameMath.Random.CurrentSeed);
                farmRandom.Randomize(20);
                while (farmRandom.CurrentSeed >= 0)
                {
                    farmRandom.RollDice(0.5f);
                }

                var json = new JObject();
                json.Add("FarmRandom", farmRandom.CurrentSeed.ToString());
                var loaded = new FastRandom(JsonHelper.ParseLongAttribute(json, "FarmRandom", 0));

                for (int i = 0; i < 50; i++)
                {
                    Assert.Equal(farmRandom.RollDice(0.25f), loaded.RollDice(0.25f));
                    Assert.Equal(farmRandom.NextUInt(), loaded.NextUInt());
                    Assert.Equal(farmRandom.Next(1, 4), loaded.Next(1, 4));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        // Tile positions, tile lists and flags in farm saves are written as text and read back by JsonHelper.
        [Fact]
        public void SaveValuesRoundTripThroughJson()
        {
            var json = new JObject();
            json.SetInt2Attribute("tile", new Int2(-3, 17));
            json.SetInt2ListAttribute("tiles", new List<Int2> { new Int2(0, 0), new Int2(39, -19) });
            json.SetBoolAttribute("flip", true);
            json.Add("Pinned", "true");
            json.Add("Slot", "12.5");

            Assert.Equal(new Int2(-3, 17), json.ParseInt2Attribute("tile"));
            Assert.Equal(new List<Int2> { new Int2(0, 0), new Int2(39, -19) }, json.ParseInt2ListAttribute("tiles"));
            Assert.True(json.ParseBoolAttribute("flip"));
            Assert.True(json.ParseBoolAttribute("Pinned"));
            Assert.Equal(-1, json.ParseIntAttribute("Slot", -1));
            Assert.Equal(new Int2(5, 5), json.ParseInt2Attribute("missing", new Int2(5, 5)));
        }

        // Money in the XML farm list keeps all four currencies, including ones beyond the int range.
        [Fact]
        public void MoneyRoundTripsThroughXml()
        {
            var money = new FarmMoney(coins: 5000000000L, bills: 0, medals: -7, tickets: 3);
            var xe = new XElement("Money");
            money.ToXml(xe);

            var loaded = FarmMoney.FromXml(xe);

            Assert.Equal(money.Coins, loaded.Coins);
            Assert.Equal(money.Bills, loaded.Bills);
            Assert.Equal(money.Medals, loaded.Medals);
            Assert.Equal(money.Tickets, loaded.Tickets);
            // The farm search's session property keeps the coins in three to six digits and a count of thousands.
            Assert.Equal(money.Coins, FarmMoney.FromReducedInt(money.ToReducedInt(MoneyTypes.Coins)));
        }

        // A fence jump takes the side the player moves toward.
        [Fact]
        public void MovementPicksTheFenceSide()
        {
            Assert.Equal(Border.Top, BorderHelper.GetDirection(new Vector2(0.1f, 1f)));
            Assert.Equal(Border.Right, BorderHelper.GetDirection(new Vector2(1f, -0.2f)));
            Assert.Equal(Border.Bottom, BorderHelper.GetDirection(new Vector2(0f, -1f)));
            Assert.Equal(Border.Left, BorderHelper.GetDirection(new Vector2(-1f, 0.3f)));
            Assert.Null(BorderHelper.GetDirection(Vector2.zero));
            Assert.Equal(Int2.Left, Border.Left.GetBorderOffset());
        }
    }
}
