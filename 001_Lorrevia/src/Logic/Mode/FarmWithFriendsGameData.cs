using Lorrevia;
using Lorrevia.GameUtils.Mode;

namespace Logic.Mode
{
	/// <summary>
	/// What lasts while a farm is played: the farm, the main player's avatar and, when online,
	/// the network manager with the game's network logic.
	/// </summary>
	public class FarmWithFriendsGameData : IGameData
	{
		private PlayerIndex playerIndex;
		private FarmHeader farm;
		private PlayerAvatar avatar;
		private FarmWithFriendsGameRound currentRound;
		private MilkNetworkManager networkManager;
		private FWFNetworkLogic networkLogic;
		private bool onlineStopped;

		public FarmWithFriendsGameData(PlayerIndex playerIndex)
		{
			this.playerIndex = playerIndex;
		}

		public PlayerIndex PlayerIndex
		{
			get { return playerIndex; }
		}

		public FarmHeader Farm
		{
			get { return farm; }
		}

		public PlayerAvatar Avatar
		{
			get { return avatar; }
		}

		public IGameRound CurrentRound
		{
			get { return currentRound; }
		}

		public FWFNetworkLogic NetworkLogic
		{
			get { return networkLogic; }
		}

		public bool IsOnline
		{
			get { return networkManager != null; }
		}

		/// <summary>
		/// True once online play was ended on purpose, so a shut down network manager is not
		/// taken for a lost connection.
		/// </summary>
		public bool OnlineStopped
		{
			get { return onlineStopped; }
		}

		public void SetFarm(FarmHeader farm, PlayerAvatar avatar)
		{
			this.farm = farm;
			this.avatar = avatar;
		}

		/// <summary>
		/// A null manager (it could not be made) leaves the game offline.
		/// </summary>
		public void SetOnline(MilkNetworkManager manager)
		{
			networkManager = manager;
			networkLogic = manager != null ? new FWFNetworkLogic(manager) : null;
			onlineStopped = false;
		}

		/// <summary>
		/// Stops the network manager; false when the game was not online.
		/// </summary>
		public bool StopOnline()
		{
			if (networkManager == null)
			{
				return false;
			}
			MilkNetworkManager manager = networkManager;
			networkManager = null;
			networkLogic = null;
			onlineStopped = true;
			// A manager destroyed with its scene compares equal to null.
			if (manager != null)
			{
				manager.Stop();
			}
			return true;
		}

		public void PrepareNextRound()
		{
			ClearRound();
			currentRound = new FarmWithFriendsGameRound(this);
		}

		public void RoundEnded()
		{
		}

		public void ClearRound()
		{
			if (currentRound != null)
			{
				currentRound.Dispose();
				currentRound = null;
			}
		}

		public void Dispose()
		{
			ClearRound();
		}
	}
}
