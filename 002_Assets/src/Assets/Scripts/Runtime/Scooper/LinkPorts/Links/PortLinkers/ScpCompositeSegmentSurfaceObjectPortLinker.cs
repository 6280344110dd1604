/*
 * Validates and builds COMPOSITESEGMENT_SURFACEOBJECT links between composite segments and surface
 * objects. A failing ArePortsLinkable returns null. Otherwise the segment position link is
 * preferred over the point position link, and null is returned if neither is created.
 */
using System.Collections.Generic;

public class ScpCompositeSegmentSurfaceObjectPortLinker : ScpPortLinker {
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID) {
        if (!ArePortsLinkable(portsToLink)) { return null; }

        ScpSegmentWorldPointsPositionLink segmentLink = ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (segmentLink != null) { return segmentLink; }

        ScpWorldPointsPositionLink2 pointLink = ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (pointLink != null) { return pointLink; }

        return null;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false) {

        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks)) { return false; }

        int compositeSegmentCount = 0;
        int surfaceObjectCount = 0;

        foreach (ScpEntityLinkPort port in portsToLink) {
            if (port == null) { return false; }

            ScpCompositeSegment compositeSegment = port.GetPortHolderEntity() as ScpCompositeSegment;
            ScpSurfaceObject surfaceObject = port.GetPortHolderEntity() as ScpSurfaceObject;

            if (compositeSegment != null) { compositeSegmentCount++; }
            if (surfaceObject != null) { surfaceObjectCount++; }
        }

        // Every holder must be a composite segment or a surface object, in any proportion. For
        // example, one composite segment, one surface object and one column give 1 + 1 == 2, not
        // 3, so the link is refused.
        return compositeSegmentCount + surfaceObjectCount == portsToLink.Count;
    }

    public override EEntityLinkType GetLinkType() {
        return EEntityLinkType.COMPOSITESEGMENT_SURFACEOBJECT;
    }
}
