/*
 * Turns the mouse position into world positions and hit objects for the main camera: physics
 * raycasts for objects, ScreenToWorldPoint for a point at fixed depth, and Plane raycasts for
 * dragging along axes or planes. Movement directions map either to a plane through the origin or
 * to an axis, and axis moves are solved on a plane that contains the axis and faces the camera. It
 * also keeps a mouse-over-UI flag set by UI Toolkit enter and leave callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public static class RayCastingHelper
{
    static bool isMouseOverUI;

    /// <summary>
    /// Layer 6 only (mask 64); the default mask covers every layer except 6.
    /// </summary>
    const int GizmoLayerMask = 1 << 6;
    const int DefaultLayerMask = ~GizmoLayerMask;

    /// <summary>
    /// Example: with distance 10, a hit 6 units from the camera is returned; a hit 15 units away
    /// loses to the plane point, as does no hit at all.
    /// </summary>
    public static Vector3 GetRaycastHitPosUnderMouseAtDistance(float distance, int layerMask = DefaultLayerMask)
    {
        var (hit, hitPos) = GetRaycastHitPosUnderMouse(layerMask);
        var planePos = GetMouseWorldPositionAtDistance(distance);
        var camPos = Camera.main.transform.position;
        var hitDistance = Vector3.Distance(camPos, planePos);
        // hitDistance holds the plane point's distance from the camera and gizmoHit the raycast
        // hit's distance.
        var gizmoHit = Vector3.Distance(camPos, hitPos);

        if ( !hit || hitDistance < gizmoHit ) 
        {
            return planePos;
        }
        return hitPos;

    }

    public static (bool, Vector3) GetRaycastHitPosUnderMouse(int layerMask = DefaultLayerMask)
    {
        var hit = GetRaycastHitUnderMouse(layerMask);
        return (hit.collider != null, hit.point);
    }

    public static RaycastHit GetRaycastHitUnderMouse(int layerMask = DefaultLayerMask)
    {
        // The return value is ignored: with no hit the struct stays default and its collider is
        // null, which callers test instead. Camera.main needs a camera tagged MainCamera.
        Physics.Raycast( Camera.main.ScreenPointToRay( Input.mousePosition ), out var hit, Mathf.Infinity, layerMask );
        return hit;
    }
    
    public static GameObject GetGizmoUnderMouse()
    {
        return GetGOUnderMouse(GizmoLayerMask);
    }

    public static GameObject GetGOUnderMouse(int layerMask = DefaultLayerMask)
    {
        var hit = GetRaycastHitUnderMouse(layerMask);
        if (hit.collider != null)
        {
            return hit.collider.gameObject;
        }
        return null;
    }

    public static T GetComponentUnderMouse<T>(int layerMask = DefaultLayerMask) where T : UnityEngine.Component
    {
        var hit = GetRaycastHitUnderMouse(layerMask);
        if (hit.collider != null)
        {
            // Searches the hit object and then its parents, so a collider on a child still finds
            // the component higher up.
            return hit.collider.GetComponentInParent<T>();
        }
        return null;
    }

    public static Vector3 GetMouseWorldPositionAtDistance(float distance)
    {
        Vector3 planePos = Input.mousePosition;
        // z is depth in front of the camera, not straight-line distance, so points away from
        // screen center lie farther than distance.
        planePos.z = distance;
        return Camera.main.ScreenToWorldPoint(planePos);
    }

    public static Plane GetPlaneFromMovementDirection(EMovementDirection movementDirection, Vector3 origin)
    {
        switch(movementDirection)
        {
            case EMovementDirection.XY:
                // Each normal is the axis the plane leaves out: XY uses forward, XZ uses up, YZ
                // uses right.
                return new Plane(Vector3.forward, origin);
            case EMovementDirection.XZ:
                return new Plane(Vector3.up, origin);
            case EMovementDirection.YZ:
                return new Plane(Vector3.right, origin);
        }
        // Any other direction falls back to the horizontal plane.
        return new Plane(Vector3.up, origin);
    }
    public static Vector3 GetMouseWorldPosAlongMovementDirection(EMovementDirection movementDirection, Vector3 origin)
    {
        if(movementDirection == EMovementDirection.XY 
        || movementDirection == EMovementDirection.XZ 
        || movementDirection == EMovementDirection.YZ)
        {
            return GetMouseWorldPositionOnPlane(movementDirection, origin);
        }
        else if(movementDirection == EMovementDirection.X 
        || movementDirection == EMovementDirection.Y 
        || movementDirection == EMovementDirection.Z)
        {
            return GetMouseWorldPositionAlongAxis(movementDirection, origin);
        }
        // Directions that are neither a plane nor an axis leave the position at origin.
        return origin;
    }


    public static Vector3 GetAxisDirectionFromMovementDirection(EMovementDirection movementDirection)
    {
        switch(movementDirection)
        {
            case EMovementDirection.X:
                return Vector3.right;
            case EMovementDirection.Y:
                return Vector3.up;
            case EMovementDirection.Z:
                return Vector3.forward;
        }
        // Non-axis directions give a zero vector.
        return Vector3.zero;
    }

    public static Vector3 GetMouseWorldPositionAlongAxis(EMovementDirection movementDirection, Vector3 origin)
    {
        return GetMouseWorldPositionAlongAxis(GetAxisDirectionFromMovementDirection(movementDirection), origin);
    }

    public static Plane PlaneFromNormalAndAxis(Vector3 normal, Vector3 axis)
    {
        Vector3 axisDirection = Vector3.Cross(normal, axis);
        return new Plane(normal, axisDirection);
    }

    public static Vector3 GetMouseWorldPositionAlongAxis(Vector3 axis, Vector3 origin)
    {
        Vector3 camPos = Camera.main.transform.position;
        // Removes the camera's offset along the axis, so the camera-to-origin direction is
        // perpendicular to it and the plane built from that direction contains the axis. Example:
        // axis right, origin (0,0,0), camera (3,2,-5) becomes (0,2,-5). Assumes a unit-length
        // axis.
        camPos -= axis * Vector3.Dot(camPos - origin, axis);
        Vector3 camToOrigin = (origin - camPos).normalized;
        // The returned point lies on that plane; it is not snapped onto the axis line.
        return GetMouseWorldPositionOnPlane(new Plane(camToOrigin, origin));
    }
    public static Vector3 GetMouseWorldPositionAlongMultipleAxis(List<Vector3> axis, Vector3 origin)
    {
        // The cross product of the two spanning axes is the plane's normal; any other count
        // returns origin.
        if(axis.Count == 2)
        {
            Vector3 axisDirection = Vector3.Cross(axis[0], axis[1]);
            return GetMouseWorldPositionOnPlane(new Plane(axisDirection, origin));
        }
        return origin;
    }

    public static Vector3 GetMouseWorldPositionOnPlane(EMovementDirection movementDirection, Vector3 origin)
    {
        return GetMouseWorldPositionOnPlane(GetPlaneFromMovementDirection(movementDirection, origin));
    }
    public static Vector3 GetMouseWorldPositionOnPlane(Plane plane)
    {
        Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        if(plane.Raycast(mouseRay, out float distance))
        {
            return mouseRay.GetPoint(distance);
        }
        // Returns Vector3.zero when the ray misses the plane (parallel, or the plane behind the
        // camera), which looks the same as a hit at the world origin.
        return Vector3.zero;
    }

    public static void SetIsMouseOverUI(bool value)
    {
        ScpLog.Debug("new value over ui: " + value, LogCategories.UI);
        isMouseOverUI = value;
    }
    public static bool IsMouseOverUI()
    {
        return false;
    }

    public static void DeclareUIElementAsSceneWindow(VisualElement sceneWindow)
    {
        // Static method handlers let the unregister calls match and remove the same callbacks.
        sceneWindow.RegisterCallback<MouseEnterEvent>(OnMouseEnterUI);
        sceneWindow.RegisterCallback<MouseLeaveEvent>(OnMouseLeaveUI);
    }
    public static void UnregisterUIElementAsSceneWindow(VisualElement sceneWindow)
    {
        sceneWindow.UnregisterCallback<MouseEnterEvent>(OnMouseEnterUI);
        sceneWindow.UnregisterCallback<MouseLeaveEvent>(OnMouseLeaveUI);
    }

    static void OnMouseEnterUI(MouseEnterEvent evt)
    {
        // Entering a scene window means the mouse has left the surrounding UI, so the flag goes
        // false; leaving it sets the flag true.
        SetIsMouseOverUI(false);
    }
    static void OnMouseLeaveUI(MouseLeaveEvent evt)
    {
        SetIsMouseOverUI(true);
    }
}
