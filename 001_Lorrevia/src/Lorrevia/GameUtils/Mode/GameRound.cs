/*
 * Base for a round tied to the persistent game data: finishing a round tells that data the round
 * ended, then notifies subscribers with the round.
 */
using System;

namespace Lorrevia.GameUtils.Mode
{
    public abstract class GameRound<T> : IGameRound, IDisposable where T : IGameData
    {
        protected T gameData;
        public T GameData { get { return gameData; } }

        public GameRound(T persistentData)
        {
            gameData = persistentData;
        }

        public event Action<IGameRound> OnRoundFinished;

        public abstract void PrepareStage();

        /// <summary>
        /// Overrides should call base to keep both steps.
        /// </summary>
        public virtual void FinishRound()
        {
            gameData.RoundEnded();
            OnRoundFinished?.Invoke(this);
        }

        public virtual void Dispose()
        {
            
        }
    }
}
