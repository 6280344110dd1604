/*
 * Draws a 3D segment between two world points as one stretched prefab mesh, and spawns a point
 * gizmo for each end when the segment controls its points. Create, or a caller, runs
 * SetProperties, then PreInitialize to set the tool owner, then Initialize, which builds the point
 * gizmos, the visual and the handle before the base setup registers and refreshes the gizmo.
 * Visual settings live in fields copied from ScpSegmentVisualParams. Each refresh through
 * UpdateGizmos or SetVisualParams recomputes position, scale, rotation, colour and visibility,
 * then refreshes both point gizmos. Point gizmos take this gizmo's mode, or DISABLED when their
 * visual params say they are hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpSegmentVisualParams 
{
    public ScpWorldPointVisualParams pointAVisualParams;
    public ScpWorldPointVisualParams pointBVisualParams;
    public float segmentThickness = 0.1f;
    public string segmentColor = "";
    public string segmentEmissiveColor = "";
    public bool isSegmentVisible = true;

	public ScpSegmentVisualParams(float segmentThickness, string segmentColor, string segmentEmissiveColor,
		ScpWorldPointVisualParams pointAVisualParams,
		ScpWorldPointVisualParams pointBVisualParams, bool isSegmentVisible)
	{
		this.segmentThickness = segmentThickness;
		this.segmentColor = segmentColor;
		this.segmentEmissiveColor = segmentEmissiveColor;
		this.pointAVisualParams = pointAVisualParams;
		this.pointBVisualParams = pointBVisualParams;
		this.isSegmentVisible = isSegmentVisible;
	}

	/// <summary>
	/// Leaves thickness, colour keys and the visibility flag at their field defaults (0.1, empty
	/// keys, visible) and gives each end its own new point params, so neither end is null.
	/// </summary>
	public ScpSegmentVisualParams()
	{
		pointAVisualParams = new ScpWorldPointVisualParams();
		pointBVisualParams = new ScpWorldPointVisualParams();
	}

	/// <summary>
	/// Point params are copied through their own Clone so the copy does not share them with this
	/// object; the strings and plain values are copied as they are.
	/// </summary>
	public ScpSegmentVisualParams Clone()
    {
        return new ScpSegmentVisualParams(segmentThickness, segmentColor, segmentEmissiveColor,
	        pointAVisualParams.Clone(), pointBVisualParams.Clone(), isSegmentVisible);
    }
}
public class Scp3DSegmentGizmo : ScpGizmo
{
    // Visual
    private bool isSegmentVisible = true;
    private float segmentThickness = 0.1f;
    private string segmentColor = "";
    private string segmentEmissiveColor = "";
    /// <summary>
    /// Resources path of the prefab that SpawnSegmentVisual instantiates once per gizmo.
    /// </summary>
    public static string segmentVisualPrefabPath = "Prefabs/Gizmos/3DSegmentVisual";


    // Data
    protected GameObject segmentVisual;
    /// <summary>
    /// Passed to each point gizmo; when null or empty, InitializePointGizmo gives each point its
    /// own horizontal plane constraint instead.
    /// </summary>
    protected List<ScpPositionConstraint> handlePositionConstraints = new List<ScpPositionConstraint>();
    protected ScpSnappingSettings _handleSnappingSettings = new ScpSnappingSettings();
    protected ScpWorldPointGizmo pointAGizmo;
    protected ScpWorldPointGizmo pointBGizmo;
    protected ScpGizmoHandle segmentHandle;
    
    protected Scp3DSegment segment;

    private bool isSegmentMovable;
    
    protected ScpWorldPointVisualParams pointAVisualParams;
    protected ScpWorldPointVisualParams pointBVisualParams;



    public Scp3DSegment GetSegment() => segment;
    public override IScpEntity GetAssociatedEntity() => segment;

    public override List<ScpGizmo> GetSubGizmos()
    {
	    List<ScpGizmo> subGizmos = new List<ScpGizmo>();
	    // Point gizmos count as sub gizmos only while the segment controls its points, so the base
	    // class's mode and update propagation skips them otherwise.
	    if (segment.HasControlOverPoints())
	    {
		    if (pointAGizmo != null) subGizmos.Add(pointAGizmo);
		    if (pointBGizmo != null) subGizmos.Add(pointBGizmo);
	    }
	    return subGizmos;
    }

    public ScpWorldPointGizmo GetPointAGizmo() => pointAGizmo;
    public ScpWorldPointGizmo GetPointBGizmo() => pointBGizmo;

    // *** || GIZMO METHODS || *** //
	public override GameObject GetGizmoVisualObject() => segmentVisual;

    /// <summary>
    /// Copies the settings into this gizmo's fields and redraws the segment first. The point params
    /// objects are stored as given, and point gizmos that already exist receive them afterwards.
    /// </summary>
    public void SetVisualParams(ScpSegmentVisualParams visualParams)
    {
	    segmentThickness = visualParams.segmentThickness;
	    segmentColor = visualParams.segmentColor;
	    segmentEmissiveColor = visualParams.segmentEmissiveColor;
	    pointAVisualParams = visualParams.pointAVisualParams;
	    pointBVisualParams = visualParams.pointBVisualParams;
	    isSegmentVisible = visualParams.isSegmentVisible;

	    UpdateVisuals();
	    
	    if(pointAGizmo) pointAGizmo.SetVisualParams(pointAVisualParams);
	    if(pointBGizmo) pointBGizmo.SetVisualParams(pointBVisualParams);
    }

	
    /// <summary>
    /// Reuses existingGizmo when one is given; otherwise it creates a GameObject with this
    /// component under parentTransform, or at the scene root when that is null. Either way it runs
    /// SetProperties, PreInitialize and Initialize in that order, because Initialize needs the
    /// segment and the tool owner that the first two store.
    /// </summary>
    public static Scp3DSegmentGizmo Create(Scp3DSegmentGizmo existingGizmo, ScpTool tool,
	    Transform parentTransform, Scp3DSegment segment, EGizmoMode gizmoMode, bool isSegmentMovable,
	    ScpSegmentVisualParams segmentVisualParams, List<ScpPositionConstraint> handlePositionConstraints,
	    ScpSnappingSettings handleSnappingSettings, string entityName = "")
    {
	    // If null, spawns gizmo object
	    if (existingGizmo == null)
	    {
		    GameObject gizmoGameObject = new GameObject("SegmentGizmo");
		    if (parentTransform != null) gizmoGameObject.transform.parent = parentTransform;
		    existingGizmo = gizmoGameObject.AddComponent<Scp3DSegmentGizmo>();
	    }
	    // initializes gizmo
		existingGizmo.SetProperties(segment, gizmoMode, isSegmentMovable,
			segmentVisualParams, handlePositionConstraints, handleSnappingSettings, entityName);
		existingGizmo.PreInitialize(tool);
		existingGizmo.Initialize();
	    return existingGizmo;
    }


    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
	    List<ScpGizmoHandle> gizmosHandles = new List<ScpGizmoHandle>();
	    if(pointAGizmo) gizmosHandles.AddRange(pointAGizmo.GetAllGizmosHandles());
	    if(pointBGizmo) gizmosHandles.AddRange(pointBGizmo.GetAllGizmosHandles());
	    if (segmentHandle) gizmosHandles.Add(segmentHandle);
	    return gizmosHandles;
    }

    /// <summary>
    /// Stores the inputs without redrawing. When segmentVisualParams is null, the current visual
    /// fields stay unchanged. The mode is written straight to the field, so none of SetGizmoMode's
    /// side effects run here.
    /// </summary>
    public void SetProperties(Scp3DSegment segment, EGizmoMode gizmoMode, bool isSegmentMovable, 
	     ScpSegmentVisualParams segmentVisualParams, List<ScpPositionConstraint> handlePositionConstraints, 
	     ScpSnappingSettings handleSnappingSettings, string entityName = "")
    {
	    this.segment = segment;
	    SetEntityName(entityName);
	    this.isSegmentMovable = isSegmentMovable;
	    if (segmentVisualParams != null)
	    {
		    isSegmentVisible = segmentVisualParams.isSegmentVisible;
		    segmentThickness = segmentVisualParams.segmentThickness;
		    segmentColor = segmentVisualParams.segmentColor;
		    segmentEmissiveColor = segmentVisualParams.segmentEmissiveColor;
		    pointAVisualParams = segmentVisualParams.pointAVisualParams;
		    pointBVisualParams = segmentVisualParams.pointBVisualParams;
	    }
	    this.handlePositionConstraints = handlePositionConstraints;
	    _handleSnappingSettings = handleSnappingSettings;
	    this.gizmoMode = gizmoMode;
	}

	/// <summary>
	/// The segment visual must exist before base.Initialize, because that call scans child
	/// colliders and then calls UpdateGizmos, which places and colours the visual.
	/// </summary>
	public override void Initialize()
	{
		InitializePointsGizmos();
		
		InitializeSegmentVisual();
		InitializeHandle();
		base.Initialize();
	}


	public override void BindListeners()
	{
		base.BindListeners();
	}

	public override void UnbindListeners()
	{
		base.UnbindListeners();
	}

	/// <summary>
	/// Fully deletes the gizmo and all associated sub gizmos.
	/// </summary>
	public override void Delete()
	{
		if (pointAGizmo) pointAGizmo.Delete();
		if (pointBGizmo) pointBGizmo.Delete();
		
		base.Delete();
	}

	/// <summary>
	/// A point whose visual params are not visible is forced to DISABLED, which the base
	/// SetGizmoMode turns into hiding that point gizmo; any other sub gizmo follows this gizmo's
	/// mode.
	/// </summary>
	protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
	{
		// Updates sub gizmos (points) mode depending on visibility
		if (subGizmo == pointAGizmo)
		{
			if (!pointAVisualParams.isVisible) return EGizmoMode.DISABLED;
			return gizmoMode;
		}
		else if (subGizmo == pointBGizmo)
		{
			if (!pointBVisualParams.isVisible) return EGizmoMode.DISABLED;
			return gizmoMode;
		}

		return gizmoMode;
	}

	/// <summary>
	/// Update the mode (active/selectable/disable/...) of the gizmo 
	/// depending on local properties and associated entities.
	/// </summary>
	public override void UpdateGizmos()
	{
		// Redraws before the base update, which returns early outside the PLAYING state, so the
		// visual still follows the segment in other states.
		UpdateVisuals();
		
		base.UpdateGizmos();
	}

    #region SUB GIZMOS

    public void InitializePointsGizmos()
    {
	    if (segment.HasControlOverPoints())
	    {
		    pointAGizmo = InitializePointGizmo(segment.GetPointA(), gizmoMode, true);
		    pointBGizmo = InitializePointGizmo(segment.GetPointB(), gizmoMode, false);
	    }
    }

    private ScpWorldPointGizmo InitializePointGizmo(ScpWorldPoint point, EGizmoMode gizmoMode, bool isPointA)
    {
	    // Without constraints, the point is held to a horizontal plane through its position at
	    // creation time; a point at (5, 2, 0) stays on y = 2.
	    List<ScpPositionConstraint> pointConstraints = handlePositionConstraints;
	    if(pointConstraints == null || pointConstraints.Count == 0)
	    {
		    pointConstraints = new List<ScpPositionConstraint> { new ScpPlaneConstraint(new Plane(Vector3.up, point.GetWorldPosition())) };
	    }
	    
		// Each point gizmo gets a clone, so later edits to the stored params reach it only when
		// SetVisualParams passes them again. Without params, no point gizmo is built and null is
		// stored.
		ScpWorldPointVisualParams pointVisualParams = isPointA ? pointAVisualParams?.Clone() : pointBVisualParams?.Clone();
	    if (pointVisualParams == null) return null;
	    
	    return point.InitializeGizmo(GetToolOwner(), pointVisualParams, gizmoMode,
		    pointConstraints, _handleSnappingSettings, segment.HasControlOverPoints(), transform);
    }

    #endregion
    

    #region VISUALS
	
    public void InitializeSegmentVisual()
    {
	    SpawnSegmentVisual();
    }

    private void SpawnSegmentVisual()
    {
	    // Spawns only once, so a repeated Initialize keeps the existing visual; the new visual is
	    // parented to this gizmo's transform.
	    if (segmentVisual == null)
	    {
		    segmentVisual = Instantiate(Resources.Load<GameObject>(segmentVisualPrefabPath), transform);
	    }
    }

    public void UpdateSegmentVisualVisibility()
    {
	    if (segmentVisual == null) return;
	    // Active only when the gizmo is visible, meaning its mode is not DISABLED, and the segment
	    // flag is also set.
	    segmentVisual.SetActive(isVisible && isSegmentVisible);
    }
    
    public void UpdateVisuals()
    {
	    UpdateSegmentVisualPosAndScale();
	    UpdateSegmentVisualColor();
	    UpdateSegmentVisualVisibility();
	    
	    if(pointAGizmo) pointAGizmo.UpdateVisuals();
	    if(pointBGizmo) pointBGizmo.UpdateVisuals();
    }
    
    public void UpdateSegmentVisualPosAndScale()
    {
	    if (segmentVisual == null) return;
	    
	    segmentVisual.transform.position = segment.GetMiddleWorldPos();
	    // The prefab's Z axis carries the length, and X and Y carry the thickness times 10:
	    // thickness 0.1 and length 4 give a scale of (1, 1, 4). LookRotation below turns local Z
	    // along the segment, which is centred at its midpoint.
	    segmentVisual.transform.localScale = new Vector3(segmentThickness*10, segmentThickness*10,
		    segment.GetLength());
	    Vector3 dir = segment.GetWorldDirection();
	    // A zero direction, such as two coincident ends, gives no usable rotation, so the previous
	    // rotation is kept.
	    if(dir != Vector3.zero) segmentVisual.transform.rotation = Quaternion.LookRotation(dir);
    }
    
    public void UpdateSegmentVisualColor()
    {
	    if (segmentVisual == null) return;
	    
	    // Only the first MeshRenderer in the visual's hierarchy is tinted. Renderer.material gives
	    // that renderer its own material instance, so the prefab's shared material is not changed.
	    MeshRenderer meshRenderer = segmentVisual.GetComponentInChildren<MeshRenderer>();
	    if (meshRenderer)
	    {
		    ScpColorLib colorLib = ScpLibManager.GetLibOfType<ScpColorLib>();
		    Color color = colorLib.GetColor(segmentColor);
		    Color emissiveColor = colorLib.GetColor(segmentEmissiveColor);
		    meshRenderer.material.color = color;
		    // Both keys are resolved through the colour library; the emissive colour goes to the
		    // _EmissionColor shader property.
		    meshRenderer.material.SetColor("_EmissionColor", emissiveColor);
	    }
    } 
    
    #endregion
    
    
    #region HANDLES

    public void InitializeHandle()
    {
	    if (!isSegmentMovable) return;
    }

    #endregion
    
    /// <summary>
    /// A segment named "Wall" gives "WallGizmo".
    /// </summary>
    public override string GetDefaultEntityName() => (segment == null) ? "SegmentGizmo" : segment.GetEntityName() + "Gizmo";
}
