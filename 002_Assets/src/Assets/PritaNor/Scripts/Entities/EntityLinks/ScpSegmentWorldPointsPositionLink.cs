/*
 * Ties world points to one 3D segment so they keep their place along it when the segment changes.
 * Ports are ordered segment first, then world points, and linkedWorldPointsDistances holds one
 * value per world point in that order. In PERCENTAGE mode a value is a fraction of the length from
 * point A; otherwise it is an absolute distance from A or from B, as bIsTargetPointA chooses.
 * Adding ports or changing mode or target recomputes those values from current positions, while
 * modification callbacks and SetLinkedWorldPointsDistances move the points to match them. Linkers
 * build it through TryCreating, which hands off to a factory.
 */
using System.Collections.Generic;
using Habrador_Computational_Geometry;
using UnityEngine;

public class ScpSegmentWorldPointsPositionLink : ScpEntityLink2
{
	#region Fields

	/// <summary>
	/// Read only in distance mode, where it picks whether values are measured from point A or from
	/// point B.
	/// </summary>
	private bool bIsTargetPointA = true;
	
	private ESegmentLinkMode linkMode;
	
	/// <summary>
	/// Parallel to GetLinkedWorldPoints(): index i belongs to the i-th linked world point.
	/// </summary>
	private List<float> linkedWorldPointsDistances = new List<float>();
	
	#endregion Fields
	
	#region Accessors
	
	public bool IsTargetPointA()
	{
		return bIsTargetPointA;
	}
	
	public void SetIsTargetPointA(bool newIsTargetPointA)
	{
		bIsTargetPointA = newIsTargetPointA;
		// Before initialization only the flag is stored. Afterwards the values are re-derived from
		// current positions, so the points stay put and only the encoding of their place changes.
		if (!HasBeenInitialized()) return;
		UpdateLinkInfos();
	}

	public ESegmentLinkMode GetLinkMode()
	{
		return linkMode;
	}

	public void SetLinkMode(ESegmentLinkMode newLinkMode)
	{
		linkMode = newLinkMode;
		if (!HasBeenInitialized()) return;
		UpdateLinkInfos();
	}

	public List<float> GetLinkedWorldPointsDistances()
	{
		return linkedWorldPointsDistances;
	}

	public void SetLinkedWorldPointsDistances(List<float> newLinkedWorldPointsDistances)
	{
		linkedWorldPointsDistances = newLinkedWorldPointsDistances;
		if (!HasBeenInitialized()) return;
		// Unlike the mode and target setters, this moves the points to the new values instead of
		// recomputing the values.
		UpdateWPPositions();
	}
	
	#endregion Accessors
	
	#region Worldpoints
	
	public override bool IsPortMaster(ScpEntityLinkPort port)
	{
		// The segment port drives the link; world point ports follow it.
		return port.getPortEntity() == GetLinkedSegment();
	}
	
	public override bool CanAddPort(ScpEntityLinkPort newPort)
	{
		if (!base.CanAddPort(newPort)) return false;
		// A link holds one segment, so a second segment port is refused.
		if (newPort.getPortEntity() is Scp3DSegment) return GetLinkedSegment() == null;
		ScpWorldPoint newWorldPoint = newPort.getPortEntity() as ScpWorldPoint;
		if (newWorldPoint != null)
		{
			Vector3 worldPointPos = newWorldPoint.GetWorldPosition();
			Scp3DSegment linkedSegment = GetLinkedSegment();
			if (linkedSegment == null) return false;
			// A world point qualifies only if it already lies on the segment within 0.0001, so
			// recording its value does not move it.
			return GeometryHelper.Is3DPointOnSegment(worldPointPos, linkedSegment.GetPointAWorldPosition(), linkedSegment.GetPointBWorldPosition(), 0.0001f);
		}
		return false;
	}
	
