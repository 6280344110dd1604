/*
 * Links one stair port with one or more props-instance ports. Three kinds of link are tried in
 * turn: a surface world-point link, a segment link, and a world-points link in which the stair
 * port has priority 1 and the props ports 0. The first link created is returned, or null if none
 * is.
 */
using System.Collections.Generic;

public class ScpStairPropsPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        // The surface link is tried before the segment link, so when both could fit these ports,
        // the surface link is the one made.
        ScpSurfaceWorldPointPositionLink widthLink =
            ScpSurfaceWorldPointPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (widthLink != null)
        {
            return widthLink;
        }

        ScpSegmentWorldPointsPositionLink segmentWorldPointsPositionLink =
            ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (segmentWorldPointsPositionLink != null)
        {
            return segmentWorldPointsPositionLink;
        }

        // Stair, props, props gives priorities 1, 0, 0, matched to ports by index.
        List<int> worldPointsPriorities = new List<int>();

        for (int i = 0; i < portsToLink.Count; i++)
        {
            worldPointsPriorities.Add(portsToLink[i].GetPortHolderEntity() is ScpStair ? 1 : 0);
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

        int stairCounter = 0;
        int propsCounter = 0;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpStair stair = port.GetPortHolderEntity() as ScpStair;
            ScpPropsInstance props = port.GetPortHolderEntity() as ScpPropsInstance;

            if (stair != null)
            {
                stairCounter++;
            }

            if (props != null)
            {
                propsCounter++;
            }
        }

        // Exactly one stair is needed, and every other port must be held by a props instance. Any
        // other holder type leaves the props count too low.
        if (stairCounter != 1)
        {
            return false;
        }

        return propsCounter == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.STAIR_PROPS;
    }
}
