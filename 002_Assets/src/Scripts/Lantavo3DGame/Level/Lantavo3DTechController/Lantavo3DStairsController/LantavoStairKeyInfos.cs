/*
 * Holds the serializable key data for one stair entity: its main segment, width, generation seed,
 * preset ID, step height, thickness and alignment mode, set together through Create or the
 * constructor and read back through getters. The entity-ID methods call the main segment first and
 * then the base class, so both the stair and its segment are covered. CreateEntityInstance passes
 * these infos, with any existing stair found, to a stair factory that builds the entity.
 */
using System;
using UnityEngine;
[Serializable]
public class ScpStairKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected Scp3DSegmentKeyInfos mainSegmentKeyInfos;
    [SerializeField]
    protected float width;
    [SerializeField]
    protected int generationSeed;
    [SerializeField]
    protected int stairPresetID;
    [SerializeField]
    protected float stepHeight = 0.2f;
    [SerializeField]
    protected float stairThickness = -1f;
    [SerializeField]
    protected EStairSegmentAlignmentMode alignmentMode;

    //-------------- GETTERS/SETTERS --------------
    public Scp3DSegmentKeyInfos GetMainSegmentKeyInfos() { return mainSegmentKeyInfos; }
    public float GetWidth() { return width; }
    public int GetGenerationSeed() { return generationSeed; }
    public int GetStairPresetID() { return stairPresetID; }
    public float GetStepHeight() { return stepHeight; }
    public float GetStairThickness() { return stairThickness; }
    public EStairSegmentAlignmentMode GetAlignmentMode() {  return alignmentMode; }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        // Needs mainSegmentKeyInfos to be non-null; for entity ID 7 the result reads "STAIR[7] ("
        // followed by the segment's description and ")".
        return "STAIR[" + GetEntityID().ToString() + "] (" + mainSegmentKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static ScpStairKeyInfos Create(int entityID, int parentEntityID, Scp3DSegmentKeyInfos mainSegmentKeyInfos, int generationSeed, int stairPresetID, float stepHeight, float stairThickness, float width, EStairSegmentAlignmentMode alignmentMode)
    {
        return new ScpStairKeyInfos(entityID, parentEntityID, mainSegmentKeyInfos, generationSeed, stairPresetID, stepHeight, stairThickness, width, alignmentMode);
    }

    //-------------- FUNCTIONS --------------
    public ScpStairKeyInfos(int entityID, int parentEntityID, 
        Scp3DSegmentKeyInfos mainSegmentKeyInfos, int generationSeed,
        int stairPresetID, float stepHeight, float stairThickness, float width, EStairSegmentAlignmentMode alignmentMode) : base(entityID, parentEntityID, false)
    {
        // Every field is overwritten here, so the initializers for stepHeight and stairThickness
        // have no effect on objects built through this constructor.
        this.mainSegmentKeyInfos = mainSegmentKeyInfos;
        this.generationSeed = generationSeed;
        this.stairPresetID = stairPresetID;
        this.stepHeight = stepHeight;
        this.stairThickness = stairThickness;
        this.width = width;
        this.alignmentMode = alignmentMode;
    }
    public override System.Collections.Generic.List<int> GetAllEntityIDs()
    {
        System.Collections.Generic.List<int> ids = new System.Collections.Generic.List<int>();
        // Segment IDs come first and base IDs after; duplicates are not removed.
        ids.AddRange(mainSegmentKeyInfos.GetAllEntityIDs());
        ids.AddRange(base.GetAllEntityIDs());

        return ids;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // Redirects the segment's IDs before this entity's own IDs.
        mainSegmentKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // The as-cast yields null when existingEntity is not an ScpStair, so only a stair can be
        // passed on for reuse.
        ScpStair existingStair = FindExistingEntity<ScpStair>(existingEntity as ScpStair);
        ScpStairFactoryParams stairFactoryParams = new ScpStairFactoryParams(this, existingStair);
        ScpStairFactory stairFactory = new ScpStairFactory(stairFactoryParams);
        return stairFactory.CreateEntity();
    }
}
