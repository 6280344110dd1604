/*
 * Entry point for linking ports. A fixed, ordered list of linkers is tried in turn, and the first
 * link any of them returns is logged and handed back, or null if none links. The same list answers
 * lookups of the linker for a link type.
 */
using System.Collections.Generic;

public static class ScpPortLinkerManager
{
    /// <summary>
    /// Builds new linker instances on every call. The order sets priority: a port list that several
    /// linkers accept is linked by the one listed first.
    /// </summary>
    private static List<ScpPortLinker> GetPortLinkers()
    {
        List<ScpPortLinker> portLinkers = new();

        portLinkers.Add(new ScpWallPortLinker());
        portLinkers.Add(new ScpWallOpeningPortLinker());
        portLinkers.Add(new ScpFloorPortLinker());
        portLinkers.Add(new ScpWallFloorPortLinker());
        portLinkers.Add(new ScpWallStairPortLinker());
        portLinkers.Add(new ScpWallRoofPortLinker());
        portLinkers.Add(new ScpWallColumPortLinker());
        portLinkers.Add(new ScpColumnStairPortLinker());
        portLinkers.Add(new ScpFloorColumnPortLinker());
        portLinkers.Add(new ScpWallPropsPortLinker());

        portLinkers.Add(new ScpStairPropsPortLinker());
        portLinkers.Add(new ScpFloorStairPortLinker());

        portLinkers.Add(new ScpSizeBoxCompositeSegmentLinker());
        portLinkers.Add(new ScpCompositeSegmentCompositeSegmentLinker());
        portLinkers.Add(new ScpColumnColumnPortLinker());
        portLinkers.Add(new ScpSizeBoxColumnPortLinker());
        portLinkers.Add(new ScpCompositeSegmentColumnLinker());
        portLinkers.Add(new ScpSizeBoxSurfaceObjectPortLinker());
        portLinkers.Add(new ScpCompositeSegmentSurfaceObjectPortLinker());
        portLinkers.Add(new ScpColumnSurfaceObjectPortLinker());
        portLinkers.Add(new ScpSizeBoxDesignSpawnerPortLinker());
        portLinkers.Add(new ScpCompositeSegmentDesignSpawnerPortLinker());
        portLinkers.Add(new ScpColumnDesignSpawnerPortLinker());
        portLinkers.Add(new ScpSurfaceObjectDesignSpawnerPortLinker());

        return portLinkers;
    }

    public static ScpEntityLink2 TryLinkingPorts(params ScpEntityLinkPort[] portsToLink)
    {
        return TryLinkingPorts(new List<ScpEntityLinkPort>(portsToLink));
    }

    public static ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink)
    {
        // Without explicit arguments, creation uses an empty argument array and a link entity id
        // of -1.
        return TryLinkingPorts(portsToLink, new string[] {}, -1);
    }

    public static ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        foreach (ScpPortLinker portLinker in GetPortLinkers())
        {
            // A linker that returns null can still have changed links. The wall-floor linker
            // deletes existing links of its type before creation is tried, and any later linkers
            // then see the ports without those links.
            ScpEntityLink2 link = portLinker.TryLinkingPorts(portsToLink, creationArgs, linkEntityID);
            if (link != null)
            {
                ScpLog.Debug("Link created: " + link.GetDescription(), LogCategories.LINKING);
                return link;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first listed linker whose type matches, or null. Each call builds a fresh list,
    /// so the result is a new instance.
    /// </summary>
    public static ScpPortLinker GetPortLinkerOfType(EEntityLinkType linkType)
    {
        foreach (ScpPortLinker portLinker in GetPortLinkers())
        {
            if (portLinker.GetLinkType() == linkType)
            {
                return portLinker;
            }
        }
        return null;
    }
}