	public override bool AddPort(ScpEntityLinkPort port, bool shouldInstantModify = true)
	{
		if (!CanAddPort(port)) return false;
		
		if (port.getPortEntity() is Scp3DSegment)
		{
			if (GetLinkedSegment() != null) return false;
			// The base is told not to modify, so the values are refreshed before InstantModify
			// runs.
			if (!base.AddPort(port, false)) return false;
			// Recomputes values for world points already present against the segment just added.
			UpdateLinkInfos();
			if (shouldInstantModify) InstantModify();
			return true;
		}
		ScpWorldPoint newWorldPoint = port.getPortEntity() as ScpWorldPoint;
		if (newWorldPoint == null) return false;
		if (!base.AddPort(port, false)) return false;
		
		// Appended so the new value lines up with the new port at the end of the world point list.
		linkedWorldPointsDistances.Add(ComputeLinkedWorldPointDistanceAlongSegment(newWorldPoint));
		if (shouldInstantModify) InstantModify();
		
		return true;
	}
	
	public override bool RemovePort(ScpEntityLinkPort port, bool shouldInstantModify = true)
	{
		if (!GetPorts().Contains(port)) return false;
		
		// Without the segment there is nothing left to follow, so the whole link is deleted.
		if (port.getPortEntity() == GetLinkedSegment())
		{
			Delete();
			return true;
		}
		
		// The index is read while the point is still linked; it selects the matching value to
		// drop.
		int index = GetLinkedWorldPoints().IndexOf(port.getPortEntity() as ScpWorldPoint);
		if (!base.RemovePort(port, false)) return false;
		if (index < 0 || index >= linkedWorldPointsDistances.Count) return false;
		linkedWorldPointsDistances.RemoveAt(index);
		// Delete link if no more worldpoints in it
		if (GetLinkedWorldPoints().Count == 0) Delete();
		else if (shouldInstantModify) InstantModify();
		return true;
	}

	public ScpWorldPoint GetWorldPointBelongingToSegment(Scp3DSegment segment)
	{
		// Returns the first linked world point whose parent entity is the given segment, or null.
		foreach (ScpWorldPoint worldPoint in GetLinkedWorldPoints())
			if (worldPoint.GetParentEntity() as Scp3DSegment == segment)
				return worldPoint;
		return null;
	}
	
	public List<ScpWorldPoint> GetLinkedWorldPoints()
	{
		return ScpEntityLinkPort.GetPortEntitiesFromPorts<ScpWorldPoint>(GetPorts());
	}
	
	public Scp3DSegment GetLinkedSegment()
	{
		return ScpEntityLinkPort.GetPortEntityFromPorts<Scp3DSegment>(GetPorts());
	}
	
	#endregion Worldpoints
	
	#region Creators
	
	public override string[] GetCreationArgs()
	{
		// The type name, then the mode and target flag as strings.
		return new[] { "ScpSegmentWorldPointsPositionLink", linkMode.ToString(), bIsTargetPointA.ToString() };
	}
	
	public static ScpSegmentWorldPointsPositionLink TryCreating(List<ScpEntityLinkPort> portsToLink, EEntityLinkType entityLinkType, string[] creationArgs, int entityID, bool shouldRegisterEntity = true)
	{
		Scp3DSegment segment = ScpEntityLinkPort.GetPortEntityFromPorts<Scp3DSegment>(portsToLink);
		List<ScpWorldPoint> worldPoints = ScpEntityLinkPort.GetPortEntitiesFromPorts<ScpWorldPoint>(portsToLink);
		// Needs a segment, with every other port a world point. For example, 3 ports means 1
		// segment and 2 world points.
		if (segment == null || worldPoints.Count != portsToLink.Count - 1) return null;
		// Rejects the set when ScpModificationTreeBuilder reports a modification dependency
		// between the segment and any of the world points.
		foreach (ScpWorldPoint worldPoint in worldPoints)
			if (ScpModificationTreeBuilder.IsEntityModificationDependantOfThis(segment, worldPoint))
				return null;
		return Create(null, portsToLink, entityLinkType, creationArgs, entityID, shouldRegisterEntity);
	}
	
	public static ScpSegmentWorldPointsPositionLink Create(ScpSegmentWorldPointsPositionLink existingLink, List<ScpEntityLinkPort> ports, EEntityLinkType entityLinkType, string[] creationArgs, int newEntityID = -1, bool shouldRegisterEntity = true, string entityName = "")
	{
		return new ScpSegmentWorldPointsPositionLinkFactory(
			new ScpSegmentWorldPointsPositionLinkFactoryParams
			{
				existingEntity = existingLink, 
				entityID = newEntityID, 
				shouldRegisterEntity = shouldRegisterEntity, 
				entityName = entityName,
				ports = ports,
				entityLinkType = entityLinkType,
			}
		).CreateEntity();
	}
	
