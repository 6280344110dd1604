/// <summary>
/// Three rotation modes: random, fixed, or sequential.
/// </summary>
public enum ERotationMode 
{
    RANDOM,
    FIXED,
    SEQUENTIAL
}
