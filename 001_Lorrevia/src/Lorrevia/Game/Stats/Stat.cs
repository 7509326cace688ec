using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Lorrevia.Game.Awards;

namespace Lorrevia.Game.Stats
{
	/// <summary>
	/// A stat definition: &lt;Stat id="..." awards="id1,id2"/&gt;. The linked awards take the
	/// stat's value as their progress.
	/// </summary>
	public class Stat
	{
		protected string id;
		private List<string> linkedAwardIds = new List<string>();

		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Null when no award is linked or the award manager does not exist yet.
		/// </summary>
		public List<Award> LinkedAwards
		{
			get
			{
				if (linkedAwardIds.Count == 0 || AwardManager.Instance == null)
				{
					return null;
				}
				List<Award> result = new List<Award>(linkedAwardIds.Count);
				foreach (string awardId in linkedAwardIds)
				{
					Award award;
					if (AwardManager.Instance.Awards.TryGetValue(awardId, out award))
					{
						result.Add(award);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// False when the element has no id.
		/// </summary>
		public bool FromXml(XElement xe)
		{
			id = (string)xe.Attribute("id");
			string awards = (string)xe.Attribute("awards");
			if (!string.IsNullOrEmpty(awards))
			{
				foreach (string awardId in awards.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					linkedAwardIds.Add(awardId.Trim());
				}
			}
			return !string.IsNullOrEmpty(id);
		}
	}

	/// <summary>
	/// One player's value of one stat.
	/// </summary>
	public class PlayerStat
	{
		protected Stat stat;
		private int value;

		public PlayerStat(Stat stat)
		{
			this.stat = stat;
		}

		public Stat Stat
		{
			get { return stat; }
		}

		public virtual int IntValue
		{
			get { return value; }
			set { this.value = value; }
		}

		public virtual void IncValue(int amount)
		{
			IntValue += amount;
		}
	}

	public class PlayerStatProgress
	{
		private PlayerIndex playerIndex;
		private Dictionary<string, PlayerStat> stats = new Dictionary<string, PlayerStat>();

		public PlayerStatProgress(PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}

		/// <summary>
		/// Keyed by stat id.
		/// </summary>
		public Dictionary<string, PlayerStat> Stats
		{
			get { return stats; }
		}
	}
}
