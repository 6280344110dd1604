/*
 * Describes a 3D segment through the key infos of its two end points, plus whether the segment
 * controls those points. Rescaling, entity ID listing and ID redirection are all passed on to both
 * points, and the last two also to the base entity part. CreateEntityInstance gives these key
 * infos and the segment FindExistingEntity returns to Scp3DSegmentFactory, which builds the
 * entity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Scp3DSegmentKeyInfos : ScpEntityKeyInfos
{
    //-------------- PROPERTIES --------------
    [SerializeField]
    protected ScpWorldPointKeyInfos pointAKeyInfos;
    [SerializeField]
    protected ScpWorldPointKeyInfos pointBKeyInfos;
    [SerializeField]
    protected bool hasControlOverPoints = true;

    //-------------- GETTERS/SETTERS --------------
    public ScpWorldPointKeyInfos GetPointAKeyInfos() { return pointAKeyInfos; }
    public ScpWorldPointKeyInfos GetPointBKeyInfos() { return pointBKeyInfos; }
    public bool HasControlOverPoints() { return hasControlOverPoints; }

    /// <summary>
    /// The segment stores no coordinates of its own here, so rescaling it means rescaling both end
    /// points.
    /// </summary>
    public void Rescale(Vector3 rescaleFactor)
    {
        pointAKeyInfos.Rescale(rescaleFactor);
        pointBKeyInfos.Rescale(rescaleFactor);
    }
    public void SetRescaleFactor(Vector3 rescaleFactor)
    {
        pointAKeyInfos.SetRescaleFactor(rescaleFactor);
        pointBKeyInfos.SetRescaleFactor(rescaleFactor);
    }

    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        // For example, entity 7 gives "SG[7] (" followed by point A's description, " - ", point
        // B's description and ")".
        return "SG[" + GetEntityID().ToString() + "] (" + pointAKeyInfos.GetDescription() + " - " + pointBKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static Scp3DSegmentKeyInfos Create(int entityID, ScpWorldPointKeyInfos pointAKeyInfos, ScpWorldPointKeyInfos pointBKeyInfos, bool hasControlOverPoints)
    {
        return new Scp3DSegmentKeyInfos(entityID, pointAKeyInfos, pointBKeyInfos, hasControlOverPoints);
    }

    //-------------- FUNCTIONS --------------
    public Scp3DSegmentKeyInfos(int entityID, ScpWorldPointKeyInfos pointAKeyInfos, ScpWorldPointKeyInfos pointBKeyInfos, bool hasControlOverPoints) : base(entityID, -1, false)
    {
        this.pointAKeyInfos = pointAKeyInfos;
        this.pointBKeyInfos = pointBKeyInfos;
        this.hasControlOverPoints = hasControlOverPoints;
    }
    // Key infos of no segment
    public Scp3DSegmentKeyInfos() : base(-1, -1, true)
    {
        pointAKeyInfos = new ScpWorldPointKeyInfos();
        pointBKeyInfos = new ScpWorldPointKeyInfos();
    }

    public override List<int> GetAllEntityIDs()
    {
        // The IDs come in this order: point A's, then point B's, then the segment's own.
        // Duplicates are kept.
        List<int> entityIDs = new List<int>();
        entityIDs.AddRange(pointAKeyInfos.GetAllEntityIDs());
        entityIDs.AddRange(pointBKeyInfos.GetAllEntityIDs());
        entityIDs.AddRange(base.GetAllEntityIDs());

        return entityIDs;
    }
    public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
    {
        // Both points are redirected first, then the segment's own ID through the base class.
        pointAKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);
        pointBKeyInfos.ApplyEntityIDRedirector(entityIDRedirectors);

        base.ApplyEntityIDRedirector(entityIDRedirectors);
    }
    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        // If existingEntity is not a Scp3DSegment, the cast yields null before FindExistingEntity
        // is called.
        Scp3DSegment existingSegment = FindExistingEntity<Scp3DSegment>(existingEntity as Scp3DSegment);

        Scp3DSegmentFactoryParams segmentFactoryParams = new Scp3DSegmentFactoryParams(this, existingSegment);
        Scp3DSegmentFactory segmentFactory = new Scp3DSegmentFactory(segmentFactoryParams);
        return segmentFactory.CreateEntity();
    }
}
