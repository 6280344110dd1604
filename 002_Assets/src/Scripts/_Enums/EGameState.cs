/// <summary>
/// Application states, with NONE as the zero default value.
/// </summary>
public enum EGameState
{
    NONE,
    PLAYING,
    PAUSED,
    CLOSING,
    LOGIN,
    FILE_MANAGER
}
