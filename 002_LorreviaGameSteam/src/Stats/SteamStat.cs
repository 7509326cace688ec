/*
 * Reads and writes a stat value directly through SteamUserStats, keeping no local copy and using
 * the inherited id as the Steam stat name.
 */
using Lorrevia.Game.Stats;
using Steamworks;

namespace Lorrevia.Game.Steam.Stats
{
    internal class SteamStat : Stat
    {
        public SteamStat()
        {
        }

        public int StatValue
        {
            get
            {
                int value;
                SteamUserStats.GetStat(id, out value);
                return value;
            }
            set { SteamUserStats.SetStat(id, value); }
        }
    }
}
