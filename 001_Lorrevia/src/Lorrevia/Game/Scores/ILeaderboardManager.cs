using System;
using System.Collections.Generic;

namespace Lorrevia.Game.Scores
{
	public enum ScoreLocations
	{
		Global,
		Friends
	}

	public enum ScorePeriod
	{
		AllTime
	}

	public enum SortModes
	{
		Ascending
	}

	public enum LeaderboardRequestResult
	{
		Success,
		DoesNotExist
	}

	public delegate void LeaderboardRequestHandler(ILeaderboard leaderboard, LeaderboardRequestResult result, object parameters);

	/// <summary>
	/// firstEntryIndex is the 0-based rank of the first entry; entryCount is the size of the whole board.
	/// </summary>
	public delegate void LeaderboardScoreRequestHandler(ILeaderboard leaderboard, LeaderboardRequestResult result, IEnumerable<ILeaderboardEntry> entries, int firstEntryIndex, int entryCount, object parameters);

	/// <summary>
	/// Finds leaderboards by name; results arrive through the handlers, possibly on a later frame.
	/// </summary>
	public interface ILeaderboardManager : IDisposable
	{
		void RequestLeaderboard(PlayerIndex playerIndex, string name, ScoreLocations location, ScorePeriod period, object parameters, LeaderboardRequestHandler leaderboardReceivedHandler);
	}

	public interface ILeaderboard
	{
		void RequestScoresAroundPlayer(PlayerIndex playerIndex, int rowsBelow, int rowsAfter, object parameters, LeaderboardScoreRequestHandler entriesReceivedHandler);
		void SubmitScore(PlayerIndex playerIndex, int score, List<int> extraData, bool overwrite = false);
	}

	public interface ILeaderboardEntry
	{
		/// <summary>
		/// 0-based.
		/// </summary>
		int GlobalRank { get; }
		string Gamertag { get; }
		int Score { get; }
	}
}
