using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace Lorrevia.Game.Awards
{
	/// <summary>
	/// Award definitions (from PlatformConfig) and each signed-in player's progress. A platform
	/// creates the shared instance and calls Initialize once its gamers are signed in.
	/// </summary>
	public abstract class AwardManager
	{
		protected static AwardManager instance;

		public static AwardManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// False when the platform keeps the unlocks itself.
		/// </summary>
		protected readonly bool saveLocally;

		private Dictionary<string, Award> awards = new Dictionary<string, Award>();
		private Dictionary<PlayerIndex, PlayerAwardProgress> progress = new Dictionary<PlayerIndex, PlayerAwardProgress>();

		/// <summary>
		/// Awards are loaded here, so a subclass constructor already sees them.
		/// </summary>
		protected AwardManager(bool saveLocally)
		{
			this.saveLocally = saveLocally;
			foreach (XElement xe in PlatformConfig.Elements("Awards", "Award"))
			{
				Award award = CreateAward();
				if (award.FromXml(xe))
				{
					awards[award.Id] = award;
				}
			}
		}

		/// <summary>
		/// Keyed by award id.
		/// </summary>
		public Dictionary<string, Award> Awards
		{
			get { return awards; }
		}

		protected PlatformInterface Player
		{
			get { return PlatformInterface.Instance; }
		}

		protected abstract Award CreateAward();
		public abstract AwardProgress CreateAwardProgress(Award award);

		/// <summary>
		/// Creates the progress of every signed-in player.
		/// </summary>
		protected void Initialize()
		{
			foreach (ISignedInGamer gamer in Player.Gamers)
			{
				PlayerAwardProgress pg = new PlayerAwardProgress(gamer.PlayerIndex);
				foreach (Award award in awards.Values)
				{
					pg.Awards[award.Id] = CreateAwardProgress(award);
				}
				progress[gamer.PlayerIndex] = pg;
				CheckProgress(pg);
			}
		}

		private bool TryGetProgress(PlayerIndex player, string awardId, out PlayerAwardProgress pg, out AwardProgress award)
		{
			award = null;
			if (progress.TryGetValue(player, out pg) && pg.Awards.TryGetValue(awardId, out award))
			{
				return true;
			}
			Debug.LogWarning("No award " + awardId + " for player " + player);
			return false;
		}

		public void UnlockAward(PlayerIndex player, string awardId)
		{
			PlayerAwardProgress pg;
			AwardProgress award;
			if (TryGetProgress(player, awardId, out pg, out award) && !award.IsUnlocked)
			{
				award.Progress = award.Award.ProgressNeeded;
				award.Unlock();
				InvokeUnlocked(pg, award);
			}
		}

		/// <summary>
		/// Reaching ProgressNeeded unlocks the award; below it, notify reports the progress.
		/// </summary>
		public void SetAwardProgress(PlayerIndex player, int value, string awardId, bool notify)
		{
			PlayerAwardProgress pg;
			AwardProgress award;
			if (TryGetProgress(player, awardId, out pg, out award) && !award.IsUnlocked)
			{
				award.Progress = value;
				if (value >= award.Award.ProgressNeeded)
				{
					award.Unlock();
					InvokeUnlocked(pg, award);
				}
				else if (notify)
				{
					InvokeNotify(pg, award);
				}
			}
		}

		/// <summary>
		/// Unlocks every award whose progress has reached its goal.
		/// </summary>
		protected virtual void CheckProgress(PlayerAwardProgress pg)
		{
			foreach (AwardProgress award in pg.Awards.Values)
			{
				if (!award.IsUnlocked && award.Progress >= award.Award.ProgressNeeded)
				{
					award.Unlock();
					InvokeUnlocked(pg, award);
				}
			}
		}

		protected virtual void InvokeUnlocked(PlayerAwardProgress pg, AwardProgress award)
		{
			Debug.Log("Award unlocked for player " + pg.PlayerIndex + ": " + award.Award.Id);
		}

		protected virtual void InvokeNotify(PlayerAwardProgress pg, AwardProgress award)
		{
		}

		public virtual void Save()
		{
		}
	}
}