	public void SetProperties(List<ScpEntityLinkPort> ports, EEntityLinkType entityLinkType, string[] creationArgs, string entityName)
	{
		List<ScpEntityLinkPort> orderedPorts = new List<ScpEntityLinkPort>();
		
		// Register segment port first
		ScpEntityLinkPort segmentPort = ScpEntityLinkPort.GetPortsWithPortEntityOfType<Scp3DSegment>(ports)[0];
		orderedPorts.Add(segmentPort);
		
		// Add other ports
		foreach (ScpEntityLinkPort port in ports)
			if (port != segmentPort)
				orderedPorts.Add(port);
		
		// Putting the segment first makes ports[0] the master, and the world points keep their
		// relative order, which the value list follows.
		SetProperties(orderedPorts, entityLinkType, entityName);
	}
	
	#endregion Creators
	
	#region Positions
	
	public void UpdateLinkInfos()
	{
		// Works by index, so the value list must already hold one entry per world point.
		if (GetLinkedWorldPoints().Count == 0) return;
		
		for (int i = 0; i < GetLinkedWorldPoints().Count; i++)
		{
			ScpWorldPoint linkedWorldPoint = GetLinkedWorldPoints()[i];
			linkedWorldPointsDistances[i] = ComputeLinkedWorldPointDistanceAlongSegment(linkedWorldPoint);
		}
	}
	
	public void UpdateWPPositions()
	{
		if (GetLinkedWorldPoints().Count == 0) return;
		
		// Each point is set from its own stored value; the list itself is left unchanged.
		for (int i = 0; i < GetLinkedWorldPoints().Count; i++)
		{
			ScpWorldPoint linkedWorldPoint = GetLinkedWorldPoints()[i];
			linkedWorldPoint.SetWorldPosition(GetLinkedWorldPointDesiredPosition(linkedWorldPoint));
		}
	}
	
	public Vector3 GetLinkedWorldPointDesiredPosition(ScpWorldPoint linkedWorldPoint)
	{
		// Without a segment, every point's target is the origin.
		if (GetLinkedSegment() == null) return Vector3.zero;
		if (linkMode == ESegmentLinkMode.PERCENTAGE) return GetLinkedWorldPointDesiredPositionPercentage(linkedWorldPoint);
		return GetLinkedWorldPointDesiredPositionDistance(linkedWorldPoint);
	}
	
	public Vector3 GetLinkedWorldPointDesiredPositionPercentage(ScpWorldPoint linkedWorldPoint)
	{
		Scp3DSegment linkedSegment = GetLinkedSegment();
		if (linkedSegment == null) return Vector3.zero;
		float totalDistance = linkedSegment.GetLength();
		// Example: a stored 0.25 on a segment of length 8 gives 2, applied along the world
		// direction from A. The target flag plays no part in this mode.
		float desiredWorldPointDistance = linkedWorldPointsDistances[GetLinkedWorldPoints().IndexOf(linkedWorldPoint)] * totalDistance;
		return linkedSegment.GetPointAWorldPosition() + linkedSegment.GetWorldDirection() * desiredWorldPointDistance;
	}
	
	public Vector3 GetLinkedWorldPointDesiredPositionDistance(ScpWorldPoint linkedWorldPoint)
	{
		Scp3DSegment linkedSegment = GetLinkedSegment();
		if (linkedSegment == null) return Vector3.zero;
		float desiredWorldPointDistance = linkedWorldPointsDistances[GetLinkedWorldPoints().IndexOf(linkedWorldPoint)];
		// Example: a stored 3 with target B puts the point at B minus the world direction times 3.
		if (bIsTargetPointA) return linkedSegment.GetPointAWorldPosition() + linkedSegment.GetWorldDirection() * desiredWorldPointDistance;
		return linkedSegment.GetPointBWorldPosition() - linkedSegment.GetWorldDirection() * desiredWorldPointDistance;
	}

	public float ComputeLinkedWorldPointDistanceAlongSegment(ScpWorldPoint linkedWorldPoint)
	{
		if (linkMode == ESegmentLinkMode.PERCENTAGE) return ComputeLinkedWorldPointDistanceAlongSegmentPercentage(linkedWorldPoint);
		return ComputeLinkedWorldPointDistanceAlongSegmentDistance(linkedWorldPoint);
	}

