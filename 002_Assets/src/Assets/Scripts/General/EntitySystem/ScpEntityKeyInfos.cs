using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

// Base of every entity key infos: the serializable record from which an entity is saved, undone/redone and rebuilt.
[Serializable]
public class ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected int entityID = -1;
    [SerializeField]
    protected int parentEntityID = -1;
    [SerializeField]
    protected bool isKeyInfoNull = false;

    //-------------- GETTERS/SETTERS --------------
    public int GetEntityID() { return entityID; }
    public int GetParentEntityID() { return parentEntityID; }
    public void SetParentEntityID(int newParentEntityID) { parentEntityID = newParentEntityID; }
    public bool GetIsKeyInfoNull() { return isKeyInfoNull; }

    //-------------- ENTITY INTERFACE METHODS --------------
    // Lower priorities are instantiated first (openings after walls, links after their holders)
    public virtual int GetInstanciatingPriority()
    {
        return 0;
    }
    public virtual string GetDescription()
    {
        return "Entity[" + entityID.ToString() + "]";
    }

    //-------------- FUNCTIONS --------------
    public ScpEntityKeyInfos(int entityID, int parentEntityID) : this(entityID, parentEntityID, false) { }
    public ScpEntityKeyInfos(int entityID, int parentEntityID, bool isKeyInfoNull)
    {
        this.entityID = entityID;
        this.parentEntityID = parentEntityID;
        this.isKeyInfoNull = isKeyInfoNull;
    }

    // Every entity ID this key infos refers to (its own and its parent's)
    public virtual List<int> GetAllEntityIDs()
    {
        List<int> entityIDs = new List<int>();
        entityIDs.Add(entityID);
        entityIDs.Add(parentEntityID);
        return entityIDs;
    }
    public virtual void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        entityID = entityIDRedirectors.GetRedirectedID(entityID);
        parentEntityID = entityIDRedirectors.GetRedirectedID(parentEntityID);
    }

    public virtual IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        Log.Warning("ScpEntityKeyInfos:CreateEntityInstance: no entity can be created from " + GetType().Name + " " + GetDescription());
        return null;
    }

    // The entity to rebuild: the one passed, else the registered entity holding this key infos' ID
    protected T FindExistingEntity<T>(T existingEntity) where T : class
    {
        if (isKeyInfoNull)
        {
            return null;
        }

        if (existingEntity != null)
        {
            return existingEntity;
        }

        return ScpEntityManager.GetEntity(entityID) as T;
    }
}
