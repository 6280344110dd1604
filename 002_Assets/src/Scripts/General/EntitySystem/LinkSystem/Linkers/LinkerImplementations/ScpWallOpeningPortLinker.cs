/*
 * Links a wall port with a surface-opening port. Only a segment link is created, and null is
 * returned when the ports fail the check or that link cannot be made.
 */
using System.Collections.Generic;

public class ScpWallOpeningPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        // There is no world-points fallback here, so a failed segment link ends the attempt.
        ScpSegmentWorldPointsPositionLink segmentWorldPointsPositionLink =
            ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (segmentWorldPointsPositionLink != null)
        {
            return segmentWorldPointsPositionLink;
        }

        return null;
    }

    /// <summary>
    /// Beyond the base check, there must be exactly one wall holder and exactly one surface-opening
    /// holder. The counters look only at these two types.
    /// </summary>
    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
    {
        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks))
        {
            return false;
        }
        int wallCounter = 0;
        int wallOpeningCounter = 0;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpWall wall = port.GetPortHolderEntity() as ScpWall;
            ScpSurfaceOpening wallOpening = port.GetPortHolderEntity() as ScpSurfaceOpening;

            if (wall != null)
            {
                wallCounter++;
            }

            if (wallOpening != null)
            {
                wallOpeningCounter++;
            }
        }

        if (wallCounter != 1)
        {
            return false;
        }

        return wallOpeningCounter == 1;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.WALL_OPENING;
    }
}
