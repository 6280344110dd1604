/*
 * Serializable key data for a design spawner entity. It holds the design item or composite design
 * to place, a seed, the desired size and rotation, and the key data of the segment or anchor the
 * spawner follows. The constructor replaces a missing segment or anchor with a default-constructed
 * instance, so the entity-ID methods can walk both without null checks. CreateEntityInstance picks
 * the spawner kind from compositeDesignID and passes this data, plus any existing entity, to the
 * matching factory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ScpDesignSpawnerKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected int designItemID = -1;
    /// <summary>
    /// The default of -1 means no composite design; CreateEntityInstance treats any other value as
    /// a composite design spawner.
    /// </summary>
    [SerializeField]
    protected int compositeDesignID = -1;
    [SerializeField]
    protected int generationSeed = -1;
    [SerializeField]
    protected Vector3 desiredSize = Vector3.one;
    [SerializeField]
    protected Quaternion desiredRotation = Quaternion.identity;
    // Only one of them is a real key infos: the spawner follows either a main segment or an origin anchor
    [SerializeField]
    protected Scp3DSegmentKeyInfos mainSegmentKeyInfos;
    [SerializeField]
    protected ScpWorldPointKeyInfos originAnchorKeyInfos;

    //-------------- GETTERS/SETTERS --------------
    public int GetDesignItemID() { return designItemID; }
    public int GetCompositeDesignID() { return compositeDesignID; }
    public int GetGenerationSeed() { return generationSeed; }
    public Vector3 GetDesiredSize() { return desiredSize; }
    public Quaternion GetDesiredRotation() { return desiredRotation; }
    /// <summary>
    /// Never null after the constructor runs, since a missing value is replaced with a
    /// default-constructed instance.
    /// </summary>
    public Scp3DSegmentKeyInfos GetMainSegmentKeyInfos() { return mainSegmentKeyInfos; }
    public ScpWorldPointKeyInfos GetOriginAnchorKeyInfos() { return originAnchorKeyInfos; }

    //-------------- STATIC METHODS --------------
    public static ScpDesignSpawnerKeyInfos Create(int entityID, int designItemID, int compositeDesignID, int parentEntityID,
        int generationSeed, Vector3 desiredSize, Quaternion desiredRotation,
        Scp3DSegmentKeyInfos mainSegmentKeyInfos, ScpWorldPointKeyInfos originAnchorKeyInfos)
    {
        // Forwards every argument unchanged to the constructor.
        return new ScpDesignSpawnerKeyInfos(entityID, designItemID, compositeDesignID, parentEntityID,
            generationSeed, desiredSize, desiredRotation,
            mainSegmentKeyInfos, originAnchorKeyInfos);
    }

    //-------------- FUNCTIONS --------------
    public ScpDesignSpawnerKeyInfos(int entityID, int designItemID, int compositeDesignID, int parentEntityID,
        int generationSeed, Vector3 desiredSize, Quaternion desiredRotation,
        Scp3DSegmentKeyInfos mainSegmentKeyInfos, ScpWorldPointKeyInfos originAnchorKeyInfos) : base(entityID, parentEntityID, false)
    {
        this.designItemID = designItemID;
        this.compositeDesignID = compositeDesignID;
        this.generationSeed = generationSeed;
        this.desiredSize = desiredSize;
        this.desiredRotation = desiredRotation;
        // the missing one is kept as a null key infos, as the factory expects
        this.mainSegmentKeyInfos = mainSegmentKeyInfos ?? new Scp3DSegmentKeyInfos();
        this.originAnchorKeyInfos = originAnchorKeyInfos ?? new ScpWorldPointKeyInfos();
    }

    public override List<int> GetAllEntityIDs()
    {
        // IDs are collected in order: segment, then anchor, then the base's own; duplicates are
        // kept.
        List<int> entityIDs = new List<int>();
        entityIDs.AddRange(mainSegmentKeyInfos.GetAllEntityIDs());
        entityIDs.AddRange(originAnchorKeyInfos.GetAllEntityIDs());
        entityIDs.AddRange(base.GetAllEntityIDs());

        return entityIDs;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // Redirects the IDs held in both nested key data, then the base's own.
        mainSegmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        originAnchorKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // A composite design spawner saves its composite design, a design item spawner its design item
        if (compositeDesignID != -1)
        {
            // The given entity is cast with as, so an entity of another type reaches
            // FindExistingEntity as null.
            ScpCompositeDesignSpawner existingCompositeDesignSpawner = FindExistingEntity<ScpCompositeDesignSpawner>(existingEntity as ScpCompositeDesignSpawner);

            ScpCompositeDesignSpawnerFactoryParams compositeDesignSpawnerFactoryParams = new ScpCompositeDesignSpawnerFactoryParams(this, existingCompositeDesignSpawner);
            ScpCompositeDesignSpawnerFactory compositeDesignSpawnerFactory = new ScpCompositeDesignSpawnerFactory(compositeDesignSpawnerFactoryParams);
            return compositeDesignSpawnerFactory.CreateEntity();
        }

        // Reached whenever compositeDesignID is -1, whatever designItemID holds.
        ScpDesignItemSpawner existingDesignItemSpawner = FindExistingEntity<ScpDesignItemSpawner>(existingEntity as ScpDesignItemSpawner);

        ScpDesignItemSpawnerFactoryParams designItemSpawnerFactoryParams = new ScpDesignItemSpawnerFactoryParams(this, existingDesignItemSpawner);
        ScpDesignItemSpawnerFactory designItemSpawnerFactory = new ScpDesignItemSpawnerFactory(designItemSpawnerFactoryParams);
        return designItemSpawnerFactory.CreateEntity();
    }
}
