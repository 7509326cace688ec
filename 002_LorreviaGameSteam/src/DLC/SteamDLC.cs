using Steamworks;
using System.Xml.Linq;
using Lorrevia.Utils;

namespace Lorrevia.Game.Steam.DLC
{
    class SteamDLC : Lorrevia.Game.DLC.DLC
    {
        uint appId;
        /// <summary>
        /// Steam app ID of this DLC.
        /// </summary>
        public uint AppId { get { return appId; } }

        /// <summary>
        /// Returns true if the user has access to this DLC.
        /// </summary>
        public override bool IsUnlocked(PlayerIndex playerIndex)
        {
            // Steam reports ownership per account, so playerIndex is ignored and every local
            // player sees the same answer.
            return SteamApps.BIsDlcInstalled(new AppId_t(appId));
        }

        public override bool FromXml(System.Xml.Linq.XElement xe)
        {
            // appId is read before base.FromXml, so it is set even if the base parse returns
            // false.
            appId = XDocHelper.ParseUIntAttribute(xe, "appId");
            return base.FromXml(xe);
        }
    }
}
