using System.Collections.Generic;
using UnityEngine;
using static UnityExtensions;

/// <summary>
/// Defines the gizmo that represents the linked column by wrapping the column gizmos and a link segment
/// in the scene to help the user visualize the entity and modify it with handles, or to select it with the selection tool.
/// </summary>
public class ScpLinkedColumnGizmo : ScpGizmo
{
    /// <summary>
    /// Both column gizmos come from the columns' own InitializeGizmo and are reparented under this
    /// gizmo's transform, so they move and delete with it.
    /// </summary>
    protected ScpSimpleColumnGizmo columnAGizmo, columnBGizmo;
    protected Scp3DSegmentGizmo segmentLinkGizmo;
    protected ScpLinkedColumn linkedColumn;
    /// <summary>
    /// The link segment is an entity this gizmo creates itself, running between point A of each
    /// column. It is the same pair of points the linked column measures its spacing from.
    /// </summary>
    protected Scp3DSegment segmentLink;
    protected ScpLinkedColumnVisualParams visualParams;
    protected List<ScpPositionConstraint> _handlePositionConstraints = new List<ScpPositionConstraint>();
    protected ScpSnappingSettings _handleSnappingSettings;

    /// <summary>
    /// Gets the linked column entity whose managing by this gizmo.
    /// </summary>
    /// <returns></returns>
    public ScpLinkedColumn GetLinkedColumn()
    {
        return this.linkedColumn;
    }

    /// <summary>
    /// Gets the associated entity (See the EntityRepresentantUtil).
    /// </summary>
    /// <returns></returns>
    public override IScpEntity GetAssociatedEntity()
    {
        return GetLinkedColumn();
    }

    /// <summary>
    /// Gets the children gizmos
    /// </summary>
    /// <returns></returns>
    public override List<ScpGizmo> GetSubGizmos()
    {
        List<ScpGizmo> gizmos = new List<ScpGizmo>();

        // The list is always in the order column A, column B, link segment. Entries are null until
        // Initialize has run.
        gizmos.Add(columnAGizmo);
        gizmos.Add(columnBGizmo);
        gizmos.Add(segmentLinkGizmo);

        return gizmos;
    }

    /// <summary>
    /// Creates a linked column gizmo with the specified properties
    /// </summary>
    /// <param name="existingGizmo">The existing gizmo (If none, the script will instantiate an empty gameobject as a support)</param>
    /// <param name="tool">The tool controlling the gizmo</param>
    /// <param name="parentTransform">The parent transform</param>
    /// <param name="linkedColumn">The linked column that is managed by this gizmo</param>
    /// <param name="gizmoMode">The mode of the gizmo (active or passive)</param>
    /// <param name="linkedColumnVisualParams">The visual parameters of the gizmo</param> 
    /// <returns></returns>
    public static ScpLinkedColumnGizmo CreateLinked(ScpLinkedColumnGizmo existingGizmo, ScpTool tool, Transform parentTransform, ScpLinkedColumn linkedColumn, EGizmoMode gizmoMode, ScpLinkedColumnVisualParams linkedColumnVisualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        //Create the gizmo object and setup the right fields
        if (existingGizmo == null)
        {
            // A new GameObject is made only when no gizmo is passed in. Otherwise the existing
            // component is reused and set up again.
            GameObject gizmoObj = new GameObject("LinkedColumnGizmo");

            //Attach gizmo to parent
            if (parentTransform != null) gizmoObj.transform.parent = parentTransform;

            existingGizmo = gizmoObj.AddComponent<ScpLinkedColumnGizmo>();
        }

        // Properties must be set before Initialize, because the setup steps read linkedColumn,
        // visualParams and gizmoMode.
        existingGizmo.SetProperties(linkedColumn, gizmoMode, linkedColumnVisualParams, handlePositionConstraints, handleSnappingSettings);
        existingGizmo.PreInitialize(tool, true);

        existingGizmo.Initialize();

        return existingGizmo;
    }

    /// <summary>
    /// Only the column gizmos supply handles. The link segment adds none, so it cannot be dragged
    /// on its own.
    /// </summary>
    public override List<ScpGizmoHandle> GetAllGizmosHandles()
    {
        List<ScpGizmoHandle> handles = new List<ScpGizmoHandle>();

        if (columnAGizmo != null)
        {
            handles.AddRange(columnAGizmo.GetAllGizmosHandles());
        }
        if (columnBGizmo != null)
        {
            handles.AddRange(columnBGizmo.GetAllGizmosHandles());
        }

        return handles;
    }

