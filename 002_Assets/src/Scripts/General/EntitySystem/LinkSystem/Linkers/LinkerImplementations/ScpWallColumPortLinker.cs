/*
 * Links one wall port with one or more simple-column ports. It tries a surface world-point link,
 * then a segment link, then a world-points link in which the wall port gets priority 1 and each
 * column port 0. It returns the first link created, or null.
 */
using System.Collections.Generic;

public class ScpWallColumPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        // Because this attempt comes first, the segment and world-points links are tried only when
        // no surface link can be made.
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

        // Column, wall, column gives priorities 0, 1, 0.
        List<int> worldPointsPriorities = new List<int>();

        for (int i = 0; i < portsToLink.Count; i++)
        {
            worldPointsPriorities.Add(portsToLink[i].GetPortHolderEntity() is ScpWall ? 1 : 0);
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

        int wallCounter = 0;
        int columnCounter = 0;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpWall wall = port.GetPortHolderEntity() as ScpWall;
            ScpSimpleColumn column = port.GetPortHolderEntity() as ScpSimpleColumn;

            if (wall != null)
            {
                wallCounter++;
            }

            if (column != null)
            {
                columnCounter++;
            }
        }

        // The list needs one wall plus Count - 1 simple columns. A wall with two columns passes
        // and two walls fail here. A port held by any other type leaves the column count too low.
        if (wallCounter != 1)
        {
            return false;
        }

        return columnCounter == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.WALL_COLUMN;
    }
}
