/*
 * Builds roof entities. ScpRoofFactoryParams gathers bottom border segments, top segments, a roof
 * preset and a per-bottom-segment distance past the wall, either through setters or from key infos
 * merged with an existing roof. ScpRoofFactory checks these values in AreFactoryParamsValid and
 * copies them onto the created roof in SetupEntityProperties. The accessors turn stored optional
 * segments into plain segment lists, so the roof always gets new lists.
 */
using System.Collections.Generic;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

/// <summary>
/// Represents the parameters required to create a Roof.
/// </summary>
[System.Serializable]
public class ScpRoofFactoryParams : ScpMultiSurfaceMeshFactoryParams<ScpRoof, ScpRoofKeyInfos>
{
    // ================================================= DEBUG VARIABLES =================================================

    // ================================================= MEMBER VARIABLES ================================================
    public List<ScpOptional3DSegment> bottomBorderSegments { private get; set; } =
        new List<ScpOptional3DSegment>();

    public List<ScpOptional3DSegment> topSegments { private get; set; } = 
        new List<ScpOptional3DSegment>();

    public ScpOptionRoofPreset roofPreset { private get; set; } = new ScpOptionRoofPreset();

    /// <summary>
    /// List of exceeding offset for the bottom segments.
    /// </summary>
    public List<float> bottomSegmentsExceedingDistanceFromWall { private get; set; } = new List<float>();
    
    // ==================================================== ACCESSORS ====================================================
    public List<Scp3DSegment> GetBottomBorderSegments() => bottomBorderSegments
        .ConvertAll(segment => segment.segment);
    
    public List<Scp3DSegment> GetTopSegments() => topSegments.ConvertAll(segment => segment.segment);

    public ScpRoofPreset GetRoofPreset() => roofPreset.GetLibElement();

    public List<float> GetBottomSegmentsExceedingDistanceFromWall()
    {
        // Pads with zeros so each bottom segment has a distance; this changes the stored list and
        // never shortens it. For example, 4 bottom segments and offsets [0.2, 0.5] give [0.2, 0.5,
        // 0, 0].
        while (bottomSegmentsExceedingDistanceFromWall.Count < bottomBorderSegments.Count)
            bottomSegmentsExceedingDistanceFromWall.Add(0f);
        return bottomSegmentsExceedingDistanceFromWall;
    }

    // ================================================== IMPLEMENTATION =================================================
    public ScpRoofFactoryParams()
    {
        shouldRegisterEntity = true;
        shouldCreateEntityLinkPorts = true;
        allowToolOwnerOverride = true;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ScpRoofFactoryParams(ScpRoofKeyInfos keyInfos, ScpRoof existingRoof) : base(keyInfos, existingRoof)
    {
        shouldCreateEntityLinkPorts = true;
        allowToolOwnerOverride = true;
        bottomBorderSegments = new List<ScpOptional3DSegment>();
        // Makes one optional segment per bottom key info and reuses the existing roof's segment at
        // the same index when there is one. With 5 key infos and an existing roof of 3 segments,
        // the last 2 get null; extra existing segments beyond the key info count are dropped.
        for (int i = 0; i < keyInfos.GetBottomBorderSegmentsKeyInfos().Count; i++)
        {
            // Keep the existing segments if current roof has some
            Scp3DSegment existingSegment = existingRoof != null &&
                                    i < existingRoof.GetBottomBorderSegments().Count ?
                existingRoof.GetBottomBorderSegments()[i] : //  Used existing segment
                null;

            bottomBorderSegments.Add(new ScpOptional3DSegment(
                keyInfos.GetBottomBorderSegmentsKeyInfos()[i], existingSegment));
        }

        topSegments = new List<ScpOptional3DSegment>();
        // Same index-by-index merge as for the bottom segments, applied to the top segments.
        for (int i = 0; i < keyInfos.GetRoofTopSegmentsKeyInfos().Count; i++)
        {
            Scp3DSegment existingSegment = existingRoof != null &&
                                           i < existingRoof.GetRoofTopSegments().Count ?
                existingRoof.GetRoofTopSegments()[i] :  // Using existing segment
                null;   
            
            topSegments.Add(new ScpOptional3DSegment(
                keyInfos.GetRoofTopSegmentsKeyInfos()[i], existingSegment));
        }
        roofPreset = new ScpOptionRoofPreset(keyInfos.GetRoofPresetID());

        // Copies the key info distances into a new list, so later padding by the getter leaves the
        // key infos' list untouched.
        bottomSegmentsExceedingDistanceFromWall =
            new List<float>(keyInfos.GetBottomSegmentsExceedingDistanceFromWall());
    }


    // ==================================================== RESETTER =====================================================
}

public class ScpRoofFactory : ScpMBEntityFactory<ScpRoof, ScpRoofFactoryParams, ScpRoofKeyInfos>
{
    public ScpRoofFactory(ScpRoofFactoryParams factoryParams) : base(factoryParams)
    { }

    protected override bool AreFactoryParamsValid()
    {
        if (!base.AreFactoryParamsValid())
            return false;
        
        // Fewer than 3 segments throws instead of returning false, unlike the base check above.
        if (factoryParams.GetBottomBorderSegments().Count < 3)
            throw new System.ArgumentException("Roof must have at least 3 bottom border segments");
        // The getter pads missing distances with zeros first, so this only throws when there are
        // more distances than bottom segments, e.g. 4 segments with 5 distances.
        if (factoryParams.GetBottomBorderSegments().Count !=
            factoryParams.GetBottomSegmentsExceedingDistanceFromWall().Count)
            throw new System.ArgumentException(
                "There must be the same amount of bottom border segments and exceeding offsets");
        return true;
    }

    /// <summary>
    /// Each setter gets a freshly built list or preset from the params getters, so the roof does
    /// not share the params' optional-segment lists.
    /// </summary>
    protected override void SetupEntityProperties()
    {
        base.SetupEntityProperties();

        createdEntity.SetBottomBorderSegments(factoryParams.GetBottomBorderSegments(), true);
        createdEntity.SetRoofTopSegments(factoryParams.GetTopSegments(), true);
        createdEntity.SetRoofPreset(factoryParams.GetRoofPreset(), true);
        createdEntity.SetRoofBottomSegementExceedingOffsets(
            factoryParams.GetBottomSegmentsExceedingDistanceFromWall(), true);
    }

    protected override void CleanExistingEntity()
    {
        base.CleanExistingEntity();
    }

}
