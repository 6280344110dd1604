/// <summary>
/// Holds the game state (input, events and level access need PLAYING) and whether Unity's test runner drives the program.
/// </summary>
public static class ScpStateManager
{
    private static EGameState gameState = EGameState.NONE;

    public static EGameState GetGameState()
    {
        return gameState;
    }

    public static void SetGameState(EGameState newGameState)
    {
        if (gameState == newGameState)
        {
            return;
        }

        ScpLog.Debug($"Game state {gameState} -> {newGameState}", LogCategories.SETTINGS);
        gameState = newGameState;
    }

    public static bool IsInTestMode()
    {
        // Unity's EditMode/PlayMode test runner is not part of this program: its tests start the editor as the Player does.
        return false;
    }
}
