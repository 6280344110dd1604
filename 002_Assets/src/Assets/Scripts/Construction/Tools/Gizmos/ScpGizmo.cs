using UnityEngine;
using System.Collections.Generic;

public class ScpGizmo : ScpMBEntity
{
    protected EGizmoMode gizmoMode;
    private List<Collider> colliders = new List<Collider>();


    public override void SetToolOwner(ScpTool newToolOwner)
    {
	    if (newToolOwner == GetToolOwner()) return;
	    // Deregister under the current owner before base.SetToolOwner changes what GetToolOwner
	    // returns, then register under the new owner, so the manager never keeps the gizmo under
	    // the wrong tool.
	    ScpGizmosManager.GetRef()?.RemoveGizmo(this, GetToolOwner()); // Remove from previous tool 
	    base.SetToolOwner(newToolOwner);
	    ScpGizmosManager.GetRef()?.AddGizmo(this, GetToolOwner());
    }


    /// <summary>
    /// Returns all child gizmos of this gizmo. Must be overriden by inheriting gizmos to be recognized
    /// by parent gizmos.
    /// </summary>
    /// <returns></returns>
    public virtual List<ScpGizmo> GetSubGizmos()
    {
	    return new List<ScpGizmo>();
    }

    /// <summary>
    /// Returns all sub gizmos of this gizmo and all their sub gizmos.
    /// </summary>
    /// <returns></returns>
    public override List<ScpGizmo> GetAllSubGizmos()
    {
	    List<ScpGizmo> subGizmos = new List<ScpGizmo>();
	    
	    subGizmos.AddRange(GetSubGizmos());
	    // Loop over a snapshot because the list grows inside the loop. Recursion adds every level
	    // of descendants, and a gizmo reachable twice is listed twice.
	    foreach (var subGizmo in subGizmos.ToArray())
	    {
		    if (subGizmo == null) continue;
		    subGizmos.AddRange(subGizmo.GetAllSubGizmos());
	    }

	    return subGizmos;
    }
    

    /// <summary>
    /// Sets the gizmo and all its sub gizmos visible or not.
    /// </summary>
    /// <param name="newIsVisible"></param>
    public override void SetIsVisible(bool newIsVisible)
    {
	    if (newIsVisible == isVisible) return;
	    base.SetIsVisible(newIsVisible);
	    
	    GetGizmoVisualObject()?.SetActive(isVisible);
    }
    
    
    public EGizmoMode GetGizmoMode() => gizmoMode;
    public virtual void SetGizmoMode(EGizmoMode newMode)
    {
	    // Visibility is applied before the unchanged-mode early return, so DISABLED hides the
	    // gizmo even when the mode is already DISABLED.
	    SetIsVisible(newMode != EGizmoMode.DISABLED);
	    if (newMode == gizmoMode) return;
	    gizmoMode = newMode;
	    // Sub gizmo modes are pushed before UpdateGizmos, so the refresh of each sub gizmo sees
	    // its new mode.
	    UpdateSubGizmoModes();
	    UpdateGizmos();
    }
    public virtual bool AreCollidersEnabled() => (gizmoMode != EGizmoMode.DISABLED);
    
    /// <summary>
    /// Returns the main visual object of the gizmo, can be overridden by inheriting gizmos.
    /// </summary>
    /// <returns></returns>
    public virtual GameObject GetGizmoVisualObject() => null;
    
    /// <summary>
    /// Returns all the gizmos handles of all sub gizmos and this gizmo. Must be overriden by inheriting gizmos.
    /// </summary>
    /// <returns></returns>
    public virtual List<ScpGizmoHandle> GetAllGizmosHandles() => new List<ScpGizmoHandle>();
    
	
	/// <summary>
	/// Returns the entity associated with the gizmo. Must be overriden by inheriting gizmos.
	/// </summary>
	/// <returns></returns>
	public virtual IScpEntity GetAssociatedEntity()
	{
		return null;
	}

