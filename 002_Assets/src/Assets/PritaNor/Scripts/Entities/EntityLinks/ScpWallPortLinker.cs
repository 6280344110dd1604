/*
 * Port linker for WALL_WALL links. Once ArePortsLinkable accepts the ports, it tries three
 * outcomes in order: joining an existing link of this type, creating a segment-to-world-points
 * link, then a plain world-points link. The first non-null result is returned; null means no link
 * was made.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpWallPortLinker : ScpPortLinker
{
	public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
	{
		if (!ArePortsLinkable(portsToLink)) return null;
		
		// Add to existing link if there is one with one of the ports that are common with other entities and can be add to existing link
		ScpEntityLink2 existingLink = TryAddingToExistingLink(portsToLink);
		if (existingLink != null) return existingLink;
		
		// Try to create surface links
		ScpSegmentWorldPointsPositionLink surfacePositionLink = ScpSegmentWorldPointsPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, true);
		if (surfacePositionLink != null) return surfacePositionLink;
		
		// Try to create world point link
		List<int> isLinkedWorldPointMaster = GetIsLinkedWorldPointMaster(portsToLink);
		// Priorities come from port names, in the same order as portsToLink.
		ScpWorldPointsPositionLink2 newLink = ScpWorldPointsPositionLink2.TryCreating(portsToLink, GetLinkType(), creationArgs, linkEntityID, linkedWorldPointPriorities: isLinkedWorldPointMaster);
		if (newLink != null) return newLink;
		
		return null;
	}

	private List<int> GetIsLinkedWorldPointMaster(List<ScpEntityLinkPort> portsToLink)
	{
		List<int> isLinkedWorldPointMaster = new List<int>();
		foreach (ScpEntityLinkPort port in portsToLink)
		{
			// Ports named wall_base_segment_point_a or wall_base_segment_point_b get 0 and all
			// others get 1; the list stays parallel to portsToLink.
			bool isWallWorldPointMaster = port.GetPortName() == "wall_base_segment_point_a" || port.GetPortName() == "wall_base_segment_point_b";
			isLinkedWorldPointMaster.Add(isWallWorldPointMaster ? 0 : 1);
		}
		return isLinkedWorldPointMaster;
	}

	private ScpEntityLink2 TryAddingToExistingLink(List<ScpEntityLinkPort> portsToLink)
	{
		// Scans every port's links of this type. The first link that already holds, or can accept,
		// every other port receives the full list through AddPorts and is returned.
		foreach (ScpEntityLinkPort portToLink in portsToLink)
		{
			foreach (ScpEntityLink2 link in portToLink.GetLinks())
			{
				if (link.GetEntityLinkType() != GetLinkType()) continue;
				bool bCanAddAllPortsToLink = true;
				foreach (ScpEntityLinkPort port in portsToLink)
					if (port != portToLink && !link.GetPorts().Contains(port) && !link.CanAddPort(port))
					{
						bCanAddAllPortsToLink = false;
						break;
					}
					
				if (bCanAddAllPortsToLink)
				{
					link.AddPorts(portsToLink);
					return link;
				}
			}
		}
		return null;
	}
	
	public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
	{
		return false;
	}

	public override EEntityLinkType GetLinkType()
	{
		return EEntityLinkType.WALL_WALL;
	}
}
