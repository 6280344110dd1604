/*
 * Builds segment-to-world-points position links from a parameter object. The params carry a link
 * mode, per-point distances and an A/B target flag, and the factory copies these onto the new link
 * before the shared link setup runs. The params also reorder their ports so that a segment's port
 * comes first. Values go in through public setters and come out only through the Get methods,
 * because each property getter is private.
 */
using System.Collections.Generic;

[System.Serializable]
public class ScpSegmentWorldPointsPositionLinkFactoryParams : ScpEntityLink2FactoryParams<ScpSegmentWorldPointsPositionLink>
{
	public ESegmentLinkMode linkMode { private get; set; }

	public List<float> linkedWorldPointsDistances { private get; set; } = new List<float>();

	public bool bIsTargetPointA { private get; set; } = true;


	/// <summary>
	/// Moves the first port whose entity is an Scp3DSegment to the front and keeps the other ports
	/// in their original order, e.g. [pointA, segment, pointB] becomes [segment, pointA, pointB].
	/// Because element 0 is read directly, at least one segment port must be present.
	/// </summary>
	public override List<ScpEntityLinkPort> GetPorts()
	{
		List<ScpEntityLinkPort> res = new List<ScpEntityLinkPort>();
		ScpEntityLinkPort scpSegmentPort = ScpEntityLinkPort.GetPortsWithPortEntityOfType<Scp3DSegment>(base.GetPorts())[0];
		res.Add(scpSegmentPort);
		foreach (ScpEntityLinkPort scpEntityLinkPort in base.GetPorts())
		{
			if (scpEntityLinkPort != scpSegmentPort)
			{
				res.Add(scpEntityLinkPort);
			}
		}
		return res;
	}

	public ESegmentLinkMode GetLinkMode()
	{
		return linkMode;
	}

	public bool GetIsTargetPointA()
	{
		return bIsTargetPointA;
	}

	public List<float> GetLinkedWorldPointsDistances()
	{
		return linkedWorldPointsDistances;
	}

	public ScpSegmentWorldPointsPositionLinkFactoryParams()
	{
	}

	public override void AssertCompareToEntity(ScpSegmentWorldPointsPositionLink entity)
	{
		base.AssertCompareToEntity(entity);
	}
}

public class ScpSegmentWorldPointsPositionLinkFactory : ScpEntityLink2Factory<ScpSegmentWorldPointsPositionLink, ScpSegmentWorldPointsPositionLinkFactoryParams>
{
	public ScpSegmentWorldPointsPositionLinkFactory(ScpSegmentWorldPointsPositionLinkFactoryParams factoryParams) : base(factoryParams)
	{
	}

	protected override bool AreFactoryParamsValid()
	{
		if (!base.AreFactoryParamsValid())
		{
			return false;
		}
		return true;
	}

	protected override ScpSegmentWorldPointsPositionLink CreateEntityInstance()
	{
		return new ScpSegmentWorldPointsPositionLink();
	}

	protected override void SetupEntityProperties()
	{
		// The link-specific values are written onto the entity before the base setup runs.
		createdEntity.SetLinkMode(factoryParams.GetLinkMode());
		createdEntity.SetIsTargetPointA(factoryParams.GetIsTargetPointA());
		createdEntity.SetLinkedWorldPointsDistances(factoryParams.GetLinkedWorldPointsDistances());
		base.SetupEntityProperties();
	}

	protected override void CleanExistingEntity()
	{
		base.CleanExistingEntity();
	}
}
