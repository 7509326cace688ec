/*
 * Installs a StatManager backed by Steam user stats. Init creates the instance, makes it the
 * global StatManager.instance and then calls Initialize, and the factory overrides make every stat
 * and player stat Steam-backed. When Steam reports user stats, the values of stats linked to
 * awards are pushed to the Steam award manager as award progress. Save commits changes to Steam
 * after the base save has run.
 */
using System;
using Lorrevia.Game.Awards;
using UnityEngine;
using Lorrevia.Game.Stats;
using Steamworks;

namespace Lorrevia.Game.Steam.Stats
{
    ///if we create this class we create  the steam statmanager
    public class SteamStatManager : StatManager
    {
        /// <summary>
        /// Call this to enable steam stats
        /// </summary>
        public static void Init()
        {
            var instance = new SteamStatManager();
            Lorrevia.Game.Stats.StatManager.instance = instance;
            instance.Initialize();
        }

        private CallResult<GlobalStatsReceived_t> globalStatsReceivedCallback;

        public SteamStatManager()
            : base()
        {
            // Subscribes only if the base constructor left any stats; with none, user-stats
            // results are never handled.
            if (Stats.Count > 0)
                SteamPlatformInterface.Instance.OnUserStatsReceived += stats_UserStatsReceived;
            globalStatsReceivedCallback = CallResult<GlobalStatsReceived_t>.Create(stats_GlobalStatsReceived);
        }

        public void ShowGlobalStats()
        {
            // Asks for 0 days of history, so only the global totals come back;
            // stats_GlobalStatsReceived logs them.
            var s = SteamUserStats.RequestGlobalStats(0);
            SteamPlatformInterface.SetCallResult(s, globalStatsReceivedCallback, GlobalStatsReceived_t.k_iCallback,
                                                 stats_GlobalStatsReceived);
        }

        private void stats_UserStatsReceived(UserStatsReceived_t e)
        {
            try
            {
                // progress holds one entry per player; null entries are skipped.
                foreach (var pstats in progress)
                {
                    if (pstats.Value != null)
                    {
                        foreach (var st in pstats.Value.Stats)
                        {
                            var pstat = st.Value as SteamPlayerStat;
                            var stat = pstat.Stat as SteamStat;

                            if (stat.LinkedAwards == null)
                                continue;

                            //look for awardmanager system
                            var am = AwardManager.Instance as Steam.Awards.SteamAwardManager;
                            // break leaves only this player's stat loop, so the next player
                            // repeats the same checks.
                            if (am == null)
                                break;
                            //because gettingstats can happen before awards loaded
                            if (!am.AchievementsLoaded)
                                break;

                            foreach (var a in stat.LinkedAwards)
                            {
                                // The raw stat value is used as the progress of every award linked
                                // to the stat.
                                AwardManager.Instance.SetAwardProgress(pstats.Value.PlayerIndex, stat.StatValue, a.Id,
                                                                       false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the rest of the updates for this result are skipped.
                Debug.LogError(ex);
            }
        }

        private void stats_GlobalStatsReceived(GlobalStatsReceived_t args, bool ioFailure)
        {
            Debug.Log("Global stats received");
            try
            {
                var s = "";
                long value;
                foreach (var stat in Stats)
                {
                    value = 0;
                    // Stat keys double as Steam global stat names; value is reset before each
                    // read, so a failed read is logged as 0.
                    SteamUserStats.GetGlobalStat(stat.Key, ref value);
                    s += stat.Key + " - " + value + "\n";
                    // Text is logged in chunks once it passes 10,000 characters, keeping each log
                    // message bounded; anything left is logged after the loop.
                    if (s.Length > 10000)
                    {
                        Debug.Log(s);
                        s = "";
                    }
                }
                if (s.Length > 0)
                    Debug.Log(s);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        public override void Save()
        {
            base.Save();
            // base.Save runs first, then StoreStats sends the values set through SetStat to Steam.
            SteamUserStats.StoreStats();
        }

        public override PlayerStat CreatePlayerStat(Stat stat, ISignedInGamer gamer)
        {
            // A stat that is not a SteamStat becomes null here, which SteamPlayerStat treats as
            // the value 0.
            return new SteamPlayerStat(stat as SteamStat);
        }

        protected override Stat CreateStat()
        {
            return new SteamStat();
        }
    }
}