	public float ComputeLinkedWorldPointDistanceAlongSegmentPercentage(ScpWorldPoint linkedWorldPoint)
	{
		Scp3DSegment linkedSegment = GetLinkedSegment();
		if (linkedSegment == null) return 0;
		float totalDistance = linkedSegment.GetLength();
		// Straight-line distance from A divided by the length. For example, a point 2 from A on a
		// length 8 segment gives 0.25.
		return Vector3.Distance(linkedSegment.GetPointAWorldPosition(), linkedWorldPoint.GetWorldPosition()) / totalDistance;
	}

	public float ComputeLinkedWorldPointDistanceAlongSegmentDistance(ScpWorldPoint linkedWorldPoint)
	{
		// Straight-line distance to the chosen end; for a point on the segment this equals the
		// distance along it.
		if (bIsTargetPointA) return Vector3.Distance(GetLinkedSegment().GetPointAWorldPosition(), linkedWorldPoint.GetWorldPosition());
		return Vector3.Distance(GetLinkedSegment().GetPointBWorldPosition(), linkedWorldPoint.GetWorldPosition());
	}
	
	#endregion Positions
	
	public override string GetDefaultEntityName()
	{
		return "SGWPLink" + GetEntityID();
	}

	protected override bool IsPortDependentOfLink(ScpEntityLinkPort port)
	{
		// World points depend on the link; the segment port does not.
		return port.getPortEntity() is ScpWorldPoint;
	}
	
	public override bool CleanDependencies(IScpEntity sourceEntity)
	{
		base.CleanDependencies(sourceEntity);
		// The segment itself or a null source is not handled here, and the result is false.
		if (sourceEntity == null || sourceEntity == GetLinkedSegment()) return false;
		// With only the segment and one world point there is nothing left to keep, so the link is
		// deleted.
		if (GetPorts().Count <= 2) Delete();
		else RemoveWorldPointAtSamePosAndRelink(sourceEntity);
		return true;
	}
	
	private void RemoveWorldPointAtSamePosAndRelink(IScpEntity sourceEntity)
	{
		List<ScpWorldPoint> linkedWorldPoints = GetLinkedWorldPoints();
		// Removes the source and every world point whose stored value approximately equals the
		// source's, then links those ports to each other. Example: values [0.2, 0.5, 0.5] with the
		// source third removes the second and third and passes both to ScpPortLinkerManager.
		int index = linkedWorldPoints.IndexOf(sourceEntity as ScpWorldPoint);
		float sourceWorldPointDistance = linkedWorldPointsDistances[index];
		List<ScpEntityLinkPort> portsAtSameDistance = new List<ScpEntityLinkPort>();
		for (int i = 0; i < linkedWorldPoints.Count; i++)
		{
			ScpWorldPoint worldPoint = linkedWorldPoints[i];
			if (worldPoint == null) continue;
			float currentWorldPointDistance = linkedWorldPointsDistances[i];
			if (Mathf.Approximately(sourceWorldPointDistance, currentWorldPointDistance))
				portsAtSameDistance.Add(worldPoint.GetEntityLinkPortAsPortEntity());
		}
		foreach (ScpEntityLinkPort port in portsAtSameDistance)
			RemovePort(port, false);
		// A single removed port has nothing to relink with.
		if (portsAtSameDistance.Count > 1)
			ScpPortLinkerManager.TryLinkingPorts(portsAtSameDistance);
	}

	public override void OnStartModification(IScpEntity sourceEntity)
	{
		base.OnStartModification(sourceEntity);
	}

	public override void OnUpdateModification(IScpEntity sourceEntity)
	{
		base.OnUpdateModification(sourceEntity);
		// Pushes stored values to positions on each update, end and instant change, so the points
		// track the segment as it moves.
		UpdateWPPositions();
	}

	public override void OnEndModification(IScpEntity sourceEntity)
	{
		base.OnEndModification(sourceEntity);
		UpdateWPPositions();
	}

	public override void OnInstantModification(IScpEntity sourceEntity)
	{
		base.OnInstantModification(sourceEntity);
		UpdateWPPositions();
	}
}
