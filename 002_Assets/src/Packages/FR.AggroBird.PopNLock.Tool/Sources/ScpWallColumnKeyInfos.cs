/*
 * Serializable snapshot of a wall column that adds the linked wall's ID to the simple-column data.
 * The ID takes part in ID listing and redirection like the base IDs. CreateEntityInstance resolves
 * it back to a wall when rebuilding or updating the column.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpWallColumnKeyInfos : ScpSimpleColumnKeyInfos
{
    [SerializeField]
    protected int linkedWallID;

    public int GetLinkedWallID()
    {
        return linkedWallID;
    }

    public ScpWallColumnKeyInfos(int entityID, Scp3DSegmentKeyInfos mainSegmentKeyInfos,  int columnPresetID, int parentEntityID, ScpSimpleColumnInstanceParams instanceParams, int linkedWallID)
        : base(entityID, mainSegmentKeyInfos, columnPresetID, parentEntityID, instanceParams)
    {
        this.linkedWallID = linkedWallID;
    }

    public override List<int> GetAllEntityIDs()
    {
        List<int> allIDs = new List<int>();

        // The wall ID comes first and is listed even when it is -1.
        allIDs.Add(linkedWallID);
        allIDs.AddRange(base.GetAllEntityIDs());

        return allIDs;
    }

    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // Remapped through the same redirector, before the base IDs.
        linkedWallID = entityIDRedirectors.GetRedirectedID(linkedWallID);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        ScpWallColumn existingColumn = FindExistingEntity<ScpWallColumn>(existingEntity as ScpWallColumn);

        // The existing column's segment, if any, is handed to the segment snapshot.
        Scp3DSegment mainSegment = mainSegmentKeyInfos.CreateEntityInstance(existingColumn?.GetMainSegment()) as Scp3DSegment;
        ScpMBEntity parentEntity = ScpEntityManager.GetEntity(parentEntityID) as ScpMBEntity;
        // An unresolved ID gives null, and Create then keeps the existing column's previous wall.
        ScpWall linkedWall = ScpEntityManager.GetEntity(linkedWallID) as ScpWall;
        ScpSimpleColumnPreset columnPreset = ScpLibManager.GetLibOfType<ScpSimpleColumnPresetLib>().GetLibElementByID(columnPresetID) as ScpSimpleColumnPreset;

        existingColumn = ScpWallColumn.Create(existingColumn, parentEntity, columnPreset, mainSegment, instanceParams, linkedWall, entityID);

        return existingColumn;
    }
}
