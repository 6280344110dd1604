/*
 * Serializable snapshot of a props instance: its anchor point key infos, design item ID, up and
 * forward directions, size and relative rotation. Entity ID collection and ID redirection go to
 * the nested anchor point infos first and then to the base. CreateEntityInstance rebuilds or
 * reuses an entity through ScpPropsInstanceFactory.
 */
using UnityEngine;

[System.Serializable]
public class ScpPropsInstanceKeyInfos : ScpEntityKeyInfos
{
    [SerializeField]
    protected ScpWorldPointKeyInfos _anchorPointKeyInfos;
    [SerializeField]
    protected int _designItemID;
    [SerializeField]
    protected Vector3 _upLocalDirection;
    [SerializeField]
    protected Vector3 _forwardLocalDirection;
    [SerializeField]
    protected Vector3 _localSize;
    [SerializeField]
    protected Vector3 _relativeRotation;

    public ScpWorldPointKeyInfos GetAnchorPointKeyInfos()
    {
        return _anchorPointKeyInfos;
    }

    public int GetDesignItemID()
    {
        return _designItemID;
    }

    public Vector3 GetUpLocalDirection()
    {
        return _upLocalDirection;
    }

    public Vector3 GetForwardLocalDirection()
    {
        return _forwardLocalDirection;
    }

    public Vector3 GetLocalSize()
    {
        return _localSize;
    }

    public Vector3 GetRelativeRotation()
    {
        return _relativeRotation;
    }

    public override string GetDescription()
    {
        // With entity ID 12 and design item 3, this gives "PROPS[12] (design:3)".
        return "PROPS[" + GetEntityID() + "] (design:" + _designItemID + ")";
    }

    public static ScpPropsInstanceKeyInfos Create(int entityID, int parentEntityID, ScpWorldPointKeyInfos anchorPointKeyInfos, int designItemID, Vector3 upLocalDirection, Vector3 forwardLocalDirection, Vector3 localSize, Vector3 relativeRotation)
    {
        return new ScpPropsInstanceKeyInfos(entityID, parentEntityID, anchorPointKeyInfos, designItemID, upLocalDirection, forwardLocalDirection, localSize, relativeRotation);
    }

    /// <summary>
    /// The base receives false as its third argument for every props snapshot.
    /// </summary>
    public ScpPropsInstanceKeyInfos(int entityID, int parentEntityID, ScpWorldPointKeyInfos anchorPointKeyInfos, int designItemID, Vector3 upLocalDirection, Vector3 forwardLocalDirection, Vector3 localSize, Vector3 relativeRotation) : base(entityID, parentEntityID, false)
    {
        _anchorPointKeyInfos = anchorPointKeyInfos;
        _designItemID = designItemID;
        _upLocalDirection = upLocalDirection;
        _forwardLocalDirection = forwardLocalDirection;
        _localSize = localSize;
        _relativeRotation = relativeRotation;
    }

    /// <summary>
    /// returns all entity IDs (children and itself)
    /// </summary>
    public override System.Collections.Generic.List<int> GetAllEntityIDs()
    {
        System.Collections.Generic.List<int> allEntityIDs = new System.Collections.Generic.List<int>();

        // The anchor point's IDs come first, then this entity's own IDs from the base.
        allEntityIDs.AddRange(_anchorPointKeyInfos.GetAllEntityIDs());
        allEntityIDs.AddRange(base.GetAllEntityIDs());

        return allEntityIDs;
    }

    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // The redirect reaches the anchor point before the base, so both carry the new IDs.
        _anchorPointKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // Resolves an existing props instance to reuse, if any. The factory then builds from these
        // infos and that instance.
        ScpPropsInstance existingPropsInstance = FindExistingEntity<ScpPropsInstance>(existingEntity as ScpPropsInstance);

        ScpPropsInstanceFactoryParams factoryParams = new ScpPropsInstanceFactoryParams(this, existingPropsInstance);
        return new ScpPropsInstanceFactory(factoryParams).CreateEntity();
    }
}
