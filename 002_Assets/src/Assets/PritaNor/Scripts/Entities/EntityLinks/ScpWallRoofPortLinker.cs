/*
 * Links one wall with roof ports as WALL_ROOF. Existing links of this type on the ports are
 * removed first. Then a segment-to-world-points link is tried, and failing that a world-points
 * link in which wall-held ports get priority 1 and the rest 0.
 */
using System.Collections.Generic;

public class ScpWallRoofPortLinker : ScpPortLinker
{
	public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
	{
		if (!ArePortsLinkable(portsToLink)) return null;
		
		// Old WALL_ROOF links on these ports are dropped even when no new link is made afterwards.
		RemoveAllExistingLinksOfTypeOnPorts(portsToLink, GetLinkType(), out _);
		
		// Link surface points
		ScpSegmentWorldPointsPositionLink segmentLink = ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, true);
		if (segmentLink != null) return segmentLink;

		// Link wall points
		List<int> isLinkedWorldPointMaster = new List<int>();
		for (int i = 0; i < portsToLink.Count; i++)
			isLinkedWorldPointMaster.Add(portsToLink[i].GetPortHolderEntity() is ScpWall ? 1 : 0);
		
		ScpWorldPointsPositionLink2 newLink = ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, linkedWorldPointPriorities: isLinkedWorldPointMaster);
		if (newLink != null) return newLink;
		
		return null;
	}
	
	public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
	{
		if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks)) return false;
		
		int numWallPorts = 0;
		int numRoofPorts = 0;
		
		foreach (ScpEntityLinkPort port in portsToLink)
		{
			// A single null port rejects the whole list.
			if (port == null) return false;
			
			ScpWall wall = port.GetPortHolderEntity() as ScpWall;
			ScpRoof roof = port.GetPortHolderEntity() as ScpRoof;
			if (wall != null) numWallPorts++;
			if (roof != null) numRoofPorts++;
		}
		
		if (numWallPorts != 1) return false;
		// Exactly one wall port, with every other port held by a roof. For example, a list of 3
		// needs 1 wall port and 2 roof ports.
		return numRoofPorts == portsToLink.Count - 1;
	}
	
	public override EEntityLinkType GetLinkType()
	{
		return EEntityLinkType.WALL_ROOF;
	}
}
