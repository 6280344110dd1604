/*
 * Base for linkers that each own one link type. A subclass checks whether a port list fits its
 * type and builds the link. The shared check rejects lists whose ports all already share a link.
 */
using System.Collections.Generic;

public abstract class ScpPortLinker
{
    public abstract ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID);

    /// <summary>
    /// Returns the given ports plus every port from their links of the given type, with no
    /// duplicates. Each such link is removed from the requesting port through RemoveLink.
    /// </summary>
    public void RemoveAllExistingLinksOfTypeOnPorts(List<ScpEntityLinkPort> ports, EEntityLinkType linkType,
        out List<ScpEntityLinkPort> allPortsFromLinks)
    {
        allPortsFromLinks = new List<ScpEntityLinkPort>();

        foreach (ScpEntityLinkPort portToLink in ports)
        {
            allPortsFromLinks.Add(portToLink);

            foreach (ScpEntityLink2 entityLink in portToLink.GetEntityLinksOfType(linkType))
            {
                foreach (ScpEntityLinkPort entityLinkPort in entityLink.GetPorts())
                {
                    if (!allPortsFromLinks.Contains(entityLinkPort))
                    {
                        allPortsFromLinks.Add(entityLinkPort);
                    }
                }
                portToLink.RemoveLink(entityLink);
            }
        }
    }

    /// <summary>
    /// Intersects the link lists of the ports in order and returns true as soon as the intersection
    /// is empty. It returns false when all ports share at least one link, and also for an empty
    /// list. With A in L1 and L2, B in L2 and C in L3, the intersection is L2 after B and nothing
    /// after C, so true.
    /// </summary>
    public virtual bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
    {
        if (shouldIgnoreCommonLinks)
        {
            return true;
        }
        
        List<ScpEntityLink2> commonLinks = null;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            if (commonLinks == null)
            {
                commonLinks = new List<ScpEntityLink2>(port.GetLinks());

                if (commonLinks.Count > 0)
                {
                    continue;
                }

                // A first port with no links makes any intersection empty, so the later ports are
                // never examined.
                return true;
            }

            List<ScpEntityLink2> portLinks = new List<ScpEntityLink2>(port.GetLinks());

            for (int i = 0; i < commonLinks.Count; i++)
            {
                if (portLinks.Contains(commonLinks[i]))
                {
                    continue;
                }

                commonLinks.RemoveAt(i);
                i--;
            }

            if (commonLinks.Count > 0)
            {
                continue;
            }

            return true;
        }
        return false;
    }

    public abstract EEntityLinkType GetLinkType();
}
