using System.Collections.Generic;
using System.Xml.Linq;

namespace Lorrevia.Game.Stats
{
	/// <summary>
	/// Stat definitions (from PlatformConfig) and each signed-in player's values. A platform
	/// creates the shared instance and calls Initialize once its gamers are signed in.
	/// </summary>
	public abstract class StatManager
	{
		protected static StatManager instance;

		public static StatManager Instance
		{
			get { return instance; }
		}

		private Dictionary<string, Stat> stats = new Dictionary<string, Stat>();

		/// <summary>
		/// Per signed-in player.
		/// </summary>
		protected Dictionary<PlayerIndex, PlayerStatProgress> progress = new Dictionary<PlayerIndex, PlayerStatProgress>();

		/// <summary>
		/// Stats are loaded here, so a subclass constructor already sees them.
		/// </summary>
		protected StatManager()
		{
			foreach (XElement xe in PlatformConfig.Elements("Stats", "Stat"))
			{
				Stat stat = CreateStat();
				if (stat.FromXml(xe))
				{
					stats[stat.Id] = stat;
				}
			}
		}

		/// <summary>
		/// Keyed by stat id.
		/// </summary>
		public Dictionary<string, Stat> Stats
		{
			get { return stats; }
		}

		protected abstract Stat CreateStat();
		public abstract PlayerStat CreatePlayerStat(Stat stat, ISignedInGamer gamer);

		protected void Initialize()
		{
			foreach (ISignedInGamer gamer in PlatformInterface.Instance.Gamers)
			{
				PlayerStatProgress playerStats = new PlayerStatProgress(gamer.PlayerIndex);
				foreach (Stat stat in stats.Values)
				{
					playerStats.Stats[stat.Id] = CreatePlayerStat(stat, gamer);
				}
				progress[gamer.PlayerIndex] = playerStats;
			}
		}

		public virtual void Save()
		{
		}
	}
}
