using System;
using UnityEngine;

[Serializable]
public class ScpCompositeSegmentKeyInfos : Scp3DSegmentKeyInfos
{
    //-------------- ENTITY INTERFACE METHODS --------------
    public override string GetDescription()
    {
        return "CSG[" + GetEntityID().ToString() + "] (" + pointAKeyInfos.GetDescription() + " - " + pointBKeyInfos.GetDescription() + ")";
    }

    //-------------- STATIC METHODS --------------
    public static new ScpCompositeSegmentKeyInfos Create(int entityID, ScpWorldPointKeyInfos pointAKeyInfos, ScpWorldPointKeyInfos pointBKeyInfos, bool hasControlOverPoints)
    {
        return new ScpCompositeSegmentKeyInfos(entityID, pointAKeyInfos, pointBKeyInfos, hasControlOverPoints);
    }

    //-------------- FUNCTIONS --------------
    public ScpCompositeSegmentKeyInfos(int entityID, ScpWorldPointKeyInfos pointAKeyInfos, ScpWorldPointKeyInfos pointBKeyInfos, bool hasControlOverPoints)
        : base(entityID, pointAKeyInfos, pointBKeyInfos, hasControlOverPoints)
    {
    }

    public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
    {
        ScpCompositeSegment existingSegment = FindExistingEntity<ScpCompositeSegment>(existingEntity as ScpCompositeSegment);

        // Points: rebuilt from their key infos, or kept as they are when the segment does not own them
        ScpWorldPoint existingPointA = existingSegment?.GetPointA() ?? ScpEntityManager.GetEntity(pointAKeyInfos.GetEntityID()) as ScpWorldPoint;
        ScpWorldPoint existingPointB = existingSegment?.GetPointB() ?? ScpEntityManager.GetEntity(pointBKeyInfos.GetEntityID()) as ScpWorldPoint;
        ScpWorldPoint pointA = new ScpOptionalWorldPoint(pointAKeyInfos, existingPointA, hasControlOverPoints).worldPoint;
        ScpWorldPoint pointB = new ScpOptionalWorldPoint(pointBKeyInfos, existingPointB, hasControlOverPoints).worldPoint;

        // The segment's own key infos hold no parent: the composite design injects it into the point A key infos
        IScpEntity parentEntity = ScpEntityManager.GetEntity(pointAKeyInfos.GetParentEntityID());

        // Its ports as the composite segment tool gives them, so that the design's saved links find them
        ScpCompositeSegment segment = ScpCompositeSegment.Create(existingSegment, pointA, pointB, parentEntity, hasControlOverPoints, entityID, true);
        segment.CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        return segment;
    }
}
