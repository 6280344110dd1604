/*
 * Holds the serializable keys needed to rebuild an extruded floor: its border point keys, the
 * filling parameter IDs for the top, bottom and side surfaces, and a positive and a negative
 * thickness, on top of the entity ID, parent ID and generation seed kept by the base class.
 * CreateEntityInstance passes this key info, and any existing floor found for it, to
 * ScpFloorObjectFactory, which builds the entity. GetAllEntityIDs and ApplyEntityIDRedirector walk
 * the border points, so their IDs can be collected and then remapped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An floor object is a serializable container representing an extruded floor object.
/// It contains a reference to all the keys needed for constructing a extruded surface from a script
/// </summary>
[Serializable]
public class ScpFloorObjectKeyInfos : ScpMultiSurfaceMeshKeyInfos
{
	// Serialized -----------------------

	// Border

	[SerializeField] protected ScpWorldPointKeyInfos[] borderPointsKeyInfos;

	// Surfaces

	[SerializeField] protected int topSurfaceFillingParamID = -1;
	/// <summary>
	/// The -1 defaults match the values CreateEmpty passes; the constructor always overwrites all
	/// three IDs.
	/// </summary>
	[SerializeField] protected int bottomSurfaceFillingParamID = -1;
	[SerializeField] protected int sideSurfaceFillingParamID = -1;

	[SerializeField] protected float positiveThickness;
	[SerializeField] protected float negativeThickness;

	// Getter ---------------------------

	public ScpWorldPointKeyInfos[] GetBorderPointsKeyInfos()
	{
		return borderPointsKeyInfos;
	}

	public int GetTopSurfaceFillingParamID()
	{
		return topSurfaceFillingParamID;
	}

	public int GetBottomSurfaceFillingParamID()
	{
		return bottomSurfaceFillingParamID;
	}

	public int GetSideSurfaceFillingParamID()
	{
		return sideSurfaceFillingParamID;
	}

	public float GetPositiveThickness()
	{
		return positiveThickness;
	}

	public float GetNegativeThickness()
	{
		return negativeThickness;
	}

	public override string GetDescription()
	{
		string desc = "Floor[" + GetEntityID() + "] (";

		// Every border point is followed by " / ", so the text keeps a trailing separator; for
		// entity 5 with points A and B the result is "Floor[5] (A / B / )".
		foreach (var borderPoint in borderPointsKeyInfos)
		{
			desc += borderPoint.GetDescription() + " / ";
		}

		desc += ")";

		return desc;
	}

	// Create/Constructor ---------------

	public ScpFloorObjectKeyInfos(int entityID, int parentEntityID, ScpWorldPointKeyInfos[] borderPointsKeyInfos, int topSurfaceFillingParamID, int bottomSurfaceFillingParamID, int sideSurfaceFillingParamID, float positiveThickness, float negativeThickness, int generationSeed) : base(entityID, parentEntityID, generationSeed)
	{
		this.borderPointsKeyInfos = borderPointsKeyInfos;

		this.topSurfaceFillingParamID = topSurfaceFillingParamID;
		this.bottomSurfaceFillingParamID = bottomSurfaceFillingParamID;
		this.sideSurfaceFillingParamID = sideSurfaceFillingParamID;

		this.positiveThickness = positiveThickness;
		this.negativeThickness = negativeThickness;
	}

	// Redirect

	public override List<int> GetAllEntityIDs()
	{
		// The list is filled only from what the border points report. AddRange does no filtering,
		// so an ID reported twice appears twice.
		List<int> list = new List<int>();

		// Border

		foreach (var point in borderPointsKeyInfos)
		{
			list.AddRange(point.GetAllEntityIDs());
		}

		return list;
	}

	public override void ApplyEntityIDRedirector(EntityIDRedirectors entityIDRedirectors)
	{
		// The base class remaps the IDs it holds, then each border point rewrites its own IDs in
		// place inside the shared array.
		base.ApplyEntityIDRedirector(entityIDRedirectors);

		// Border

		for (int i = 0; i < borderPointsKeyInfos.Length; i++)
		{
			borderPointsKeyInfos[i].ApplyEntityIDRedirector(entityIDRedirectors);
		}
	}

	// Create ---------------------------

	public static ScpFloorObjectKeyInfos CreateEmpty()
	{
		// The empty array, rather than null, lets the description, ID collection and redirect
		// loops run zero times. Both thicknesses are zero and every ID and the seed are -1.
		return Create(-1, -1, new ScpWorldPointKeyInfos[] {}, -1, -1, -1, 0, 0, -1);
	}

	public static ScpFloorObjectKeyInfos Create(int entityID, int parentEntityID, ScpWorldPointKeyInfos[] borderPointsKeyInfos, int topSurfaceFillingParamID, int bottomSurfaceFillingParamID, int sideSurfaceFillingParamID, float positiveThickness, float negativeThickness, int generationSeed)
	{
		return new ScpFloorObjectKeyInfos(entityID, parentEntityID, borderPointsKeyInfos, topSurfaceFillingParamID, bottomSurfaceFillingParamID, sideSurfaceFillingParamID, positiveThickness, negativeThickness, generationSeed);
	}

	// Create Entity Method -------------

	public override IScpEntity CreateEntityInstance(IScpEntity existingEntity = null)
	{
		// Existing entity
		ScpFloorObject existingFloorObject = FindExistingEntity<ScpFloorObject>(existingEntity as ScpFloorObject);

		// Create new instance
		var floorObjectFactory = new ScpFloorObjectFactory(new ScpFloorObjectFactoryParams(this, existingFloorObject));

		// The factory params carry both this key info and the existing floor found above.
		return floorObjectFactory.CreateEntity();
	}
}
