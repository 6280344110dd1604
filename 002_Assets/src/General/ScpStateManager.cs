/// <summary>
/// Holds the game state (input, events and level access need PLAYING) and whether tests drive the program.
/// </summary>
public static class ScpStateManager
{
    private static EGameState gameState = EGameState.NONE;
    private static bool isInTestMode = false;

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
        return isInTestMode;
    }

    public static void SetIsInTestMode(bool newIsInTestMode)
    {
        isInTestMode = newIsInTestMode;
    }
}
