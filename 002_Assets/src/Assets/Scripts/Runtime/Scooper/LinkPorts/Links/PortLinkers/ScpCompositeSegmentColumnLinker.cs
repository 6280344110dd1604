/*
 * Validates and creates COMPOSITESEGMENT_COLUMN links. TryLinkingPorts runs ArePortsLinkable, then
 * returns the segment-based link if one can be created, otherwise the point-based link, otherwise
 * null.
 */
using System.Collections.Generic;

public class ScpCompositeSegmentColumnLinker : ScpPortLinker {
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

        int columnCount = 0;
        int compositeSegmentCount = 0;

        foreach (ScpEntityLinkPort port in portsToLink) {
            if (port == null) { return false; }

            ScpSimpleColumn column = port.GetPortHolderEntity() as ScpSimpleColumn;
            ScpCompositeSegment compositeSegment = port.GetPortHolderEntity() as ScpCompositeSegment;

            if (column != null) { columnCount++; }
            if (compositeSegment != null) { compositeSegmentCount++; }
        }

        // Unlike the column/design spawner rule, both kinds must appear here: every port holds a
        // column or a composite segment, and there is at least one of each. For example, two
        // columns alone give 2 + 0 == 2 but fail because the composite segment count is 0, while
        // one of each passes.
        return columnCount + compositeSegmentCount == portsToLink.Count && columnCount > 0 && compositeSegmentCount > 0;
    }

    public override EEntityLinkType GetLinkType() {
        return EEntityLinkType.COMPOSITESEGMENT_COLUMN;
    }
}
