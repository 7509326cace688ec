/*
 * Holds process-wide game state in static fields: the main player, the chosen setup and the game
 * data that setup builds. Callers set a setup, then StartGame asks it for game data. Rounds are
 * reached through that data, and Clear disposes it and forgets both data and setup.
 */
namespace Lorrevia.GameUtils.Mode
{
    public static class GameManager
    {
        static PlayerIndex? mainPlayerIndex = null;
        public static PlayerIndex? MainPlayerIndex { get { return mainPlayerIndex; } }

        static IGameSetup currentSetup = null;
        public static IGameSetup CurrentSetup { get { return currentSetup; } }

        static IGameData gameData = null;
        public static IGameData GameData { get { return gameData; } }

        public static T GetGameData<T>() where T : class, IGameData
        {
            return gameData as T;
        }

        public static bool TryGetGameData<T>(out T result) where T : class, IGameData
        {
            // A null gameData fails the is check too, so the method returns false when no game has
            // started.
            if(!(gameData is T))
            {
                result = null;
                return false;
            }

            result = gameData as T;
            return true;
        }
        
        public static IGameRound CurrentRound
        {
            get
            {
                return gameData?.CurrentRound;
            }
        }

        public static T GetCurrentRound<T>() where T : class, IGameRound
        {
            return gameData?.CurrentRound as T;
        }

        public static bool TryGetCurrentRound<T>(out T result) where T : class, IGameRound
        {
            if(gameData == null)
            {
                result = null;
                return false;
            }
            // Returns false both when there is no current round and when the round is not a T.
            result = gameData.CurrentRound as T;
            return result != null;
        }

        public static void SetMainPlayer(PlayerIndex playerIndex)
        {
            mainPlayerIndex = playerIndex;
        }

        public static void ClearMainPlayer()
        {
            mainPlayerIndex = null;
        }

        public static void SetSetup(IGameSetup setup)
        {
            currentSetup = setup;
        }

        public static void StartGame()
        {
            // Needs SetSetup first, since a null setup throws here. Only Clear disposes the game
            // data; this method simply replaces the reference.
            gameData = currentSetup.SetupGameData();
        }

        public static void PrepareNextRound()
        {
            gameData?.PrepareNextRound();
        }

        public static void Clear()
        {
            // The main player index survives Clear and must be reset with ClearMainPlayer.
            gameData?.Dispose();
            
            gameData = null;
            currentSetup = null;
        }

    }
}
