/*
 * Builds FLOOR_COLUMN links between a single floor object and columns. TryLinkingPorts checks
 * ArePortsLinkable, then tries the surface point link, the segment link and finally the world
 * points link, returning the first that is not null. The last creator also receives a per-port
 * list of 0/1 flags along with true.
 */
using System.Collections.Generic;

public class ScpFloorColumnPortLinker : ScpPortLinker {

    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID) {
        if (!ArePortsLinkable(portsToLink)) { return null; }

        ScpSurfaceWorldPointPositionLink surfaceLink = ScpSurfaceWorldPointPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);
        if(surfaceLink != null) { return surfaceLink; }

        ScpSegmentWorldPointsPositionLink segmentLink = ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (segmentLink != null) { return segmentLink; }

        // Flags follow port order, 1 where the holder is an ScpWall and 0 otherwise, e.g. [1, 0,
        // 0] when only the first holder is a wall. Null ports were already rejected by
        // ArePortsLinkable, so indexing holders here is not guarded.
        List<int> isColumnAdjustables = new List<int>();
        for (int i = 0; i < portsToLink.Count; i++) {
            isColumnAdjustables.Add(portsToLink[i].GetPortHolderEntity() is ScpWall ? 1 : 0);
        }
        ScpWorldPointsPositionLink2 pointLink = ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, true, isColumnAdjustables);
        if (pointLink != null) { return pointLink; }

        return null;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false) {

        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks)) { return false; }

        int floorObjectCount = 0;
        int columnCount = 0;

        foreach (ScpEntityLinkPort port in portsToLink) {
            if (port == null) { return false; }

            ScpFloorObject floorObject = port.GetPortHolderEntity() as ScpFloorObject;
            ScpSimpleColumn column = port.GetPortHolderEntity() as ScpSimpleColumn;

            if (floorObject != null) { floorObjectCount++; }
            if (column != null) { columnCount++; }
        }
        // Requires exactly one floor object with all other ports held by columns, e.g. 3 ports
        // with 1 floor object and 2 columns pass since 2 == 3 - 1.
        if (floorObjectCount != 1) { return false; }
        return columnCount == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType() {
        return EEntityLinkType.FLOOR_COLUMN;
    }
}
