/*
 * Keeps a player-level stat whose integer value lives in Steam: reads and writes go straight
 * through the wrapped SteamStat, and a stat that is not a SteamStat reads as 0 and ignores writes.
 */
using Lorrevia.Game.Stats;
using Steamworks;
using UnityEngine;

namespace Lorrevia.Game.Steam.Stats
{
    internal class SteamPlayerStat : PlayerStat
    {
        public SteamStat SteamStat
        {
            get { return stat as SteamStat; }
        }

        public SteamPlayerStat(Stat s)
            : base(s)
        {
        }

        public override int IntValue
        {
            get
            {
                if (SteamStat == null)
                    return 0;
                return SteamStat.StatValue;
            }
            set
            {
                if (SteamStat == null)
                    return;
                SteamStat.StatValue = value;
            }
        }

        public override void IncValue(int amount)
        {
            // Reads and then writes through IntValue, so the new total reaches Steam through
            // SetStat; for example, 7 plus 3 sets the stat to 10.
            IntValue += amount;
        }
    }
}
