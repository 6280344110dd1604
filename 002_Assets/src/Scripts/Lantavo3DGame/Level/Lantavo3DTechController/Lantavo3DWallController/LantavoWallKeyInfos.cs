/*
 * Holds a wall as a serializable snapshot on top of ScpMultiSurfaceMeshKeyInfos, which receives
 * the entity ID, the parent ID and the generation seed. It keeps the height, positive and negative
 * thickness, three surface filling parameter IDs and the wall's segment key infos. ID listing and
 * ID redirection handle the segment first and the base after it. CreateEntityInstance looks up an
 * existing entity without a type, casts it to ScpWall, and hands it with this snapshot to
 * ScpWallFactory.
 */
using System;
using UnityEngine;

[Serializable]
public class ScpWallKeyInfos : ScpMultiSurfaceMeshKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected float height;
    [SerializeField]
    protected float positiveThickness;
    [SerializeField]
    protected float negativeThickness;
    /// <summary>
    /// All three filling parameter IDs start at -1 for instances not built by the constructor; the
    /// constructor overwrites them.
    /// </summary>
    [SerializeField]
    protected int forwardSurfaceFillingParamID = -1;
    [SerializeField]
    protected int backwardSurfaceFillingParamID = -1;
    [SerializeField]
    protected int sideSurfaceFillingParamID = -1;

    [SerializeField]
    protected Scp3DSegmentKeyInfos segmentKeyInfos;


    //-------------- GETTERS/SETTERS --------------
    public float GetHeight() { return height; }
    public float GetPositiveThickness() { return positiveThickness; }
    public float GetNegativeThickness() { return negativeThickness; }
    public int GetForwardSurfaceFillingParamID() { return forwardSurfaceFillingParamID; }
    public int GetBackwardSurfaceFillingParamID() { return backwardSurfaceFillingParamID; }
    public int GetSideSurfaceFillingParamID() { return sideSurfaceFillingParamID; }
    public Scp3DSegmentKeyInfos GetSegmentKeyInfos() { return segmentKeyInfos; }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        // Embeds the segment's description, so segmentKeyInfos has to be set.
        return "WALL[" + GetEntityID().ToString() + "] (" + segmentKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static ScpWallKeyInfos Create(int entityID, int parentEntityID,
        int generationSeed,
        float height, float positiveThickness, float negativeThickness,
        int forwardSurfaceFillingParamID, int backwardSurfaceFillingParamID, int sideSurfaceFillingParamID,
        Scp3DSegmentKeyInfos segmentKeyInfos)
    {
        return new ScpWallKeyInfos(entityID, parentEntityID,
            generationSeed,
            height, positiveThickness, negativeThickness,
            forwardSurfaceFillingParamID, backwardSurfaceFillingParamID, sideSurfaceFillingParamID,
            segmentKeyInfos);
    }

    //-------------- FUNCTIONS --------------
    public ScpWallKeyInfos(int entityID, int parentEntityID,
        int generationSeed,
        float height, float positiveThickness, float negativeThickness,
        int forwardSurfaceFillingParamID, int backwardSurfaceFillingParamID, int sideSurfaceFillingParamID,
        Scp3DSegmentKeyInfos segmentKeyInfos) : base(entityID, parentEntityID, generationSeed)
    {
        this.height = height;
        this.positiveThickness = positiveThickness;
        this.negativeThickness = negativeThickness;
        this.forwardSurfaceFillingParamID = forwardSurfaceFillingParamID;
        this.backwardSurfaceFillingParamID = backwardSurfaceFillingParamID;
        this.sideSurfaceFillingParamID = sideSurfaceFillingParamID;
        this.segmentKeyInfos = segmentKeyInfos;
    }
    public override System.Collections.Generic.List<int> GetAllEntityIDs()
    {
        System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
        // The segment's IDs come before the base IDs in the returned list.
        ids.AddRange(segmentKeyInfos.GetAllEntityIDs());

        ids.AddRange(base.GetAllEntityIDs());

        return ids;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // The segment is redirected before the base IDs.
        segmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // Unlike the stair lookup, the search here is untyped and the cast happens afterwards. Any
        // found entity that is not a ScpWall becomes null, and the factory then gets no existing
        // wall.
        ScpWall existingWall = FindExistingEntity<IScpEntity>(existingEntity) as ScpWall;

        ScpWallFactoryParams wallFactoryParams = new ScpWallFactoryParams(this, existingWall);
        ScpWallFactory wallFactory = new ScpWallFactory(wallFactoryParams);
        return wallFactory.CreateEntity();
    }
}
