/*
 * Draws and edits a wall opening as a group of gizmos: the opening's own base segment, four border
 * segments built above it, a size box spanning the wall thickness, and three draggable handles for
 * the height and the two sides. A serializable bundle of visual settings supplies the look of each
 * part. Create stores the opening and settings, pre-initializes with the tool, then Initialize
 * builds segments, box, segment gizmos and handles in that order. Each frame Update repositions
 * everything from the opening's data while active, or only picks the visible box face while
 * passive. Dragging a handle writes the opening's height or base segment points and drives a
 * modification tree manager through start, update and end calls; releasing a side handle refreshes
 * or creates that side's link to the wall base segment.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using EventType = ScpEvent.EventType;

/// <summary>
/// Visual settings for each part of the opening gizmo; the size box has an active and a passive
/// variant, swapped by SetGizmoMode.
/// </summary>
[Serializable]
public class ScpOpeningVisualParams
{
    public ScpSegmentVisualParams baseSegmentVisualParams;
    public ScpSegmentVisualParams borderVisualParams;
    public ScpWorldPointVisualParams handlesVisualParams;
    public ScpSizeBoxVisualParams borderSizeBoxVisualParams;
    public ScpSizeBoxVisualParams borderSizeBoxPassiveVisualParams;

    public ScpOpeningVisualParams(ScpSegmentVisualParams baseSegmentVisualParams,
                                  ScpSegmentVisualParams borderVisualParams,
                                  ScpWorldPointVisualParams handlesVisualParams,
                                  ScpSizeBoxVisualParams borderSizeBoxVisualParams,
                                  ScpSizeBoxVisualParams borderSizeBoxPassiveVisualParams)
    {
        this.baseSegmentVisualParams = baseSegmentVisualParams;
        this.borderVisualParams = borderVisualParams;
        this.handlesVisualParams = handlesVisualParams;
        this.borderSizeBoxVisualParams = borderSizeBoxVisualParams;
        this.borderSizeBoxPassiveVisualParams = borderSizeBoxPassiveVisualParams;
    }

    /// <summary>
    /// Calls Clone on each of the five members, so none of them may be null.
    /// </summary>
    public ScpOpeningVisualParams Clone()
    {
        return new ScpOpeningVisualParams(
            baseSegmentVisualParams.Clone(),
            borderVisualParams.Clone(),
            handlesVisualParams.Clone(),
            borderSizeBoxVisualParams.Clone(),
            borderSizeBoxPassiveVisualParams.Clone());
    }
}

public class ScpSurfaceOpeningGizmo : ScpGizmo
{
    // Gizmos
    // Square border
    protected Scp3DSegment openingBaseSegment;
    /// <summary>
    /// Top, left, right and bottom are built by InitializeSegments from copies of the base segment
    /// points and are owned here (Delete removes them); the base segment belongs to the opening.
    /// </summary>
    protected Scp3DSegment openingTopSegment;
    protected Scp3DSegment openingLeftSegment;
    protected Scp3DSegment openingRightSegment;
    protected Scp3DSegment openingBottomSegment;

    protected Scp3DSegmentGizmo openingBaseSegmentGizmo;
    protected Scp3DSegmentGizmo openingTopSegmentGizmo;
    protected Scp3DSegmentGizmo openingLeftSegmentGizmo;
    protected Scp3DSegmentGizmo openingRightSegmentGizmo;
    protected Scp3DSegmentGizmo openingBottomSegmentGizmo;

    // Height
    protected ScpWorldPoint openingHeightHandleWP;
    protected ScpWorldPointGizmo openingHeightHandleWPGizmo;
    /// <summary>
    /// Bounds of the height handle's segment constraint, created once and moved by UpdateHandles
    /// every active frame.
    /// </summary>
    protected ScpWorldPoint openingMinHeightWP;
    protected ScpWorldPoint openingMaxHeightWP;

    // Width
    protected ScpWorldPointGizmo openingLeftHandleGizmo;
    /// <summary>
    /// End points of the left handle's constraint; UpdateHandles places them at the wall base
    /// segment ends, raised to the opening's mid-height.
    /// </summary>
    protected ScpWorldPoint openingLeftHandleMinWP;
    protected ScpWorldPoint openingLeftHandleMaxWP;

    protected ScpWorldPointGizmo openingRightHandleGizmo;
    protected ScpWorldPoint openingRightHandleMinWP;
    protected ScpWorldPoint openingRightHandleMaxWP;

    // Opening size box
    protected ScpSizeBox borderSizeBox;

    // Data
    protected ScpSurfaceOpening opening;
    protected ScpOpeningVisualParams openingVisualParams;

    /// <summary>
    /// Created lazily from the opening's modification event tree on first use, then reused for
    /// every later drag.
    /// </summary>
    private ScpModificationTreeExecutionManager modificationTreeExecutionManager;

    public ScpSurfaceOpening GetOpening()
    {
        return opening;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return GetOpening();
    }

    /// <summary>
    /// The base segment gizmo supplies its own handles, and each of the three handle gizmos adds
    /// one; border segments and the box add none.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> allHandles = new List<ScpGizmoHandle>();

        allHandles.AddRange(openingBaseSegmentGizmo.GetAllGizmosHandles());
        allHandles.Add(openingHeightHandleWPGizmo.GetHandle());
        allHandles.Add(openingLeftHandleGizmo.GetHandle());
        allHandles.Add(openingRightHandleGizmo.GetHandle());

        return allHandles;
    }


    /// <summary>
    /// Keeps base segment points on the parent wall's base segment; with no parent wall the list is
    /// empty and the points are unconstrained.
    /// </summary>
    public static List<ScpPositionConstraint> GetOpeningSegmentPositionConstraints(ScpSurfaceOpening opening)
    {
        List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
        ScpWall wall = opening.GetParentWall();
        if (wall != null)
        {
            Scp3DSegment wallBaseSegment = wall.GetWallBaseSegment();
            positionConstraints.Add(new ScpSegmentConstraint(wallBaseSegment));
        }
        return positionConstraints;
    }

    /// <summary>
    /// Null is passed as the base segment gizmo's snapping settings.
    /// </summary>
    public static ScpSnappingSettings GetOpeningSegmentSnappingSettings()
    {
        return null;
    }

    /// <summary>
    /// When borderSizeBox is null the null-conditional yields null, and that null is still added as
    /// the first entry.
    /// </summary>
    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> subGizmos = new List<ScpGizmo>();
        subGizmos.Add(borderSizeBox?.GetSizeBoxGizmo());
        subGizmos.Add(openingBaseSegmentGizmo);
        subGizmos.Add(openingTopSegmentGizmo);
        subGizmos.Add(openingLeftSegmentGizmo);
        subGizmos.Add(openingRightSegmentGizmo);
        subGizmos.Add(openingBottomSegmentGizmo);

        subGizmos.Add(openingHeightHandleWPGizmo);
        subGizmos.Add(openingLeftHandleGizmo);
        subGizmos.Add(openingRightHandleGizmo);

        return subGizmos;
    }

    /// <summary>
    /// ACTIVE uses the active box settings and resets face visibility with true; every other mode
    /// uses the passive settings and false.
    /// </summary>
    public override void SetGizmoMode(EGizmoMode gizmoMode)
    {
        base.SetGizmoMode(gizmoMode);

        // Change border size box visual params
        if (borderSizeBox != null)
        {
            ScpSizeBoxVisualParams visualParams = gizmoMode == EGizmoMode.ACTIVE ? openingVisualParams.borderSizeBoxVisualParams : openingVisualParams.borderSizeBoxPassiveVisualParams;
            borderSizeBox.GetSizeBoxGizmo().SetVisualParams(visualParams);

            bool reset = gizmoMode == EGizmoMode.ACTIVE;
            borderSizeBox.GetSizeBoxGizmo().ResetFacesVisibility(reset);
        }
    }

    public ScpModificationTreeExecutionManager GetModificationTreeExecutionManager()
    {
        if (modificationTreeExecutionManager == null)
        {
            modificationTreeExecutionManager = new ScpModificationTreeExecutionManager(opening.GetModificationEventTree());
        }
        return modificationTreeExecutionManager;
    }

    /// <summary>
    /// Active runs the full reposition; passive only updates which box face shows; DISABLED does
    /// nothing.
    /// </summary>
    void Update()
    {
        if (gizmoMode == EGizmoMode.ACTIVE)
        {
            UpdateGizmos();
        }
        else if (gizmoMode == EGizmoMode.PASSIVE)
        {
            UpdateBorderBoxFaceVisibility();
        }

    }

    // Static Method
    #region Static Method
    public static T Create<T>(T existingOpeningGizmo,
                                 ScpSurfaceOpeningTool surfaceOpeningTool,
                                 Transform parentTransform,
                                 ScpSurfaceOpening opening,
                                 EGizmoMode gizmoMode,
                                 ScpOpeningVisualParams openingVisualParams)
        where T : ScpSurfaceOpeningGizmo
    {
        // Reuses the given gizmo, otherwise makes a new GameObject carrying a component of type T.
        if (existingOpeningGizmo == null)
        {
            GameObject openingGizmoSO = new GameObject("OpeningGizmo");
            existingOpeningGizmo = openingGizmoSO.AddComponent<T>();
        }

        // Set parent
        if (parentTransform != null)
        {
            // Zeroing local position and rotation puts the gizmo at its parent's origin and
            // orientation.
            existingOpeningGizmo.transform.SetParent(parentTransform);
            existingOpeningGizmo.transform.localPosition = Vector3.zero;
            existingOpeningGizmo.transform.localRotation = Quaternion.identity;
        }

        // Initialize
        existingOpeningGizmo.SetProperties(opening, gizmoMode, openingVisualParams);
        // SetProperties must come first because Initialize reads opening and openingVisualParams.
        existingOpeningGizmo.PreInitialize(surfaceOpeningTool, true);
        existingOpeningGizmo.Initialize();

        return existingOpeningGizmo;
    }

    #endregion

    #region Initialization

    public void SetProperties(ScpSurfaceOpening opening, EGizmoMode gizmoMode, ScpOpeningVisualParams openingVisualParams)
    {
        this.opening = opening;
        this.openingVisualParams = openingVisualParams;
        this.gizmoMode = gizmoMode;
    }

    /// <summary>
    /// Order matters: segments before their gizmos, and handles after segments because the side
    /// handles start from openingTopSegment's points; base.Initialize runs last.
    /// </summary>
    public override void Initialize()
    {
        // Init segments
        InitializeSegments();
        InitializeBorderSizeBox();

        // Init gizmos
        InitializeSegmentsGizmos();
        InitializeBorderSizeBoxGizmos();

        // Init Handles
        InitializeHandles();

        // Set to active mode
        base.Initialize();
    }

    public override void BindListeners()
    {
        base.BindListeners();
    }

    public override void UnbindListeners()
    {
        // Unbind ScpGizmoHandle`s onMovingAction
        openingHeightHandleWPGizmo.GetHandle().onUpdateGrabbing -= OnOpeningHeightHandleUpdateMoving;

        // Call base
        base.UnbindListeners();
    }

    /// <summary>
    /// Only the four segments created in InitializeSegments are deleted; the base segment stays
    /// with the opening.
    /// </summary>
    public override void Delete()
    {
        // Delete Segments(middle segment is not managed by Scp3DSegment)
        openingTopSegment.Delete();
        openingLeftSegment.Delete();
        openingRightSegment.Delete();
        openingBottomSegment.Delete();

        // Call base
        base.Delete();
    }

    /// <summary>
    /// Example: base A (0,0,0), B (2,0,0), base offset 0.9, height 1.2 gives the bottom corners at
    /// y 0.9 and the top corners at y 2.1.
    /// </summary>
    public void InitializeSegments()
    {
        openingBaseSegment = opening.GetOpeningBaseSegment();

        // Get point absolute height
        float absoluteBaseHeight = opening.GetBaseHeightOffset();
        float openingHeight = opening.GetOpeningHeight();

        // Create World Points
        ScpWorldPoint bottomLeftWP = openingBaseSegment.GetPointA().Clone(false).Move(Vector3.up * absoluteBaseHeight, true);
        ScpWorldPoint bottomRightWP = openingBaseSegment.GetPointB().Clone(false).Move(Vector3.up * absoluteBaseHeight, true);
        ScpWorldPoint topLeftWP = bottomLeftWP.Clone(false).Move(Vector3.up * openingHeight, true);
        ScpWorldPoint topRightWP = bottomRightWP.Clone(false).Move(Vector3.up * openingHeight, true);

        // Create Segments
        openingTopSegment = Scp3DSegment.Create(null, topLeftWP, topRightWP, openingBaseSegment.GetParentEntity(), true);
        openingLeftSegment = Scp3DSegment.Create(null, bottomLeftWP, topLeftWP, openingBaseSegment.GetParentEntity(), false);
        openingRightSegment = Scp3DSegment.Create(null, bottomRightWP, topRightWP, openingBaseSegment.GetParentEntity(), false);
        openingBottomSegment = Scp3DSegment.Create(null, bottomLeftWP, bottomRightWP, openingBaseSegment.GetParentEntity(), true);
    }

    /// <summary>
    /// The early return keeps an existing box when Initialize runs again; UpdateBorderSizeBox later
    /// sets its center and size.
    /// </summary>
    public void InitializeBorderSizeBox()
    {
        if (borderSizeBox != null)
        {
            return;
        }

        // Create opening size box
        borderSizeBox = ScpSizeBox.Create(borderSizeBox, this, Vector3.zero, Vector3.one, Vector3.zero, false);
    }

    /// <summary>
    /// The box gizmo starts PASSIVE but with the active settings; SetGizmoMode swaps them when the
    /// mode changes.
    /// </summary>
    public void InitializeBorderSizeBoxGizmos()
    {
        // Init gizmos
        borderSizeBox.InitializeGizmo(GetToolOwner(), transform, EGizmoMode.PASSIVE, openingVisualParams.borderSizeBoxVisualParams);
    }

    /// <summary>
    /// The base segment gizmo is active and held to the wall; grabbing either end starts a
    /// modification, and releasing it runs that side's end handler, which relinks the point to the
    /// wall. The border gizmos are passive and unconstrained.
    /// </summary>
    public void InitializeSegmentsGizmos()
    {
        // Create segments gizmos
        // Base
        openingBaseSegmentGizmo = openingBaseSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.ACTIVE, true, openingVisualParams?.baseSegmentVisualParams, GetOpeningSegmentPositionConstraints(opening), GetOpeningSegmentSnappingSettings());
        ScpGizmoHandle pointAHandle = openingBaseSegmentGizmo.GetPointAGizmo().GetHandle();
        pointAHandle.onStartGrabbing += OnOpeningHandleStartMoving;
        pointAHandle.onEndGrabbing += OnBaseSegmentLeftHandleEndMoving;

        ScpGizmoHandle pointBHandle = openingBaseSegmentGizmo.GetPointBGizmo().GetHandle();
        pointBHandle.onStartGrabbing += OnOpeningHandleStartMoving;
        pointBHandle.onEndGrabbing += OnBaseSegmentRightHandleEndMoving;


        // Others
        openingTopSegmentGizmo = openingTopSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.PASSIVE, true, openingVisualParams.borderVisualParams);
        openingLeftSegmentGizmo = openingLeftSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.PASSIVE, false, openingVisualParams.borderVisualParams);
        openingRightSegmentGizmo = openingRightSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.PASSIVE, false, openingVisualParams.borderVisualParams);
        openingBottomSegmentGizmo = openingBottomSegment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.PASSIVE, false, openingVisualParams.borderVisualParams);
    }
    /// <summary>
    /// Height handle first, then left and right; virtual so subclasses can change the set.
    /// </summary>
    public virtual void InitializeHandles()
    {
        InitializeOpeningHeightHandle();
        InitializeOpeningLeftHandle();
        InitializeOpeningRightHandle();
    }

    /// <summary>
    /// Min, max and handle points are created only when null, so a repeated call keeps them; they
    /// start as copies of base point A, and UpdateHandles moves them into place.
    /// </summary>
    private void InitializeOpeningHeightHandle()
    {
        // Height constraint
        if (openingMinHeightWP == null)
        {
            openingMinHeightWP = openingBaseSegment.GetPointA().Clone(false);
        }
        if (openingMaxHeightWP == null)
        {
            openingMaxHeightWP = openingBaseSegment.GetPointA().Clone(false);
        }

        List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
        positionConstraints.Add(new ScpSegmentConstraint(openingMinHeightWP, openingMaxHeightWP));

        // Height Handle
        if (openingHeightHandleWP == null)
        {
            openingHeightHandleWP = openingBaseSegment.GetPointA().Clone(false);
        }
        openingHeightHandleWPGizmo = openingHeightHandleWP.InitializeGizmo(GetToolOwner(),
                                                                           openingVisualParams.handlesVisualParams,
                                                                           EGizmoMode.ACTIVE,
                                                                           positionConstraints,
                                                                           null,
                                                                           true,
                                                                           transform);

        // The height drag rewrites the opening height on every update and only ends the
        // modification on release, since the base segment does not move.
        openingHeightHandleWPGizmo.GetHandle().onStartGrabbing += OnOpeningHandleStartMoving;
        openingHeightHandleWPGizmo.GetHandle().onUpdateGrabbing += OnOpeningHeightHandleUpdateMoving;
        openingHeightHandleWPGizmo.GetHandle().onEndGrabbing += OnOpeningHandleEndMoving;
    }

    /// <summary>
    /// The constraint points are re-cloned on each call; the handle starts at top segment point A,
    /// and its drag moves base point A.
    /// </summary>
    public void InitializeOpeningLeftHandle()
    {
        // Width constraint
        openingLeftHandleMinWP = openingBaseSegment.GetPointA().Clone(false);
        openingLeftHandleMaxWP = openingBaseSegment.GetPointB().Clone(false);

        List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
        positionConstraints.Add(new ScpSegmentConstraint(openingLeftHandleMinWP, openingLeftHandleMaxWP));

        ScpWorldPoint handleWP = openingTopSegment.GetPointA().Clone(false);
        openingLeftHandleGizmo = ScpWorldPointGizmo.Create(openingLeftHandleGizmo,
                                                           GetToolOwner(),
                                                           transform,
                                                           handleWP,
                                                           EGizmoMode.ACTIVE,
                                                           positionConstraints,
                                                           null,
                                                           openingVisualParams.handlesVisualParams);

        openingLeftHandleGizmo.GetHandle().onStartGrabbing += OnOpeningHandleStartMoving;
        openingLeftHandleGizmo.GetHandle().onUpdateGrabbing += OnOpeningLeftHandleMoveUpdate;
        openingLeftHandleGizmo.GetHandle().onEndGrabbing += OnBaseSegmentLeftHandleEndMoving;
    }

    /// <summary>
    /// Mirror of the left handle, driving base point B instead of A.
    /// </summary>
    public void InitializeOpeningRightHandle()
    {
        // Width constraint
        openingRightHandleMinWP = openingBaseSegment.GetPointA().Clone(false);
        openingRightHandleMaxWP = openingBaseSegment.GetPointB().Clone(false);

        List<ScpPositionConstraint> positionConstraints = new List<ScpPositionConstraint>();
        positionConstraints.Add(new ScpSegmentConstraint(openingRightHandleMinWP, openingRightHandleMaxWP));

        ScpWorldPoint handleWP = openingTopSegment.GetPointB().Clone(false);
        openingRightHandleGizmo = ScpWorldPointGizmo.Create(openingRightHandleGizmo,
                                                            GetToolOwner(),
                                                            transform,
                                                            handleWP,
                                                            EGizmoMode.ACTIVE,
                                                            positionConstraints,
                                                            null,
                                                            openingVisualParams.handlesVisualParams);

        openingRightHandleGizmo.GetHandle().onStartGrabbing += OnOpeningHandleStartMoving;
        openingRightHandleGizmo.GetHandle().onUpdateGrabbing += OnOpeningRightHandleMoveUpdate;
        openingRightHandleGizmo.GetHandle().onEndGrabbing += OnBaseSegmentRightHandleEndMoving;
    }
    #endregion

    // Gizmos

    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // Rules are checked in order. For an active opening outside creation preview with base
        // offset 0: the box is PASSIVE, the base segment DISABLED, the handles ACTIVE, and the
        // bottom, top, left and right segments DISABLED. With a nonzero offset the bottom segment
        // falls through to PASSIVE.
        if (gizmoMode == EGizmoMode.DISABLED)
        {
            return EGizmoMode.DISABLED;
        }

        // Border size box
        if (subGizmo == borderSizeBox?.GetSizeBoxGizmo())
        {
            // The box is hidden while the opening is only a creation preview.
            if (!opening.IsCreationPreview())
                return EGizmoMode.PASSIVE;
            else
                return EGizmoMode.DISABLED;
        }

        // Base Segment
        if (subGizmo == openingBaseSegmentGizmo)
        {
            // The base segment shows, passively, only during creation preview.
            if (!opening.IsCreationPreview())
            {
                return EGizmoMode.DISABLED;
            }
            else
            {
                return EGizmoMode.PASSIVE;
            }
        }

        // Handles
        if (subGizmo == openingHeightHandleWPGizmo ||
             subGizmo == openingLeftHandleGizmo ||
             subGizmo == openingRightHandleGizmo)
        {
            // Handles are usable only while the whole gizmo is ACTIVE.
            if (gizmoMode != EGizmoMode.ACTIVE)
            {
                return EGizmoMode.DISABLED;
            }

            return EGizmoMode.ACTIVE;
        }

        // Hide bottom gizmos if height is null
        if (subGizmo == openingBottomSegmentGizmo)
        {
            // With a tolerance of 0.0001 an offset of 0.00005 counts as zero; the bottom edge
            // would then lie on the base segment.
            bool isHeightOffsetNull = UnityExtensions.AlmostEqual(opening.GetBaseHeightOffset(), 0.0f, 0.0001f);
            if (isHeightOffsetNull)
            {
                return EGizmoMode.DISABLED;
            }
        }

        // Opening segments
        if (subGizmo == openingTopSegmentGizmo ||
             subGizmo == openingLeftSegmentGizmo ||
             subGizmo == openingRightSegmentGizmo)
        {
            // Top, left and right segments stay disabled whenever the parent is not DISABLED.
            return EGizmoMode.DISABLED;
        }

        // Active if not disabled
        return EGizmoMode.PASSIVE;
    }

    /// <summary>
    /// Box, then segments, then handles; GetHandleNormalOffset reads the box center that
    /// UpdateBorderSizeBox has just set. DISABLED skips repositioning but still calls base.
    /// </summary>
    public override void UpdateGizmos()
    {
        if (gizmoMode != EGizmoMode.DISABLED)
        {
            UpdateBorderSizeBox();
            UpdateSegments();
            UpdateHandles();
        }

        base.UpdateGizmos();
    }

    /// <summary>
    /// A negative dot product means the camera looks against the wall normal and shows the BACKWARD
    /// face. Example: normal (0,0,1), camera at z 5, box at z 0 gives direction (0,0,-1), dot -1,
    /// BACKWARD.
    /// </summary>
    protected void UpdateBorderBoxFaceVisibility()
    {
        if (borderSizeBox == null || opening.GetParentWall() == null)
        {
            return;
        }

        Vector3 cameraPosition = CameraController.GetRef(ECameraMode.PERSPECTIVE).transform.position;
        Vector3 cameraToBorderDirection = (borderSizeBox.GetBoxWorldCenter() - cameraPosition).normalized;
        Vector3 wallNormal = opening.GetParentWall().GetWallWorldNormal();
        float cosAngle = Vector3.Dot(cameraToBorderDirection, wallNormal);

        EFaceDirection re = cosAngle < 0 ? EFaceDirection.BACKWARD : EFaceDirection.FORWARD;
        borderSizeBox.GetSizeBoxGizmo().SetFaceVisibility(re, true, true);
    }
    /// <summary>
    /// Example: A (0,0,0), B (2,0,0), base offset 0.9, height 1.2, thicknesses 0.15 positive and
    /// 0.05 negative, normal (0,0,1) gives center (1, 1.5, 0.05) and size (2, 1.2, 0.2).
    /// </summary>
    protected void UpdateBorderSizeBox()
    {
        if (borderSizeBox == null || opening.GetParentWall() == null)
        {
            return;
        }

        Vector3 pointA = openingBaseSegment.GetPointA().GetWorldPosition();
        Vector3 pointB = openingBaseSegment.GetPointB().GetWorldPosition();
        float height = opening.GetOpeningHeight();
        float baseHeight = opening.GetBaseHeightOffset();

        float positiveThickness = opening.GetParentWall().GetWallPositiveThickness();
        float negativeThickness = opening.GetParentWall().GetWallNegativeThickness();
        Vector3 wallNormal = opening.GetParentWall().GetWallWorldNormal();

        Vector3 worldCenter = (pointA + (pointB - pointA) * 0.5f) + Vector3.up * (baseHeight + height * 0.5f) + wallNormal * (positiveThickness - negativeThickness) * 0.5f;
        Vector3 localSize = new Vector3(Vector3.Distance(pointA, pointB), opening.GetOpeningHeight(), positiveThickness + negativeThickness);

        borderSizeBox.SetCurrentWorldCenter(worldCenter);
        borderSizeBox.SetCurrentLocalSize(localSize);
    }
    /// <summary>
    /// Bottom is raised from the base segment by the base offset, and top is raised from the bottom
    /// just written; swapping the two steps would place top from stale bottom positions.
    /// </summary>
    protected void UpdateSegments()
    {
        float openingHeight = opening.GetOpeningHeight();
        float openingBaseHeight = opening.GetBaseHeightOffset();

        // Update bottom
        openingBottomSegment.GetPointA().SetWorldPosition(openingBaseSegment.GetPointA().GetWorldPosition() + Vector3.up * openingBaseHeight);
        openingBottomSegment.GetPointB().SetWorldPosition(openingBaseSegment.GetPointB().GetWorldPosition() + Vector3.up * openingBaseHeight);

        // Update Top
        openingTopSegment.GetPointA().SetWorldPosition(openingBottomSegment.GetPointA().GetWorldPosition() + Vector3.up * openingHeight);
        openingTopSegment.GetPointB().SetWorldPosition(openingBottomSegment.GetPointB().GetWorldPosition() + Vector3.up * openingHeight);
    }
    /// <summary>
    /// Pushes handles to the wall face nearer the camera: a camera on the normal side (dot &lt; 0)
    /// gives +positive thickness along the normal, otherwise -negative thickness; zero without a
    /// wall or perspective camera.
    /// </summary>
    protected Vector3 GetHandleNormalOffset()
    {
        // Handle normal offset to stick to wall top surface
        if (opening.GetParentWall() == null)
        {
            return Vector3.zero;
        }

        if (CameraController.GetRef(ECameraMode.PERSPECTIVE) == null)
        {
            return Vector3.zero;
        }

        Vector3 cameraPosition = CameraController.GetRef(ECameraMode.PERSPECTIVE).transform.position;
        Vector3 cameraToBorderDirection = (borderSizeBox.GetBoxWorldCenter() - cameraPosition).normalized;
        Vector3 wallNormal = opening.GetParentWall().GetWallWorldNormal();
        float yOffset = Vector3.Dot(cameraToBorderDirection, wallNormal) < 0 ? opening.GetParentWall().GetWallPositiveThickness() : -opening.GetParentWall().GetWallNegativeThickness();

        return wallNormal * yOffset;

    }
    /// <summary>
    /// The height handle is set even without a wall; the height bounds, side handles and side
    /// constraints need one and otherwise keep their last positions.
    /// </summary>
    protected virtual void UpdateHandles()
    {
        Vector3 normalOffset = GetHandleNormalOffset();

        // Width
        Vector3 pointA = openingBaseSegment.GetPointA().GetWorldPosition();
        Vector3 pointB = openingBaseSegment.GetPointB().GetWorldPosition();

        // Height
        Vector3 middlePos = openingBaseSegment.GetWorldDirection();
        float lenght = openingBaseSegment.GetLength();

        float openingHeight = opening.GetOpeningHeight();
        float absoluteBaseHeight = opening.GetBaseHeightOffset();
        // A plus half the length along the world direction, raised by offset plus height; for
        // offset 0.9 and height 1.2 the handle sits 2.1 above the base.
        Vector3 heightHandlePos = pointA + middlePos * lenght * 0.5f + Vector3.up * (absoluteBaseHeight + openingHeight);
        openingHeightHandleWPGizmo.GetWorldPoint().SetWorldPosition(heightHandlePos + normalOffset);

        if (opening.GetParentWall() == null)
        {
            return;
        }

        float wallHeight = opening.GetParentWall().GetWallHeight();

        Vector3 worldCenter = openingBaseSegment.GetMiddlePos();

        // Minimum is MIN_OPENING_HEIGHT above the base offset; the maximum is MAX_OPENING_HEIGHT
        // above the offset, capped by the wall height when the wall is lower.
        openingMinHeightWP.SetWorldPosition(worldCenter + Vector3.up * (ScpSurfaceOpening.MIN_OPENING_HEIGHT + absoluteBaseHeight) + normalOffset);
        openingMaxHeightWP.SetWorldPosition(worldCenter + Vector3.up * Mathf.Min(wallHeight, ScpSurfaceOpening.MAX_OPENING_HEIGHT + absoluteBaseHeight) + normalOffset);

        // Width
        Vector3 openingLeftHandlePos = pointA;
        openingLeftHandleGizmo.GetWorldPoint().SetWorldPosition(openingLeftHandlePos + normalOffset);

        Vector3 openingRightHandlePos = pointB;
        openingRightHandleGizmo.GetWorldPoint().SetWorldPosition(openingRightHandlePos + normalOffset);

        // Width constraint
        Vector3 wallPointA = opening.GetParentWall().GetWallBaseSegment().GetPointA().GetWorldPosition();
        Vector3 wallPointB = opening.GetParentWall().GetWallBaseSegment().GetPointB().GetWorldPosition();

        // Side handles may slide along the whole wall base line, at the opening's mid-height.
        openingLeftHandleMinWP.SetWorldPosition(wallPointA + Vector3.up * (absoluteBaseHeight + openingHeight / 2.0f) + normalOffset);
        openingLeftHandleMaxWP.SetWorldPosition(wallPointB + Vector3.up * (absoluteBaseHeight + openingHeight / 2.0f) + normalOffset);

        openingRightHandleMinWP.SetWorldPosition(wallPointA + Vector3.up * (absoluteBaseHeight + openingHeight / 2.0f) + normalOffset);
        openingRightHandleMaxWP.SetWorldPosition(wallPointB + Vector3.up * (absoluteBaseHeight + openingHeight / 2.0f) + normalOffset);
    }

    /// <summary>
    /// Height is the handle's y minus the base middle's y minus the base offset. Example: handle y
    /// 2.3, middle y 0, offset 0.9 gives 1.4. The debug lines show that height in red and the
    /// allowed range in green for one second.
    /// </summary>
    protected void OnOpeningHeightHandleUpdateMoving()
    {
        float absoluteBaseHeight = opening.GetBaseHeightOffset();
        Vector3 newCenterGlobalHandlePos = openingHeightHandleWPGizmo.GetHandle().transform.position;
        Vector3 openingMiddlePos = openingBaseSegment.GetMiddleWorldPos();
        float height = newCenterGlobalHandlePos.y - openingMiddlePos.y - absoluteBaseHeight;

        Debug.DrawLine(openingMiddlePos, openingMiddlePos + Vector3.up * height, Color.red, 1.0f);
        Debug.DrawLine(openingMinHeightWP.GetWorldPosition(), openingMaxHeightWP.GetWorldPosition(), Color.green, 1.0f);

        // Set opening height without snapping to avoid weird opening segment jump
        opening.SetOpeningHeight(height, false, true);

        OnOpeningHandleUpdateMoving();
    }

    /// <summary>
    /// Turns on real-time visuals before the modification starts; OnOpeningHandleEndMoving undoes
    /// both in reverse order.
    /// </summary>
    protected void OnOpeningHandleStartMoving()
    {
        opening.SetShouldUpdateVisualsInRealTime(true);

        GetModificationTreeExecutionManager().StartModification();
    }

    protected void OnOpeningHandleUpdateMoving()
    {
        GetModificationTreeExecutionManager().UpdateModification();
    }

    protected void OnOpeningHandleEndMoving()
    {
        GetModificationTreeExecutionManager().EndModification();
        opening.SetShouldUpdateVisualsInRealTime(false);
    }
    /// <summary>
    /// If point A's port already holds a segment position link, its info is refreshed; otherwise
    /// the opening tries to link that port with the wall base segment port, which needs a parent
    /// wall. The modification ends afterwards.
    /// </summary>
    protected void OnBaseSegmentLeftHandleEndMoving()
    {
        ScpEntityLinkPort openingEntityLinkPort = opening.GetEntityLinksPort("opening_base_segment_point_a");
        ScpSegmentWorldPointsPositionLink segmentWorldPointPositionLink = openingEntityLinkPort.GetLinks().Find(l => l is ScpSegmentWorldPointsPositionLink) as ScpSegmentWorldPointsPositionLink;
        if (segmentWorldPointPositionLink != null)
        {
            segmentWorldPointPositionLink.UpdateLinkInfos();
        }
        else
        {
            ScpEntityLinkPort wallEntityLinkPort = opening.GetParentWall().GetEntityLinksPort("wall_base_segment");
            ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[2] { wallEntityLinkPort, openingEntityLinkPort });
        }

        OnOpeningHandleEndMoving();
    }

    /// <summary>
    /// Same as the left handler, for point B's port.
    /// </summary>
    protected void OnBaseSegmentRightHandleEndMoving()
    {
        ScpEntityLinkPort openingEntityLinkPort = opening.GetEntityLinksPort("opening_base_segment_point_b");
        ScpSegmentWorldPointsPositionLink segmentWorldPointPositionLink = openingEntityLinkPort.GetLinks().Find(l => l is ScpSegmentWorldPointsPositionLink) as ScpSegmentWorldPointsPositionLink;
        if (segmentWorldPointPositionLink != null)
        {
            segmentWorldPointPositionLink.UpdateLinkInfos();
        }
        else
        {
            ScpEntityLinkPort wallEntityLinkPort = opening.GetParentWall().GetEntityLinksPort("wall_base_segment");
            ScpPortLinkerManager.TryLinkingPorts(new ScpEntityLinkPort[2] { wallEntityLinkPort, openingEntityLinkPort });

        }

        OnOpeningHandleEndMoving();
    }

    /// <summary>
    /// Projects the dragged handle onto the finite wall base line, so a handle dragged past an end
    /// clamps to that end, then moves base point A there. UpdateGizmos runs at once so the border
    /// and handles follow in the same frame. Needs a parent wall.
    /// </summary>
    public void OnOpeningLeftHandleMoveUpdate()
    {
        Scp3DSegment wallSegment = opening.GetParentWall().GetWallBaseSegment();
        Vector3 wallPointA = wallSegment.GetPointA().GetWorldPosition();
        Vector3 wallPointB = wallSegment.GetPointB().GetWorldPosition();

        Vector3 handlePosition = openingLeftHandleGizmo.GetHandle().transform.position;
        Vector3 closestPoint = GeometryHelper.NearestPointOnFiniteLine(wallPointA, wallPointB, handlePosition);

        openingBaseSegment.GetPointA().SetWorldPosition(closestPoint);
        OnOpeningHandleUpdateMoving();

        UpdateGizmos();
        opening.onOpeningWidthChanged?.Invoke();
    }

    /// <summary>
    /// Mirror of the left update, moving base point B.
    /// </summary>
    public void OnOpeningRightHandleMoveUpdate()
    {
        Scp3DSegment wallSegment = opening.GetParentWall().GetWallBaseSegment();
        Vector3 wallPointA = wallSegment.GetPointA().GetWorldPosition();
        Vector3 wallPointB = wallSegment.GetPointB().GetWorldPosition();

        Vector3 handlePosition = openingRightHandleGizmo.GetHandle().transform.position;
        Vector3 closestPoint = GeometryHelper.NearestPointOnFiniteLine(wallPointA, wallPointB, handlePosition);

        openingBaseSegment.GetPointB().SetWorldPosition(closestPoint);
        OnOpeningHandleUpdateMoving();

        UpdateGizmos();
        opening.onOpeningWidthChanged?.Invoke();
    }

    /// <summary>
    /// Same prefix as the GameObject name in Create, followed by the entity ID.
    /// </summary>
    public override string GetDefaultEntityName()
    {
        return "OpeningGizmo" + GetEntityID();
    }
}
