/// <summary>
/// Two camera projection modes, with ORTHOGRAPHIC as the zero default value.
/// </summary>
public enum ECameraMode 
{
    ORTHOGRAPHIC,
    PERSPECTIVE
}
