/*
 * Links one size-box port with design-spawner ports whose parent entity is that same size box. It
 * tries a segment link, then a world-points link in which the size-box port has priority 1 and the
 * spawners 0. Null is returned when neither link is created.
 */
using System.Collections.Generic;

public class ScpSizeBoxDesignSpawnerPortLinker : ScpPortLinker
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

        // Holds the single size box found in the first pass, so the second pass can compare each
        // spawner's parent against it.
        ScpSizeBox sizeBoxParent = null;

        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port == null)
            {
                return false;
            }

            ScpSizeBox insideSizeBox = port.GetPortHolderEntity() as ScpSizeBox;

            if (insideSizeBox != null)
            {
                // A second size box ends the check at once, so only one may be present.
                if (sizeBoxParent != null)
                {
                    return false;
                }

                sizeBoxParent = insideSizeBox;
            }
        }

        if (sizeBoxParent == null)
        {
            return false;
        }

        // Second pass: every port that is not a size box must be a design spawner parented to the
        // size box found above. Any other holder type, or a spawner under a different parent,
        // returns false. Spawners under size box S pass alongside S; one spawner under another
        // size box fails.
        foreach (ScpEntityLinkPort port in portsToLink)
        {
            if (port.GetPortHolderEntity() is ScpSizeBox)
            {
                continue;
            }

            ScpDesignSpawner designSpawner = port.GetPortHolderEntity() as ScpDesignSpawner;

            if (designSpawner != null)
            {
                if (designSpawner.GetParentEntity() != sizeBoxParent)
                {
                    return false;
                }

                continue;
            }
            return false;
        }
        return true;
    }

    public override EEntityLinkType GetLinkType()
    {
        return EEntityLinkType.SIZEBOX_DESIGNSPAWNER;
    }
}
