/*
 * Ties a world point to a surface object by storing the point's position as a horizontal/vertical
 * pair in the surface's own terms. Whenever the link is updated or instantly modified, it rebuilds
 * the point's world position from that pair. The surface object's port is the master, and the
 * world point's port depends on the link. Removing any port, or cleaning dependencies for anything
 * other than a surface object, deletes the link. Negative percentages mean the pair has not been
 * measured yet.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScpSurfaceWorldPointPositionLink : ScpEntityLink2
{
	private float _horizontalPercentage;

	private float _verticalPercentage;

	public float GetHorizontalPercentage()
	{
		return _horizontalPercentage;
	}

	public void SetHorizontalPercentage(float horizontalPercentage)
	{
		_horizontalPercentage = horizontalPercentage;
	}

	public float GetVerticalPercentage()
	{
		return _verticalPercentage;
	}

	public void SetVerticalPercentage(float verticalPercentage)
	{
		_verticalPercentage = verticalPercentage;
	}

	/// <summary>
	/// The port is removed without an instant modification, and then the whole link is deleted, so
	/// a link that loses either side does not survive.
	/// </summary>
	public override bool RemovePort(ScpEntityLinkPort port, bool shouldInstantModify = true)
	{
		if (!base.RemovePort(port, shouldInstantModify: false))
		{
			return false;
		}
		Delete();
		return true;
	}

	public override string[] GetCreationArgs()
	{
		return new string[]
		{
			"ScpSurfaceWorldPointPositionLink"
		};
	}

	/// <summary>
	/// Only the surface object's port drives the link; the world point follows it.
	/// </summary>
	public override bool IsPortMaster(ScpEntityLinkPort port)
	{
		return port.getPortEntity() == GetSurfaceObject();
	}

	public ScpSurfaceObject GetSurfaceObject()
	{
		foreach (ScpEntityLinkPort linkPort in GetPorts())
		{
			if (linkPort.getPortEntity() is ScpSurfaceObject so)
			{
				return so;
			}
		}
		return null;
	}

	public ScpWorldPoint GetWorldPoint()
	{
		foreach (ScpEntityLinkPort linkPort in GetPorts())
		{
			ScpWorldPoint wp = linkPort.getPortEntity() as ScpWorldPoint;
			if (wp != null)
			{
				return wp;
			}
		}
		return null;
	}

	public override bool AddPort(ScpEntityLinkPort port, bool shouldInstantModify = true)
	{
		if (!CanAddPort(port))
		{
			return false;
		}
		// A surface object is refused if the link already has one, and any entity that is neither
		// a surface object nor a world point is refused.
		if ((port.getPortEntity() is ScpSurfaceObject) ? (GetSurfaceObject() != null) : (!(port.getPortEntity() is ScpWorldPoint)))
		{
			return false;
		}
		// The base add runs without an instant modification so that the pair is re-measured from
		// the point's current position before any modification fires.
		if (!base.AddPort(port, shouldInstantModify: false))
		{
			return false;
		}
		UpdateWPPercentage();
		if (shouldInstantModify)
		{
			InstantModify();
		}
		return true;
	}

	/// <summary>
	/// Returns null unless there are exactly two ports: one surface object and one world point, in
	/// either order, with the point within 0.0001 units of the plane and not outside the surface.
	/// The -1 defaults make Initialize measure the pair from the point.
	/// </summary>
	public static ScpSurfaceWorldPointPositionLink TryCreating(List<ScpEntityLinkPort> portsToLink, EEntityLinkType entityLinkType, string[] creationArgs, float horizontalPercentage = -1f, float verticalPercentage = -1f, int entityID = -1, bool shouldRegisterEntity = true, string entityName = "")
	{
		if (portsToLink.Count != 2)
		{
			return null;
		}
		IScpEntity portEntity = portsToLink[0].getPortEntity();
		IScpEntity portEntity2 = portsToLink[1].getPortEntity();
		ScpSurfaceObject surfaceObject = portEntity as ScpSurfaceObject;
		ScpWorldPoint wp = portEntity2 as ScpWorldPoint;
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

	public static ScpSurfaceWorldPointPositionLink Create(ScpSurfaceWorldPointPositionLink existingLink, List<ScpEntityLinkPort> ports, string[] creationArgs, float horizontalPercentage, float verticalPercentage, EEntityLinkType entityLinkType, int entityID = -1, bool shouldRegisterEntity = true, string entityName = "")
	{
		if (existingLink == null)
		{
			existingLink = new ScpSurfaceWorldPointPositionLink();
		}
		existingLink.SetEntityID(entityID);
		existingLink.SetShouldRegisterEntity(shouldRegisterEntity);
		existingLink.SetProperties(ports, creationArgs, horizontalPercentage, verticalPercentage, entityLinkType, entityName);
		existingLink.Initialize();
		return existingLink;
	}

	public void SetProperties(List<ScpEntityLinkPort> ports, string[] creationArgs, float horizontalPercentage, float verticalPercentage, EEntityLinkType entityLinkType, string newEntityName)
	{
		SetProperties(ports, entityLinkType, newEntityName);
		_horizontalPercentage = horizontalPercentage;
		_verticalPercentage = verticalPercentage;
	}

	public override void Initialize()
	{
		base.Initialize();
		// Either value below zero, such as the -1 default, means the pair is unknown, so it is
		// measured from the world point's position.
		if (_horizontalPercentage < 0f || _verticalPercentage < 0f)
		{
			UpdateWPPercentage();
		}
	}

	private void UpdateWPPercentage()
	{
		ScpSurfaceObject surfaceObject = GetSurfaceObject();
		ScpWorldPoint wp = GetWorldPoint();
		if (surfaceObject == null || wp == null)
		{
			return;
		}
		Vector3 wpPos = wp.GetWorldPosition();
		// The surface turns the world position into a 2D pair, storing x as horizontal and y as
		// vertical. UpdateWPPosition applies the reverse mapping, so a stored (0.25, 0.75) becomes
		// a world position on the surface again.
		Vector2 wpPercentages = surfaceObject.GetSurface().GetPointSurfaceDirectionsPercentages(wpPos);
		_horizontalPercentage = wpPercentages.x;
		_verticalPercentage = wpPercentages.y;
	}

	private void UpdateWPPosition()
	{
		ScpSurfaceObject surfaceObject = GetSurfaceObject();
		ScpWorldPoint wp = GetWorldPoint();
		if (surfaceObject == null || wp == null)
		{
			return;
		}
		Vector3 wpNewPos = surfaceObject.GetSurface().GetSurfaceWorldPositionFromPercentages(new Vector2(_horizontalPercentage, _verticalPercentage));
		wp.SetWorldPosition(wpNewPos);
	}

	public override string GetDefaultEntityName()
	{
		return "SURFACE_WP_Link" + GetEntityID();
	}

	protected override bool IsPortDependentOfLink(ScpEntityLinkPort port)
	{
		return port.getPortEntity() is ScpWorldPoint;
	}

	public override bool CleanDependencies(IScpEntity sourceEntity)
	{
		// Any source other than a surface object deletes the link and reports the dependency as
		// handled.
		if (!(sourceEntity is ScpSurfaceObject))
		{
			Delete();
			return true;
		}
		return base.CleanDependencies(sourceEntity);
	}

	public override void OnStartModification(IScpEntity sourceEntity)
	{
		base.OnStartModification(sourceEntity);
	}

	public override void OnUpdateModification(IScpEntity sourceEntity)
	{
		base.OnUpdateModification(sourceEntity);
		// The world point is re-placed after the base handling, so it keeps up with the surface as
		// the surface changes.
		UpdateWPPosition();
	}

	public override void OnInstantModification(IScpEntity sourceEntity)
	{
		base.OnInstantModification(sourceEntity);
		UpdateWPPosition();
	}
}
