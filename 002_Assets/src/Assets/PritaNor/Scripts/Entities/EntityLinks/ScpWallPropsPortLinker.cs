/*
 * Links exactly one wall with exactly one props instance as a WALL_PROPS surface props anchor
 * point link, once the base linkability check and a count of port holders both pass.
 */
using System.Collections.Generic;

public class ScpWallPropsPortLinker : ScpPortLinker
{
	public override ScpEntityLink2 TryLinkingPorts(List<ScpEntityLinkPort> portsToLink, string[] creationArgs, int linkEntityID)
	{
		if (!ArePortsLinkable(portsToLink)) return null;
		
		ScpSurfacePropsAnchorPointPositionLink propsLink = ScpSurfacePropsAnchorPointPositionLink.TryCreating(portsToLink, GetLinkType(), creationArgs, -1f, -1f, linkEntityID, true, "");
		if (propsLink != null) return propsLink;
		
		return null;
	}
	
	public override bool ArePortsLinkable(List<ScpEntityLinkPort> portsToLink, bool shouldIgnoreCommonLinks = false)
	{
		if (!base.ArePortsLinkable(portsToLink, shouldIgnoreCommonLinks)) return false;
		
		int numWallPorts = 0;
		int numPropsPorts = 0;
		
		foreach (ScpEntityLinkPort port in portsToLink)
		{
			// A single null port rejects the whole list.
			if (port == null) return false;
			
			ScpWall wall = port.GetPortHolderEntity() as ScpWall;
			ScpPropsInstance props = port.GetPortHolderEntity() as ScpPropsInstance;
			if (wall != null) numWallPorts++;
			if (props != null) numPropsPorts++;
		}
		
		// Only holders are counted: one wall-held and one props-held port are needed, and ports
		// held by neither type are not counted.
		if (numWallPorts != 1) return false;
		return numPropsPorts == 1;
	}
	
	public override EEntityLinkType GetLinkType()
	{
		return EEntityLinkType.WALL_PROPS;
	}
}
