/*
 * Drags a world point with the mouse. StartGrabbing enlarges the handle and opens a modification
 * on the point's modification tree and its snapping settings. While the handle is grabbed, Update
 * moves it every frame to where the main camera's cursor ray meets the position constraints,
 * optionally snapped, writes that position to the world point and propagates it through the tree.
 * EndGrabbing undoes the enlargement, closes the snapping and tree modifications, fires its event
 * and records an undo step. SetProperties must run before grabbing, because the tree manager is
 * built lazily from the associated world point.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ScpGizmoHandle : MonoBehaviour
{
	private ScpGizmosManager gizmosManager;
	private List<ScpPositionConstraint> handlePositionConstraints;
	private ScpSnappingSettings _handleSnappingSettings;
	private bool _shouldApplySnapping = true;

	private ScpWorldPoint associatedWorldPoint;
	/// <summary>
	/// Last target reported by snapping. It is overwritten only when snapping runs, so it can come
	/// from an earlier frame.
	/// </summary>
	private ISnappingTarget lastSnappingTarget;
	
	private List<IScpEntity> grabBoundEntities = new List<IScpEntity>();
	private bool isGrabbed = false;
	public Action onStartGrabbing;
	public Action onUpdateGrabbing;
	public Action onEndGrabbing;
	
	private ScpModificationTreeExecutionManager _modificationTreeExecutionManager;

	#region GETTERS AND SETTERS

	public ScpWorldPoint GetAssociatedWorldPoint() => associatedWorldPoint;
	
	public ScpGizmosManager GetGizmosManager() => gizmosManager;

	public ISnappingTarget GetLastSnappingTarget() => lastSnappingTarget;

	public bool IsGrabbed() => isGrabbed;

	public void SetGizmosManager(ScpGizmosManager gizmosManager) => this.gizmosManager = gizmosManager;

    public List<ScpPositionConstraint> GetHandlePositionConstraints() => handlePositionConstraints;
    public void SetHandlePositionConstraints(List<ScpPositionConstraint> handlePositionConstraints) => this.handlePositionConstraints = handlePositionConstraints;

    public ScpSnappingSettings GetHandleSnappingSettings() => _handleSnappingSettings;
    public void SetHandleSnappingSettings(ScpSnappingSettings handleSnappingSettings) => _handleSnappingSettings = handleSnappingSettings;

    public bool ShouldApplySnapping() => _shouldApplySnapping;
    public void SetShouldApplySnapping(bool shouldApplySnapping) => _shouldApplySnapping = shouldApplySnapping;


    /// <summary>
    /// Returns the modifications tree execution manager associated to this handle.
    /// </summary>
    /// <returns></returns>
    public ScpModificationTreeExecutionManager GetModificationTreeExecutionManager()
    {
	    // Built on first use from the world point's modification event tree and cached until
	    // SetProperties clears it.
	    if(_modificationTreeExecutionManager == null)
	    {
		    // Gets the modification tree of the associated world point and creates a manager
		    _modificationTreeExecutionManager = new ScpModificationTreeExecutionManager(GetAssociatedWorldPoint().GetModificationEventTree());
	    }
	    return _modificationTreeExecutionManager;
    }

    #endregion
    
    private void Update()
    {
	    if (isGrabbed)
	    {
		    MatchPositionToCursor();
	    }
    }

    public void SetProperties(ScpWorldPoint associatedWorldPoint, List<ScpPositionConstraint> handlePositionConstraints,
	    ScpSnappingSettings snappingSettings)
    {
	    this.associatedWorldPoint = associatedWorldPoint;
	    this.handlePositionConstraints = handlePositionConstraints;
	    this._handleSnappingSettings = snappingSettings;
	    // Clears the cached manager so that the next request builds one from the new point's tree.
	    _modificationTreeExecutionManager = null;
    }
    
    
    public void StartGrabbing()
    {
	    // Grows by 1.5 here and shrinks by 1.5 in EndGrabbing, so a scale of 1 goes to 1.5 and
	    // back; each start needs exactly one end to restore the size.
	    transform.localScale *= 1.5f;
	    isGrabbed = true;
	    
	    // If modification tree exists, execute it
	    GetModificationTreeExecutionManager().StartModification();
	    
	    GetHandleSnappingSettings()?.OnStartModification(associatedWorldPoint);

	    onStartGrabbing?.Invoke();
	    
    }

    public void UpdateGrabbing()
    {
	    ScpProfiler.StartMeasurement("Update Handle Grabbing");
        ScpProfiler.StartMeasurement("Propagate in modif tree");
        // If modification tree exists, execute it
        GetModificationTreeExecutionManager().UpdateModification();
        ScpProfiler.EndCurrentMeasurement();
	    
        ScpProfiler.StartMeasurement("on Update Grabbing event");
        onUpdateGrabbing?.Invoke();
        ScpProfiler.EndCurrentMeasurement();
	    
	    ScpProfiler.EndCurrentMeasurement();
    }
    
	public void EndGrabbing()
	{
		transform.localScale /= 1.5f;
		isGrabbed = false;
		
		GetHandleSnappingSettings()?.OnEndModification();
		// Snapping is closed before the tree modification, the reverse of the start order, and the
		// undo step is recorded last, after the end event.
		GetModificationTreeExecutionManager().EndModification();
		onEndGrabbing?.Invoke();
		
		// When the user stops grabbing a point,
		// the undo/redo manager's ActionDone() is called to register this modification in the history.
		ScpUndoRedoManager.ActionDone();
	}

	
	// ENTITIES LISTENER MANAGEMENT METHODS
    
	public void BindGrabEvents(IScpEntity entity)
	{
		// An entity is stored at most once; unbinding an entity that was never bound does nothing.
		if (grabBoundEntities.Contains(entity)) return;
		grabBoundEntities.Add(entity);
	}

	public void UnbindGrabEvents(IScpEntity entity)
	{
		if (!grabBoundEntities.Contains(entity)) return;
		grabBoundEntities.Remove(entity);
	}

	
	public void MatchPositionToCursor()
	{
		// Runs every frame while grabbed. The handle and the world point take the same position
		// before UpdateGrabbing propagates it through the tree and fires the update event.
		Vector3 newPosition = GetCursorPositionOnConstraints();

		transform.position = newPosition;
		associatedWorldPoint.SetWorldPosition(newPosition);
		
		UpdateGrabbing();
	}
	

	private Vector3 GetCursorPositionOnConstraints()
	{
		// Gets the point on raycast intersecting position constraints
		Vector3 position = ScpConstraintApplier.ApplyPositionConstraints(Camera.main.ScreenPointToRay(Input.mousePosition), GetHandlePositionConstraints(),
			associatedWorldPoint.GetWorldPosition());
        
        ScpProfiler.StartMeasurement("Apply snapping", EMeasurementMode.SUM);
        
		// Gets the snapping settings of the handle, apply snapping if possible
		ScpSnappingSettings snappingSettings = GetHandleSnappingSettings();
		// Snapping may shift the position in place and report the target it snapped to. It is
		// skipped when the handle has no snapping settings or the gizmos manager has snapping
		// turned off.
		if (snappingSettings != null && ScpGizmosManager.GetRef().IsSnappingEnabled())
		{
			snappingSettings.ApplySnapping(associatedWorldPoint, ref position, out lastSnappingTarget);
		}
        
        ScpProfiler.EndCurrentMeasurement();
        
        return position;
    }
    
}
