/*
 * Links exactly one stair port with one or more floor ports. It first tries to grow an existing
 * link of this type that already holds one of the ports. Failing that, it builds a segment link,
 * then a plain world-points link, and returns null when every step fails.
 */
using System.Collections.Generic;

public class ScpFloorStairPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        // This runs before any creation, so ports that can join a link they already touch never
        // get a second link of this type.
        ScpEntityLink2 alreadyExistingLink = TryAddingToExistingLink(portsToLink);

        if (alreadyExistingLink != null)
        {
            return alreadyExistingLink;
        }

        // Each TryCreating result is checked for null, and a null moves on to the next kind of
        // link.
        ScpSegmentWorldPointsPositionLink segmentWorldPointsPositionLink =
            ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (segmentWorldPointsPositionLink != null)
        {
            return segmentWorldPointsPositionLink;
        }

        ScpWorldPointsPositionLink2 simpleTranslation =
            ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID);

        if (simpleTranslation != null)
        {
            return simpleTranslation;
        }
        return null;
    }

    /// <summary>
    /// Goes port by port through every link of this type already on that port. The first link that
    /// contains or can accept each of the other requested ports receives the whole list and is
    /// returned. Null means no link qualified.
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
                        // The port whose link is being tested is already in it, so it is not
                        // checked.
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
    /// On top of the base common-link test, this needs one stair holder, and every other port must
    /// be held by a floor object. Stair, floor, floor gives 1 stair and 2 floors out of 3 ports, so
    /// it passes; two stairs fail the stair count.
    /// </summary>
    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
    {
        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks))
        {
            return false;
        }

        int stairCounter = 0;
        int floorCounter = 0;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpStair stair = port.GetPortHolderEntity() as ScpStair;
            ScpFloorObject floor = port.GetPortHolderEntity() as ScpFloorObject;

            if (stair != null)
            {
                stairCounter++;
            }

            if (floor != null)
            {
                floorCounter++;
            }
        }

        if (stairCounter != 1)
        {
            return false;
        }

        return floorCounter == portsToLink.Count - 1;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.FLOOR_STAIR;
    }
}
