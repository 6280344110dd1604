/*
 * Holds a world point as a serializable snapshot: a local position and the entity ID of the
 * transform origin that the position refers to. The origin is kept as an ID, so it is listed in
 * GetAllEntityIDs and remapped in ApplyEntityIDRedirector along with the base IDs. A set of
 * snapshots that gets new IDs therefore still points at the right origin. The rescale factor is a
 * private field without SerializeField, so Unity serialization does not save it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class ScpWorldPointKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected Vector3 localPosition;
    /// <summary>
    /// Data saved under the old name originTransformMBEntityID is loaded into this field; -1 is the
    /// initial value.
    /// </summary>
    [FormerlySerializedAs("originTransformMBEntityID")]
    [SerializeField]
    protected int transformOriginMbEntityID = -1;

    Vector3 _rescaleFactor = Vector3.one;

    //-------------- GETTERS/SETTERS --------------
    public Vector3 GetLocalPosition() { return localPosition; }
    public void SetLocalPosition(Vector3 position) { localPosition = position; }

    /// <summary>
    /// Scales the stored position component by component; (1,2,3) scaled by (2,1,0.5) becomes
    /// (2,2,1.5). It does not read or change _rescaleFactor.
    /// </summary>
    public void Rescale(Vector3 rescaleFactor)
    {
        localPosition = Vector3.Scale(localPosition, rescaleFactor);
    }

    public int GetOriginTransformEntityID() { return transformOriginMbEntityID; }
    public void SetOriginTransformEntityID(int entityID) { transformOriginMbEntityID = entityID; }
    public Vector3 GetRescaleFactor() { return _rescaleFactor; }
    public void SetRescaleFactor(Vector3 rescaleFactor) { _rescaleFactor = rescaleFactor; }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        return "WP[" + GetEntityID().ToString() + "]";
    }

    //-------------- STATIC METHODS --------------
    public static ScpWorldPointKeyInfos Create(int entityID, Vector3 localPosition, int originTransformEntityID, int parentEntityID)
    {
        return new ScpWorldPointKeyInfos(entityID, localPosition, originTransformEntityID, parentEntityID);
    }
    //-------------- FUNCTIONS --------------
    public ScpWorldPointKeyInfos(int entityID, Vector3 localPosition, int transformOriginMbEntityID, int parentEntityID) : base(entityID, parentEntityID, false)
    {
        this.localPosition = localPosition;
        this.transformOriginMbEntityID = transformOriginMbEntityID;
    }
    /// <summary>
    /// Builds a placeholder with entity and parent IDs of -1, passing true as the base's third
    /// argument, where the other constructor passes false.
    /// </summary>
    public ScpWorldPointKeyInfos() : base(-1, -1, true) { }

    public override List<int> GetAllEntityIDs()
    {
        List<int> linkedEntityIDs = new List<int>();
        linkedEntityIDs.AddRange(base.GetAllEntityIDs());

        // The origin ID is added even when it is still -1.
        linkedEntityIDs.Add(transformOriginMbEntityID);

        return linkedEntityIDs;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        base.ApplyEntityIDRedirector(entityIDRedirectors);

        // The origin ID is remapped after the base IDs.
        transformOriginMbEntityID = entityIDRedirectors.GetRedirectedID(transformOriginMbEntityID);
    }
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        ScpWorldPoint existingWorldPoint = FindExistingEntity<IScpEntity>(existingEntity) as ScpWorldPoint;

        ScpWorldPointFactoryParams worldPointFactoryParams = new ScpWorldPointFactoryParams(this, existingWorldPoint);
        ScpWorldPointFactory worldPointFactory = new ScpWorldPointFactory(worldPointFactoryParams);
        return worldPointFactory.CreateEntity();
    }
}
