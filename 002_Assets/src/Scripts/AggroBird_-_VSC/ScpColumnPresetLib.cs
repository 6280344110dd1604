/// <summary>
/// Serializable ScpLib subclass that adds no members of its own.
/// </summary>
[System.Serializable]
public class ScpColumnPresetLib : ScpLib
{
}
