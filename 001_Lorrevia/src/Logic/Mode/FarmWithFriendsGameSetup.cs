using Lorrevia;
using Lorrevia.GameUtils.Mode;

namespace Logic.Mode
{
	/// <summary>
	/// The game's one mode: a farm played by the main player, alone or online.
	/// </summary>
	public class FarmWithFriendsGameSetup : SinglePlayerSetup
	{
		public FarmWithFriendsGameSetup(PlayerIndex index) : base(index)
		{
		}

		public override IGameData SetupGameData()
		{
			return new FarmWithFriendsGameData(PlayerIndex);
		}
	}
}
