/*
 * Door kind of surface opening: it supplies its own inspector descriptor, gizmo type and default
 * name. It also packs its height, base offset, base segment, parent wall ID and two composite
 * design IDs into key infos.
 */
using UnityEngine;

public class ScpDoor : ScpSurfaceOpening
{
    public override ScpInspectorDescriptor GetInspectorDescriptor()
    {
        return new ScpDoorInspectorDescriptor(this);
    }

    public override ScpSurfaceOpeningGizmo CreateOpeningGizmo(ScpOpeningVisualParams openingVisualParams, ScpSurfaceOpeningTool tool, EGizmoMode gizmoMode)
    {
        return ScpSurfaceOpeningGizmo.Create<ScpDoorGizmo>(GetGizmo<ScpDoorGizmo>(), tool, transform, this, gizmoMode, openingVisualParams);
    }

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        return ScpSurfaceOpeningKeyInfos.Create(GetEntityID(), openingHeight, baseHeightOffset, false, openingBaseSegment.GetKeyInfos() as Scp3DSegmentKeyInfos, _parentWall.GetEntityID(), GetFrameCompositeDesignID(), GetInsideCompositeDesignID());
    }

    public override string GetDefaultEntityName()
    {
        // The name is the literal prefix followed by the entity ID, so ID 12 gives "Door12".
        return "Door" + GetEntityID().ToString();
    }
}
