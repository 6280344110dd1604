/*
 * Links one size-box port with one or more composite-segment ports. It tries a segment link first,
 * then a world-points link whose priority list gives the size-box port 1 and the segment ports 0.
 * Null comes back when neither link can be created.
 */
using System.Collections.Generic;

public class ScpSizeBoxCompositeSegmentLinker : ScpPortLinker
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

        // The list index matches the port index, so a size box at the last of three positions
        // yields 0, 0, 1.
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
        int compositeSegmentCounter = 0;

        // Because the check counts holders instead of reading positions, the size box may appear
        // anywhere in the list.
        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpSizeBox sizeBox = port.GetPortHolderEntity() as ScpSizeBox;
            ScpCompositeSegment compositeSegment = port.GetPortHolderEntity() as ScpCompositeSegment;

            if (sizeBox != null)
            {
                sizeBoxCounter++;
            }

            if (compositeSegment != null)
            {
                compositeSegmentCounter++;
            }
        }

        // The list needs one size box plus Count - 1 composite segments. A size box with two
        // segments passes; segments with no size box fail here.
        if (sizeBoxCounter != 1)
        {
            return false;
        }

        return compositeSegmentCounter == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.SIZEBOX_COMPOSITESEGMENT;
    }
}
