/*
 * Disposable round that can be finished and exposes an event taking an IGameRound.
 */
using System;

namespace Lorrevia.GameUtils.Mode
{
	public interface IGameRound : IDisposable
	{
		void FinishRound();

		event Action<IGameRound> OnRoundFinished;
	}
}
