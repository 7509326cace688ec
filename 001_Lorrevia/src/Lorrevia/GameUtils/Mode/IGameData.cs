/*
 * Disposable game data holding the current round, with calls to prepare, end and clear rounds.
 */
using System;

namespace Lorrevia.GameUtils.Mode
{
	public interface IGameData : IDisposable
	{
		IGameRound CurrentRound { get; }

		void PrepareNextRound();

		void RoundEnded();

		void ClearRound();
	}
}
