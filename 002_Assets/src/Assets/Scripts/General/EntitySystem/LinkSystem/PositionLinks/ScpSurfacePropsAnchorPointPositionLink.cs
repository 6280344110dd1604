/*
 * Anchors a props instance to a surface through a world point. It keeps the base class's
 * surface-relative placement, and after every update or instant modification it turns the props
 * instance so that its up direction matches the surface's world normal. Creation checks that the
 * point lies on the surface plane and not outside the surface, then goes through the props-anchor
 * factory. An instant modification that comes directly from the world point deletes the link
 * instead of moving the point.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpSurfacePropsAnchorPointPositionLink : ScpSurfaceWorldPointPositionLink
{
	/// <summary>
	/// The props instance is found as the holder entity of a port, not as a port entity the way the
	/// surface object and world point are; the result is null when no port is held by one.
	/// </summary>
	public ScpPropsInstance GetPropsInstance()
	{
		foreach (ScpEntityLinkPort linkPort in GetPorts())
		{
			if (linkPort.GetPortHolderEntity() is ScpPropsInstance propsInstance)
			{
				return propsInstance;
			}
		}
		return null;
	}

	public static ScpSurfacePropsAnchorPointPositionLink TryCreating(List<ScpEntityLinkPort> portsToLink, EEntityLinkType entityLinkType, string[] creationArgs, float horizontalPercentage = -1f, float verticalPercentage = -1f, int entityID = -1, bool shouldRegisterEntity = true, string entityName = "")
	{
		if (portsToLink.Count != 2)
		{
			return null;
		}
		IScpEntity portEntity = portsToLink[0].getPortEntity();
		IScpEntity portEntity2 = portsToLink[1].getPortEntity();
		ScpSurfaceObject surfaceObject = portEntity as ScpSurfaceObject;
		ScpWorldPoint wp = portEntity2 as ScpWorldPoint;
		// The ports may come in either order: the surface/point pairing is tried as given, then
		// swapped, and exactly two ports are required.
		if (surfaceObject == null || wp == null)
		{
			surfaceObject = portEntity2 as ScpSurfaceObject;
			wp = portEntity as ScpWorldPoint;
		}
		if (surfaceObject == null || wp == null)
		{
			return null;
		}
		ScpSurface su = surfaceObject.GetSurface();
		// The point must lie within 0.0001 units of the surface plane on either side, so a point
		// 0.001 above the plane is rejected.
		if (Mathf.Abs(su.GetSurfacePlane().GetDistanceToPoint(wp.GetWorldPosition())) > 0.0001f)
		{
			return null;
		}
		if (su.IsPointInsideOrOnSurface(wp.GetWorldPosition()) == EPointState.OUTSIDE)
		{
			return null;
		}
		return Create(null, portsToLink, creationArgs, horizontalPercentage, verticalPercentage, entityLinkType, entityID, shouldRegisterEntity, entityName);
	}

	public static ScpSurfacePropsAnchorPointPositionLink Create(ScpSurfacePropsAnchorPointPositionLink existingLink, List<ScpEntityLinkPort> ports, string[] creationArgs, float horizontalPercentage, float verticalPercentage, EEntityLinkType entityLinkType, int entityID = -1, bool shouldRegisterEntity = true, string entityName = "")
	{
		ScpSurfacePropsAnchorPointPositionLinkFactoryParams factoryParams = new ScpSurfacePropsAnchorPointPositionLinkFactoryParams
		{
			existingEntity = existingLink,
			entityID = entityID,
			entityName = entityName,
			shouldRegisterEntity = shouldRegisterEntity,
			ports = ports,
			entityLinkType = entityLinkType,
			linkCreationArgs = creationArgs,
			horizontalPercentage = horizontalPercentage,
			verticalPercentage = verticalPercentage
		};
		return new ScpSurfacePropsAnchorPointPositionLinkFactory(factoryParams).CreateEntity();
	}

	private void UpdatePropsInstanceUpDirection()
	{
		ScpPropsInstance propsInstance = GetPropsInstance();
		if (propsInstance == null)
		{
			return;
		}
		ScpSurfaceObject surfaceObject = GetSurfaceObject();
		if (surfaceObject == null)
		{
			return;
		}
		Vector3 surfaceNormal = surfaceObject.GetSurface().GetWorldSurfaceNormal();
		propsInstance.SetUpWorldDirection(surfaceNormal);
	}

	public override void OnUpdateModification(IScpEntity sourceEntity)
	{
		base.OnUpdateModification(sourceEntity);
		UpdatePropsInstanceUpDirection();
	}

	public override void OnInstantModification(IScpEntity sourceEntity)
	{
		// A change made directly to the world point ends the anchoring rather than being
		// re-placed.
		if (sourceEntity is ScpWorldPoint)
		{
			Delete();
			return;
		}
		base.OnInstantModification(sourceEntity);
		UpdatePropsInstanceUpDirection();
	}
}
