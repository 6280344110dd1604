/*
 * Extends the linked-column gizmo with gizmos for the chained column's sub-columns. UpdateGizmos
 * creates any that are missing, GetSubGizmos lists those that exist, and GetSubGizmoMode ties
 * their mode to this gizmo's, so they are usable only while this gizmo is ACTIVE.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

public class ScpChainedColumnGizmo : ScpLinkedColumnGizmo
{
    public override List<ScpGizmo> GetSubGizmos()
    {
        // Lists only sub-columns that already have a gizmo; the rest get one on the next
        // UpdateGizmos.
        List<ScpGizmo> subGizmos = base.GetSubGizmos();

        // add column gizmos
        foreach (ScpSimpleColumn subColumn in GetChainedColumn().GetSubColumns())
        {
            ScpSimpleColumnGizmo gizmo = subColumn.GetGizmo<ScpSimpleColumnGizmo>();

            if (gizmo != null)
                subGizmos.Add(gizmo);
        }

        return subGizmos;
    }



    public ScpChainedColumn GetChainedColumn()
    {
        return this.linkedColumn as ScpChainedColumn;
    }



    // create chained column gizmo (functional way)
    public static ScpChainedColumnGizmo CreateChained(ScpChainedColumnGizmo existingGizmo, ScpTool tool, Transform parentTransform, ScpChainedColumn chainedColumn, EGizmoMode gizmoMode, ScpChainedColumnVisualParams visualParams)
    {
        // A new GameObject with this component is made only when no gizmo is passed in.
        // Properties, then PreInitialize, then Initialize are applied either way.
        if (existingGizmo == null)
        {
            GameObject newGiz = new GameObject("ChainedColumnGizmo");
            if (parentTransform != null)
                newGiz.transform.parent = parentTransform;
            existingGizmo = newGiz.AddComponent<ScpChainedColumnGizmo>();
        }

        existingGizmo.SetProperties(chainedColumn, gizmoMode, visualParams, null, null);

        existingGizmo.PreInitialize(tool, true);
        existingGizmo.Initialize();


        return existingGizmo;
    }




    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        // cancel if this gizmo is disabled
        if (gizmoMode == EGizmoMode.DISABLED)
            return EGizmoMode.DISABLED;

        // sub column gizmos are only active with this gizmo
        ScpSimpleColumnGizmo columnGizmo = subGizmo as ScpSimpleColumnGizmo;
        // Applies only to this chained column's own sub-columns. ACTIVE passes through, while
        // PASSIVE or any other mode becomes DISABLED. Other sub-gizmos follow the base rule.
        if (columnGizmo != null && GetChainedColumn().GetSubColumns().Contains(columnGizmo.GetSimpleColumn()))
        {
            return gizmoMode != EGizmoMode.ACTIVE ? EGizmoMode.DISABLED : EGizmoMode.ACTIVE;
        }

        return base.GetSubGizmoMode(subGizmo);
    }




    // handles

    // update handles based on selected handled
    public override void UpdateGizmos()
    {
        // update sub column gizmos
        UpdateSubColumnsGizmos();
        // Missing sub-column gizmos are created before the base update runs.
        base.UpdateGizmos();
    }

    private void UpdateSubColumnsGizmos()
    {
        // create missing sub column gizmos
        foreach (ScpSimpleColumn subColumn in GetChainedColumn().GetSubColumns())
        {
            // create new if null
            if (subColumn.GetGizmo<ScpSimpleColumnGizmo>() == null)
                SetupSubColumnGizmo(subColumn);
        }
    }

    private ScpSimpleColumnGizmo SetupSubColumnGizmo(ScpSimpleColumn subColumn)
    {
        // Uses the sub-column visuals from the chained visual params, together with this gizmo's
        // current mode.
        return subColumn.InitializeGizmo(GetToolOwner(), (this.visualParams as ScpChainedColumnVisualParams).subColumnVisualParams, gizmoMode, null, null);
    }
}
