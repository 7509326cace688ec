/*
 * Abstract base whose SetupGameData builds the game data for GameManager.StartGame.
 */
namespace Lorrevia.GameUtils.Mode
{
    public abstract class GameSetup : IGameSetup
    {
        public abstract IGameData SetupGameData();
    }    
}
