/*
 * Rotation gizmo driven by left-click events. On press it finds the gizmo under the mouse, maps it
 * to the X, Y or Z circle, outlines it and marks rotation as started, and release removes the
 * outline and resets the state. UpdateRotating returns without applying any rotation. Visuals are
 * hidden on Awake and toggled with DisplayVisuals, and GetRotationAxis maps a direction to its
 * world axis.
 */
using UnityEngine;

public class RotationTool : MonoBehaviour
{
    /// <summary>
    /// This must be assigned, because Awake calls DisplayVisuals, which calls SetActive on it.
    /// </summary>
    [SerializeField] private GameObject visuals = null;

    [SerializeField] private GameObject xCircle = null;
    [SerializeField] private GameObject yCircle = null;
    [SerializeField] private GameObject zCircle = null;

    private GameObject selectedTool;

    private EMovementDirection currentMovementDirection = EMovementDirection.None;
    private bool isRotating = false;

    private Vector3 lastAngleDir;

    private Vector3 currentPlanesRot;

    public bool GetIsRotating() { return isRotating; }
    public void SetIsRotating(bool state) { isRotating = state; }

    public void SetCurrentMovementDirection(EMovementDirection direction) { currentMovementDirection = direction; }

    private EMovementDirection GetMoveDirectionFromAimedObj(GameObject aimedObj)
    {
        if (aimedObj == null)
        {
            return EMovementDirection.None;
        }

        // A hit counts for an axis if it is the circle itself or a direct child of it. The axes
        // are checked X, then Y, then Z, and the first match wins.
        if (aimedObj == xCircle || aimedObj.transform.parent.gameObject == xCircle)
        {
            return EMovementDirection.X;
        }

        if (aimedObj == yCircle || aimedObj.transform.parent.gameObject == yCircle)
        {
            return EMovementDirection.Y;
        }

        if (aimedObj == zCircle || aimedObj.transform.parent.gameObject == zCircle)
        {
            return EMovementDirection.Z;
        }

        return EMovementDirection.None;
    }

    private void Awake()
    {
        DisplayVisuals(false);
    }

    private void Update()
    {
    }

    public void UnHook()
    {

    }

    public void OnStartLeftClick()
    {
        GameObject aimedObj = RayCastingHelper.GetGizmoUnderMouse();

        EMovementDirection movementDirection = GetMoveDirectionFromAimedObj(aimedObj);
        if (movementDirection == EMovementDirection.None)
        {
            return;
        }

        // The stored and outlined object is the one actually hit, which may be a child of the
        // circle.
        selectedTool = aimedObj;
        OutlineHelper.OutlineObject(selectedTool, true);

        StartRotating(movementDirection);
    }

    public void OnLeftClickDown()
    {
        UpdateRotating();
    }

    public void OnEndLeftClick()
    {
        // A release with no rotation started does nothing, so a click that missed every circle has
        // no outline to clear.
        if (!isRotating)
        {
            return;
        }


        OutlineHelper.OutlineObject(selectedTool, false);
        selectedTool = null;

        EndRotating();
    }

    public void StartRotating(EMovementDirection movementDirection)
    {
        SetCurrentMovementDirection(movementDirection);

        SetIsRotating(true);

        OnStartRotating();
    }

    public void UpdateRotating()
    {
        if (!isRotating)
        {
            return;
        }
    }

    public void EndRotating()
    {
        SetCurrentMovementDirection(EMovementDirection.None);

        SetIsRotating(false);

        OnEndRotating();
    }

    public void DisplayVisuals(bool shouldDisplay)
    {
        visuals.SetActive(shouldDisplay);
    }

    public void OnStartRotating() { }
    public void OnEndRotating() { }

    /// <summary>
    /// Returns world axes; None or any other direction gives Vector3.zero.
    /// </summary>
    public static Vector3 GetRotationAxis(EMovementDirection movementDirection)
    {
        switch (movementDirection)
        {
            case EMovementDirection.X:
                return Vector3.right;

            case EMovementDirection.Y:
                return Vector3.up;

            case EMovementDirection.Z:
                return Vector3.forward;

            default:
                return Vector3.zero;
        }
    }
}
