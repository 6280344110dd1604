/*
 * Checks and creates COLUMN_DESIGNSPAWNER links between ports held by columns and design spawners.
 * TryLinkingPorts validates with ArePortsLinkable, then asks the segment link creator and, if that
 * returns null, the point link creator. Both creators get the same arguments and link type.
 */
using System.Collections.Generic;

public class ScpColumnDesignSpawnerPortLinker : ScpPortLinker {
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
        int designSpawnerCount = 0;

        foreach (ScpEntityLinkPort port in portsToLink) {
            if (port == null) { return false; }

            ScpSimpleColumn column = port.GetPortHolderEntity() as ScpSimpleColumn;
            ScpDesignSpawner designSpawner = port.GetPortHolderEntity() as ScpDesignSpawner;

            if (column != null) { columnCount++; }
            if (designSpawner != null) { designSpawnerCount++; }
        }

        // Passes when every port's holder is a column or a design spawner, and both kinds are not
        // required. For example, two columns and one spawner give 2 + 1 == 3 and pass, while two
        // columns and a wall give 2 + 0 != 3 and fail.
        return columnCount + designSpawnerCount == portsToLink.Count;
    }

    public override EEntityLinkType GetLinkType() {
        return EEntityLinkType.COLUMN_DESIGNSPAWNER;
    }
}
