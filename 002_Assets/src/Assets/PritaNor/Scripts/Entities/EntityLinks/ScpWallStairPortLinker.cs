/*
 * Links one wall with stair ports as WALL_STAIR. Existing links of this type on the ports are
 * removed first. Then a segment-to-world-points link is tried, and failing that a world-points
 * link in which wall-held ports get priority 1 and the rest 0.
 */
using System.Collections.Generic;

public class ScpWallStairPortLinker : ScpPortLinker
{
	public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
	{
		if (!ArePortsLinkable(portsToLink)) return null;
		
		// Old WALL_STAIR links on these ports are dropped even when no new link is made
		// afterwards.
		RemoveAllExistingLinksOfTypeOnPorts(portsToLink, GetLinkType(), out _);
		
		// Link main segment points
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
		int numStairPorts = 0;
		
		foreach (ScpEntityLinkPort port in portsToLink)
		{
			if (port == null) return false;
			
			ScpWall wall = port.GetPortHolderEntity() as ScpWall;
			ScpStair stair = port.GetPortHolderEntity() as ScpStair;
			if (wall != null) numWallPorts++;
			if (stair != null)
			{
				// A stair may only link through its main segment end ports; any other stair port
				// rejects the whole list.
				if (port.GetPortName() != "stair_main_segment_point_a" && port.GetPortName() != "stair_main_segment_point_b") return false;
				numStairPorts++;
			}
		}
		
		if (numWallPorts != 1) return false;
		// Exactly one wall port, with every other port a stair main segment end. For example, a
		// list of 3 needs 1 wall port and 2 stair ports.
		return numStairPorts == portsToLink.Count - 1;
	}
	
	public override EEntityLinkType GetLinkType()
	{
		return EEntityLinkType.WALL_STAIR;
	}
}