    /// <summary>
    /// Sets the properties of this gizmo
    /// </summary>
    /// <param name="linkedColumn">The linked column that is managed by this gizmo</param>
    public void SetProperties(ScpLinkedColumn linkedColumn, EGizmoMode gizmoMode, ScpLinkedColumnVisualParams linkedColumnVisualParams, List<ScpPositionConstraint> handlePositionConstraints, ScpSnappingSettings handleSnappingSettings)
    {
        this.linkedColumn = linkedColumn;
        this.visualParams = linkedColumnVisualParams;
        this.gizmoMode = gizmoMode;
        this._handlePositionConstraints = handlePositionConstraints;
        this._handleSnappingSettings = handleSnappingSettings;
    }

    /// <summary>
    /// Initializes the gizmo inner components
    /// </summary>
    public override void Initialize()
    {
        // The segment entity must exist before its gizmo can be built from it.
        SetupSegmentLink();
        SetupSegmentLinkGizmo();

        SetupColumnsGizmos();

        base.Initialize();
    }

    /// <summary>
    /// Binds the listeners of the gizmo
    /// </summary>
    public override void BindListeners()
    {
        base.BindListeners();
    }

    /// <summary>
    /// Unbinds the listeners of the gizmo
    /// </summary>
    public override void UnbindListeners()
    {
        base.UnbindListeners();
    }

    /// <summary>
    /// Releases the gizmo's children from memory.
    /// </summary>
    public override void Delete()
    {
        // The link segment was created by this gizmo, so it is released here along with the column
        // gizmos.
        columnAGizmo?.Delete();
        columnBGizmo?.Delete();
        segmentLink?.Delete();

        base.Delete();
    }

    /// <summary>
    /// Column gizmos follow this gizmo's mode. The link segment is kept PASSIVE unless the whole
    /// gizmo is DISABLED, so it never becomes active.
    /// </summary>
    protected override EGizmoMode GetSubGizmoMode(ScpGizmo subGizmo)
    {
        if (subGizmo == columnAGizmo || subGizmo == columnBGizmo)
        {
            return gizmoMode;
        }

        if (subGizmo == segmentLinkGizmo)
        {
            if (gizmoMode != EGizmoMode.DISABLED)
            {
                return EGizmoMode.PASSIVE;
            }
            else
            {
                return gizmoMode;
            }
        }

        return gizmoMode;
    }

    /// <summary>
    /// Updates the sub gizmos
    /// </summary>
    public override void UpdateGizmos()
    {
        base.UpdateGizmos();
    }

    protected void SetupColumnsGizmos()
    {
        columnAGizmo = linkedColumn.GetColumnA().InitializeGizmo(GetToolOwner(), visualParams.columnVisualParams, gizmoMode, _handlePositionConstraints, _handleSnappingSettings);
        columnAGizmo.SetParentEntity(this);
        columnAGizmo.transform.SetParent(this.transform);

        columnBGizmo = linkedColumn.GetColumnB().InitializeGizmo(GetToolOwner(), visualParams.columnVisualParams, gizmoMode, _handlePositionConstraints, _handleSnappingSettings);
        columnBGizmo.SetParentEntity(this);
        columnBGizmo.transform.SetParent(this.transform);
    }

    /// <summary>
    /// Passing the current segmentLink lets a second Initialize reuse it instead of creating
    /// another one.
    /// </summary>
    protected void SetupSegmentLink()
    {
        //Segment Link
        segmentLink = Scp3DSegment.Create(segmentLink, linkedColumn.GetColumns()[0].GetMainSegment().GetPointA(), linkedColumn.GetColumns()[1].GetMainSegment().GetPointA(), this, false, -1, false);
    }

    protected void SetupSegmentLinkGizmo()
    {
        //Segment Link gizmo
        List<ScpPositionConstraint> constraints = new List<ScpPositionConstraint>();
        // The link gizmo gets an empty constraint list and no snapping settings. The handle
        // constraints given to the columns do not apply to it.
        segmentLinkGizmo = segmentLink.InitializeGizmo(this.transform, GetToolOwner(), EGizmoMode.PASSIVE, false, visualParams.linkVisualParams, constraints, null, "");
    }
}
