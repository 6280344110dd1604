/*
 * Builds and drives the editing gizmo for an ScpSizeBox. It is made of a point gizmo on the box
 * origin, one point gizmo per composite anchor and one segment gizmo per composite segment, all
 * parented under this object. Create, or a caller, fills the settings with SetProperties.
 * Initialize then builds the sub-gizmos and resets every face to visible. Per-face flags decide in
 * GetSubGizmoMode which segments and anchors stay enabled: each keeps the box's mode while any
 * face it touches is visible. The visual parameter class bundles the origin point look with the
 * segment look.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ByteCobra.Logging;
using Habrador_Computational_Geometry;
using Unity.Mathematics;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Transform = UnityEngine.Transform;
using Vector2 = UnityEngine.Vector2;


[System.Serializable]
public class ScpSizeBoxVisualParams
{
    public ScpWorldPointVisualParams originVisualParams;
    public ScpSegmentVisualParams segmentVisualParams;


    public ScpSizeBoxVisualParams(ScpWorldPointVisualParams originVisualParams,
        ScpSegmentVisualParams segmentVisualParams)
    {
        this.originVisualParams = originVisualParams;
        this.segmentVisualParams = segmentVisualParams;
    }

    public ScpSizeBoxVisualParams Clone()
    {
        // Copies both nested parameter objects through their own Clone methods instead of sharing
        // the references.
        return new ScpSizeBoxVisualParams(originVisualParams.Clone(),
            segmentVisualParams.Clone());
    }
}


public class ScpSizeBoxGizmo : ScpGizmo
{
    /// <summary>
    /// Handed to every sub-gizmo built in Initialize. SetProperties replaces the list reference
    /// rather than copying it.
    /// </summary>
    private List<ScpPositionConstraint> anchorPositionConstraints = new List<ScpPositionConstraint>();


    private ScpWorldPointGizmo originGizmo;
    private Scp3DSegmentGizmo[] segmentsGizmos;
    private ScpWorldPointGizmo[] originAnchorsGizmos;

    private ScpSizeBox sizeBox;
    private ScpSizeBoxVisualParams sizeBoxVisualParams;
    /// <summary>
    /// Passed to the anchor and segment gizmos, but not to the origin gizmo.
    /// </summary>
    private ScpSnappingSettings _handleSnappingSettings;
    private int[] disabledAnchorHandleIndexes;

    /// <summary>
    /// Visible flag per box face. Initialize sets all six to true, and GetSubGizmoMode reads them
    /// for segments and anchors.
    /// </summary>
    private Dictionary<EFaceDirection, bool> facesVisibility = new Dictionary<EFaceDirection, bool>();

    /// <summary>
    /// Row i lists the two faces that meet at the i-th composite segment, matched by index against
    /// segmentsGizmos, so the order from GetCompositeSegments decides which faces each edge belongs
    /// to. Rows 0–3 hold top edges, rows 4–7 bottom edges, and rows 8–11 edges between two side
    /// faces.
    /// </summary>
    private EFaceDirection[][] segmentsFaceDirections = new EFaceDirection[][]
    {
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.BACKWARD },
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.RIGHT },
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.FORWARD },
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.LEFT },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.BACKWARD },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.RIGHT },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.FORWARD },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.LEFT },
        new EFaceDirection[] { EFaceDirection.BACKWARD, EFaceDirection.LEFT },
        new EFaceDirection[] { EFaceDirection.BACKWARD, EFaceDirection.RIGHT },
        new EFaceDirection[] { EFaceDirection.FORWARD, EFaceDirection.LEFT },
        new EFaceDirection[] { EFaceDirection.FORWARD, EFaceDirection.RIGHT }
    };
    /// <summary>
    /// Row i lists the three faces that meet at the i-th anchor corner, matched by index against
    /// originAnchorsGizmos. Rows 0–3 are top corners and rows 4–7 are bottom corners.
    /// </summary>
    private EFaceDirection[][] originAnchorsFaceDirections = new EFaceDirection[][]
    {
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.BACKWARD, EFaceDirection.LEFT },
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.RIGHT, EFaceDirection.BACKWARD },
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.FORWARD, EFaceDirection.RIGHT },
        new EFaceDirection[] { EFaceDirection.TOP, EFaceDirection.LEFT, EFaceDirection.FORWARD },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.BACKWARD, EFaceDirection.LEFT },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.RIGHT, EFaceDirection.BACKWARD },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.FORWARD, EFaceDirection.RIGHT },
        new EFaceDirection[] { EFaceDirection.BOTTOM, EFaceDirection.LEFT, EFaceDirection.FORWARD }
    };


    public ScpSizeBox GetSizeBox()
    {
        return sizeBox;
    }

    public override IScpEntity GetAssociatedEntity()
    {
        return GetSizeBox();
    }

    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        // Needs Initialize to have run, because the segment and anchor arrays are iterated without
        // a null check. The origin's handles are included only when an origin gizmo was built.
        List<ScpGizmoHandle> handles = new List<ScpGizmoHandle>();

        if (originGizmo != null)
        {
            handles.AddRange(originGizmo?.GetAllGizmosHandles());
        }

        foreach (var segmentGizmo in segmentsGizmos)
        {
            handles.AddRange(segmentGizmo.GetAllGizmosHandles());
        }

        foreach (var originAnchor in originAnchorsGizmos)
        {
            handles.AddRange(originAnchor.GetAllGizmosHandles());
        }

        return handles;
    }

    public override List<ScpGizmo> GetSubGizmos()
    {
        // Order is origin, then anchors, then segments.
        List<ScpGizmo> subGizmos = new List<ScpGizmo> { originGizmo };

        if (originAnchorsGizmos != null)
        {
            subGizmos.AddRange(originAnchorsGizmos);
        }


        if (segmentsGizmos != null)
        {
            subGizmos.AddRange(segmentsGizmos);
        }


        return subGizmos;
    }

    public void SetVisualParams(ScpSizeBoxVisualParams visualParams)
    {
        // Pushes the new parameters to every built sub-gizmo. Corner anchors take the segment's
        // point A look, matching how InitializeOriginAnchorsGizmos creates them.
        sizeBoxVisualParams = visualParams;

        if (originGizmo != null)
        {
            originGizmo.SetVisualParams(sizeBoxVisualParams.originVisualParams);
        }

        foreach (var segmentsGizmo in segmentsGizmos)
        {
            segmentsGizmo.SetVisualParams(sizeBoxVisualParams.segmentVisualParams);
        }

        foreach (var originAnchorGizmo in originAnchorsGizmos)
        {
            originAnchorGizmo.SetVisualParams(sizeBoxVisualParams.segmentVisualParams.pointAVisualParams);
        }
    }

    public void SetFaceVisibility(EFaceDirection faceDirection, bool isVisible, bool shouldDisableOther = true)
    {
        if (facesVisibility == null)
        {
            InitializeFacesVisibility();
        }

        // A direction missing from the dictionary is ignored here, but the loop below still runs.
        if (facesVisibility.ContainsKey(faceDirection))
        {
            facesVisibility[faceDirection] = isVisible;
        }

        // With shouldDisableOther, every other face gets the opposite flag. Example:
        // SetFaceVisibility(TOP, true) leaves only TOP visible, so GetSubGizmoMode keeps segments
        // 0–3 and anchors 0–3 and disables the rest. SetFaceVisibility(TOP, false) hides TOP and
        // shows the other five faces, which keeps every segment and anchor enabled.
        if (shouldDisableOther)
        {
            for (int i = 0; i < facesVisibility.Count; i++)
            {
                // ElementAt walks the dictionary afresh on each pass, so the value written in the
                // previous pass does not disturb an open enumerator.
                EFaceDirection direction = facesVisibility.ElementAt(i).Key;
                if (direction == faceDirection)
                {
                    continue;
                }

                facesVisibility[direction] = !isVisible;
            }
        }

        UpdateGizmos();
    }

    public void ResetFacesVisibility(bool value = true)
    {
        if (facesVisibility == null)
        {
            InitializeFacesVisibility();
        }

        for (int i = 0; i < facesVisibility.Count; i++)
        {
            // Each index i from 0 to Count - 1 is cast to EFaceDirection to pick the key.
            facesVisibility[(EFaceDirection)i] = value;
        }

        // Refreshes the gizmos after the flags change, as SetFaceVisibility does.
        UpdateGizmos();
    }

    public static ScpSizeBoxGizmo Create(ScpSizeBoxGizmo existingGizmo, ScpTool toolOwner, Transform parentTransform,
        ScpSizeBox sizeBox,
        EGizmoMode gizmoMode, ScpSizeBoxVisualParams sizeBoxVisualParams,
        List<ScpPositionConstraint> anchorPositionConstraints, ScpSnappingSettings handleSnappingSettings,
        int[] disabledAnchorHandleIndexes = null)
    {
        // When an existing gizmo is given, it is reused. InitializeOriginGizmo likewise passes its
        // current origin gizmo back to ScpWorldPointGizmo.Create.
        if (existingGizmo == null)
        {
            existingGizmo = new GameObject("SizeBoxGizmo").AddComponent<ScpSizeBoxGizmo>();
        }

        if (parentTransform != null)
        {
            existingGizmo.transform.SetParent(parentTransform);
        }

        // Here PreInitialize runs before SetProperties, while ScpWorldPointGizmo.Create sets
        // properties first. SetProperties must come before Initialize, which reads the size box
        // and the visual parameters.
        existingGizmo.PreInitialize(toolOwner);
        existingGizmo.SetProperties(sizeBox, gizmoMode, sizeBoxVisualParams, anchorPositionConstraints,
            handleSnappingSettings, disabledAnchorHandleIndexes);
        existingGizmo.Initialize();

        return existingGizmo;
    }

    public void SetProperties(ScpSizeBox sizeBox, EGizmoMode gizmoMode,
        ScpSizeBoxVisualParams sizeBoxVisualParams,
        List<ScpPositionConstraint> anchorPositionConstraints, ScpSnappingSettings anchorSnappingConstraints,
        int[] disabledAnchorHandleIndexes = null)
    {
        // Only stores the values; nothing is rebuilt until Initialize runs.
        this.sizeBox = sizeBox;
        this.sizeBoxVisualParams = sizeBoxVisualParams;
        this.anchorPositionConstraints = anchorPositionConstraints;
        _handleSnappingSettings = anchorSnappingConstraints;
        this.disabledAnchorHandleIndexes = disabledAnchorHandleIndexes;
        this.gizmoMode = gizmoMode;
    }

    public override void Initialize()
    {
        InitializeOriginGizmo();
        InitializeOriginAnchorsGizmos();
        InitializeSegmentsGizmos();
        // Faces are reset to all visible on every Initialize, which discards earlier
        // SetFaceVisibility calls.
        InitializeFacesVisibility();

        base.Initialize();
    }

    public override void Delete()
    {
        // Unity's bool conversion treats a destroyed origin gizmo as absent. Only the origin and
        // segment sub-gizmos are deleted here before the base deletion.
        if (originGizmo)
        {
            originGizmo.Delete();
        }

        if (segmentsGizmos != null)
        {
            foreach (var segmentGizmo in segmentsGizmos)
            {
                segmentGizmo.Delete();
            }
        }

        base.Delete();
    }


    private void InitializeFacesVisibility()
    {
        facesVisibility.Clear();
        facesVisibility.Add(EFaceDirection.FORWARD, true);
        facesVisibility.Add(EFaceDirection.BACKWARD, true);
        facesVisibility.Add(EFaceDirection.LEFT, true);
        facesVisibility.Add(EFaceDirection.RIGHT, true);
        facesVisibility.Add(EFaceDirection.TOP, true);
        facesVisibility.Add(EFaceDirection.BOTTOM, true);
    }


    private void InitializeOriginGizmo()
    {
        // An invisible origin gets no gizmo at all rather than a hidden one, and originGizmo keeps
        // its previous value.
        if (!sizeBoxVisualParams.originVisualParams.isVisible)
        {
            return;
        }

        // hasControlOnPoint is false and no snapping settings are passed, so
        // ScpWorldPointGizmo.UpdateHandleSelectability never registers this origin's handle for
        // grabbing.
        originGizmo = ScpWorldPointGizmo.Create(originGizmo, GetToolOwner(), transform, sizeBox.GetOriginAnchorPoint(),
            EGizmoMode.ACTIVE, anchorPositionConstraints,
            null, sizeBoxVisualParams.originVisualParams, false);
    }

    private void InitializeOriginAnchorsGizmos()
    {
        ScpWorldPoint[] originAnchors = sizeBox.GetCompositeAnchors();
        ScpWorldPointGizmo[] gizmos = new ScpWorldPointGizmo[originAnchors.Length];
        for (int i = 0; i < originAnchors.Length; i++)
        {
            // Anchors are ACTIVE and use the segment's point A look with the box's constraints and
            // snapping. Each one is tied back to the size box and reparented under this gizmo.
            gizmos[i] = originAnchors[i].InitializeGizmo(GetToolOwner(),
                sizeBoxVisualParams.segmentVisualParams.pointAVisualParams,
                EGizmoMode.ACTIVE, anchorPositionConstraints, _handleSnappingSettings, true);

            gizmos[i].SetParentEntity(sizeBox);
            gizmos[i].transform.SetParent(transform);
        }

        originAnchorsGizmos = gizmos;
    }

    private void InitializeSegmentsGizmos()
    {
        // Segments are created PASSIVE while anchors are created ACTIVE. GetSubGizmoMode later
        // maps each one to the box mode or to DISABLED according to the face flags.
        Scp3DSegmentGizmo[] gizmos = new Scp3DSegmentGizmo[sizeBox.GetCompositeSegments().Length];
        for (int i = 0; i < sizeBox.GetCompositeSegments().Length; i++)
        {
            Scp3DSegment segment = sizeBox.GetCompositeSegments()[i];
            gizmos[i] =
                segment.InitializeGizmo(transform, GetToolOwner(), EGizmoMode.PASSIVE, true,
                    sizeBoxVisualParams.segmentVisualParams, anchorPositionConstraints, _handleSnappingSettings);
        }

        segmentsGizmos = gizmos;
    }

    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // A disabled box disables every sub-gizmo, whatever the face flags say.
        if (gizmoMode == EGizmoMode.DISABLED)
        {
            return EGizmoMode.DISABLED;
        }

        // Check conditions based on the visibility of faces, see if the subGizmo should be enabled or disabled

        int segmentIndex = System.Array.IndexOf(segmentsGizmos, subGizmo);
        // Example: segment 5 touches BOTTOM and RIGHT. If both faces are hidden it is DISABLED;
        // otherwise it takes the box's mode.
        if (segmentIndex != -1)
        {
            foreach (var faceDirection in segmentsFaceDirections[segmentIndex])
            {
                if (facesVisibility[faceDirection])
                {
                    return gizmoMode;
                }
            }

            return EGizmoMode.DISABLED;
        }

        int originAnchorIndex = System.Array.IndexOf(originAnchorsGizmos, subGizmo);
        // Example: anchor 2 sits at TOP, FORWARD and RIGHT, so it stays enabled while any one of
        // those three faces is visible.
        if (originAnchorIndex != -1)
        {
            foreach (var faceDirection in originAnchorsFaceDirections[originAnchorIndex])
            {
                if (facesVisibility[faceDirection])
                {
                    return gizmoMode;
                }
            }

            return EGizmoMode.DISABLED;
        }

        // The origin, and any sub-gizmo not found in either array, ignores face visibility.
        return gizmoMode;
    }


    public override void UpdateGizmos()
    {
        base.UpdateGizmos();
    }
}
