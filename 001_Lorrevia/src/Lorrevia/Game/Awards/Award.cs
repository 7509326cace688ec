using System.Collections.Generic;
using System.Xml.Linq;

namespace Lorrevia.Game.Awards
{
	/// <summary>
	/// An award definition: &lt;Award id="..." name="..." progress="N"/&gt;. It unlocks when a
	/// player's progress reaches ProgressNeeded (1 when not given).
	/// </summary>
	public class Award
	{
		protected string id;
		protected string name;
		protected int progressNeeded = 1;

		public string Id
		{
			get { return id; }
		}

		public int ProgressNeeded
		{
			get { return progressNeeded; }
		}

		/// <summary>
		/// False when the element has no id.
		/// </summary>
		public virtual bool FromXml(XElement xe)
		{
			id = (string)xe.Attribute("id");
			name = (string)xe.Attribute("name") ?? id;
			progressNeeded = (int?)xe.Attribute("progress") ?? 1;
			return !string.IsNullOrEmpty(id);
		}
	}

	/// <summary>
	/// One player's state of one award. Unlock and Relock only change the state; the manager
	/// raises the notifications.
	/// </summary>
	public class AwardProgress
	{
		private Award award;
		private bool isUnlocked;

		public AwardProgress(Award award)
		{
			this.award = award;
		}

		public Award Award
		{
			get { return award; }
		}

		public bool IsUnlocked
		{
			get { return isUnlocked; }
		}

		public int Progress { get; set; }

		public virtual void Unlock()
		{
			isUnlocked = true;
		}

		public virtual void Relock()
		{
			isUnlocked = false;
		}
	}

	public class PlayerAwardProgress
	{
		private PlayerIndex playerIndex;
		private Dictionary<string, AwardProgress> awards = new Dictionary<string, AwardProgress>();

		public PlayerAwardProgress(PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}

		/// <summary>
		/// Keyed by award id.
		/// </summary>
		public Dictionary<string, AwardProgress> Awards
		{
			get { return awards; }
		}
	}
}
