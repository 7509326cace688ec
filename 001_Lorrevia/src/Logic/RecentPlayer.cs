/*
 * Records one networked player's session: the constructor stores the player, its gamer and a local
 * join time, and Leave later drops the player but keeps the gamer.
 */
using Lorrevia.Game;
using System;

namespace Logic
{
	public class RecentPlayer
	{
		private IGamer gamer;
		private DateTime joinTime;
		private bool hasLeft;
		private MilkNetworkPlayerBehaviour player;
		private DateTime leaveTime;

		public RecentPlayer(MilkNetworkPlayerBehaviour player)
		{
			this.player = player;
			this.gamer = player.Gamer;
			this.joinTime = DateTime.Now;
			this.hasLeft = false;
		}

		/// <summary>
		/// After this call Player returns null, but Gamer and UniqueId still work because the gamer
		/// is kept.
		/// </summary>
		public void Leave()
		{
			this.player = null;
			this.hasLeft = true;
			this.leaveTime = DateTime.Now;
		}

		public IGamer Gamer
		{
			get
			{
				return this.gamer;
			}
		}

		public DateTime JoinTime
		{
			get
			{
				return this.joinTime;
			}
		}

		public bool HasLeft
		{
			get
			{
				return this.hasLeft;
			}
		}

		public MilkNetworkPlayerBehaviour Player
		{
			get
			{
				return this.player;
			}
		}

		/// <summary>
		/// This is default(DateTime) until Leave runs, so check HasLeft first.
		/// </summary>
		public DateTime LeaveTime
		{
			get
			{
				return this.leaveTime;
			}
		}

		public string UniqueId
		{
			get
			{
				return this.gamer.UniqueId;
			}
		}
	}
}
