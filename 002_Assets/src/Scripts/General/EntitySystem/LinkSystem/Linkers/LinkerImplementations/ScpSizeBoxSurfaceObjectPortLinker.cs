/*
 * Links one size-box port with one or more surface-object ports. It tries a segment link first,
 * then falls back to a world-points link in which the size-box port has priority 1 and every
 * surface-object port 0. Null is returned if both fail.
 */
using System.Collections.Generic;

public class ScpSizeBoxSurfaceObjectPortLinker : ScpPortLinker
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

        // The list is built in the same order as portsToLink, so each priority pairs with the port
        // at the same index.
        List<int> worldPointsPriorities = new List<int>();

        for (int i = 0; i < portsToLink.Count; i++)
        {
            worldPointsPriorities.Add(portsToLink[i].GetPortHolderEntity() is ScpSizeBox ? 1 : 0);
        }

        ScpWorldPointsPositionLink2 simpleTranslation =
            ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID,
                true, worldPointsPriorities);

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

        int sizeBoxCounter = 0;
        int surfaceObjectCounter = 0;

        // A null anywhere rejects the whole list instead of being skipped.
        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpSizeBox sizeBox = port.GetPortHolderEntity() as ScpSizeBox;
            ScpSurfaceObject surfaceObject = port.GetPortHolderEntity() as ScpSurfaceObject;

            if (sizeBox != null)
            {
                sizeBoxCounter++;
            }

            if (surfaceObject != null)
            {
                surfaceObjectCounter++;
            }
        }

        // There must be exactly one size box, and every other port must be held by a surface
        // object. With four ports that means one size box and three surface objects.
        if (sizeBoxCounter != 1)
        {
            return false;
        }

        return surfaceObjectCounter == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.SIZEBOX_SURFACEOBJECT;
    }
}
