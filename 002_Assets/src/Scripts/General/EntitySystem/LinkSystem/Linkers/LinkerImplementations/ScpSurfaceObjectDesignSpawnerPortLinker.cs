/*
 * Links ports held by surface objects and design spawners in any mix. It tries a segment link,
 * then a world-points link, and returns null if the ports fail the check or neither link is
 * created.
 */
using System.Collections.Generic;

public class ScpSurfaceObjectDesignSpawnerPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        ScpSegmentWorldPointsPositionLink segmentWorldPointsPositionLink =
            ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (segmentWorldPointsPositionLink != null)
        {
            return segmentWorldPointsPositionLink;
        }

        // No priority flag or priority list is passed here, unlike the size-box linkers.
        ScpWorldPointsPositionLink2 simpleTranslation =
            ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (simpleTranslation != null)
        {
            return simpleTranslation;
        }
        return null;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
    {
        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks))
        {
            return false;
        }

        int surfaceObjectCounter = 0;
        int designSpawnerCounter = 0;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpSurfaceObject surfaceObject = port.GetPortHolderEntity() as ScpSurfaceObject;
            ScpDesignSpawner designSpawner = port.GetPortHolderEntity() as ScpDesignSpawner;

            if (surfaceObject != null)
            {
                surfaceObjectCounter++;
            }

            if (designSpawner != null)
            {
                designSpawnerCounter++;
            }
        }

        // Neither kind has a minimum count: two surface objects, two spawners, or one of each all
        // pass. Any port with another holder type makes the sum fall short of the count.
        return surfaceObjectCounter + designSpawnerCounter == portsToLink.Count;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.SURFACEOBJECT_DESIGNSPAWNER;
    }
}
