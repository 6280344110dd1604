/*
 * Captures an undo/redo snapshot from a list of entity IDs. IDs that still resolve through the
 * entity manager become key-info records sorted by instantiating priority. IDs that no longer
 * resolve are recorded as deleted. Getters then hand back those lists, a merged ID list, a single
 * record lookup or a text dump.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

/// <summary>
/// An Undo/redo state contains information relative to modified, added and deleted entity (with their full key informations)
/// </summary>
public class ScpUndoRedoState
{
    protected List<ScpEntityKeyInfos> changedEntities = new List<ScpEntityKeyInfos>();
    protected List<int> deltedEntitiesIDs = new List<int>();

    /// <summary>
    /// Stores the passed lists themselves, not copies, so later changes to them by the caller or
    /// through the getters alter this state.
    /// </summary>
    public ScpUndoRedoState(List<ScpEntityKeyInfos> changedEntities, List<int> deletedEntityIDs)
    {
        this.changedEntities = changedEntities;
        this.deltedEntitiesIDs = deletedEntityIDs;
    }

    public List<ScpEntityKeyInfos> GetChangedEntities()
    {
        return changedEntities;
    }

    /// <summary>
    /// Returns a fresh list holding the deleted IDs first, then the IDs of changed entities in
    /// their stored order.
    /// </summary>
    public List<int> GetAllEntititesIDs()
    {
        List<int> allIDs = new List<int>(deltedEntitiesIDs);
        foreach (ScpEntityKeyInfos changedEntity in changedEntities)
        {
            allIDs.Add(changedEntity.GetEntityID());
        }
        return allIDs;
    }

    public List<int> GetDeletedEntitiesIDs()
    {
        return deltedEntitiesIDs;
    }

    /// <summary>
    /// Returns the <see cref="ScpEntityKeyInfos"/> relative to the changed Entity with the passed entityID
    /// </summary>
    /// <param name="entityID"></param>
    /// <returns></returns>
    public ScpEntityKeyInfos GetEntityKeyInfos(int entityID)
    {
        // Linear scan that returns the first match; IDs held only in the deleted list give null,
        // as do unknown IDs.
        foreach (ScpEntityKeyInfos changedEntity in changedEntities)
        {
            if (changedEntity.GetEntityID() == entityID)
            {
                return changedEntity;
            }
        }

        return null;
    }

    public string GetDescription()
    {
        string str = "";
        str = changedEntities.Count + " entities \n";
        foreach (ScpEntityKeyInfos elt in changedEntities)
        {
            str += elt.GetDescription() + "\n";
        }
        str += deltedEntitiesIDs.Count + " deleted entities \n";
        foreach (int id in deltedEntitiesIDs)
        {
            str += "Entity[" + id + "]\n";
        }
        return str;
    }


    public static ScpUndoRedoState Create(List<int> editedEntities)
    {
        List<ScpEntityKeyInfos> keyInfos = new List<ScpEntityKeyInfos>();
        List<int> deletedEntities = new List<int>();

        foreach (int editedEntity in editedEntities)
        {
            // Entries of -1 are dropped and end up in neither list.
            if (editedEntity == -1)
                continue;

            IScpEntity entity = ScpEntityManager.GetEntity(editedEntity);
            // An ID the manager no longer resolves is treated as deleted: for input [3, -1, 7]
            // where only 3 exists, the result has key infos for 3 and deleted IDs [7].
            if (entity == null)
            {
                deletedEntities.Add(editedEntity);
                continue;
            }

            ScpEntityKeyInfos entityKeyInfos = entity.GetKeyInfos();
            if (entityKeyInfos != null)
            {
                keyInfos.Add(entityKeyInfos);
            }
            else
            {
                Log.Warning(
                    $"ScpUndoRedoState.Create: entity.GetKeyInfos() returned null for entityID={editedEntity} entity={entity.GetDefaultEntityName()}");
            }
        }

        // Sorts in ascending priority, so entities with lower instantiating priority come first in
        // the changed list.
        keyInfos.Sort(
            (a, b) => a.GetInstanciatingPriority().CompareTo(b.GetInstanciatingPriority()));

        return Create(keyInfos, deletedEntities);
    }

    public static ScpUndoRedoState Create(List<ScpEntityKeyInfos> changedEntities, List<int> deletedEntityIDs)
    {
        return new ScpUndoRedoState(changedEntities, deletedEntityIDs);
    }
}