	/// <summary>
	/// Pre initialization. Call this before Initialize(). Used for special properties setters that are called
	/// before the gizmo is initialized, or should not be called twice.
	/// </summary>
	/// <param name="toolOwner"></param>
	/// <param name="shouldToolTakeOwnership"></param>
	public virtual void PreInitialize(ScpTool toolOwner, bool shouldToolTakeOwnership = true)
	{
		if(shouldToolTakeOwnership && toolOwner != null) SetToolOwner(toolOwner);
	}

	public override void Initialize()
	{
		UpdateCollidersState();
		ScpGizmosManager.GetRef()?.AddGizmo(this, GetToolOwner());
		gameObject.layer = ScpGizmosManager.GetGizmosLayer();
		base.Initialize();
		UpdateGizmos();
	}

	public override void Delete()
	{
		// A second Delete call does nothing.
		if (hasBeenDestroyed) return;
		
		UnbindListeners();
		
		// Handles and the gizmo are removed under the current owner while it is still set, before
		// base.Delete runs.
		foreach (var handle in GetAllGizmosHandles())
		{
			ScpGizmosManager.GetRef()?.RemoveSelectableHandle(handle, GetToolOwner());
		}
		ScpGizmosManager.GetRef()?.RemoveGizmo(this, GetToolOwner());

		GetAssociatedEntity()?.ResetGizmo();
		
		base.Delete();
	}


	/// <summary>
	/// Update the mode (active/selectable/disable/...) of the gizmo 
	/// depending on local properties and associated entities.
	/// </summary>
	public virtual void UpdateGizmos()
	{
		// Outside PLAYING, neither modes nor refreshes reach sub gizmos.
		if (ScpStateManager.GetGameState() != EGameState.PLAYING) return;
		UpdateSubGizmoModes();
		UpdateSubGizmos();
	}

	public virtual void UpdateSubGizmos()
	{
		foreach (var subGizmo in GetSubGizmos())
		{
			if (subGizmo == null) continue;
			subGizmo.UpdateGizmos();
		}
	}

    #region SUBGIZMOS UPDATES

    public virtual void UpdateSubGizmoModes()
    {
	    foreach (var subGizmo in GetSubGizmos())
	    {
		    if (subGizmo != null) UpdateSubGizmoMode(subGizmo);
	    }
    }

    /// <summary>
    /// Returns the gizmo mode of the target sub gizmo. Should be overwritten in inheriting gizmos to support
    /// specific sub gizmo modes.
    /// </summary>
    /// <param name="subGizmo"></param>
    /// <returns></returns>
    protected virtual EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo) => gizmoMode;

    private void UpdateSubGizmoMode(ScpGizmo subGizmo)
    {
	    if(subGizmo != null) subGizmo.SetGizmoMode(GetSubGizmoMode(subGizmo));
    }
	
    
    public void UpdateCollidersState()
    {
	    Collider[] newColliders = GetComponentsInChildren<Collider>();
	    foreach (var newCollider in newColliders)
	    {
		    // The tracked list only grows. Destroyed colliders stay in it and are skipped by the
		    // null check below.
		    if (!colliders.Contains(newCollider))
		    {
			    newCollider.enabled = AreCollidersEnabled();
			    colliders.Add(newCollider);
		    }
	    }
	    // Re-applies the flag to every tracked collider, so a mode change is picked up by
	    // colliders that were already known.
	    foreach (var col in colliders)
	    {
		    if (col != null) col.enabled = AreCollidersEnabled();
	    }
    }
    #endregion

    #region LISTENERS METHODS

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
	    base.OnUpdateModification(sourceEntity);
	    // Started and ended at once so this entry counts calls, while the next one sums the time.
	    ScpProfiler.StartMeasurement("ScpGizmo.OnUpdateModification count", EMeasurementMode.COUNT);
	    ScpProfiler.EndCurrentMeasurement();
	    ScpProfiler.StartMeasurement("ScpGizmo.OnUpdateModification", EMeasurementMode.SUM);
	    UpdateGizmos();
	    ScpProfiler.EndCurrentMeasurement();
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
	    base.OnInstantModification(sourceEntity);
	    UpdateGizmos();
    }
    #endregion
}
