/*
 * Connects the game's award system to Steam achievements. Init builds the manager, installs it as
 * the shared AwardManager.instance and then calls Initialize. The constructor hooks the platform's
 * user-stats callback, which copies Steam data into each matching SteamAward and sets
 * AchievementsLoaded. Unlocks, relocks and progress notices are forwarded to SteamUserStats and
 * followed by StoreStats, while CheckProgress reads Steam's state back and reconciles each
 * player's AwardProgress with it. SteamAwardProgress calls back into SetRelock so that a local
 * relock also clears the achievement on Steam.
 */
using Lorrevia.Game.Awards;
using Steamworks;
using System;

namespace Lorrevia.Game.Steam.Awards
{
    class SteamAwardManager : AwardManager
	{
		#region EVENTS

		#endregion

		#region PRIVATE FIELDS


		#endregion

		#region CONSTRUCTORS AND FINALIZERS

		/// <summary>
		/// The instance is assigned before Initialize runs, so anything Initialize reaches through
		/// AwardManager.instance already sees this manager.
		/// </summary>
		public static void Init()
		{
			SteamAwardManager sam = new SteamAwardManager();
			AwardManager.instance = sam;
			sam.Initialize();
		}

		/// <summary>
		/// Creates a new instance of the SteamAwardManager class
        /// </summary>
        public SteamAwardManager() : base(false)
		{
            // The stats handler is attached only when the base already holds awards at
            // construction; with none, it is never attached and AchievementsLoaded stays false.
            if (Awards.Count > 0)
            {
                SteamPlatformInterface.Instance.OnUserStatsReceived += new Action<Steamworks.UserStatsReceived_t>(achievements_UserAchievementsReceived);
            }
        }

        /// <summary>
        /// Writes data to disk
        /// </summary>
        public override void Save()
        {
            // The local save runs first, then StoreStats sends any pending achievement changes to
            // Steam.
            base.Save();
            SteamUserStats.StoreStats();
        }

		#endregion

		#region PROPERTIES

		/// <summary>
		/// Whether the achievements have been loaded
		/// </summary>
		private bool achievementsLoaded;

		/// <summary>
		/// Gets whether the achievements have been loaded
		/// </summary>
		public bool AchievementsLoaded { get { return achievementsLoaded; } }
		#endregion

		#region PUBLIC METHODS

		#endregion

		#region OVERRIDE METHODS

        /// <summary>
        /// Walks Steam's achievement list by index and updates only those whose API name is a key
        /// in Awards; names the game does not know are skipped. The loaded flag is set after the
        /// loop even when nothing matched.
        /// </summary>
        private void achievements_UserAchievementsReceived(Steamworks.UserStatsReceived_t args)
        {
            uint num = SteamUserStats.GetNumAchievements();
            for (uint ii = 0; ii < num; ++ii)
            {
                String name = SteamUserStats.GetAchievementName(ii);

                Award achievement;

                if (Awards.TryGetValue(name, out achievement))
                {
                    bool achieved;
                    SteamUserStats.GetUserAchievement(SteamUser.GetSteamID(), name, out achieved);
                    SteamAward sta = achievement as SteamAward;
                    sta.UpdateAchievement(achieved);
                }
            }

            achievementsLoaded = true;
        }

		protected override Award CreateAward()
		{
			return new SteamAward();
		}

        /// <summary>
        /// Seeds the new progress from Steam, so an achievement already earned there starts
        /// unlocked.
        /// </summary>
        public override AwardProgress CreateAwardProgress(Award award)
        {
            bool achieved;
            SteamUserStats.GetUserAchievement(SteamUser.GetSteamID(), award.Id, out achieved);
            return new SteamAwardProgress(this, award, achieved);
        }

		/// <summary>
		/// Invokes the Unlocked event
		/// </summary>
		/// <param name="pg">The player progress</param>
		/// <param name="award">the unlocked award</param>
		protected override void InvokeUnlocked(PlayerAwardProgress pg, AwardProgress award)
		{
            SteamAward sta = award.Award as SteamAward;

            // An award that is not a SteamAward only gets a log line; the base Unlocked event
            // below still fires for it.
            if (sta == null)
                UnityEngine.Debug.Log("Can't unlock achievement. It's not a SteamAward (yet?)");

            if (sta != null)
            {
                UnityEngine.Debug.Log("Unlocking achievement: " + sta.Id);
                // A false result is only logged: StoreStats and the base event run either way.
                bool success = SteamUserStats.SetAchievement(sta.Id);
                SteamUserStats.StoreStats();
                if (success)
                {
                    UnityEngine.Debug.Log("Achievement unlocked!");
                }
                else
                {
                    UnityEngine.Debug.Log("Achievement not unlocked! (it could have been previously unlocked)");
                }
            }

            base.InvokeUnlocked(pg, award);
		}

        /// <summary>
        /// Clears the achievement on Steam and commits it; SteamAwardProgress.Relock calls this
        /// before it resets the local state.
        /// </summary>
        internal void SetRelock(SteamAwardProgress progress)
        {
            SteamAward sta = progress.Award as SteamAward;
            SteamUserStats.ClearAchievement(sta.Id);
            SteamUserStats.StoreStats();
        }

        /// <summary>
        /// Nothing happens for a player who isn't signed in, not even the base notify. Progress and
        /// ProgressNeeded are passed as uint to Steam's progress popup, e.g. 3 of 10.
        /// </summary>
        protected override void InvokeNotify(PlayerAwardProgress pg, AwardProgress award)
        {
            if (Player.IsSignedIn(pg.PlayerIndex))
            {
                SteamAward sta = award.Award as SteamAward;
                if (sta != null)
                {
                    SteamUserStats.IndicateAchievementProgress(sta.Id, (uint)award.Progress, (uint)award.Award.ProgressNeeded);
                    SteamUserStats.StoreStats();
                }
                base.InvokeNotify(pg, award);
            }
        }

        

		/// <summary>
		/// After the base check, Steam's state wins for signed-in players: an achievement Steam
		/// reports but the player lacks is unlocked locally, and a local unlock Steam doesn't
		/// report is relocked. Awards with no progress entry for the player are skipped.
		/// </summary>
		protected override void CheckProgress(PlayerAwardProgress pg)
		{
			base.CheckProgress(pg);

			if (Player.IsSignedIn(pg.PlayerIndex))
			{
			    AwardProgress progress;
			    foreach (var award in Awards)
			    {
			        if (pg.Awards.TryGetValue(award.Key, out progress))
			        {
			            bool got_achievement = false;
			            SteamUserStats.GetAchievement(award.Key, out got_achievement);

			            if (got_achievement && !progress.IsUnlocked)
			            {
			                progress.Unlock();
			            }
			            else if (progress.IsUnlocked && !got_achievement)
			            {
			                // For a SteamAwardProgress, Relock also clears the achievement on
			                // Steam through SetRelock.
			                progress.Relock();
			            }

			        }
			    }
			}
		}
		#endregion
	}
}
