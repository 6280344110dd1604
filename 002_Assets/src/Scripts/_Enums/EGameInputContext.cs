/// <summary>
/// Input subscription priority of gameplay shortcuts (cast to int, lower = served first).
/// </summary>
public enum EGameInputContext
{
    Gameplay = 5
}
