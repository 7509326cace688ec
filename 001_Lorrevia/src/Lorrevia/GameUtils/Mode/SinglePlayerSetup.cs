/*
 * Setup base that records the single player's index while leaving game data creation to
 * subclasses.
 */
namespace Lorrevia.GameUtils.Mode
{
    public abstract class SinglePlayerSetup : GameSetup
    {
        PlayerIndex playerIndex;
        public SinglePlayerSetup(PlayerIndex index)
        {
            playerIndex = index;
        }

        public PlayerIndex PlayerIndex { get { return playerIndex; } }
    }
}
