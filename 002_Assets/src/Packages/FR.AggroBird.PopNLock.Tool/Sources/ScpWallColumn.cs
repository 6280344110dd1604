/*
 * A simple column tied to a wall, whose point B is kept at point A plus the wall height. The
 * column is rotated so its forward axis follows the wall's base segment. BindListeners subscribes
 * to the wall's height-change callback, so every height change reruns the constraint update;
 * Delete unbinds before the base delete. Create reuses or spawns a GameObject, parents it, sets
 * properties and then calls Initialize, which refreshes the hierarchy UI for registered columns.
 */
using UnityEngine;

public class ScpWallColumn : ScpSimpleColumn
{
    private ScpWall linkedWall;

    public ScpWall GetLinkedWall()
    {
        return linkedWall;
    }

    public override bool ShouldSupportUndoRedo()
    {
        return true;
    }

    public override void EntityEdited()
    {
        base.EntityEdited();
    }

    public override EToolName GetToolName()
    {
        return EToolName.WALL_COLUMN;
    }

    #region Creation

    /// <summary>
    /// An existing column's GameObject is reused; otherwise a new one named "Simple Column" is
    /// made. A parent that is an ScpMBEntity gets the object as a child at zero local position and
    /// rotation; other parents only reach SetProperties. Initialize runs last, after the ID, the
    /// registration flag and the properties are set.
    /// </summary>
    public static ScpWallColumn Create(ScpWallColumn existingColumn, IScpEntity parentEntity, ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment, ScpSimpleColumnInstanceParams instanceParams, ScpWall linkedWall, int entityID = -1, bool shouldRegisterEntity = true)
    {
        if (existingColumn == null)
        {
            GameObject go = new GameObject("Simple Column");
            existingColumn = go.AddComponent<ScpWallColumn>();
        }

        ScpMBEntity mbEntity = parentEntity as ScpMBEntity;
        if (mbEntity != null)
        {
            existingColumn.transform.SetParent(mbEntity.transform);
            existingColumn.transform.localPosition = Vector3.zero;
            existingColumn.transform.localRotation = Quaternion.identity;
        }
        existingColumn.SetEntityID(entityID);
        existingColumn.SetShouldRegisterEntity(shouldRegisterEntity);
        existingColumn.SetProperties(columnPreset, mainSegment, instanceParams, linkedWall, parentEntity);
        existingColumn.Initialize();

        return existingColumn;
    }

    public void SetProperties(ScpSimpleColumnPreset columnPreset, Scp3DSegment mainSegment, ScpSimpleColumnInstanceParams instanceParams, ScpWall newLinkedWall, IScpEntity parentEntity, string entityName = "Wall Column")
    {
        base.SetProperties(columnPreset, mainSegment, instanceParams, parentEntity, entityName);

        // A null wall keeps the previous link, so re-creating a column without a resolvable wall
        // leaves it on its old wall.
        if (newLinkedWall != null)
        {
            linkedWall = newLinkedWall;
        }
    }

    public override void Initialize()
    {
        base.Initialize();

        RegisterWallColumn();
    }

    #endregion //

    #region Deletion

    public override void Delete()
    {
        UnbindListeners();
        UnregisterWallColumn();

        base.Delete();
    }

    #endregion //

    #region Registration

    public void RegisterWallColumn()
    {
        // Unregistered columns, such as previews, skip the hierarchy refresh.
        if (!GetShouldRegisterEntity())
        {
            return;
        }

        // Update UIs
        var uiManager = ScpUIManager.GetRef();
        uiManager.RefreshUIOfType(EUIDisplayerType.HIERARCHY);
    }

    public void UnregisterWallColumn()
    {
    }

    #endregion //

    #region Callbacks binds

    public override void BindListeners()
    {
        base.BindListeners();
        BindWallListeners();
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
        UnbindWallListeners();
    }

    protected override void UpdateColumnConstraints()
    {
        // Get point b height
        Vector3 pointBPos = GetPointBWorldPosFromWall(linkedWall);
        GetMainSegment().GetPointB().SetWorldPosition(pointBPos);

        // Update facing direction to match wall
        UpdateColumnRotation();

        // Column elements are updated only after point B and the rotation are set.
        PlanColumnElementsUpdate();

        GetGizmo()?.UpdateGizmos();
    }

    private void UpdateColumnRotation()
    {
        if (linkedWall == null)
        {
            return;
        }

        Vector3 directionVect = linkedWall.GetWallBaseSegment().GetWorldDirection();
        Vector3 upVect = Vector3.up;
        // LookRotation aligns the column's forward axis with the wall direction while keeping
        // world up. Without a wall, the rotation is left as it was.
        Quaternion finalRot = Quaternion.LookRotation(directionVect, upVect);

        // Apply rotation to column elements
        transform.rotation = finalRot;
    }

    public Vector3 GetPointBWorldPosFromWall(ScpWall wall)
    {
        Vector3 mainSegmentWorldPosA = GetMainSegment().GetPointA().GetWorldPosition();
        if (wall == null)
        {
            // Height used when no wall is linked: 2.5 units above point A.
            return mainSegmentWorldPosA + Vector3.up * 2.5f;
        }

        float wallHeight = wall.GetWallHeight();
        return mainSegmentWorldPosA + Vector3.up * wallHeight;
    }

    protected void UpdateWallLink()
    {
    }

    private void BindWallListeners()
    {
        if (linkedWall == null)
        {
            return;
        }

        // Height changes rerun UpdateColumnConstraints, so the column tracks the wall.
        linkedWall.onWallHeightChanged = UnityExtensions.SafeBind(linkedWall.onWallHeightChanged, UpdateColumnConstraints);
    }

    private void UnbindWallListeners()
    {
        if (linkedWall == null)
        {
            return;
        }

        // Removes the handler bound above from the wall linked at the time of the call.
        linkedWall.onWallHeightChanged = UnityExtensions.SafeUnbind(linkedWall.onWallHeightChanged, UpdateColumnConstraints);
    }

    #endregion //

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // A missing wall is stored as ID -1.
        return new ScpWallColumnKeyInfos(GetEntityID(), GetMainSegment().GetKeyInfos() as Scp3DSegmentKeyInfos, GetColumnPreset().GetElementID(), GetParentEntityID(), GetInstanceParams(), linkedWall?.GetEntityID() ?? -1);
    }
}
