/// <summary>
/// Five gizmo modes, with DISABLED as the zero default value.
/// </summary>
public enum EGizmoMode
{
    DISABLED,
    PASSIVE,
    ACTIVE,
    WALL_AIMED,
    SEGMENT_DISABLED_WP_PASSIVE
}
