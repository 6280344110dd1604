/*
 * Door gizmo type with no members, which ScpDoor passes as its gizmo type.
 */
using UnityEngine;

public class ScpDoorGizmo : ScpSurfaceOpeningGizmo
{
}
