/*
 * Links exactly two simple-column ports through one linked-column link, and returns null if the
 * pair fails the checks or creation fails.
 */
using System.Collections.Generic;

public class ScpLinkedColumnPortLinker : ScpPortLinker
{
    public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
    {
        if (!ArePortsLinkable(portsToLink))
        {
            return null;
        }

        ScpLinkedColumn linkedColumns =
            ScpLinkedColumn.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, true);

        if (linkedColumns != null)
        {
            return linkedColumns;
        }

        return null;
    }

    public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
    {
        if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks))
        {
            return false;
        }

        // Any count other than two, such as one or three columns, is rejected before types are
        // looked at.
        if (portsToLink.Count != 2)
        {
            return false;
        }

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            // This type test uses getPortEntity, not the GetPortHolderEntity that the other
            // linkers' counters use.
            if (port.getPortEntity() is not ScpSimpleColumn)
            {
                return false;
            }
        }
        return true;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.LINKED_COLUMN;
    }
}
