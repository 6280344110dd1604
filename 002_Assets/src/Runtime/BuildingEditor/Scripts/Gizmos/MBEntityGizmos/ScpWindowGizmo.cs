/*
 * Adds one draggable handle for an opening's bottom edge on top of the inherited opening handles.
 * InitializeHandles builds it after the base handles and keeps it on a segment whose two end
 * points are private world points. UpdateHandles then places the handle and both segment ends from
 * the opening's current geometry. Dragging the handle rewrites the opening's height and base
 * offset from the handle's world Y. The handle is appended to the handle and sub-gizmo lists, so
 * the base class processes it with the inherited ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpWindowGizmo : ScpSurfaceOpeningGizmo
{
    protected ScpWorldPoint openingBottomHandleWP;
    protected ScpWorldPointGizmo openingBottomHandleGizmo;

    /// <summary>
    /// End points of the segment constraint that bounds the bottom handle's drag; they are
    /// repositioned in every UpdateHandles call.
    /// </summary>
    protected ScpWorldPoint openingBottomHandleMinWP;
    protected ScpWorldPoint openingBottomHandleMaxWP;

    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = base.GetAllGizmosHandles();

        handles.Add(openingBottomHandleGizmo.GetHandle());
        return handles;
    }

    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> subGizmos = base.GetSubGizmos();

        subGizmos.Add(openingBottomHandleGizmo);

        return subGizmos;
    }

    public override void InitializeHandles()
    {
        base.InitializeHandles();
        InitializeOpeningBottomHandle();
    }

    /// <summary>
    /// Creates handles gizmo for the opening bottom
    /// </summary>
    public void InitializeOpeningBottomHandle()
    {
        // Both constraint ends start at the base segment ends here; UpdateHandles later moves them
        // to a vertical range above the segment middle.
        openingBottomHandleMinWP = openingBaseSegment.GetPointA().Clone();
        openingBottomHandleMaxWP = openingBaseSegment.GetPointB().Clone();

        List<ScpPositionConstraint> bottomGizmoHandlePositionConstraints = new List<ScpPositionConstraint>();
        bottomGizmoHandlePositionConstraints.Add(new ScpSegmentConstraint(openingBottomHandleMinWP, openingBottomHandleMaxWP));

        // The handle point is created only on the first call and kept afterwards, while the
        // constraint points and the gizmo are rebuilt on each call.
        if (openingBottomHandleWP == null)
        {
            openingBottomHandleWP = openingBaseSegment.GetPointA().Clone();
        }

        openingBottomHandleGizmo = openingBottomHandleWP.InitializeGizmo(GetToolOwner(),
                                                                         openingVisualParams.handlesVisualParams,
                                                                         EGizmoMode.ACTIVE,
                                                                         bottomGizmoHandlePositionConstraints,
                                                                         null,
                                                                         true,
                                                                         transform);

        // Start and end of grabbing reuse the shared opening handlers; only the per-move update is
        // specific to the bottom handle.
        openingBottomHandleGizmo.GetHandle().onStartGrabbing += OnOpeningHandleStartMoving;
        openingBottomHandleGizmo.GetHandle().onUpdateGrabbing += OnOpeningBottomHandleMoveUpdate;
        openingBottomHandleGizmo.GetHandle().onEndGrabbing += OnOpeningHandleEndMoving;

    }

    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // For windows the inherited bottom segment gizmo is always disabled, and the bottom handle
        // is active only while the whole gizmo is active.
        if (subGizmo == openingBottomSegmentGizmo)
        {
            return EGizmoMode.DISABLED;
        }
        else if (subGizmo == openingBottomHandleGizmo)
        {
            return gizmoMode == EGizmoMode.ACTIVE ? EGizmoMode.ACTIVE : EGizmoMode.DISABLED;
        }

        return base.GetSubGizmoMode(subGizmo);
    }

    protected override void UpdateHandles()
    {
        base.UpdateHandles();

        Vector3 handleNormalOffset = GetHandleNormalOffset();

        Vector3 openingPointAWP = openingBaseSegment.GetPointA().GetWorldPosition();
        Vector3 openingPointBWP = openingBaseSegment.GetPointB().GetWorldPosition();
        Vector3 openingDirection = openingBaseSegment.GetWorldDirection();
        float openingLenght = openingBaseSegment.GetLength();

        float openingHeight = opening.GetOpeningHeight();
        float baseHeightOffset = opening.GetBaseHeightOffset();

        // The handle sits at the middle of the base segment, raised by the base offset. With A at
        // (0,0,0), direction x, length 2 and offset 0.9, the base position is (1,0.9,0) before the
        // normal offset.
        Vector3 openingBottomHandleBaseWorldPos = openingPointAWP + openingDirection * openingLenght * 0.5f + Vector3.up * baseHeightOffset;
        openingBottomHandleGizmo.GetWorldPoint().SetWorldPosition(openingBottomHandleBaseWorldPos + handleNormalOffset);

        Vector3 openingBottomSegmentBaseWorldPos = openingBaseSegment.GetMiddleWorldPos();
        // The drag range runs from the segment middle, where the offset is 0, up to
        // MIN_OPENING_HEIGHT below the height handle, which bounds how close the bottom can get to
        // the top.
        openingBottomHandleMinWP.SetWorldPosition(openingBottomSegmentBaseWorldPos + handleNormalOffset);
        openingBottomHandleMaxWP.SetWorldPosition(openingHeightHandleWPGizmo.GetWorldPoint().GetWorldPosition() - Vector3.up * ScpSurfaceOpening.MIN_OPENING_HEIGHT + handleNormalOffset);

        // The side handles sit on each segment end at the opening's mid-height; offset 0.9 and
        // height 1.2 give a Y of 1.5.
        Vector3 leftHandleBaseWorldPos = openingPointAWP + Vector3.up * (baseHeightOffset + (openingHeight / 2));
        openingLeftHandleGizmo.GetWorldPoint().SetWorldPosition(leftHandleBaseWorldPos + handleNormalOffset);

        Vector3 rightHandleBaseWorldPos = openingPointBWP + Vector3.up * (baseHeightOffset + (openingHeight / 2));
        openingRightHandleGizmo.GetWorldPoint().SetWorldPosition(rightHandleBaseWorldPos + handleNormalOffset);
    }

    /// <summary>
    /// Called when the opening bottom handle is grabbed and moved with the mouse
    /// </summary>
    public void OnOpeningBottomHandleMoveUpdate()
    {
        // The top stays at the height handle, so the height is top Y minus handle Y, and the
        // offset is handle Y minus the Y of base point A. For example, top 2.1, handle 0.9 and A
        // at 0 give height 1.2 and offset 0.9.
        float openingHeight = openingHeightHandleWPGizmo.GetWorldPoint().GetWorldPosition().y - openingBottomHandleGizmo.GetWorldPoint().GetWorldPosition().y;
        float baseHeightOffset = openingBottomHandleGizmo.GetWorldPoint().GetWorldPosition().y - openingBaseSegment.GetPointA().GetWorldPosition().y;

        opening.SetOpeningHeight(openingHeight, false, true);
        opening.SetBaseHeightOffset(baseHeightOffset, false, true);

        OnOpeningHandleUpdateMoving();
    }

}
