/*
 * Links wall ports with floor ports and merges the wall-floor links those ports already have.
 * After the type check, the requested ports are widened with every port from their existing links
 * of this type, and those links are deleted. The merged list then goes to any remaining link of
 * this type, then to a new segment link, and finally to a world-points link that favours two named
 * wall top points.
 */
using System.Collections.Generic;

public class ScpWallFloorPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        // From here on, portsToLink is the merged list, so every later step sees the ports from
        // the deleted links as well as the requested ones.
        portsToLink = GetExtendedPortsToLink(portsToLink);

        ScpEntityLink2 alreadyExistingLink = TryAddingToExistingLink(portsToLink);

        if (alreadyExistingLink != null)
        {
            return alreadyExistingLink;
        }

        ScpSegmentWorldPointsPositionLink segmentWorldPointsPositionLink =
            ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (segmentWorldPointsPositionLink != null)
        {
            return segmentWorldPointsPositionLink;
        }

        List<int> containsWorldPointPriorities = GetLinkedWorldPointPriorities(portsToLink);

        ScpWorldPointsPositionLink2 simpleTranslation =
            ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID,
                true, containsWorldPointPriorities);

        if (simpleTranslation != null)
        {
            return simpleTranslation;
        }
        return null;
    }

    /// <summary>
    /// Builds one priority per port, in list order: 1 for ports named
    /// wall_top_center_segment_point_a or wall_top_center_segment_point_b, and 0 otherwise. Point
    /// a, a floor port, then point b gives 1, 0, 1.
    /// </summary>
    private List<int> GetLinkedWorldPointPriorities(List<ScpEntityLinkPort> portsToLink)
    {
        List<int> containsWorldPointPriorities = new();

        foreach (ScpEntityLinkPort entityLinkPort in portsToLink)
        {
            bool containPriority = entityLinkPort.GetPortName() == "wall_top_center_segment_point_a" ||
                                   entityLinkPort.GetPortName() == "wall_top_center_segment_point_b";
            containsWorldPointPriorities.Add(containPriority ? 1 : 0);
        }

        return containsWorldPointPriorities;
    }

    /// <summary>
    /// Same search as the floor-stair linker: the first link of this type on any port that contains
    /// or can accept every other port receives the full list and is returned.
    /// </summary>
    private ScpEntityLink2 TryAddingToExistingLink(List<ScpEntityLinkPort> portsToLink)
    {
        foreach (ScpEntityLinkPort port in portsToLink)
        {
            foreach (ScpEntityLink2 link in port.GetLinks())
            {
                if (link.GetEntityLinkType() == GetLinkType())
                {
                    bool allPortsValid = true;

                    foreach (ScpEntityLinkPort portToEvaluate in portsToLink)
                    {
                        if (portToEvaluate == port)
                        {
                            continue;
                        }

                        if (link.GetPorts().Contains(portToEvaluate) || link.CanAddPort(portToEvaluate))
                        {
                            continue;
                        }

                        allPortsValid = false;
                        break;
                    }

                    if (allPortsValid)
                    {
                        link.AddPorts(portsToLink);
                        return link;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Each requested port is followed by the new ports from its links of this type. Null requested
    /// ports are skipped and repeats are added once. Each visited link is deleted here, before any
    /// creation is tried, so a null return from TryLinkingPorts still leaves those links removed.
    /// Requesting wall W and floor F, where W already shares a link with floor G, yields W, G, F
    /// and deletes that link.
    /// </summary>
    private List<ScpEntityLinkPort> GetExtendedPortsToLink(List<ScpEntityLinkPort> portsToLink)
    {
        List<ScpEntityLinkPort> allPortsFromLinks = new();

        foreach (ScpEntityLinkPort portToLink in portsToLink)
        {
            if (portToLink == null)
            {
                continue;
            }

            allPortsFromLinks.Add(portToLink);

            foreach (ScpEntityLink2 entityLink in portToLink.GetEntityLinksOfType(GetLinkType()))
            {
                foreach (ScpEntityLinkPort entityLinkPort in entityLink.GetPorts())
                {
                    if (entityLinkPort == portToLink || allPortsFromLinks.Contains(entityLinkPort))
                    {
                        continue;
                    }

                    allPortsFromLinks.Add(entityLinkPort);
                }

                entityLink.Delete();
            }
        }

        return allPortsFromLinks;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
    {
        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks))
        {
            return false;
        }

        int wallCounter = 0;
        int floorCounter = 0;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpWall wall = port.GetPortHolderEntity() as ScpWall;
            ScpFloorObject floor = port.GetPortHolderEntity() as ScpFloorObject;

            if (wall != null)
            {
                wallCounter++;
            }

            if (floor != null)
            {
                floorCounter++;
            }
        }

        // Every port not held by a wall must be held by a floor, and the wall count has no bound.
        // Wall, wall, floor gives 1 == 3 - 2 and passes.
        return floorCounter == portsToLink.Count - wallCounter;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.WALL_FLOOR;
    }
}
