/*
 * Award progress that mirrors Steam: it is built unlocked when Steam reports the achievement, and
 * a relock clears the achievement on Steam through the manager before the local reset.
 */
using Lorrevia.Game.Awards;

namespace Lorrevia.Game.Steam.Awards
{
    class SteamAwardProgress : AwardProgress
    {
        private SteamAwardManager manager;

        public SteamAwardProgress(SteamAwardManager manager, Award a, bool unlocked)
            : base(a)
        {
            this.manager = manager;
            if (unlocked)
                Unlock();
        }

        public override void Relock()
        {
            manager.SetRelock(this);
            base.Relock();
        }
    }
}
