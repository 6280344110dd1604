/*
 * Creates FLOOR_FLOOR links between ports whose holders are all floor objects. TryLinkingPorts
 * first validates the ports, then calls RemoveAllExistingLinksOfTypeOnPorts for FLOOR_FLOOR. It
 * hands that method's output list, not the original, to the segment-based and then the point-based
 * link creators.
 */
using System.Collections.Generic;

public class ScpFloorPortLinker : ScpPortLinker {

    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID) {
        if(!ArePortsLinkable(portsToLink)) {return null;}
        // Runs only after validation succeeds, so a rejected request leaves the ports' existing
        // floor links untouched.
        RemoveAllExistingLinksOfTypeOnPorts(portsToLink, EEntityLinkType.FLOOR_FLOOR, out List<ScpEntityLinkPort> newPortsToLink);

        ScpSegmentWorldPointsPositionLink segmentLink = ScpSegmentWorldPointsPositionLink.TryCreating(newPortsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (segmentLink != null) {return segmentLink;}

        ScpWorldPointsPositionLink2 pointLink = ScpWorldPointsPositionLink2.TryCreating(newPortsToLink, GetLinkType(), creationArgs, linkEntityID);
        if (pointLink != null) { return pointLink; }

        return null;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false) {

        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks)) {return false;}

        foreach (ScpEntityLinkPort port in portsToLink) {
            if (port == null) { return false; }

            ScpFloorObject floorObject = port.GetPortHolderEntity() as ScpFloorObject;
            // Any holder that is not an ScpFloorObject rejects the whole list.
            if (floorObject == null) { return false; }
        }
        return true;
    }

    public override EEntityLinkType GetLinkType() {
        return EEntityLinkType.FLOOR_FLOOR;
    }

}
