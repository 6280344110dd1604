/// <summary>
/// Three transform tool kinds: movement, rotation, and scale.
/// </summary>
public enum ETransformToolType 
{
    Movement,
    Rotation,
    Scale
}
