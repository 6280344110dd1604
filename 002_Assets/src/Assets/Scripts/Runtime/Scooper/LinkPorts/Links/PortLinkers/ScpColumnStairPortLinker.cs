/*
 * Builds STAIR_COLUMN links between one stair and any number of columns. TryLinkingPorts checks
 * ArePortsLinkable, then tries three link creators in order: surface point, segment, then world
 * points. It returns the first non-null result, or null if all three decline. Only the
 * world-points creator receives extra per-port data.
 */
using System.Collections.Generic;

public class ScpColumnStairPortLinker : ScpPortLinker {

    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID) {
        if (!ArePortsLinkable(portsToLink)) { return null; }

        ScpSurfaceWorldPointPositionLink surfacePointLink = ScpSurfaceWorldPointPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (surfacePointLink != null) { return surfacePointLink; }

        ScpSegmentWorldPointsPositionLink segmentLink = ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (segmentLink != null) { return segmentLink; }

        // Holds one entry per port in list order, 1 where the holder is the stair and 0 for
        // columns, so a stair at index 1 of three ports gives [0, 1, 0]. Reading holders here
        // without a null check relies on ArePortsLinkable having already rejected null ports.
        List<int> isColumnAdjustables = new List<int>();
        for (int i = 0; i < portsToLink.Count; i++) {
            isColumnAdjustables.Add(portsToLink[i].GetPortHolderEntity() is ScpStair ? 1 : 0);
        }
        ScpWorldPointsPositionLink2 pointLink = ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, true, isColumnAdjustables);
        if (pointLink != null) { return pointLink; }

        return null;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false) {

        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks)) { return false; }

        int stairCount = 0;
        int columnCount = 0;

        foreach (ScpEntityLinkPort port in portsToLink) {
            if (port == null) { return false; }

            ScpStair stair = port.GetPortHolderEntity() as ScpStair;
            ScpSimpleColumn column = port.GetPortHolderEntity() as ScpSimpleColumn;

            if (stair != null) { stairCount++; }
            if (column != null) { columnCount++; }
        }
        // Exactly one stair is required and the remaining ports must all be columns, e.g. 1 stair
        // and 2 columns among 3 ports passes because 2 == 3 - 1.
        if(stairCount != 1) { return false; }
        return columnCount == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType() {
        return EEntityLinkType.STAIR_COLUMN;
    }
}
