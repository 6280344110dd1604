/*
 * Stores the saved form of one roof: two lists of segment records, a roof preset ID and a float
 * list, while the entity ID, parent ID and generation seed go to the base class. GetAllEntityIDs
 * and ApplyEntityIDRedirector both walk the bottom-border segments first, then the roof-top
 * segments, then the base record, so nested segment IDs are gathered and remapped along with the
 * roof's own. CreateEntityInstance rebuilds a live roof from the record through ScpRoofFactory,
 * reusing a matching existing roof when FindExistingEntity returns one.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ScpRoofKeyInfos : ScpMultiSurfaceMeshKeyInfos
{
    [SerializeField]
    private List<Scp3DSegmentKeyInfos> bottomBorderSegmentsKeyInfos;
    [SerializeField]
    private List<Scp3DSegmentKeyInfos> roofTopSegmentsKeyInfos;
    [SerializeField]
    private int roofPresetID;
    /// <summary>
    /// The constructor stores this list as passed, with no copy and no length check, so nothing
    /// here ties its count to either segment list.
    /// </summary>
    [SerializeField]
    private List<float> bottomSegmentsExceedingDistanceFromWall;

    public List<Scp3DSegmentKeyInfos> GetBottomBorderSegmentsKeyInfos()
    {
        return bottomBorderSegmentsKeyInfos;
    }
    public List<Scp3DSegmentKeyInfos> GetRoofTopSegmentsKeyInfos()
    {
        return roofTopSegmentsKeyInfos;
    }
    public int GetRoofPresetID()
    {
        return roofPresetID;
    }
    public List<float> GetBottomSegmentsExceedingDistanceFromWall()
    {
        return bottomSegmentsExceedingDistanceFromWall;
    }

    public override string GetDescription()
    {
        return "ROOF[" + GetEntityID() + "]";
    }

    /// <summary>
    /// Only forwards to the constructor; generationSeed is kept by the base class, not in a field
    /// here.
    /// </summary>
    public static ScpRoofKeyInfos Create(int entityID, int parentEntityID, List<Scp3DSegmentKeyInfos> bottomBorderSegmentsKeyInfos, List<Scp3DSegmentKeyInfos> roofTopSegmentsKeyInfos, int generationSeed, int roofPresetID, List<float> bottomSegmentsExceedingDistanceFromWall)
    {
        return new ScpRoofKeyInfos(entityID, parentEntityID, bottomBorderSegmentsKeyInfos, roofTopSegmentsKeyInfos, generationSeed, roofPresetID, bottomSegmentsExceedingDistanceFromWall);
    }

    public ScpRoofKeyInfos(int entityID, int parentEntityID, List<Scp3DSegmentKeyInfos> bottomBorderSegmentsKeyInfos, List<Scp3DSegmentKeyInfos> roofTopSegmentsKeyInfos, int generationSeed, int roofPresetID, List<float> bottomSegmentsExceedingDistanceFromWall) : base(entityID, parentEntityID, generationSeed)
    {
        this.bottomBorderSegmentsKeyInfos = bottomBorderSegmentsKeyInfos;
        this.roofTopSegmentsKeyInfos = roofTopSegmentsKeyInfos;
        this.roofPresetID = roofPresetID;
        this.bottomSegmentsExceedingDistanceFromWall = bottomSegmentsExceedingDistanceFromWall;
    }

    /// <summary>
    /// IDs come out in a fixed order (bottom segments, top segments, then base) and duplicates are
    /// not removed; both segment lists must be non-null or the foreach throws.
    /// </summary>
    public override List<int> GetAllEntityIDs()
    {
        List<int> allEntityIDs = new List<int>();
        foreach (Scp3DSegmentKeyInfos segmentKeyInfos in bottomBorderSegmentsKeyInfos)
        {
            allEntityIDs.AddRange(segmentKeyInfos.GetAllEntityIDs());
        }
        foreach (Scp3DSegmentKeyInfos segmentKeyInfos in roofTopSegmentsKeyInfos)
        {
            allEntityIDs.AddRange(segmentKeyInfos.GetAllEntityIDs());
        }
        allEntityIDs.AddRange(base.GetAllEntityIDs());
        return allEntityIDs;
    }
    /// <summary>
    /// Nested segment records are redirected before the base record, mirroring the order used in
    /// GetAllEntityIDs.
    /// </summary>
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        foreach (Scp3DSegmentKeyInfos segmentKeyInfos in bottomBorderSegmentsKeyInfos)
        {
            segmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }
        foreach (Scp3DSegmentKeyInfos segmentKeyInfos in roofTopSegmentsKeyInfos)
        {
            segmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        }
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // The as-cast yields null when existingEntity is null or not an ScpRoof, and that null is
        // what FindExistingEntity receives.
        ScpRoof existingEditableEntity = FindExistingEntity<ScpRoof>(existingEntity as ScpRoof);
        ScpRoofFactoryParams factoryParams = new ScpRoofFactoryParams(this, existingEditableEntity);
        ScpRoofFactory roofFactory = new ScpRoofFactory(factoryParams);
        return roofFactory.CreateEntity();
    }
}
