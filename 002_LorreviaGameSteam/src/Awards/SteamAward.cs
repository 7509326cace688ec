using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Steamworks;
using Lorrevia.Utils;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Game.Steam.Awards
{
    /// <summary>
    /// Represents a Steam Achievement. Is passed to all Steam Achievement/Award request methods.
    /// </summary>
    class SteamAward : Award
    {
        public SteamAward()
        {
            
        }

        internal void UpdateAchievement(bool achieved)
        {
            // Only the display name is refreshed from Steam; the achieved flag passed in is not
            // stored here, so unlock state comes from CheckProgress and CreateAwardProgress
            // instead.
            name = SteamUserStats.GetAchievementDisplayAttribute(id, "name");
        }

        public override bool FromXml(XElement xe)
        {
            return base.FromXml(xe);
        }
    }
}
