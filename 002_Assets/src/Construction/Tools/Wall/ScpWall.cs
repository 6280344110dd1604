/*
 * Models a wall as a base segment of two world points, plus a height and a separate thickness on
 * each side of its horizontal normal. From these it builds surface objects: forward and backward
 * faces, a top, bottom pieces split at doors, paired end caps at each end, and four inside faces
 * per opening. Setters store values and, once the wall is initialized, mark it edited and either
 * schedule or run a modification. Initialize creates the surfaces and helper sub-segments, then
 * plans mesh generation. Each face's corners are recomputed from WALL_FLOOR links so they meet
 * neighbouring walls, and modification callbacks refresh sub-segments and replan connected walls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using ByteCobra.Miscellaneous;
using Habrador_Computational_Geometry;
using UnityEngine;

public class ScpWall : ScpMultiSurfaceMesh
{
	/// <summary>
	/// Range and default bounds for wall dimensions. Nothing in this class clamps to them;
	/// MAX_WALL_HEIGHT is read here only as the projection distance when cutting openings into a
	/// face.
	/// </summary>
	public const float MAX_WALL_THICKNESS = 5f;

	public const float MIN_WALL_THICKNESS = 0.1f;

	public const float MIN_WALL_HEIGHT = 0.1f;

	public const float MAX_WALL_HEIGHT = 10f;

	public const float MIN_WALL_LENGTH = 0.1f;

	public const float MAX_WALL_LENGTH = 100f;

	public const float DEFAULT_WALL_THICKNESS = 0.3f;

	public const float DEFAULT_WALL_HEIGHT = 2.5f;

	/// <summary>
	/// Port names registered by CreateEntityLinkPorts. POINT_A_PORT and POINT_B_PORT are also
	/// looked up by name when the corner, top, bottom and end cap code reads the WALL_FLOOR links
	/// at each end of the base segment.
	/// </summary>
	public const string POINT_A_PORT = "wall_base_segment_point_a";

	public const string POINT_B_PORT = "wall_base_segment_point_b";

	public const string SEGMENT_PORT = "wall_base_segment";

	public const string TOP_CENTER_SEGMENT_PORT = "wall_top_center_segment";

	public const string TOP_CENTER_SEGMENT_POINT_A_PORT = "wall_top_center_segment_point_a";

	public const string TOP_CENTER_SEGMENT_POINT_B_PORT = "wall_top_center_segment_point_b";

	public const string TOP_FORWARD_SEGMENT_PORT = "wall_top_forward_segment";

	public const string TOP_FORWARD_SEGMENT_POINT_A_PORT = "wall_top_forward_segment_point_a";

	public const string TOP_FORWARD_SEGMENT_POINT_B_PORT = "wall_top_forward_segment_point_b";

	public const string TOP_BACK_SEGMENT_PORT = "wall_top_back_segment";

	public const string TOP_BACK_SEGMENT_POINT_A_PORT = "wall_top_back_segment_point_a";

	public const string TOP_BACK_SEGMENT_POINT_B_PORT = "wall_top_back_segment_point_b";

	public const string BOTTOM_FORWARD_SEGMENT_PORT = "wall_bottom_forward_segment";

	public const string BOTTOM_FORWARD_SEGMENT_POINT_A_PORT = "wall_bottom_forward_segment_point_a";

	public const string BOTTOM_FORWARD_SEGMENT_POINT_B_PORT = "wall_bottom_forward_segment_point_b";

	public const string BOTTOM_BACK_SEGMENT_PORT = "wall_bottom_back_segment";

	public const string BOTTOM_BACK_SEGMENT_POINT_A_PORT = "wall_bottom_back_segment_point_a";

	public const string BOTTOM_BACK_SEGMENT_POINT_B_PORT = "wall_bottom_back_segment_point_b";

	public const string LEFT_FORWARD_SEGMENT_PORT = "wall_left_forward_segment";

	public const string LEFT_BACK_SEGMENT_PORT = "wall_left_back_segment";

	public const string RIGHT_FORWARD_SEGMENT_PORT = "wall_right_forward_segment";

	public const string RIGHT_BACK_SEGMENT_PORT = "wall_right_back_segment";

	public const string FORWARD_SURFACE_OBJECT_PORT = "wall_forward_surface_object";

	public const string BACKWARD_SURFACE_OBJECT_PORT = "wall_backward_surface_object";

	/// <summary>
	/// Group tags attached to ports. One port can carry several tags; for example, each top forward
	/// point port is in the sub-segment point, sub-segment-and-point and outer point groups.
	/// </summary>
	public const string GROUP_WALL_BASE_SEGMENT_PORTS = "wall_base_segment_ports_group";

	public const string GROUP_WALL_BASE_SEGMENT_POINTS_PORTS = "wall_base_segment_point_ports_group";

	public const string GROUP_SUB_SEGMENT_AND_POINT_PORTS = "wall_sub_segment_and_point_ports_group";

	public const string GROUP_SUB_SEGMENT_PORTS = "wall_sub_segment_ports_group";

	public const string GROUP_SUB_SEGMENT_POINT_PORTS = "wall_sub_segment_point_ports_group";

	public const string GROUP_SUB_OUTER_SEGMENT_PORTS = "wall_sub_outer_segment_ports_group";

	public const string GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS = "wall_sub_segment_outer_point_ports_group";

	public const string GROUP_TOP_SEGMENT_PORTS = "wall_top_segment_ports_group";

	public const string GROUP_TOP_SEGMENT_POINT_PORTS = "wall_top_segment_point_ports_group";

	public const string GROUP_BOTTOM_SEGMENT_PORTS = "wall_bottom_segment_ports_group";

	public const string GROUP_BOTTOM_SEGMENT_POINT_PORTS = "wall_bottom_segment_point_ports_group";

	public const string GROUP_SURFACE_OBJECT_PORTS = "wall_surface_object_ports_group";

	/// <summary>
	/// Face surfaces along the wall length. Forward is offset by the positive thickness and
	/// backward by the negative thickness along the base surface normal. Both are rectangles
	/// without outer-surface intersection, and their border points feed the top, bottom and end cap
	/// outlines.
	/// </summary>
	private ScpSurfaceObject forwardSurfaceObject;

	private ScpSurfaceObject backwardSurfaceObject;

	/// <summary>
	/// Top face, using the side filling parameter and rebuilt from the top corners of the forward
	/// and backward faces.
	/// </summary>
	private ScpSurfaceObject topSurfaceObject;

	/// <summary>
	/// One bottom piece per stretch of floor between doors. DeleteSurfaceObjects sets this to null,
	/// and SetupAllSurfaces or UpdateBottomSurfaces re-create it as a list.
	/// </summary>
	private List<ScpSurfaceObject> bottomSurfaceObjects;

	/// <summary>
	/// End caps at base point A (left) and point B (right). SetupAllSurfaces pads each list to two
	/// slots, one half behind and one in front of the cap's middle line, and the update code
	/// indexes [0] and [1] directly.
	/// </summary>
	private List<ScpSurfaceObject> leftSurfaceObjects = new List<ScpSurfaceObject>();

	private List<ScpSurfaceObject> rightSurfaceObjects = new List<ScpSurfaceObject>();

	/// <summary>
	/// Four inside faces per opening, in the order top, bottom, left, right. AddOpening creates
	/// them and RemoveOpening deletes them.
	/// </summary>
	private Dictionary<ScpSurfaceOpening, List<ScpSurfaceObject>> openingInsideSurfaces = new Dictionary<ScpSurfaceOpening, List<ScpSurfaceObject>>();

	/// <summary>
	/// Lazy cache for GetSubSegmentPoints. SetupSubSegments sets it to null so it is rebuilt from
	/// the new segments.
	/// </summary>
	private List<ScpWorldPoint> _subSegmentPoints = new List<ScpWorldPoint>();

	/// <summary>
	/// Helper segments that trace the edges of the wall's box. They exist only after
	/// SetupSubSegments, UpdateSubSegment repositions them, and the link ports reach them through
	/// lambdas.
	/// </summary>
	private Scp3DSegment _topCenterSegment;

	private Scp3DSegment _topForwardSegment;

	private Scp3DSegment _topBackSegment;

	private Scp3DSegment _bottomForwardSegment;

	private Scp3DSegment _bottomBackSegment;

	private Scp3DSegment _leftForwardSegment;

	private Scp3DSegment _leftBackSegment;

	private Scp3DSegment _rightForwardSegment;

	private Scp3DSegment _rightBackSegment;

	/// <summary>
	/// Rooms bordered by this wall. Delete relies on each room's RemoveBorderWall taking itself out
	/// of this list.
	/// </summary>
	private List<ScpRoom> _rooms = new List<ScpRoom>();

	/// <summary>
	/// Thickness on each side of the base segment: positive toward GetWallWorldNormal, negative
	/// away from it. Total thickness is their sum. SetProperties replaces these starting values.
	/// </summary>
	private float wallPositiveThickness = 0.1f;

	private float wallNegativeThickness = 0.1f;

	private float wallHeight = 1f;

	private float forwardTextureScaleModifier = 1f;

	private float backwardTextureScaleModifier = 1f;

	/// <summary>
	/// Raised by the setters only once the wall is initialized and withNotify is true.
	/// </summary>
	public Action onWallHeightChanged;

	public Action onWallThicknessChanged;

	public Action onWallLengthChanged;

	/// <summary>
	/// Raised by each filling parameter setter after the new value has been pushed to the matching
	/// surface objects.
	/// </summary>
	public Action onFillingParamChanged;

	private Scp3DSegment wallBaseSegment;

	/// <summary>
	/// Forward and backward parameters fill the two faces. The side parameter fills the top, bottom
	/// pieces and end caps. Opening inside faces take the forward one in UpdateInsideSurfaceObject.
	/// </summary>
	private ScpSurfaceFillingParam forwardSurfaceFillingParam;

	private ScpSurfaceFillingParam backwardSurfaceFillingParam;

	private ScpSurfaceFillingParam sideSurfaceFillingParam;

	/// <summary>
	/// Set when a thickness changes after initialization; cleared in OnEndModification and
	/// OnInstantModification.
	/// </summary>
	private bool shouldPropagateToWallLinks = false;

	/// <summary>
	/// Per-end flags, cleared at the start of UpdateAllSurfaces. AdaptWallSurfaceToOtherWall sets
	/// one when a face cannot be joined to its neighbour: parallel walls with this one thicker, or
	/// a line intersection too far away. ShouldAddSideSurface then shows that end cap even though a
	/// wall is linked there.
	/// </summary>
	private bool _isLeftCornerBroken;

	private bool _isRightCornerBroken;

	private const string WALL_ICON_CLASS = "Icon_Wall";

	/// <summary>
	/// Keeps the base segment's name in step with the wall's; wallBaseSegment must already be set
	/// or the call throws.
	/// </summary>
	public override void SetEntityName(string newEntityName)
	{
		base.SetEntityName(newEntityName);
		wallBaseSegment.SetEntityName(GetEntityName() + "_BaseSegment");
	}

	public override bool ShouldSupportUndoRedo()
	{
		return true;
	}

	public override void EntityEdited()
	{
		base.EntityEdited();
	}

	/// <summary>
	/// Collects openings from this wall's WALL_OPENING links, skipping null entries and openings
	/// reached through more than one link, so each appears once, in link order.
	/// </summary>
	public List<ScpSurfaceOpening> GetLinkedOpenings()
	{
		List<ScpSurfaceOpening> list = new List<ScpSurfaceOpening>();
		foreach (ScpEntityLink2 item in GetEntityLinksAsHolder())
		{
			if (item.GetEntityLinkType() != EEntityLinkType.WALL_OPENING)
			{
				continue;
			}
			// A link that yields no opening list is skipped rather than treated as an error.
			List<ScpSurfaceOpening> otherHolderEntities = item.GetOtherHolderEntities<ScpSurfaceOpening>(this);
			if (otherHolderEntities == null)
			{
				continue;
			}
			foreach (ScpSurfaceOpening item2 in otherHolderEntities)
			{
				if (item2 != null && !list.Contains(item2))
				{
					list.Add(item2);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// GetSurfaceObjects includes an end cap only while ShouldAddSideSurface reports it exposed.
	/// This method adds the hidden caps too, so every face, bottom piece and cap the wall owns is
	/// returned, visible or not.
	/// </summary>
	public List<ScpSurfaceObject> GetAllSurfaceObjects()
	{
		List<ScpSurfaceObject> list = GetSurfaceObjects();
		if (!ShouldAddSideSurface(isLeftSurface: true))
		{
			foreach (ScpSurfaceObject leftSurfaceObject in leftSurfaceObjects)
			{
				if (leftSurfaceObject != null && !list.Contains(leftSurfaceObject))
				{
					list.Add(leftSurfaceObject);
				}
			}
		}
		if (!ShouldAddSideSurface(isLeftSurface: false))
		{
			foreach (ScpSurfaceObject rightSurfaceObject in rightSurfaceObjects)
			{
				if (rightSurfaceObject != null && !list.Contains(rightSurfaceObject))
				{
					list.Add(rightSurfaceObject);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Surfaces that currently make up the visible wall: faces, top, bottom pieces, exposed end
	/// caps and, outside preview, opening inside faces. A new list is built on each call.
	/// </summary>
	public override List<ScpSurfaceObject> GetSurfaceObjects()
	{
		List<ScpSurfaceObject> list = new List<ScpSurfaceObject>();
		if (forwardSurfaceObject != null)
		{
			list.Add(forwardSurfaceObject);
		}
		if (backwardSurfaceObject != null)
		{
			list.Add(backwardSurfaceObject);
		}
		if (topSurfaceObject != null)
		{
			list.Add(topSurfaceObject);
		}
		if (bottomSurfaceObjects != null)
		{
			list.AddRange(bottomSurfaceObjects);
		}
		// End caps are left out while that end is joined cleanly to a same-floor wall of at least
		// equal height.
		if (leftSurfaceObjects != null && ShouldAddSideSurface(isLeftSurface: true))
		{
			foreach (ScpSurfaceObject leftSurfaceObject in leftSurfaceObjects)
			{
				if (leftSurfaceObject != null)
				{
					list.Add(leftSurfaceObject);
				}
			}
		}
		if (rightSurfaceObjects != null && ShouldAddSideSurface(isLeftSurface: false))
		{
			foreach (ScpSurfaceObject rightSurfaceObject in rightSurfaceObjects)
			{
				if (rightSurfaceObject != null)
				{
					list.Add(rightSurfaceObject);
				}
			}
		}
		// Opening inside faces are not updated in preview, so they are not returned then either.
		if (!IsPreview())
		{
			foreach (ScpSurfaceOpening key in openingInsideSurfaces.Keys)
			{
				List<ScpSurfaceObject> list2 = openingInsideSurfaces[key];
				if (list2 == null)
				{
					continue;
				}
				foreach (ScpSurfaceObject item in list2)
				{
					if (item != null && !list.Contains(item))
					{
						list.Add(item);
					}
				}
			}
		}
		return list;
	}

	public ScpSurfaceObject GetForwardSurfaceObject()
	{
		return forwardSurfaceObject;
	}

	public ScpSurfaceObject GetBackwardSurfaceObject()
	{
		return backwardSurfaceObject;
	}

	/// <summary>
	/// Flattens openingInsideSurfaces into one list without nulls or repeats, whatever the preview
	/// state.
	/// </summary>
	public List<ScpSurfaceObject> GetOpeningInsideSurfaceObjects()
	{
		List<ScpSurfaceObject> list = new List<ScpSurfaceObject>();
		foreach (ScpSurfaceOpening key in openingInsideSurfaces.Keys)
		{
			List<ScpSurfaceObject> list2 = openingInsideSurfaces[key];
			if (list2 == null)
			{
				continue;
			}
			foreach (ScpSurfaceObject item in list2)
			{
				if (item != null && !list.Contains(item))
				{
					list.Add(item);
				}
			}
		}
		return list;
	}

	public Scp3DSegment GetWallBaseSegment()
	{
		return wallBaseSegment;
	}

	/// <summary>
	/// The base segment can be replaced only before initialization, because the surfaces,
	/// sub-segments and listeners are built from it. Null is refused with an exception.
	/// </summary>
	public void SetWallBaseSegment(Scp3DSegment newWallBaseSegment)
	{
		if (HasBeenInitialized())
		{
			throw new ArgumentException("Cannot set the wall base segment after the wall has been initialized");
		}
		if (newWallBaseSegment == null)
		{
			throw new ArgumentException("Cannot set the wall base segment to null");
		}
		wallBaseSegment = newWallBaseSegment;
	}

	/// <summary>
	/// Fixed order: top center, top forward, top back, bottom forward, bottom back, left forward,
	/// left back, right forward, right back. Entries are null until SetupSubSegments has run.
	/// </summary>
	public List<Scp3DSegment> GetSubSegments()
	{
		return new List<Scp3DSegment>
		{
			_topCenterSegment, _topForwardSegment, _topBackSegment, _bottomForwardSegment, _bottomBackSegment, _leftForwardSegment, _leftBackSegment, _rightForwardSegment,
			_rightBackSegment
		};
	}

	/// <summary>
	/// Built on first use from all eighteen segment end points. Needs SetupSubSegments to have run;
	/// otherwise the first dereference throws.
	/// </summary>
	public List<ScpWorldPoint> GetSubSegmentPoints()
	{
		if (_subSegmentPoints == null || _subSegmentPoints.Count == 0)
		{
			_subSegmentPoints = new List<ScpWorldPoint>
			{
				_topCenterSegment.GetPointA(),
				_topCenterSegment.GetPointB(),
				_topForwardSegment.GetPointA(),
				_topForwardSegment.GetPointB(),
				_topBackSegment.GetPointA(),
				_topBackSegment.GetPointB(),
				_bottomForwardSegment.GetPointA(),
				_bottomForwardSegment.GetPointB(),
				_bottomBackSegment.GetPointA(),
				_bottomBackSegment.GetPointB(),
				_leftForwardSegment.GetPointA(),
				_leftForwardSegment.GetPointB(),
				_leftBackSegment.GetPointA(),
				_leftBackSegment.GetPointB(),
				_rightForwardSegment.GetPointA(),
				_rightForwardSegment.GetPointB(),
				_rightBackSegment.GetPointA(),
				_rightBackSegment.GetPointB()
			};
			// The left and right segments were created from the top and bottom segments' point
			// objects, so the same point can appear twice above; Distinct drops such repeats.
			_subSegmentPoints = _subSegmentPoints.Distinct().ToList();
		}
		return _subSegmentPoints;
	}

	public Scp3DSegment GetTopCenterSegment()
	{
		return _topCenterSegment;
	}

	public Scp3DSegment GetTopForwardSegment()
	{
		return _topForwardSegment;
	}

	public Scp3DSegment GetTopBackSegment()
	{
		return _topBackSegment;
	}

	public Scp3DSegment GetBottomForwardSegment()
	{
		return _bottomForwardSegment;
	}

	public Scp3DSegment GetBottomBackSegment()
	{
		return _bottomBackSegment;
	}

	public Scp3DSegment GetLeftForwardSegment()
	{
		return _leftForwardSegment;
	}

	/// <summary>
	/// Re-creates the list if it was nulled, so callers always get a list. The live list is
	/// returned, not a copy.
	/// </summary>
	public List<ScpRoom> GetRooms()
	{
		if (_rooms == null)
		{
			_rooms = new List<ScpRoom>();
		}
		return _rooms;
	}

	/// <summary>
	/// Ignores null and rooms already present.
	/// </summary>
	public void AddRoom(ScpRoom newRoom)
	{
		if (!(newRoom == null) && !_rooms.Contains(newRoom))
		{
			_rooms.Add(newRoom);
		}
	}

	public void RemoveRoom(ScpRoom roomToRemove)
	{
		if (!(roomToRemove == null) && _rooms.Contains(roomToRemove))
		{
			_rooms.Remove(roomToRemove);
		}
	}

	/// <summary>
	/// Packs the current settings, including the live base segment, into a params object of the
	/// kind Create and SetProperties consume.
	/// </summary>
	public ScpWallParams GetWallParams()
	{
		return new ScpWallParams(generationSeed, wallBaseSegment, wallPositiveThickness, wallNegativeThickness, wallHeight, forwardSurfaceFillingParam, backwardSurfaceFillingParam, sideSurfaceFillingParam);
	}

	public float GetWallThickness(bool isPositive)
	{
		if (isPositive)
		{
			return wallPositiveThickness;
		}
		return wallNegativeThickness;
	}

	public float GetWallPositiveThickness()
	{
		return wallPositiveThickness;
	}

	public float GetWallNegativeThickness()
	{
		return wallNegativeThickness;
	}

	public float GetWallHeight()
	{
		return wallHeight;
	}

	/// <summary>
	/// Stores the height as given, without clamping. Before initialization nothing else happens.
	/// Afterwards the wall is marked edited, listeners are told if withNotify is set, and
	/// InstantModify runs only when withMoveEvent is set.
	/// </summary>
	public void SetWallHeight(float newWallHeight, bool withMoveEvent = false, bool withNotify = true)
	{
		wallHeight = newWallHeight;
		if (HasBeenInitialized())
		{
			EntityEdited();
			if (withNotify)
			{
				onWallHeightChanged?.Invoke();
			}
			if (withMoveEvent)
			{
				InstantModify();
			}
		}
	}

	/// <summary>
	/// Sets one side only; the other keeps its value, so the wall can sit off-centre on its base
	/// segment. After initialization, listeners hear of the change before EntityEdited runs, the
	/// reverse of SetWallHeight, and each stage is timed by the profiler.
	/// </summary>
	public void SetWallThickness(float newWallThickness, bool isPositive, bool withMoveEvent = false, bool withNotify = true)
	{
		if (isPositive)
		{
			wallPositiveThickness = newWallThickness;
		}
		else
		{
			wallNegativeThickness = newWallThickness;
		}
		if (HasBeenInitialized())
		{
			ScpProfiler.StartMeasurement("notify wall thickness changed", EMeasurementMode.SUM);
			if (withNotify)
			{
				onWallThicknessChanged?.Invoke();
			}
			ScpProfiler.EndCurrentMeasurement();
			shouldPropagateToWallLinks = true;
			EntityEdited();
			ScpProfiler.StartMeasurement("instant modify", EMeasurementMode.SUM);
			if (withMoveEvent)
			{
				InstantModify();
			}
			ScpProfiler.EndCurrentMeasurement();
		}
	}

	public float GetGlobalWallThickness()
	{
		return wallPositiveThickness + wallNegativeThickness;
	}

	/// <summary>
	/// Splits the total evenly across both sides; for example, 0.3 gives 0.15 and 0.15. Any earlier
	/// off-centre split is discarded.
	/// </summary>
	public void SetWallGlobalThickness(float newWallGlobalThickness, bool withMoveEvent = false, bool withNotify = true)
	{
		wallPositiveThickness = newWallGlobalThickness / 2f;
		wallNegativeThickness = newWallGlobalThickness / 2f;
		if (HasBeenInitialized())
		{
			EntityEdited();
			if (withNotify)
			{
				onWallThicknessChanged?.Invoke();
			}
			shouldPropagateToWallLinks = true;
			if (withMoveEvent)
			{
				InstantModify();
			}
		}
	}

	public float GetWallLength()
	{
		return wallBaseSegment.GetLength();
	}

	/// <summary>
	/// Moves one base point along the segment's line to give the new length, keeping the other
	/// point fixed. With A at (0,0,0), B at (4,0,0) and a unit A-to-B direction, length 6 with
	/// shouldMovePointA false puts B at (6,0,0). With true, A goes to (4,0,0) - 6*(1,0,0) =
	/// (-2,0,0). Before initialization the call does nothing, and listeners are notified before the
	/// point moves.
	/// </summary>
	public void SetWallLength(float newLength, bool shouldMovePointA, bool withMoveEvent, bool withNotify = true)
	{
		if (HasBeenInitialized())
		{
			ScpWorldPoint movedPoint = (shouldMovePointA ? wallBaseSegment.GetPointA() : wallBaseSegment.GetPointB());
			ScpWorldPoint fixedPoint = (shouldMovePointA ? wallBaseSegment.GetPointB() : wallBaseSegment.GetPointA());
			Vector3 direction = (shouldMovePointA ? (-wallBaseSegment.GetWorldDirection()) : wallBaseSegment.GetWorldDirection());
			Vector3 newPosition = fixedPoint.GetWorldPosition() + direction * newLength;
			EntityEdited();
			if (withNotify)
			{
				onWallLengthChanged?.Invoke();
			}
			if (withMoveEvent)
			{
				movedPoint.SetWorldPositionWithMoveEvent(newPosition);
			}
			else
			{
				movedPoint.SetWorldPosition(newPosition);
			}
		}
	}

	/// <summary>
	/// Horizontal normal of the base segment. For a wall running along +x, (1,0,0) × (0,1,0) =
	/// (0,0,1), so the positive side is +z. A vertical base segment gives a zero cross product and
	/// hence a zero normal.
	/// </summary>
	public Vector3 GetWallWorldNormal()
	{
		return Vector3.Cross(wallBaseSegment.GetWorldDirection(), Vector3.up).normalized;
	}

	public ScpSurfaceFillingParam GetForwardSurfaceFillingParam()
	{
		return forwardSurfaceFillingParam;
	}

	/// <summary>
	/// After initialization the value is pushed to the forward face, listeners are told, the wall
	/// is marked edited and mesh generation is planned. Before that it is only stored, for
	/// SetupAllSurfaces to apply.
	/// </summary>
	public void SetForwardSurfaceFillingParam(ScpSurfaceFillingParam newForwardSurfaceFillingParam)
	{
		forwardSurfaceFillingParam = newForwardSurfaceFillingParam;
		if (HasBeenInitialized())
		{
			if (forwardSurfaceObject != null)
			{
				forwardSurfaceObject.SetSurfaceFillingParam(forwardSurfaceFillingParam);
			}
			onFillingParamChanged?.Invoke();
			EntityEdited();
			PlanMeshGeneration();
		}
	}

	public ScpSurfaceFillingParam GetBackwardSurfaceFillingParam()
	{
		return backwardSurfaceFillingParam;
	}

	public void SetBackwardSurfaceFillingParam(ScpSurfaceFillingParam newBackwardSurfaceFillingParam)
	{
		backwardSurfaceFillingParam = newBackwardSurfaceFillingParam;
		if (HasBeenInitialized())
		{
			if (backwardSurfaceObject != null)
			{
				backwardSurfaceObject.SetSurfaceFillingParam(backwardSurfaceFillingParam);
			}
			onFillingParamChanged?.Invoke();
			EntityEdited();
			PlanMeshGeneration();
		}
	}

	public ScpSurfaceFillingParam GetSideSurfaceFillingParam()
	{
		return sideSurfaceFillingParam;
	}

	/// <summary>
	/// Applies to the top, every bottom piece and all end caps, visible or not.
	/// </summary>
	public void SetSideSurfaceFillingParam(ScpSurfaceFillingParam newSideSurfaceFillingParam)
	{
		sideSurfaceFillingParam = newSideSurfaceFillingParam;
		if (HasBeenInitialized())
		{
			if (topSurfaceObject != null)
			{
				topSurfaceObject.SetSurfaceFillingParam(sideSurfaceFillingParam);
			}
			if (bottomSurfaceObjects != null)
			{
				foreach (ScpSurfaceObject bottomSurfaceObject in bottomSurfaceObjects)
				{
					bottomSurfaceObject.SetSurfaceFillingParam(sideSurfaceFillingParam);
				}
			}
			foreach (ScpSurfaceObject leftSurfaceObject in leftSurfaceObjects)
			{
				leftSurfaceObject.SetSurfaceFillingParam(sideSurfaceFillingParam);
			}
			foreach (ScpSurfaceObject rightSurfaceObject in rightSurfaceObjects)
			{
				rightSurfaceObject.SetSurfaceFillingParam(sideSurfaceFillingParam);
			}
			onFillingParamChanged?.Invoke();
			EntityEdited();
			PlanMeshGeneration();
		}
	}

	public float GetForwardTextureScaleModifier()
	{
		return forwardTextureScaleModifier;
	}

	/// <summary>
	/// Unlike the filling setters, this does not check initialization, mark the wall edited or plan
	/// regeneration. It only forwards the value to the forward face if one exists.
	/// </summary>
	public void SetForwardTextureScaleModifier(float newForwardTextureScaleModifier)
	{
		forwardTextureScaleModifier = newForwardTextureScaleModifier;
		if (forwardSurfaceObject != null)
		{
			forwardSurfaceObject.SetTextureScaleModifier(forwardTextureScaleModifier);
		}
	}

	public float GetBackwardTextureScaleModifier()
	{
		return backwardTextureScaleModifier;
	}

	public void SetBackwardTextureScaleModifier(float newBackwardTextureScaleModifier)
	{
		backwardTextureScaleModifier = newBackwardTextureScaleModifier;
		if (backwardSurfaceObject != null)
		{
			backwardSurfaceObject.SetTextureScaleModifier(backwardTextureScaleModifier);
		}
	}

	public override ScpInspectorDescriptor GetInspectorDescriptor()
	{
		return new ScpWallInspectorDescriptor(this);
	}

	public override EToolName GetToolName()
	{
		return EToolName.WALL;
	}

	public override string GetHierarchyIconClassName()
	{
		return WALL_ICON_CLASS;
	}

	/// <summary>
	/// Preview state is mirrored onto linked openings, changing only those that differ.
	/// </summary>
	public override void SetIsPreview(bool isPreview)
	{
		base.SetIsPreview(isPreview);
		foreach (ScpSurfaceOpening linkedOpening in GetLinkedOpenings())
		{
			if (linkedOpening.IsPreview() != isPreview)
			{
				linkedOpening.SetIsPreview(isPreview);
			}
		}
	}

	public override int GetPreviewFillingParamID()
	{
		return 21;
	}

	/// <summary>
	/// Places the new wall on the current building floor, which also serves as the origin entity
	/// for the base points.
	/// </summary>
	public static ScpWall CreateEmpty(Vector3 startWorldPos, Vector3 endWorldPos)
	{
		ScpBuildingFloor currentBuildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
		return CreateEmpty(currentBuildingFloor, currentBuildingFloor, startWorldPos, endWorldPos);
	}

	public static ScpWall CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointsOriginEntity, Vector3 startWorldPos, Vector3 endWorldPos)
	{
		ScpWallParams wallCreationParams = new ScpWallParams(worldPointsOriginEntity, startWorldPos, endWorldPos);
		return Create(null, parentEntity, wallCreationParams);
	}

	/// <summary>
	/// The default base segment runs one unit along +x from the origin.
	/// </summary>
	public static ScpWall CreateEmpty()
	{
		return CreateEmpty(ScpLevelManager.GetCurrentBuildingFloor(), ScpLevelManager.GetCurrentBuildingFloor());
	}

	public static ScpWall CreateEmpty(IScpEntity parentEntity, ScpMBEntity worldPointsOriginEntity)
	{
		return CreateEmpty(parentEntity, worldPointsOriginEntity, Vector3.zero, Vector3.right);
	}

	/// <summary>
	/// Hands everything to ScpWallFactory, passing existingWall through as the existing entity.
	/// buildingFloor is set only when the parent is an ScpBuildingFloor; otherwise it is null.
	/// </summary>
	public static ScpWall Create(ScpWall existingWall, IScpEntity parentEntity, ScpWallParams wallCreationParams, int newEntityID = -1, bool shouldRegisterEntity = true, bool isPreview = false)
	{
		return new ScpWallFactory(new ScpWallFactoryParams
		{
			existingEntity = existingWall,
			entityID = newEntityID,
			shouldRegisterEntity = shouldRegisterEntity,
			parentEntity = parentEntity,
			bIsPreview = isPreview,
			buildingFloor = parentEntity as ScpBuildingFloor,
			generationSeed = wallCreationParams.generationSeed,
			wallBaseSegment = new ScpOptional3DSegment(wallCreationParams.baseSegment),
			positiveThickness = wallCreationParams.wallPositiveThickness,
			negativeThickness = wallCreationParams.wallNegativeThickness,
			height = wallCreationParams.wallHeight,
			forwardFillingParam = wallCreationParams.forwardSurfaceFillingParam,
			backwardFillingParam = wallCreationParams.backwardSurfaceFillingParam,
			sideFillingParam = wallCreationParams.sideSurfaceFillingParam
		}).CreateEntity();
	}

	/// <summary>
	/// Copies the creation parameters into the fields, then passes the same object to the base.
	/// Unlike SetWallBaseSegment, this replaces the base segment without an initialization check.
	/// </summary>
	public void SetProperties(ScpWallParams wallCreationParams, IScpEntity parentEntity, string entityName = "")
	{
		wallBaseSegment = wallCreationParams.baseSegment;
		wallPositiveThickness = wallCreationParams.wallPositiveThickness;
		wallNegativeThickness = wallCreationParams.wallNegativeThickness;
		wallHeight = wallCreationParams.wallHeight;
		generationSeed = wallCreationParams.generationSeed;
		forwardSurfaceFillingParam = wallCreationParams.forwardSurfaceFillingParam;
		backwardSurfaceFillingParam = wallCreationParams.backwardSurfaceFillingParam;
		sideSurfaceFillingParam = wallCreationParams.sideSurfaceFillingParam;
		base.SetProperties(wallCreationParams, parentEntity, entityName);
	}

	/// <summary>
	/// Order matters. The surfaces must exist before UpdateAllSurfaces writes their border points.
	/// The sub-segments come next and are positioned from the same base segment. Mesh generation is
	/// planned before the base initialization runs.
	/// </summary>
	public override void Initialize()
	{
		SetupAllSurfaces();
		UpdateAllSurfaces();
		SetupSubSegments();
		UpdateSubSegment();
		PlanMeshGeneration();
		base.Initialize();
	}

	/// <summary>
	/// ScpWallGizmo.Create receives the current gizmo when it is a ScpWallGizmo, and whatever it
	/// returns is stored.
	/// </summary>
	public void InitializeGizmos(ScpWallVisualParams wallVisualParams, ScpWallTool wallTool, EGizmoMode gizmoMode)
	{
		ScpWallGizmo gizmo = ScpWallGizmo.Create(GetGizmo() as ScpWallGizmo, wallTool, base.transform, this, gizmoMode, wallVisualParams);
		SetGizmo(gizmo);
	}

	/// <summary>
	/// Any move of either base point marks the wall edited.
	/// </summary>
	public override void BindListeners()
	{
		wallBaseSegment.GetPointA().onPositionChanged = (Action)Delegate.Combine(wallBaseSegment.GetPointA().onPositionChanged, (Action)EntityEdited);
		wallBaseSegment.GetPointB().onPositionChanged = (Action)Delegate.Combine(wallBaseSegment.GetPointB().onPositionChanged, (Action)EntityEdited);
	}

	/// <summary>
	/// Delegate.Remove matches delegates by target and method, so a fresh method-group delegate
	/// removes the one added in BindListeners.
	/// </summary>
	public override void UnbindListeners()
	{
		wallBaseSegment.GetPointA().onPositionChanged = (Action)Delegate.Remove(wallBaseSegment.GetPointA().onPositionChanged, (Action)EntityEdited);
		wallBaseSegment.GetPointB().onPositionChanged = (Action)Delegate.Remove(wallBaseSegment.GetPointB().onPositionChanged, (Action)EntityEdited);
	}

	/// <summary>
	/// Tear-down order: unlink from rooms, delete linked openings, then delete the base segment and
	/// surface objects, and finally unregister from the current building floor if there is one.
	/// </summary>
	public override void Delete()
	{
		// The loop ends only if RemoveBorderWall takes the room out of _rooms; otherwise index 0
		// never changes.
		while (_rooms.Count > 0)
		{
			_rooms[0].RemoveBorderWall(this);
		}
		foreach (ScpSurfaceOpening linkedOpening in GetLinkedOpenings())
		{
			linkedOpening.Delete();
		}
		wallBaseSegment.Delete();
		DeleteSurfaceObjects();
		ScpLevelManager.GetCurrentBuildingFloor()?.UnregisterWall(this);
		base.Delete();
	}

	/// <summary>
	/// Deletes every face, bottom piece and end cap. The bottom list becomes null, while the end
	/// cap lists are only cleared, because SetupAllSurfaces pads the existing lists again.
	/// </summary>
	private void DeleteSurfaceObjects()
	{
		if (forwardSurfaceObject != null)
		{
			forwardSurfaceObject.Delete();
		}
		if (backwardSurfaceObject != null)
		{
			backwardSurfaceObject.Delete();
		}
		if (topSurfaceObject != null)
		{
			topSurfaceObject.Delete();
		}
		if (bottomSurfaceObjects != null)
		{
			foreach (ScpSurfaceObject bottomSurfaceObject in bottomSurfaceObjects)
			{
				bottomSurfaceObject?.Delete();
			}
			bottomSurfaceObjects.Clear();
		}
		foreach (ScpSurfaceObject leftSurfaceObject in leftSurfaceObjects)
		{
			leftSurfaceObject?.Delete();
		}
		foreach (ScpSurfaceObject rightSurfaceObject in rightSurfaceObjects)
		{
			rightSurfaceObject?.Delete();
		}
		forwardSurfaceObject = null;
		backwardSurfaceObject = null;
		topSurfaceObject = null;
		bottomSurfaceObjects = null;
		leftSurfaceObjects.Clear();
		rightSurfaceObjects.Clear();
	}

	/// <summary>
	/// Creates a single-sided surface with no border points yet; UpdateBorderPointsWorldPositions
	/// fills them in later. Its name is the wall's name plus the suffix.
	/// </summary>
	protected ScpSurfaceObject CreateSurfaceObject(ScpSurfaceFillingParam surfaceFillingParam, string surfaceSuffix, bool shouldIntersect = true, bool isSurfaceRectangle = false)
	{
		ScpSurfaceObjectParams wallCreationParams = new ScpSurfaceObjectParams(new List<ScpWorldPoint>(), GetGenerationSeed(), isDoubleSided: false, 0f, surfaceFillingParam, isSurfaceRectangle);
		ScpSurfaceObject scpSurfaceObject = ScpSurfaceObject.Create(null, this, wallCreationParams);
		scpSurfaceObject.SetEntityName(GetEntityName() + surfaceSuffix);
		scpSurfaceObject.shouldIntersectOuterSurface = shouldIntersect;
		// Hooking the surface's modification tree under the wall's makes it take part in the
		// wall's modifications.
		GetModificationEventTree().AddChild(scpSurfaceObject.GetModificationEventTree());
		return scpSurfaceObject;
	}

	public override void OnSelected()
	{
		base.OnSelected();
	}

	public override void OnUnselected()
	{
		base.OnUnselected();
	}

	/// <summary>
	/// Splits the base segment at splitPoint and builds two new walls through the owning wall tool,
	/// one per half, generating their meshes at once; this wall is left as it is. Returns false,
	/// leaving newWall1 and newWall2 untouched, when the point cannot split the segment or no wall
	/// tool owns the wall.
	/// </summary>
	public bool SplitWall(Vector3 splitPoint, ref ScpWall newWall1, ref ScpWall newWall2)
	{
		Scp3DSegment newSegment = null;
		Scp3DSegment newSegment2 = null;
		if (!wallBaseSegment.SplitOnPoint(splitPoint, ref newSegment, ref newSegment2))
		{
			return false;
		}
		if (!(GetToolOwner() is ScpWallTool scpWallTool))
		{
			Log.Warning("No wall tool owner");
			return false;
		}
		newWall1 = scpWallTool.CreateWallPreviewFromSegment(newSegment);
		newWall2 = scpWallTool.CreateWallPreviewFromSegment(newSegment2);
		scpWallTool.CompleteWallCreation(newWall1);
		scpWallTool.CompleteWallCreation(newWall2);
		newWall1.GenerateWallMesh();
		newWall2.GenerateWallMesh();
		return true;
	}

	/// <summary>
	/// Box test in the wall's frame. Height runs from point A's y to y + wallHeight. Length is the
	/// projection on the base direction, from 0 to the segment length. The projection on
	/// GetWallWorldNormal must fall in [-negative, +positive]. With A=(0,0,0), B=(4,0,0), both
	/// thicknesses 0.15 and height 2.5, (2,1,0.1) is inside and (2,1,0.2) is not.
	/// </summary>
	public bool IsPointInsideWall(Vector3 point)
	{
		Vector3 wallBottom = wallBaseSegment.GetPointAWorldPosition();
		Vector3 wallTop = wallBaseSegment.GetPointAWorldPosition() + Vector3.up * wallHeight;
		if (!(point.y < wallBottom.y) && !(point.y > wallTop.y))
		{
			Vector3 pointAWorldPosition = wallBaseSegment.GetPointAWorldPosition();
			float length = wallBaseSegment.GetLength();
			float distanceAlongWall = Vector3.Dot(point - pointAWorldPosition, wallBaseSegment.GetWorldDirection());
			if (distanceAlongWall < 0f || distanceAlongWall > length)
			{
				return false;
			}
			Vector3 wallWorldNormal = GetWallWorldNormal();
			float distanceAcrossWall = Vector3.Dot(point - pointAWorldPosition, wallWorldNormal);
			if (distanceAcrossWall < 0f - wallNegativeThickness || distanceAcrossWall > wallPositiveThickness)
			{
				return false;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Endpoints closer than 0.01 count as degenerate. GenerateSurfaceMeshes deletes such a wall
	/// unless it is a preview.
	/// </summary>
	public bool ArePointsValid()
	{
		Vector3 worldPosition = wallBaseSegment.GetPointA().GetWorldPosition();
		Vector3 worldPosition2 = wallBaseSegment.GetPointB().GetWorldPosition();
		if (Vector3.Distance(worldPosition, worldPosition2) < 0.01f)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Top and bottom segments must exist before the left and right edges, which are built from
	/// their points. The cache is cleared so GetSubSegmentPoints sees the new points.
	/// </summary>
	private void SetupSubSegments()
	{
		_subSegmentPoints = null;
		SetupWallBaseSegment();
		SetupTopSegments();
		SetupBottomSegments();
		SetupLeftRightSegments();
		UpdateSubSegment();
	}

	/// <summary>
	/// Parents the base segment to the wall and its points to the segment, and makes the wall the
	/// transform origin for both points.
	/// </summary>
	private void SetupWallBaseSegment()
	{
		wallBaseSegment.SetParentEntity(this);
		wallBaseSegment.GetPointA().SetParentEntity(wallBaseSegment);
		wallBaseSegment.GetPointB().SetParentEntity(wallBaseSegment);
		wallBaseSegment.GetPointA().SetTransformOriginMBEntity(this);
		wallBaseSegment.GetPointB().SetTransformOriginMBEntity(this);
	}

	private void SetupBottomSegments()
	{
		_bottomForwardSegment = CreateSubSegment(CreateSubSegmentWorldPoint(), CreateSubSegmentWorldPoint(), "_bottom_forward_segment");
		_bottomBackSegment = CreateSubSegment(CreateSubSegmentWorldPoint(), CreateSubSegmentWorldPoint(), "_bottom_back_segment");
	}

	private void SetupTopSegments()
	{
		_topCenterSegment = CreateSubSegment(CreateSubSegmentWorldPoint(), CreateSubSegmentWorldPoint(), "_top_center_segment");
		_topForwardSegment = CreateSubSegment(CreateSubSegmentWorldPoint(), CreateSubSegmentWorldPoint(), "_top_forward_segment");
		_topBackSegment = CreateSubSegment(CreateSubSegmentWorldPoint(), CreateSubSegmentWorldPoint(), "_top_back_segment");
	}

	private void SetupLeftRightSegments()
	{
		_leftBackSegment = CreateSubSegment(_bottomBackSegment.GetPointA(), _topBackSegment.GetPointA(), "_left_back_segment", hasControlOverPoints: false);
		_leftForwardSegment = CreateSubSegment(_bottomForwardSegment.GetPointA(), _topForwardSegment.GetPointA(), "_left_forward_segment", hasControlOverPoints: false);
		_rightBackSegment = CreateSubSegment(_bottomBackSegment.GetPointB(), _topBackSegment.GetPointB(), "_right_back_segment", hasControlOverPoints: false);
		_rightForwardSegment = CreateSubSegment(_bottomForwardSegment.GetPointB(), _topForwardSegment.GetPointB(), "_right_forward_segment", hasControlOverPoints: false);
	}

	/// <summary>
	/// Sub-segment points are created without registering them as entities.
	/// </summary>
	private ScpWorldPoint CreateSubSegmentWorldPoint()
	{
		return new ScpWorldPointFactory(new ScpWorldPointFactoryParams
		{
			entityName = GetEntityName() + "_SubSegmentPoint",
			parentEntity = this,
			shouldRegisterEntity = false
		}).CreateEntity();
	}

	/// <summary>
	/// The left and right edges pass hasControlOverPoints as false because their end points are the
	/// top and bottom segments' points.
	/// </summary>
	private Scp3DSegment CreateSubSegment(ScpWorldPoint from, ScpWorldPoint to, string subSegmentSuffix, bool hasControlOverPoints = true)
	{
		return new Scp3DSegmentFactory(new Scp3DSegmentFactoryParams
		{
			entityName = GetEntityName() + "_" + subSegmentSuffix,
			parentEntity = this,
			shouldRegisterEntity = false,
			pointA = new ScpOptionalWorldPoint(from),
			pointB = new ScpOptionalWorldPoint(to),
			hasControlOverPoints = hasControlOverPoints
		}).CreateEntity();
	}

	/// <summary>
	/// Repositions all nine helper segments from the current base segment, height and thicknesses.
	/// The left and right edges go last and use the adapted face corners.
	/// </summary>
	public void UpdateSubSegment()
	{
		UpdateTopSegments();
		UpdateBottomSegments();
		UpdateLeftRightForwardSegments();
		UpdateLeftRightBackSegments();
	}

	/// <summary>
	/// With A=(0,0,0), B=(4,0,0), height 2.5, positive 0.2, negative 0.1 and normal (0,0,1): top
	/// center runs (0,2.5,0)-(4,2.5,0), top forward (0,2.5,0.2)-(4,2.5,0.2) and top back
	/// (0,2.5,-0.1)-(4,2.5,-0.1).
	/// </summary>
	private void UpdateTopSegments()
	{
		Vector3 vector = wallBaseSegment.GetPointAWorldPosition() + Vector3.up * wallHeight;
		Vector3 vector2 = wallBaseSegment.GetPointBWorldPosition() + Vector3.up * wallHeight;
		_topCenterSegment.GetPointA().SetWorldPosition(vector);
		_topCenterSegment.GetPointB().SetWorldPosition(vector2);
		Vector3 wallWorldNormal = GetWallWorldNormal();
		_topForwardSegment.GetPointA().SetWorldPosition(vector + wallWorldNormal * wallPositiveThickness);
		_topForwardSegment.GetPointB().SetWorldPosition(vector2 + wallWorldNormal * wallPositiveThickness);
		_topBackSegment.GetPointA().SetWorldPosition(vector - wallWorldNormal * wallNegativeThickness);
		_topBackSegment.GetPointB().SetWorldPosition(vector2 - wallWorldNormal * wallNegativeThickness);
	}

	/// <summary>
	/// Same offsets as the top forward and back edges, but at base level.
	/// </summary>
	private void UpdateBottomSegments()
	{
		Vector3 wallWorldNormal = GetWallWorldNormal();
		_bottomForwardSegment.GetPointA().SetWorldPosition(wallBaseSegment.GetPointAWorldPosition() + wallWorldNormal * wallPositiveThickness);
		_bottomForwardSegment.GetPointB().SetWorldPosition(wallBaseSegment.GetPointBWorldPosition() + wallWorldNormal * wallPositiveThickness);
		_bottomBackSegment.GetPointA().SetWorldPosition(wallBaseSegment.GetPointAWorldPosition() - wallWorldNormal * wallNegativeThickness);
		_bottomBackSegment.GetPointB().SetWorldPosition(wallBaseSegment.GetPointBWorldPosition() - wallWorldNormal * wallNegativeThickness);
	}

	/// <summary>
	/// Uses the adapted forward corners, ordered A-bottom, B-bottom, B-top, A-top, so these edges
	/// follow a joined corner rather than a plain offset.
	/// </summary>
	private void UpdateLeftRightForwardSegments()
	{
		List<Vector3> borderPointsWorldPositions = ComputeSurfaceBorderPointsPositions(EFaceDirection.FORWARD);
		_leftForwardSegment.GetPointA().SetWorldPosition(borderPointsWorldPositions[0]);
		_leftForwardSegment.GetPointB().SetWorldPosition(borderPointsWorldPositions[3]);
		_rightForwardSegment.GetPointA().SetWorldPosition(borderPointsWorldPositions[1]);
		_rightForwardSegment.GetPointB().SetWorldPosition(borderPointsWorldPositions[2]);
	}

	/// <summary>
	/// ComputeSurfaceBorderPointsPositions reverses the backward list. Here index 0 is the top
	/// corner at A, 3 the bottom corner at A, 1 the top corner at B and 2 the bottom corner at B.
	/// </summary>
	private void UpdateLeftRightBackSegments()
	{
		List<Vector3> borderPointsWorldPositions = ComputeSurfaceBorderPointsPositions(EFaceDirection.BACKWARD);
		_leftBackSegment.GetPointA().SetWorldPosition(borderPointsWorldPositions[0]);
		_leftBackSegment.GetPointB().SetWorldPosition(borderPointsWorldPositions[3]);
		_rightBackSegment.GetPointA().SetWorldPosition(borderPointsWorldPositions[1]);
		_rightBackSegment.GetPointB().SetWorldPosition(borderPointsWorldPositions[2]);
	}

	/// <summary>
	/// Rebuilds all ports from scratch; the existing ones are deleted first so repeated calls do
	/// not stack duplicates. A null floor leaves the current ports untouched.
	/// </summary>
	public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
	{
		if (!(buildingFloor == null))
		{
			DeleteEntityLinkPorts();
			CreateWallBaseSegmentPorts(buildingFloor);
			CreateWallTopSegmentPorts(buildingFloor);
			CreateWallBottomSegmentPorts(buildingFloor);
			CreateWallLeftRightSegmentPorts(buildingFloor);
			CreateWallSurfaceObjectPorts(buildingFloor);
			base.CreateEntityLinkPorts(buildingFloor);
		}
	}

	/// <summary>
	/// Ports take getters rather than objects, so they always reach the current base segment and
	/// its points.
	/// </summary>
	private void CreateWallBaseSegmentPorts(ScpBuildingFloor buildingFloor)
	{
		entityLinksPorts.Add(new ScpPositionLinkPort(POINT_A_PORT, this, () => GetWallBaseSegment().GetPointA(), new ScpWorldPointSnapHandler(() => GetWallBaseSegment().GetPointA()), buildingFloor, new List<string> { GROUP_WALL_BASE_SEGMENT_POINTS_PORTS, GROUP_WALL_BASE_SEGMENT_PORTS }));
		entityLinksPorts.Add(new ScpPositionLinkPort(POINT_B_PORT, this, () => GetWallBaseSegment().GetPointB(), new ScpWorldPointSnapHandler(() => GetWallBaseSegment().GetPointB()), buildingFloor, new List<string> { GROUP_WALL_BASE_SEGMENT_POINTS_PORTS, GROUP_WALL_BASE_SEGMENT_PORTS }));
		entityLinksPorts.Add(new ScpPositionLinkPort(SEGMENT_PORT, this, GetWallBaseSegment, new ScpSegmentSnapHandler(GetWallBaseSegment), buildingFloor, new List<string> { GROUP_WALL_BASE_SEGMENT_PORTS }));
	}

	/// <summary>
	/// Sub-segment ports read the fields through lambdas, so they follow segments replaced by a
	/// later SetupSubSegments.
	/// </summary>
	private void CreateWallTopSegmentPorts(ScpBuildingFloor buildingFloor)
	{
		entityLinksPorts.Add(CreatePointLinkPort(TOP_CENTER_SEGMENT_POINT_A_PORT, () => _topCenterSegment.GetPointA(), buildingFloor, new List<string> { GROUP_TOP_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(TOP_CENTER_SEGMENT_POINT_B_PORT, () => _topCenterSegment.GetPointB(), buildingFloor, new List<string> { GROUP_TOP_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(TOP_CENTER_SEGMENT_PORT, () => _topCenterSegment, buildingFloor, new List<string> { GROUP_TOP_SEGMENT_PORTS, GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(TOP_FORWARD_SEGMENT_POINT_A_PORT, () => _topForwardSegment.GetPointA(), buildingFloor, new List<string> { GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(TOP_FORWARD_SEGMENT_POINT_B_PORT, () => _topForwardSegment.GetPointB(), buildingFloor, new List<string> { GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(TOP_FORWARD_SEGMENT_PORT, () => _topForwardSegment, buildingFloor, new List<string> { GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(TOP_BACK_SEGMENT_POINT_A_PORT, () => _topBackSegment.GetPointA(), buildingFloor, new List<string> { GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(TOP_BACK_SEGMENT_POINT_B_PORT, () => _topBackSegment.GetPointB(), buildingFloor, new List<string> { GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(TOP_BACK_SEGMENT_PORT, () => _topBackSegment, buildingFloor, new List<string> { GROUP_TOP_SEGMENT_PORTS, GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
	}

	private void CreateWallBottomSegmentPorts(ScpBuildingFloor buildingFloor)
	{
		entityLinksPorts.Add(CreatePointLinkPort(BOTTOM_FORWARD_SEGMENT_POINT_A_PORT, () => _bottomForwardSegment.GetPointA(), buildingFloor, new List<string> { GROUP_BOTTOM_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(BOTTOM_FORWARD_SEGMENT_POINT_B_PORT, () => _bottomForwardSegment.GetPointB(), buildingFloor, new List<string> { GROUP_BOTTOM_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(BOTTOM_FORWARD_SEGMENT_PORT, () => _bottomForwardSegment, buildingFloor, new List<string> { GROUP_BOTTOM_SEGMENT_PORTS, GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(BOTTOM_BACK_SEGMENT_POINT_A_PORT, () => _bottomBackSegment.GetPointA(), buildingFloor, new List<string> { GROUP_BOTTOM_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreatePointLinkPort(BOTTOM_BACK_SEGMENT_POINT_B_PORT, () => _bottomBackSegment.GetPointB(), buildingFloor, new List<string> { GROUP_BOTTOM_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_POINT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_SEGMENT_OUTER_POINTS_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(BOTTOM_BACK_SEGMENT_PORT, () => _bottomBackSegment, buildingFloor, new List<string> { GROUP_BOTTOM_SEGMENT_PORTS, GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
	}

	private void CreateWallLeftRightSegmentPorts(ScpBuildingFloor buildingFloor)
	{
		entityLinksPorts.Add(CreateSegmentLinkPort(LEFT_FORWARD_SEGMENT_PORT, () => _leftForwardSegment, buildingFloor, new List<string> { GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(LEFT_BACK_SEGMENT_PORT, () => _leftBackSegment, buildingFloor, new List<string> { GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(RIGHT_FORWARD_SEGMENT_PORT, () => _rightForwardSegment, buildingFloor, new List<string> { GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
		entityLinksPorts.Add(CreateSegmentLinkPort(RIGHT_BACK_SEGMENT_PORT, () => _rightBackSegment, buildingFloor, new List<string> { GROUP_SUB_SEGMENT_PORTS, GROUP_SUB_SEGMENT_AND_POINT_PORTS, GROUP_SUB_OUTER_SEGMENT_PORTS }));
	}

	/// <summary>
	/// Snap targets for the forward and backward faces, resolved through their getters when used.
	/// </summary>
	private void CreateWallSurfaceObjectPorts(ScpBuildingFloor buildingFloor)
	{
		entityLinksPorts.Add(new ScpPositionLinkPort(FORWARD_SURFACE_OBJECT_PORT, this, GetForwardSurfaceObject, new ScpSurfaceObjectSnapHandler(GetForwardSurfaceObject), buildingFloor, new List<string> { GROUP_SURFACE_OBJECT_PORTS }));
		entityLinksPorts.Add(new ScpPositionLinkPort(BACKWARD_SURFACE_OBJECT_PORT, this, GetBackwardSurfaceObject, new ScpSurfaceObjectSnapHandler(GetBackwardSurfaceObject), buildingFloor, new List<string> { GROUP_SURFACE_OBJECT_PORTS }));
	}

	/// <summary>
	/// The same getter serves as the port's entity source and feeds its snap handler.
	/// </summary>
	private ScpPositionLinkPort CreatePointLinkPort(string portName, ScpWorldPointSnapHandler.GetWorldPointDelegate getWorldPointDelegate, ScpBuildingFloor buildingFloor, List<string> portGroups = null)
	{
		return new ScpPositionLinkPort(portName, this, () => getWorldPointDelegate(), new ScpWorldPointSnapHandler(getWorldPointDelegate), buildingFloor, portGroups);
	}

	private ScpPositionLinkPort CreateSegmentLinkPort(string portName, ScpSegmentSnapHandler.GetSegmentDelegate getSegmentDelegate, ScpBuildingFloor buildingFloor, List<string> portGroups = null)
	{
		return new ScpPositionLinkPort(portName, this, () => getSegmentDelegate(), new ScpSegmentSnapHandler(getSegmentDelegate), buildingFloor, portGroups);
	}

	/// <summary>
	/// Walls reached through any port of the links this wall holds, limited to walls with the same
	/// parent and excluding this wall and repeats.
	/// </summary>
	public List<ScpWall> GetConnectedWalls()
	{
		List<ScpWall> list = new List<ScpWall>();
		foreach (ScpEntityLink2 item in GetEntityLinksAsHolder())
		{
			foreach (ScpEntityLinkPort port in item.GetPorts())
			{
				if (port.GetPortHolderEntity() is ScpWall scpWall && !(scpWall == null) && scpWall.GetParentEntity() == GetParentEntity() && !(scpWall == this) && !list.Contains(scpWall))
				{
					list.Add(scpWall);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Asks each connected wall to regenerate later, since its corners depend on this wall's
	/// position and thickness.
	/// </summary>
	private void PlanGenerationOnConnectedWalls()
	{
		foreach (ScpWall connectedWall in GetConnectedWalls())
		{
			if (!(connectedWall == null))
			{
				connectedWall.PlanMeshGeneration();
			}
		}
	}

	/// <summary>
	/// Only schedules generation; GenerateWallMesh instead runs InstantModify right away.
	/// </summary>
	public void GenerateWallMeshWithoutPropagation()
	{
		PlanMeshGeneration();
	}

	public void GenerateWallMesh()
	{
		InstantModify();
	}

	/// <summary>
	/// A degenerate wall is removed through its tool owner instead of being meshed; a preview just
	/// skips meshing. Otherwise the surface outlines are recomputed just before the base builds the
	/// meshes.
	/// </summary>
	protected override void GenerateSurfaceMeshes()
	{
		if (!ArePointsValid())
		{
			if (!IsPreview())
			{
				GetToolOwner()?.DeleteEntity(this);
			}
		}
		else
		{
			UpdateAllSurfaces();
			base.GenerateSurfaceMeshes();
		}
	}

	/// <summary>
	/// Creates each surface only if it is missing and reapplies the filling parameter to the rest,
	/// so it can run on an already built wall. Bottom pieces start from an empty list and are made
	/// on demand by UpdateBottomSurfaces.
	/// </summary>
	private void SetupAllSurfaces()
	{
		forwardSurfaceObject = SetupSurfaceObject(forwardSurfaceFillingParam, forwardSurfaceObject, "_forwardSurface", shouldIntersect: false, isSurfaceRectangle: true);
		backwardSurfaceObject = SetupSurfaceObject(backwardSurfaceFillingParam, backwardSurfaceObject, "_backSurface", shouldIntersect: false, isSurfaceRectangle: true);
		topSurfaceObject = SetupSurfaceObject(sideSurfaceFillingParam, topSurfaceObject, "_topSurface", shouldIntersect: false, isSurfaceRectangle: false);
		bottomSurfaceObjects = new List<ScpSurfaceObject>();
		// Pads each end cap list up to two slots before filling them, so [0] and [1] exist
		// afterwards.
		for (int i = 0; i < 2; i++)
		{
			if (i >= leftSurfaceObjects.Count)
			{
				leftSurfaceObjects.Add(null);
			}
			leftSurfaceObjects[i] = SetupSurfaceObject(sideSurfaceFillingParam, leftSurfaceObjects[i], "_leftSurface" + i, shouldIntersect: false, isSurfaceRectangle: true);
			if (i >= rightSurfaceObjects.Count)
			{
				rightSurfaceObjects.Add(null);
			}
			rightSurfaceObjects[i] = SetupSurfaceObject(sideSurfaceFillingParam, rightSurfaceObjects[i], "_rightSurface" + i, shouldIntersect: false, isSurfaceRectangle: true);
		}
	}

	private ScpSurfaceObject SetupSurfaceObject(ScpSurfaceFillingParam fillingParam, ScpSurfaceObject correspondingSurfaceObject, string surfaceSuffix, bool shouldIntersect, bool isSurfaceRectangle)
	{
		if (correspondingSurfaceObject == null)
		{
			correspondingSurfaceObject = CreateSurfaceObject(fillingParam, surfaceSuffix, shouldIntersect, isSurfaceRectangle);
		}
		correspondingSurfaceObject.SetSurfaceFillingParam(fillingParam);
		return correspondingSurfaceObject;
	}

	/// <summary>
	/// Runs only while the game state is PLAYING. Forward and backward outlines are computed first
	/// because the top, bottom and end caps read their corners. The corner-broken flags are reset
	/// here and set while the faces adapt, before ShouldAddSideSurface reads them for the end caps.
	/// </summary>
	public void UpdateAllSurfaces()
	{
		if (ScpStateManager.GetGameState() != EGameState.PLAYING)
		{
			return;
		}
		_isLeftCornerBroken = false;
		_isRightCornerBroken = false;
		// An empty COUNT measurement that just counts how often this runs.
		ScpProfiler.StartMeasurement("UpdateAllSurfaces_count", EMeasurementMode.COUNT);
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("UpdateAllSurfaces", EMeasurementMode.SUM);
		ScpProfiler.StartMeasurement("Update forward and backward surfaces", EMeasurementMode.SUM);
		UpdateForwardSurfaces();
		UpdateBackwardSurfaces();
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("Update top and bottom surfaces", EMeasurementMode.SUM);
		UpdateTopSurfaces();
		UpdateBottomSurfaces();
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("Update left and right surfaces", EMeasurementMode.SUM);
		UpdateLeftSurfaces();
		UpdateRightSurfaces();
		ScpProfiler.EndCurrentMeasurement();
		UpdateAllOpeningInsideSurfaces();
		ScpProfiler.EndCurrentMeasurement();
	}

	private void UpdateForwardSurfaces()
	{
		ScpProfiler.StartMeasurement(" compute border points", EMeasurementMode.SUM);
		List<Vector3> borderPointsWorldPositions = ComputeSurfaceBorderPointsPositions(EFaceDirection.FORWARD);
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement(" update forward surface object", EMeasurementMode.SUM);
		forwardSurfaceObject.UpdateBorderPointsWorldPositions(borderPointsWorldPositions);
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("Apply cuttings", EMeasurementMode.SUM);
		// Preview walls get no opening cuts; their cut list is reset instead.
		if (!IsPreview())
		{
			Vector3 worldSurfaceNormal = GetBorderBaseSurface().GetWorldSurfaceNormal();
			ApplyOpeningCuttingsOnSurfaceObject(forwardSurfaceObject, worldSurfaceNormal);
		}
		else
		{
			forwardSurfaceObject.ResetCuttingSurfaces();
		}
		ScpProfiler.EndCurrentMeasurement();
	}

	/// <summary>
	/// Mirror of the forward update, with the normal negated so openings are projected toward the
	/// backward face.
	/// </summary>
	private void UpdateBackwardSurfaces()
	{
		List<Vector3> borderPointsWorldPositions = ComputeSurfaceBorderPointsPositions(EFaceDirection.BACKWARD);
		backwardSurfaceObject.UpdateBorderPointsWorldPositions(borderPointsWorldPositions);
		if (!IsPreview())
		{
			Vector3 worldSurfaceNormal = GetBorderBaseSurface().GetWorldSurfaceNormal();
			ApplyOpeningCuttingsOnSurfaceObject(backwardSurfaceObject, -worldSurfaceNormal);
		}
		else
		{
			backwardSurfaceObject.ResetCuttingSurfaces();
		}
	}

	private void UpdateTopSurfaces()
	{
		List<Vector3> topSurfaceBorderPointsWorldPositions = GetTopSurfaceBorderPointsWorldPositions();
		topSurfaceObject.UpdateBorderPointsWorldPositions(topSurfaceBorderPointsWorldPositions);
	}

	/// <summary>
	/// One bottom piece per gap between doors: with two doors the list holds three outlines and
	/// three surface objects.
	/// </summary>
	private void UpdateBottomSurfaces()
	{
		if (bottomSurfaceObjects == null)
		{
			bottomSurfaceObjects = new List<ScpSurfaceObject>();
		}
		List<List<Vector3>> bottomSurfaceBorderPointsWorldPositionsList = GetBottomSurfaceBorderPointsWorldPositionsList();
		AdaptBottomSurfaceObjectsCount(bottomSurfaceBorderPointsWorldPositionsList.Count);
		for (int i = 0; i < bottomSurfaceObjects.Count; i++)
		{
			bottomSurfaceObjects[i].UpdateBorderPointsWorldPositions(bottomSurfaceBorderPointsWorldPositionsList[i]);
		}
	}

	/// <summary>
	/// Creates missing pieces at the end and deletes surplus pieces from the end, so surviving
	/// pieces keep their index and name.
	/// </summary>
	private void AdaptBottomSurfaceObjectsCount(int count)
	{
		while (bottomSurfaceObjects.Count < count)
		{
			ScpSurfaceObject item = CreateSurfaceObject(sideSurfaceFillingParam, "_bottomSurface" + bottomSurfaceObjects.Count, shouldIntersect: false);
			bottomSurfaceObjects.Add(item);
		}
		while (bottomSurfaceObjects.Count > count)
		{
			bottomSurfaceObjects[bottomSurfaceObjects.Count - 1].Delete();
			bottomSurfaceObjects.RemoveAt(bottomSurfaceObjects.Count - 1);
		}
	}

	/// <summary>
	/// When the end is joined, the caps keep their previous outlines and GetSurfaceObjects leaves
	/// them out.
	/// </summary>
	private void UpdateLeftSurfaces()
	{
		if (ShouldAddSideSurface(isLeftSurface: true))
		{
			var (borderPoints, borderPoints2) = GetLeftSurfaceBorderPointsWorldPositions();
			leftSurfaceObjects[0].UpdateBorderPointsWorldPositions(borderPoints);
			leftSurfaceObjects[1].UpdateBorderPointsWorldPositions(borderPoints2);
		}
	}

	private void UpdateRightSurfaces()
	{
		if (ShouldAddSideSurface(isLeftSurface: false))
		{
			var (borderPoints, borderPoints2) = GetRightSurfaceBorderPointsWorldPositions();
			rightSurfaceObjects[0].UpdateBorderPointsWorldPositions(borderPoints);
			rightSurfaceObjects[1].UpdateBorderPointsWorldPositions(borderPoints2);
		}
	}

	/// <summary>
	/// Returns A, B, then B and A raised by wallHeight along the wall transform's up rather than
	/// world up, giving A-bottom, B-bottom, B-top, A-top. The raised points are new clones on each
	/// call.
	/// </summary>
	public List<ScpWorldPoint> GetBorderPoints()
	{
		List<ScpWorldPoint> list = new List<ScpWorldPoint>();
		list.Add(wallBaseSegment.GetPointA());
		list.Add(wallBaseSegment.GetPointB());
		ScpWorldPoint item = wallBaseSegment.GetPointB().Clone().Move(base.transform.up * wallHeight);
		ScpWorldPoint item2 = wallBaseSegment.GetPointA().Clone().Move(base.transform.up * wallHeight);
		list.Add(item);
		list.Add(item2);
		return list;
	}

	public List<Vector3> GetBorderPointsWorldPositions()
	{
		List<ScpWorldPoint> borderPoints = GetBorderPoints();
		List<Vector3> list = new List<Vector3>();
		foreach (ScpWorldPoint item in borderPoints)
		{
			list.Add(item.GetWorldPosition());
		}
		return list;
	}

	/// <summary>
	/// The width direction is A to B, normalized and then given y = 0, so it is horizontal but
	/// shorter than unit length when the base slopes. Up is world up.
	/// </summary>
	public ScpSurface GetBorderBaseSurface()
	{
		List<ScpWorldPoint> borderPoints = GetBorderPoints();
		Vector3 worldSurfaceWidthDirection = (borderPoints[1].GetWorldPosition() - borderPoints[0].GetWorldPosition()).normalized;
		worldSurfaceWidthDirection.y = 0f;
		return new ScpSurface(borderPoints, this, worldSurfaceWidthDirection, Vector3.up);
	}

	/// <summary>
	/// Offsets a copy of the base face along its normal, and pulls its end corners onto
	/// neighbouring walls: point links first, then segment links. Returns the four corners.
	/// </summary>
	private List<Vector3> ComputeSurfaceBorderPointsPositions(EFaceDirection surfaceDirection)
	{
		ScpSurface borderBaseSurface = GetBorderBaseSurface();
		Vector3 worldSurfaceNormal = borderBaseSurface.GetWorldSurfaceNormal();
		// Forward uses +positive thickness and backward -negative thickness, so with 0.2 and 0.1
		// the faces sit 0.2 in front of and 0.1 behind the base line.
		float num = ((surfaceDirection == EFaceDirection.FORWARD) ? wallPositiveThickness : (0f - wallNegativeThickness));
		Vector3 direction = worldSurfaceNormal * num;
		ScpSurface wallSurface = borderBaseSurface.Clone().Move(direction);
		ScpProfiler.StartMeasurement("Adapt wall surface to wp links", EMeasurementMode.SUM);
		AdaptWallSurfaceToWPLinks(wallSurface, surfaceDirection);
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("Adapt wall surface to segment links", EMeasurementMode.SUM);
		AdaptWallSurfaceToSegmentLinks(wallSurface, surfaceDirection);
		ScpProfiler.EndCurrentMeasurement();
		List<Vector3> worldBorderPointsPosition = wallSurface.GetWorldBorderPointsPosition();
		if (surfaceDirection == EFaceDirection.BACKWARD)
		{
			worldBorderPointsPosition.Reverse();
		}
		return worldBorderPointsPosition;
	}

	/// <summary>
	/// True if any wall linked at this end is lower than this one; this wall then keeps its end
	/// cap, since it rises above the neighbour.
	/// </summary>
	private bool IsConnectedToASmallerWall(bool isPointA, List<ScpEntityLink2> pointLinks)
	{
		if (pointLinks == null || pointLinks.Count == 0)
		{
			return false;
		}
		foreach (ScpEntityLink2 pointLink in pointLinks)
		{
			foreach (ScpWall otherHolderEntity in pointLink.GetOtherHolderEntities<ScpWall>(this))
			{
				if (!(otherHolderEntity == null) && otherHolderEntity.GetWallHeight() < GetWallHeight())
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// A link counts when the other wall shares this wall's parent and its port entity is either a
	/// world point at this end's position or a segment, the T-junction case.
	/// </summary>
	private bool IsConnectedToAWallOnTheSameFloor(bool isPointA, List<ScpEntityLink2> pointLinks)
	{
		if (pointLinks == null || pointLinks.Count == 0)
		{
			return false;
		}
		Vector3 vector = (isPointA ? wallBaseSegment.GetPointAWorldPosition() : wallBaseSegment.GetPointBWorldPosition());
		foreach (ScpEntityLink2 pointLink in pointLinks)
		{
			foreach (ScpWall otherHolderEntity in pointLink.GetOtherHolderEntities<ScpWall>(this))
			{
				if (otherHolderEntity == null || !(otherHolderEntity.GetParentEntity() == GetParentEntity()))
				{
					continue;
				}
				// This is the entity the other wall exposes on this link: its own point or one of
				// its segments.
				IScpEntity getPortEntity = pointLink.GetLinkPortOfHolder(otherHolderEntity).getPortEntity();
				if (!(getPortEntity is ScpWorldPoint scpWorldPoint))
				{
					if (!(getPortEntity is Scp3DSegment))
					{
						continue;
					}
				}
				else if (!scpWorldPoint.GetWorldPosition().AlmostEqual(vector))
				{
					continue;
				}
				return true;
			}
		}
		return false;
	}

	private bool IsCornerBroken(bool isPointA)
	{
		if (isPointA)
		{
			return _isLeftCornerBroken;
		}
		return _isRightCornerBroken;
	}

	/// <summary>
	/// Signed angle about world up, mapped to [0, 360) and mirrored when angleDirection is
	/// negative. A signed angle of -90 becomes 270, and with angleDirection -1 it becomes 90.
	/// </summary>
	private float GetAngleBetweenWalls(Vector3 wallDirection, Vector3 otherWallDirection, int angleDirection)
	{
		float angle = Vector3.SignedAngle(wallDirection, otherWallDirection, Vector3.up);
		if (angle < 0f)
		{
			angle += 360f;
		}
		if (angleDirection < 0)
		{
			angle = 360f - angle;
		}
		return angle;
	}

	/// <summary>
	/// When this end has a segment link to a wall segment on the same floor, returns the junction
	/// point pushed onto that wall's face on this wall's side; otherwise returns the base endpoint.
	/// Only the first such link is used. With the other wall along +x (normal +z, positive
	/// thickness 0.15) and this wall leaving A=(2,0,0) toward +z, the result is (2,0,0.15).
	/// </summary>
	private Vector3 GetBottomSurfaceMiddlePos(ScpWorldPoint pointInConnexion, bool isPointA)
	{
		List<ScpSegmentWorldPointsPositionLink> list = GetEntityLinksPort(isPointA ? POINT_A_PORT : POINT_B_PORT)?.GetLinksOfType<ScpSegmentWorldPointsPositionLink>(EEntityLinkType.WALL_FLOOR);
		if (list != null && list.Count > 0 && list[0].GetLinkedSegment().GetParentOfType<ScpBuildingFloor>() == GetParentEntity())
		{
			ScpWall scpWall = list[0].GetLinkedSegment().GetParentEntity() as ScpWall;
			if (scpWall != null)
			{
				Vector3 vector = wallBaseSegment.GetWorldDirection();
				if (!isPointA)
				{
					vector *= -1f;
				}
				Vector3 normalized = Vector3.Cross(scpWall.GetWallBaseSegment().GetWorldDirection(), Vector3.up).normalized;
				// The side is the sign of this wall's inward direction against the other wall's
				// normal; the inward direction is flipped at end B so it still points into this
				// wall.
				int side = ((Vector3.Dot(vector, normalized) > 0f) ? 1 : (-1));
				Vector3 sideNormal = side * normalized;
				Vector3 thicknessOffset = sideNormal.normalized * scpWall.GetWallThickness(side > 0);
				return pointInConnexion.GetWorldPosition() + thicknessOffset;
			}
		}
		if (!isPointA)
		{
			return wallBaseSegment.GetPointBWorldPosition();
		}
		return wallBaseSegment.GetPointAWorldPosition();
	}

	/// <summary>
	/// Top outline: forward top corners at A and B (indices 3 and 2), then backward top corners at
	/// B and A (indices 1 and 0 of the reversed list).
	/// </summary>
	public List<Vector3> GetTopSurfaceBorderPointsWorldPositions()
	{
		List<ScpWorldPoint> borderPoints = forwardSurfaceObject.GetBorderPoints();
		List<ScpWorldPoint> borderPoints2 = backwardSurfaceObject.GetBorderPoints();
		List<Vector3> list = new List<Vector3>
		{
			borderPoints[3].GetWorldPosition(),
			borderPoints[2].GetWorldPosition(),
			borderPoints2[1].GetWorldPosition(),
			borderPoints2[0].GetWorldPosition()
		};
		// A junction point at A is appended, closing between back-A and forward-A. One at B goes
		// in at index 2, between forward-B and back-B. With both, the outline has six points.
		if (ShouldAddTopBottomPoint(isPointA: true, isTopSurface: true, out var resultPoint))
		{
			list.Add(resultPoint);
		}
		if (ShouldAddTopBottomPoint(isPointA: false, isTopSurface: true, out var resultPoint2))
		{
			list.Insert(2, resultPoint2);
		}
		return list;
	}

	/// <summary>
	/// Decides whether the top or bottom outline needs an extra point at this end where it meets
	/// another wall. For the top, the point is raised by wallHeight.
	/// </summary>
	private bool ShouldAddTopBottomPoint(bool isPointA, bool isTopSurface, out Vector3 resultPoint)
	{
		resultPoint = Vector3.zero;
		ScpEntityLinkPort entityLinksPort = GetEntityLinksPort(isPointA ? POINT_A_PORT : POINT_B_PORT);
		// A point-to-point WALL_FLOOR link adds the base endpoint itself, with no further checks.
		List<ScpWorldPointsPositionLink2> list = entityLinksPort?.GetLinksOfType<ScpWorldPointsPositionLink2>(EEntityLinkType.WALL_FLOOR);
		if (list != null && list.Count > 0)
		{
			ScpWorldPoint scpWorldPoint = (isPointA ? wallBaseSegment.GetPointA() : wallBaseSegment.GetPointB());
			resultPoint = scpWorldPoint.GetWorldPosition();
			if (isTopSurface)
			{
				resultPoint += Vector3.up * wallHeight;
			}
			return true;
		}
		// For segment links, a point is added only when another wall's point, not on this base
		// segment, sits at the same spot and leaves on the same side of the linked segment. The
		// point is the junction pushed onto the host wall's face.
		List<ScpSegmentWorldPointsPositionLink> list2 = entityLinksPort?.GetLinksOfType<ScpSegmentWorldPointsPositionLink>(EEntityLinkType.WALL_FLOOR);
		if (list2 == null || list2.Count == 0)
		{
			return false;
		}
		ScpWorldPoint scpWorldPoint2 = (isPointA ? wallBaseSegment.GetPointA() : wallBaseSegment.GetPointB());
		Vector3 worldPosition = scpWorldPoint2.GetWorldPosition();
		foreach (ScpSegmentWorldPointsPositionLink item in list2)
		{
			Scp3DSegment linkedSegment = item.GetLinkedSegment();
			if (!(linkedSegment.GetParentEntity() is ScpWall scpWall) || scpWall == this)
			{
				continue;
			}
			foreach (ScpWorldPoint item2 in item.GetLinkedWorldPoints())
			{
				if (item2.GetParentEntity() != wallBaseSegment && item2.GetWorldPosition().AlmostEqual(worldPosition) && IsWallOnSameSideOfSegment(linkedSegment, scpWorldPoint2, item2, item2.GetParentOfType<ScpWall>()))
				{
					resultPoint = ComputeMidPointInWallSegmentLink(scpWorldPoint2, scpWall);
					if (isTopSurface)
					{
						resultPoint += Vector3.up * wallHeight;
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Compares, in the XZ plane, which side of the linked segment each wall's far endpoint lies
	/// on. Returns true when both walls leave the junction on the same side; any null input gives
	/// false.
	/// </summary>
	private bool IsWallOnSameSideOfSegment(Scp3DSegment segmentInLink, ScpWorldPoint pointInConnexion, ScpWorldPoint otherPointInConnexion, ScpWall otherWall)
	{
		if (otherWall == null || segmentInLink == null || pointInConnexion == null || otherPointInConnexion == null)
		{
			return false;
		}
		ScpWorldPoint otherWP = wallBaseSegment.GetOtherWP(pointInConnexion);
		ScpWorldPoint otherWP2 = otherWall.GetWallBaseSegment().GetOtherWP(otherPointInConnexion);
		Vector2 segmentStart = new Vector2(segmentInLink.GetPointAWorldPosition().x, segmentInLink.GetPointAWorldPosition().z);
		Vector2 segmentEnd = new Vector2(segmentInLink.GetPointBWorldPosition().x, segmentInLink.GetPointBWorldPosition().z);
		Vector2 p2 = new Vector2(otherWP.GetWorldPosition().x, otherWP.GetWorldPosition().z);
		Vector2 p3 = new Vector2(otherWP2.GetWorldPosition().x, otherWP2.GetWorldPosition().z);
		bool isThisWallLeft = GeometryHelper.Is2DPointLeftOfLine(segmentStart, segmentEnd, p2);
		bool isOtherWallLeft = GeometryHelper.Is2DPointLeftOfLine(segmentStart, segmentEnd, p3);
		return isThisWallLeft == isOtherWallLeft;
	}

	/// <summary>
	/// Bottom-level counterpart of the top outline, in the opposite winding: back-A, back-B,
	/// forward-B, forward-A. A B junction point goes in at index 2 and an A junction point is
	/// appended.
	/// </summary>
	public List<Vector3> GetBottomSurfaceBorderPointsWorldPositions()
	{
		List<ScpWorldPoint> borderPoints = forwardSurfaceObject.GetBorderPoints();
		List<ScpWorldPoint> borderPoints2 = backwardSurfaceObject.GetBorderPoints();
		List<Vector3> list = new List<Vector3>
		{
			borderPoints2[3].GetWorldPosition(),
			borderPoints2[2].GetWorldPosition(),
			borderPoints[1].GetWorldPosition(),
			borderPoints[0].GetWorldPosition()
		};
		if (ShouldAddTopBottomPoint(isPointA: false, isTopSurface: false, out var resultPoint))
		{
			list.Insert(2, resultPoint);
		}
		if (ShouldAddTopBottomPoint(isPointA: true, isTopSurface: false, out var resultPoint2))
		{
			list.Add(resultPoint2);
		}
		return list;
	}

	/// <summary>
	/// Splits the bottom outline at each door. With one door the pieces are [fA, (a), bA, d0, d1]
	/// and [d2, d3, bB, (b), fB], where (a) and (b) are the optional junction points. Doors are
	/// used in the order GetLinkedOpenings returns them.
	/// </summary>
	public List<List<Vector3>> GetBottomSurfaceBorderPointsWorldPositionsList()
	{
		List<List<Vector3>> list = new List<List<Vector3>>();
		List<Vector3> list2 = new List<Vector3>();
		List<ScpWorldPoint> borderPoints = forwardSurfaceObject.GetBorderPoints();
		List<ScpWorldPoint> borderPoints2 = backwardSurfaceObject.GetBorderPoints();
		list2.Add(borderPoints[0].GetWorldPosition());
		if (ShouldAddTopBottomPoint(isPointA: true, isTopSurface: false, out var resultPoint))
		{
			list2.Add(resultPoint);
		}
		list2.Add(borderPoints2[3].GetWorldPosition());
		foreach (ScpSurfaceOpening linkedOpening in GetLinkedOpenings())
		{
			// Only doors split the bottom; other openings leave it whole.
			if (!(linkedOpening is ScpDoor door))
			{
				continue;
			}
			List<Vector3> bottomSurfaceDoorPoints = GetBottomSurfaceDoorPoints(door);
			list2.Add(bottomSurfaceDoorPoints[0]);
			list2.Add(bottomSurfaceDoorPoints[1]);
			list.Add(list2);
			list2 = new List<Vector3>();
			list2.Add(bottomSurfaceDoorPoints[2]);
			list2.Add(bottomSurfaceDoorPoints[3]);
		}
		list2.Add(borderPoints2[2].GetWorldPosition());
		if (ShouldAddTopBottomPoint(isPointA: false, isTopSurface: false, out var resultPoint2))
		{
			list2.Add(resultPoint2);
		}
		list2.Add(borderPoints[1].GetWorldPosition());
		list.Add(list2);
		return list;
	}

	/// <summary>
	/// Ends of the door's base segment pushed onto both faces: [A back, A front, B front, B back].
	/// </summary>
	private List<Vector3> GetBottomSurfaceDoorPoints(ScpDoor door)
	{
		Scp3DSegment openingBaseSegment = door.GetOpeningBaseSegment();
		Vector3 worldDirection = openingBaseSegment.GetWorldDirection();
		Vector3 worldDirection2 = wallBaseSegment.GetWorldDirection();
		float num = Vector3.Dot(worldDirection, worldDirection2);
		List<Vector3> list = new List<Vector3>
		{
			openingBaseSegment.GetPointA().GetWorldPosition() - GetWallWorldNormal() * GetWallThickness(isPositive: false),
			openingBaseSegment.GetPointA().GetWorldPosition() + GetWallWorldNormal() * GetWallThickness(isPositive: true),
			openingBaseSegment.GetPointB().GetWorldPosition() + GetWallWorldNormal() * GetWallThickness(isPositive: true),
			openingBaseSegment.GetPointB().GetWorldPosition() - GetWallWorldNormal() * GetWallThickness(isPositive: false)
		};
		// When the door runs against the wall (dot product ≤ 0, perpendicular included) the list
		// is reversed, so the first pair is the door end nearer the wall's point A and closes the
		// piece that A started.
		if (num <= 0f)
		{
			list.Reverse();
		}
		return list;
	}

	/// <summary>
	/// An end cap is shown when that end has no WALL_FLOOR link, no linked wall on the same floor,
	/// a lower linked wall, or a broken corner. It is hidden only when a same-floor wall of at
	/// least equal height joins cleanly.
	/// </summary>
	private bool ShouldAddSideSurface(bool isLeftSurface)
	{
		List<ScpEntityLink2> list = GetEntityLinksPort(isLeftSurface ? POINT_A_PORT : POINT_B_PORT)?.GetEntityLinksOfType(EEntityLinkType.WALL_FLOOR);
		if (list == null || list.Count == 0)
		{
			return true;
		}
		if (!IsConnectedToAWallOnTheSameFloor(isLeftSurface, list))
		{
			return true;
		}
		if (IsConnectedToASmallerWall(isLeftSurface, list))
		{
			return true;
		}
		if (IsCornerBroken(isLeftSurface))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// The end cap at A is split along the vertical line through GetBottomSurfaceMiddlePos: one
	/// quad from the backward face's A corners to that line, one from the forward face's A corners.
	/// The line is the endpoint itself unless the wall meets another wall's side, in which case it
	/// lies on that wall's face.
	/// </summary>
	public (List<Vector3>, List<Vector3>) GetLeftSurfaceBorderPointsWorldPositions()
	{
		List<ScpWorldPoint> borderPoints = forwardSurfaceObject.GetBorderPoints();
		List<ScpWorldPoint> borderPoints2 = backwardSurfaceObject.GetBorderPoints();
		Vector3 bottomSurfaceMiddlePos = GetBottomSurfaceMiddlePos(wallBaseSegment.GetPointA(), isPointA: true);
		GetBottomSurfaceMiddlePos(wallBaseSegment.GetPointB(), isPointA: false);
		List<Vector3> list = new List<Vector3>();
		List<Vector3> list2 = new List<Vector3>();
		ScpWorldPoint scpWorldPoint = ScpWorldPoint.CreateWorld(bottomSurfaceMiddlePos + Vector3.up * wallHeight, this, this, -1, false);
		ScpWorldPoint scpWorldPoint2 = ScpWorldPoint.CreateWorld(bottomSurfaceMiddlePos, this, this, -1, false);
		list.Add(borderPoints2[3].GetWorldPosition());
		list.Add(scpWorldPoint2.GetWorldPosition());
		list.Add(scpWorldPoint.GetWorldPosition());
		list.Add(borderPoints2[0].GetWorldPosition());
		list2.Add(borderPoints[3].GetWorldPosition());
		list2.Add(scpWorldPoint.GetWorldPosition());
		list2.Add(scpWorldPoint2.GetWorldPosition());
		list2.Add(borderPoints[0].GetWorldPosition());
		return (list, list2);
	}

	/// <summary>
	/// Same construction at B, using corners 1 and 2 of both the backward and forward faces.
	/// </summary>
	public (List<Vector3>, List<Vector3>) GetRightSurfaceBorderPointsWorldPositions()
	{
		List<ScpWorldPoint> borderPoints = forwardSurfaceObject.GetBorderPoints();
		List<ScpWorldPoint> borderPoints2 = backwardSurfaceObject.GetBorderPoints();
		GetBottomSurfaceMiddlePos(wallBaseSegment.GetPointA(), isPointA: true);
		Vector3 bottomSurfaceMiddlePos = GetBottomSurfaceMiddlePos(wallBaseSegment.GetPointB(), isPointA: false);
		List<Vector3> list = new List<Vector3>();
		List<Vector3> list2 = new List<Vector3>();
		ScpWorldPoint scpWorldPoint = ScpWorldPoint.CreateWorld(bottomSurfaceMiddlePos + Vector3.up * wallHeight, this, this, -1, false);
		ScpWorldPoint scpWorldPoint2 = ScpWorldPoint.CreateWorld(bottomSurfaceMiddlePos, this, this, -1, false);
		list.Add(borderPoints2[1].GetWorldPosition());
		list.Add(scpWorldPoint.GetWorldPosition());
		list.Add(scpWorldPoint2.GetWorldPosition());
		list.Add(borderPoints2[2].GetWorldPosition());
		list2.Add(borderPoints[1].GetWorldPosition());
		list2.Add(scpWorldPoint2.GetWorldPosition());
		list2.Add(scpWorldPoint.GetWorldPosition());
		list2.Add(borderPoints[2].GetWorldPosition());
		return (list, list2);
	}

	/// <summary>
	/// T-junction pass. For each end's segment link, finds the wall to join and the wall owning the
	/// linked segment; the latter is passed on as the secondary wall for
	/// AdaptWallSurfaceToOtherWall.
	/// </summary>
	private void AdaptWallSurfaceToSegmentLinks(ScpSurface wallSurface, EFaceDirection surfaceDirection)
	{
		ScpWorldPoint pointA = wallBaseSegment.GetPointA();
		ScpWorldPoint pointB = wallBaseSegment.GetPointB();
		ScpSegmentWorldPointsPositionLink wallLinkOnPoint = GetWallLinkOnPoint<ScpSegmentWorldPointsPositionLink>(pointA);
		ScpSegmentWorldPointsPositionLink wallLinkOnPoint2 = GetWallLinkOnPoint<ScpSegmentWorldPointsPositionLink>(pointB);
		var (scpWall, pointInConnexion, scpWall2) = GetOtherWallWithPointInSegmentLink(wallSurface, surfaceDirection, pointA, wallLinkOnPoint);
		var (scpWall3, pointInConnexion2, scpWall4) = GetOtherWallWithPointInSegmentLink(wallSurface, surfaceDirection, pointB, wallLinkOnPoint2);
		AdaptWallSurfaceFromOtherWallInConnexion(surfaceDirection, wallSurface, scpWall, pointInConnexion, isPointA: true, scpWall2);
		AdaptWallSurfaceFromOtherWallInConnexion(surfaceDirection, wallSurface, scpWall3, pointInConnexion2, isPointA: false, scpWall4);
	}

	/// <summary>
	/// Point-to-point pass at each end. It runs before the segment-link pass, which may move the
	/// same corners again.
	/// </summary>
	private void AdaptWallSurfaceToWPLinks(ScpSurface wallSurface, EFaceDirection surfaceDirection)
	{
		ScpProfiler.StartMeasurement("get other wall with point", EMeasurementMode.SUM);
		ScpWorldPoint pointA = wallBaseSegment.GetPointA();
		ScpWorldPoint pointB = wallBaseSegment.GetPointB();
		ScpWorldPointsPositionLink2 wallLinkOnPoint = GetWallLinkOnPoint<ScpWorldPointsPositionLink2>(pointA);
		ScpWorldPointsPositionLink2 wallLinkOnPoint2 = GetWallLinkOnPoint<ScpWorldPointsPositionLink2>(pointB);
		var (scpWall, pointInConnexion) = GetOtherWallWithPoint(wallSurface, surfaceDirection, pointA, wallLinkOnPoint);
		var (scpWall2, pointInConnexion2) = GetOtherWallWithPoint(wallSurface, surfaceDirection, pointB, wallLinkOnPoint2);
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("adapt wall surface to other wall", EMeasurementMode.SUM);
		AdaptWallSurfaceFromOtherWallInConnexion(surfaceDirection, wallSurface, scpWall, pointInConnexion, isPointA: true);
		AdaptWallSurfaceFromOtherWallInConnexion(surfaceDirection, wallSurface, scpWall2, pointInConnexion2, isPointA: false);
		ScpProfiler.EndCurrentMeasurement();
	}

	private void AdaptWallSurfaceFromOtherWallInConnexion(EFaceDirection surfaceDirection, ScpSurface wallSurface, ScpWall otherWall, ScpWorldPoint otherWallPointInConnexion, bool isPointA, ScpWall secondaryWall = null)
	{
		ScpWorldPoint wallPointInConnexion = (isPointA ? wallBaseSegment.GetPointA() : wallBaseSegment.GetPointB());
		if (otherWall != null && otherWallPointInConnexion != null)
		{
			AdaptWallSurfaceToOtherWall(wallPointInConnexion, surfaceDirection, wallSurface, isPointA, otherWall, otherWallPointInConnexion, secondaryWall);
		}
	}

	/// <summary>
	/// Picks, among the world points on the link, the wall this face should meet, and returns that
	/// wall with its own port point on the link. Any miss, including a wall under another parent,
	/// yields two nulls, which the caller treats as no adaptation.
	/// </summary>
	private (ScpWall otherWall, ScpWorldPoint otherWallPointInConnexion) GetOtherWallWithPoint(ScpSurface wallSurface, EFaceDirection surfaceDirection, ScpWorldPoint wallPoint, ScpEntityLink2 linkWithWorldPoints)
	{
		if (linkWithWorldPoints == null)
		{
			return (otherWall: null, otherWallPointInConnexion: null);
		}
		bool isPointA = wallPoint == wallBaseSegment.GetPointA();
		List<ScpEntity> list = new List<ScpEntity>(linkWithWorldPoints.GetPortEntitiesOfType<ScpWorldPoint>());
		ScpWall scpWall = FindOtherWallOnConnexion(list, wallPoint, isPointA, surfaceDirection);
		if (scpWall == null)
		{
			return (otherWall: null, otherWallPointInConnexion: null);
		}
		if (scpWall.GetParentEntity() != GetParentEntity())
		{
			return (otherWall: null, otherWallPointInConnexion: null);
		}
		if (!(linkWithWorldPoints.GetLinkPortOfHolder(scpWall).getPortEntity() is ScpWorldPoint item))
		{
			Log.Warning("No other wall point found on connexion");
			return (otherWall: null, otherWallPointInConnexion: null);
		}
		return (otherWall: scpWall, otherWallPointInConnexion: item);
	}

	/// <summary>
	/// Handles a segment link. If the linked segment lies on another floor, the link is handled
	/// like a point link.
	/// </summary>
	private (ScpWall otherWall, ScpWorldPoint otherWallPointInConnexion, ScpWall secondaryWall) GetOtherWallWithPointInSegmentLink(ScpSurface wallSurface, EFaceDirection surfaceDirection, ScpWorldPoint wallPoint, ScpSegmentWorldPointsPositionLink segmentLink)
	{
		if (segmentLink == null)
		{
			return (otherWall: null, otherWallPointInConnexion: null, secondaryWall: null);
		}
		if (segmentLink.GetLinkedSegment().GetParentOfType<ScpBuildingFloor>() != GetParentEntity())
		{
			var (item, item2) = GetOtherWallWithPoint(wallSurface, surfaceDirection, wallPoint, segmentLink);
			return (otherWall: item, otherWallPointInConnexion: item2, secondaryWall: null);
		}
		// Candidates are the linked points at this end's position plus the linked segment itself,
		// so either a wall ending here or the host wall can win.
		List<ScpEntity> list = new List<ScpEntity>(segmentLink.GetLinkedWorldPoints().FindAll((ScpWorldPoint wp) => wp.GetWorldPosition().AlmostEqual(wallPoint.GetWorldPosition())));
		list.Add(segmentLink.GetLinkedSegment());
		bool isPointA = wallPoint == wallBaseSegment.GetPointA();
		ScpWall scpWall = FindOtherWallOnConnexion(list, wallPoint, isPointA, surfaceDirection);
		if (scpWall == null)
		{
			Log.Warning("No other wall found on connexion");
			return (otherWall: null, otherWallPointInConnexion: null, secondaryWall: null);
		}
		if (scpWall.GetParentEntity() != GetParentEntity())
		{
			return (otherWall: null, otherWallPointInConnexion: null, secondaryWall: null);
		}
		// The connection point returned is the chosen wall's base point A, not necessarily a point
		// at the junction.
		ScpWorldPoint pointA = scpWall.GetWallBaseSegment().GetPointA();
		if (pointA == null)
		{
			Log.Warning("No other wall point found on connexion");
			return (otherWall: null, otherWallPointInConnexion: null, secondaryWall: null);
		}
		ScpWall item3 = segmentLink.GetLinkedSegment().GetParentEntity() as ScpWall;
		return (otherWall: scpWall, otherWallPointInConnexion: pointA, secondaryWall: item3);
	}

	/// <summary>
	/// Returns the first WALL_FLOOR link of type T on this point's port, or null.
	/// </summary>
	private T GetWallLinkOnPoint<T>(ScpWorldPoint wp) where T : ScpEntityLink2
	{
		List<ScpEntityLink2> obj = GetEntityLinksPort(wp)?.GetEntityLinksOfType(EEntityLinkType.WALL_FLOOR);
		if (obj == null || obj.Count == 0)
		{
			return null;
		}
		foreach (ScpEntityLink2 item in obj)
		{
			if (item is T result)
			{
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// Moves this face's top and bottom corners at one end onto the line of the neighbouring wall's
	/// face. Returns true only when the corners were moved.
	/// </summary>
	private bool AdaptWallSurfaceToOtherWall(ScpWorldPoint wallPointInConnexion, EFaceDirection surfaceDirection, ScpSurface wallSurface, bool isPointA, ScpWall otherWall, ScpWorldPoint otherWallPointInConnexion, ScpWall secondaryOtherWall = null)
	{
		ScpProfiler.StartMeasurement("get equivalent point on other wall surface", EMeasurementMode.SUM);
		Vector3 eqOtherWP = GetEquivalentPoinOtherWallSurface(wallPointInConnexion, otherWall, otherWallPointInConnexion, isPointA, surfaceDirection);
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("get equivalent point on wall surface", EMeasurementMode.SUM);
		ScpWorldPoint equivalentPointOnWallSurface = GetEquivalentPointOnWallSurface(wallPointInConnexion, wallSurface, isTop: true);
		ScpWorldPoint equivalentPointOnWallSurface2 = GetEquivalentPointOnWallSurface(wallPointInConnexion, wallSurface, isTop: false);
		Vector3 worldPosition = equivalentPointOnWallSurface2.GetWorldPosition();
		ScpProfiler.EndCurrentMeasurement();
		Vector3 worldDirection = wallBaseSegment.GetWorldDirection();
		Vector3 worldDirection2 = otherWall.GetWallBaseSegment().GetWorldDirection();
		// Parallel covers opposite directions too. Parallel walls are never joined; if this wall
		// is thicker on either side, the end is flagged broken so its cap shows.
		bool areWallsParallel = Vector3.Cross(worldDirection, worldDirection2).AlmostEqual(Vector3.zero);
		bool isThickerOnPositiveSide = GetWallThickness(isPositive: true).IsGreaterThan(otherWall.GetWallThickness(isPositive: true));
		bool isThickerOnNegativeSide = GetWallThickness(isPositive: false).IsGreaterThan(otherWall.GetWallThickness(isPositive: false));
		if (areWallsParallel)
		{
			if (!isThickerOnPositiveSide && !isThickerOnNegativeSide)
			{
				return false;
			}
			if (isPointA)
			{
				_isLeftCornerBroken = true;
			}
			else
			{
				_isRightCornerBroken = true;
			}
			return false;
		}
		ScpProfiler.StartMeasurement("get intersection point", EMeasurementMode.SUM);
		Vector3 eqIpOnWallSurface = GetEquivalentPointOnWallsIntersectionPoint(worldPosition, worldDirection, eqOtherWP, worldDirection2);
		ScpProfiler.EndCurrentMeasurement();
		float num2 = Vector3.Distance(wallBaseSegment.GetPointA().GetWorldPosition(), eqIpOnWallSurface);
		float num3 = Vector3.Distance(wallBaseSegment.GetPointB().GetWorldPosition(), eqIpOnWallSurface);
		float num4 = Vector3.Distance(otherWall.GetWallBaseSegment().GetPointA().GetWorldPosition(), eqIpOnWallSurface);
		float num5 = Vector3.Distance(otherWall.GetWallBaseSegment().GetPointB().GetWorldPosition(), eqIpOnWallSurface);
		// With lengths 4 and 3 the limits are 5 and 4. The corner is dropped only when the
		// intersection is more than 5 from A or B of this wall and also more than 4 from A or B of
		// the other.
		float margin = 1f;
		float maxDistanceOnWall = wallBaseSegment.GetLength() + margin;
		float maxDistanceOnOtherWall = otherWall.GetWallBaseSegment().GetLength() + margin;
		if ((num2 > maxDistanceOnWall || num3 > maxDistanceOnWall) && (num4 > maxDistanceOnOtherWall || num5 > maxDistanceOnOtherWall))
		{
			if (isPointA)
			{
				_isLeftCornerBroken = true;
			}
			else
			{
				_isRightCornerBroken = true;
			}
			return false;
		}
		// Unity's bool conversion is false for a missing wall. A secondary wall that contains the
		// intersection takes over through one recursive call without a secondary wall, so the
		// recursion stops there.
		if ((bool)secondaryOtherWall && secondaryOtherWall.IsPointInsideWall(eqIpOnWallSurface))
		{
			ScpWorldPoint pointA = secondaryOtherWall.GetWallBaseSegment().GetPointA();
			return AdaptWallSurfaceToOtherWall(wallPointInConnexion, surfaceDirection, wallSurface, isPointA, secondaryOtherWall, pointA);
		}
		// The intersection keeps the bottom corner's y, so the shift is horizontal and moving both
		// corners by it keeps the face vertical. The corners are the surface's own point objects,
		// so wallSurface is edited in place.
		Vector3 direction = eqIpOnWallSurface - worldPosition;
		equivalentPointOnWallSurface.Move(direction);
		equivalentPointOnWallSurface2.Move(direction);
		return true;
	}

	/// <summary>
	/// Intersects the two horizontal lines as 2D segments stretched 1000 units each way from their
	/// points. If they do not cross within that span, pointA comes back and the caller's shift is
	/// zero. The result keeps pointA's y.
	/// </summary>
	private Vector3 GetEquivalentPointOnWallsIntersectionPoint(Vector3 pointA, Vector3 dirA, Vector3 pointB, Vector3 dirB)
	{
		Vector3 vector = pointA + dirA * 1000f;
		Vector3 vector2 = pointA - dirA * 1000f;
		Vector3 vector3 = pointB + dirB * 1000f;
		Vector3 vector4 = pointB - dirB * 1000f;
		Vector2 P = new Vector2(vector.x, vector.z);
		Vector2 Q = new Vector2(vector2.x, vector2.z);
		Vector2 L = new Vector2(vector3.x, vector3.z);
		Vector2 B = new Vector2(vector4.x, vector4.z);
		Vector2 intersection = Vector2.zero;
		if (!GeometryHelper.IntersectLineSegments2D(P, Q, L, B, out intersection))
		{
			return pointA;
		}
		return new Vector3(intersection.x, pointA.y, intersection.y);
	}

	/// <summary>
	/// Chooses the linked wall that turns least from this wall. Ties go to the later candidate
	/// because of &lt;=.
	/// </summary>
	private ScpWall FindOtherWallOnConnexion(List<ScpEntity> linkedMembers, ScpWorldPoint localWorldPoint, bool isPointA, EFaceDirection surfaceDirection)
	{
		Vector3 worldPosition = localWorldPoint.GetWorldPosition();
		// The measuring direction is -1 for the forward face and +1 for the backward face, and
		// both are flipped at end B, so each face turns toward its nearest neighbour on its own
		// side.
		int num = ((surfaceDirection == EFaceDirection.FORWARD) ? (-1) : 1);
		Vector3 vector = wallBaseSegment.GetWorldDirection();
		if (!isPointA)
		{
			vector *= -1f;
			num *= -1;
		}
		ScpWall result = null;
		float num2 = 360f;
		bool num3 = true;
		foreach (ScpEntity linkedMember in linkedMembers)
		{
			if (linkedMember == localWorldPoint)
			{
				continue;
			}
			Scp3DSegment scp3DSegment;
			if (linkedMember is Scp3DSegment)
			{
				scp3DSegment = linkedMember as Scp3DSegment;
				num3 = true;
			}
			else
			{
				if (!linkedMember.GetWorldPosition().AlmostEqual(worldPosition))
				{
					continue;
				}
				// For a linked point, the owning segment gives the other wall. Its direction is
				// flipped when the point is that segment's B, so both directions point away from
				// the junction.
				scp3DSegment = linkedMember.GetParentEntity() as Scp3DSegment;
				if (scp3DSegment == null)
				{
					continue;
				}
				num3 = scp3DSegment.GetPointA() == linkedMember;
			}
			if (!(scp3DSegment.GetParentEntity() is ScpWall scpWall) || !(scpWall.GetParentEntity() == GetParentEntity()))
			{
				continue;
			}
			Vector3 vector2 = scp3DSegment.GetWorldDirection();
			if (!num3)
			{
				vector2 *= -1f;
			}
			float angleBetweenWalls = GetAngleBetweenWalls(vector, vector2, num);
			float angleBetweenWalls2 = GetAngleBetweenWalls(vector, -vector2, num);
			if (angleBetweenWalls <= num2)
			{
				num2 = angleBetweenWalls;
				result = scpWall;
			}
			else if (linkedMember is Scp3DSegment && angleBetweenWalls2 <= num2)
			{
				num2 = angleBetweenWalls2;
				result = scpWall;
			}
		}
		return result;
	}

	/// <summary>
	/// Finds a point on the neighbouring wall's face line that this face should meet. In this
	/// method wallBaseSegment means the other wall's segment, and this.wallBaseSegment this wall's.
	/// </summary>
	private Vector3 GetEquivalentPoinOtherWallSurface(ScpWorldPoint pointInConnexion, ScpWall otherWall, ScpWorldPoint otherWallPointInConnexion, bool isPointA, EFaceDirection faceDirection)
	{
		Scp3DSegment wallBaseSegment = otherWall.GetWallBaseSegment();
		bool num = otherWallPointInConnexion == wallBaseSegment.GetPointA();
		// When the connection points coincide (closer than 0.01), the other wall's point is pushed
		// perpendicular by its thickness on the side matching this face. The push flips when the
		// walls meet at different ends, A against B.
		if (Vector3.Distance(pointInConnexion.GetWorldPosition(), otherWallPointInConnexion.GetWorldPosition()) < 0.01f)
		{
			Vector3 normalized = Vector3.Cross(wallBaseSegment.GetWorldDirection(), Vector3.up).normalized;
			Vector3 vector = ((faceDirection == EFaceDirection.FORWARD) ? (-normalized) : normalized);
			if (num != isPointA)
			{
				vector *= -1f;
			}
			return otherWallPointInConnexion.GetWorldPosition() + vector * otherWall.GetWallThickness(Vector3.Dot(vector, normalized) > 0f);
		}
		Vector3 normalized2 = this.wallBaseSegment.GetWorldDirection();
		if (!isPointA)
		{
			normalized2 *= -1f;
		}
		Vector3 normalized3 = Vector3.Cross(wallBaseSegment.GetWorldDirection(), Vector3.up).normalized;
		int num2 = ((Vector3.Dot(normalized2, normalized3) > 0f) ? 1 : (-1));
		Vector3 vector2 = num2 * normalized3;
		// For a T junction, the offset runs along this wall's inward direction by thickness
		// divided by the cosine to the other wall's normal: 0.15 when perpendicular, 0.3 at 60
		// degrees, for a thickness of 0.15.
		Vector3 vector3 = (vector2.normalized * otherWall.GetWallThickness(Vector3.Dot(vector2, normalized3) > 0f)).magnitude * (1f / Vector3.Dot(normalized2.normalized, vector2)) * normalized2;
		return pointInConnexion.GetWorldPosition() + vector3;
	}

	/// <summary>
	/// Returns the corner objects themselves, not copies, from the unreversed order [A-bottom,
	/// B-bottom, B-top, A-top].
	/// </summary>
	private ScpWorldPoint GetEquivalentPointOnWallSurface(ScpWorldPoint wallPointInConnexion, ScpSurface surface, bool isTop)
	{
		bool num = wallPointInConnexion == wallBaseSegment.GetPointA();
		List<ScpWorldPoint> borderPoints = surface.GetBorderPoints();
		if (num)
		{
			return borderPoints[isTop ? 3 : 0];
		}
		return borderPoints[isTop ? 2 : 1];
	}

	/// <summary>
	/// Pushes the junction point onto the master wall's face on this wall's side, chosen by which
	/// side of the master's normal this wall's other endpoint lies. With master normal +z, positive
	/// thickness 0.2 and this wall running from the junction toward +z, the result is junction +
	/// (0,0,0.2).
	/// </summary>
	private Vector3 ComputeMidPointInWallSegmentLink(ScpWorldPoint pointInConnexion, ScpWall masterWall)
	{
		Vector3 wallWorldNormal = masterWall.GetWallWorldNormal();
		ScpWorldPoint scpWorldPoint = ((pointInConnexion == wallBaseSegment.GetPointA()) ? wallBaseSegment.GetPointB() : wallBaseSegment.GetPointA());
		bool isPositive = Vector3.Dot(scpWorldPoint.GetWorldPosition() - pointInConnexion.GetWorldPosition(), wallWorldNormal) > 0f;
		float wallThickness = masterWall.GetWallThickness(isPositive);
		return pointInConnexion.GetWorldPosition() + (isPositive ? wallWorldNormal : (-wallWorldNormal)) * wallThickness;
	}

	/// <summary>
	/// Builds a rectangle centred on an edge: both ends are moved half the width each way along
	/// newWidthWorldDirection, in the order start-minus, end-minus, end-plus, start-plus. The edge
	/// direction is passed as the surface's width direction.
	/// </summary>
	private ScpSurface GenerateSurfaceFromEdge(List<ScpWorldPoint> edge, Vector3 newWidthWorldDirection, float surfaceWidth)
	{
		Vector3 vector = edge[1].GetWorldPosition() - edge[0].GetWorldPosition();
		vector.Normalize();
		List<ScpWorldPoint> list = new List<ScpWorldPoint>();
		ScpWorldPoint item = edge[0].Clone().Move(-newWidthWorldDirection * surfaceWidth / 2f);
		ScpWorldPoint item2 = edge[1].Clone().Move(-newWidthWorldDirection * surfaceWidth / 2f);
		ScpWorldPoint item3 = edge[1].Clone().Move(surfaceWidth / 2f * newWidthWorldDirection);
		ScpWorldPoint item4 = edge[0].Clone().Move(surfaceWidth / 2f * newWidthWorldDirection);
		list.Add(item);
		list.Add(item2);
		list.Add(item3);
		list.Add(item4);
		return new ScpSurface(list, this, vector, newWidthWorldDirection);
	}

	/// <summary>
	/// Registers an opening with four new inside faces using the forward filling parameter, then
	/// plans regeneration. Null and already known openings are refused with a warning.
	/// </summary>
	public void AddOpening(ScpSurfaceOpening opening)
	{
		if (opening == null)
		{
			ScpLog.Warning("Opening cannot be null");
		}
		else
		{
			if (openingInsideSurfaces.ContainsKey(opening))
			{
				ScpLog.Warning("Opening " + opening.GetEntityName() + " already exist in list");
				return;
			}
			List<ScpSurfaceObject> list = new List<ScpSurfaceObject>();
			for (int i = 0; i < 4; i++)
			{
				ScpSurfaceObject item = CreateSurfaceObject(forwardSurfaceFillingParam, opening.GetEntityName() + "_insideSurface" + i, shouldIntersect: false, isSurfaceRectangle: true);
				list.Add(item);
			}
			// The ContainsKey check above means TryAdd always succeeds here.
			openingInsideSurfaces.TryAdd(opening, list);
			GenerateWallMeshWithoutPropagation();
		}
	}

	/// <summary>
	/// The entry leaves the dictionary first, then each of its faces is deleted, then regeneration
	/// is planned.
	/// </summary>
	public void RemoveOpening(ScpSurfaceOpening opening)
	{
		if (opening == null)
		{
			ScpLog.Warning("Opening cannot be null");
		}
		else
		{
			if (!openingInsideSurfaces.ContainsKey(opening))
			{
				ScpLog.Warning("Opening " + opening.GetEntityName() + " does not exist in list");
				return;
			}
			List<ScpSurfaceObject> list = openingInsideSurfaces[opening];
			openingInsideSurfaces.Remove(opening);
			while (list != null && list.Count > 0)
			{
				ScpSurfaceObject scpSurfaceObject = list[0];
				list.RemoveAt(0);
				scpSurfaceObject.Delete();
			}
			GenerateWallMeshWithoutPropagation();
		}
	}

	private void UpdateAllOpeningInsideSurfaces()
	{
		foreach (ScpSurfaceOpening key in openingInsideSurfaces.Keys)
		{
			UpdateOpeningInsideSurfaceObjects(key);
		}
	}

	/// <summary>
	/// Skipped for preview walls. Faces are updated in index order TOP, BOTTOM, LEFT, RIGHT,
	/// matching the order AddOpening created them. A door's bottom face gets no outline and keeps
	/// whatever it had, which is none for a new opening.
	/// </summary>
	private void UpdateOpeningInsideSurfaceObjects(ScpSurfaceOpening opening)
	{
		if (opening == null || IsPreview())
		{
			return;
		}
		if (!openingInsideSurfaces.ContainsKey(opening))
		{
			ScpLog.Warning("Opening " + opening.GetEntityName() + " does not exist in inside surfaces list");
			return;
		}
		ScpProfiler.StartMeasurement("Update inside surface objects", EMeasurementMode.SUM);
		EFaceDirection[] array = new EFaceDirection[4]
		{
			EFaceDirection.TOP,
			EFaceDirection.BOTTOM,
			EFaceDirection.LEFT,
			EFaceDirection.RIGHT
		};
		Scp3DSegment openingBaseSegment = opening.GetOpeningBaseSegment();
		if (openingBaseSegment == null)
		{
			ScpProfiler.EndCurrentMeasurement();
			return;
		}
		// The outline is reversed only when the opening points against the wall (dot below zero);
		// perpendicular openings keep their order.
		bool flag = Vector3.Dot(openingBaseSegment.GetWorldDirection(), GetWallBaseSegment().GetWorldDirection()) >= 0f;
		List<ScpSurfaceObject> list = openingInsideSurfaces[opening];
		for (int i = 0; i < list.Count; i++)
		{
			EFaceDirection surfaceDirection = array[i];
			ScpSurfaceObject surfaceObject = list[i];
			List<Vector3> insideSurfaceObjectBorderPoints = GetInsideSurfaceObjectBorderPoints(surfaceDirection, opening);
			if (insideSurfaceObjectBorderPoints != null)
			{
				if (!flag)
				{
					insideSurfaceObjectBorderPoints.Reverse();
				}
				UpdateInsideSurfaceObject(surfaceObject, insideSurfaceObjectBorderPoints);
			}
		}
		ScpProfiler.EndCurrentMeasurement();
	}

	/// <summary>
	/// Corners of the opening's box through the wall: the back face at -negative thickness and the
	/// front at +positive along GetWallWorldNormal, from baseHeightOffset up by openingHeight. For
	/// an opening from (1,0,0) to (2,0,0), offset 0.9, height 1.2 and thicknesses 0.15 on a wall
	/// along +x, BOTTOM is (1,0.9,0.15), (2,0.9,0.15), (2,0.9,-0.15), (1,0.9,-0.15).
	/// </summary>
	protected List<Vector3> GetInsideSurfaceObjectBorderPoints(EFaceDirection surfaceDirection, ScpSurfaceOpening opening)
	{
		if (opening is ScpDoor && surfaceDirection == EFaceDirection.BOTTOM)
		{
			return null;
		}
		Vector3 wallWorldNormal = GetWallWorldNormal();
		Scp3DSegment openingBaseSegment = opening.GetOpeningBaseSegment();
		float baseHeightOffset = opening.GetBaseHeightOffset();
		float openingHeight = opening.GetOpeningHeight();
		Vector3 worldPosition = openingBaseSegment.GetPointA().GetWorldPosition();
		Vector3 worldPosition2 = openingBaseSegment.GetPointB().GetWorldPosition();
		Vector3 vector = worldPosition - wallWorldNormal * GetWallNegativeThickness() + Vector3.up * baseHeightOffset;
		Vector3 vector2 = worldPosition2 - wallWorldNormal * GetWallNegativeThickness() + Vector3.up * baseHeightOffset;
		Vector3 vector3 = vector2 + Vector3.up * openingHeight;
		Vector3 vector4 = vector + Vector3.up * openingHeight;
		Vector3 vector5 = worldPosition + wallWorldNormal * GetWallPositiveThickness() + Vector3.up * baseHeightOffset;
		Vector3 vector6 = worldPosition2 + wallWorldNormal * GetWallPositiveThickness() + Vector3.up * baseHeightOffset;
		Vector3 vector7 = vector6 + Vector3.up * openingHeight;
		Vector3 vector8 = vector5 + Vector3.up * openingHeight;
		switch (surfaceDirection)
		{
		case EFaceDirection.BOTTOM:
			return new List<Vector3> { vector5, vector6, vector2, vector };
		case EFaceDirection.TOP:
			return new List<Vector3> { vector4, vector3, vector7, vector8 };
		case EFaceDirection.LEFT:
			return new List<Vector3> { vector4, vector8, vector5, vector };
		case EFaceDirection.RIGHT:
			return new List<Vector3> { vector7, vector3, vector2, vector6 };
		default:
			return null;
		}
	}

	/// <summary>
	/// Inside faces always follow the forward filling parameter, reassigned only when it differs.
	/// </summary>
	private void UpdateInsideSurfaceObject(ScpSurfaceObject surfaceObject, List<Vector3> borderPoints)
	{
		ScpSurfaceFillingParam scpSurfaceFillingParam = GetForwardSurfaceFillingParam();
		if (surfaceObject.GetSurfaceFillingParam() != scpSurfaceFillingParam)
		{
			surfaceObject.SetSurfaceFillingParam(scpSurfaceFillingParam);
		}
		surfaceObject.UpdateBorderPointsWorldPositions(borderPoints);
	}

	/// <summary>
	/// Cuts are rebuilt from scratch on each update: reset first, then one per linked opening.
	/// </summary>
	private void ApplyOpeningCuttingsOnSurfaceObject(ScpSurfaceObject surfaceObject, Vector3 wallNormalInRightDirection)
	{
		ScpProfiler.StartMeasurement("reset cutting surface", EMeasurementMode.SUM);
		surfaceObject.ResetCuttingSurfaces();
		ScpProfiler.EndCurrentMeasurement();
		ScpProfiler.StartMeasurement("apply openings", EMeasurementMode.SUM);
		foreach (ScpSurfaceOpening linkedOpening in GetLinkedOpenings())
		{
			ApplyOpeningCutting(surfaceObject, wallNormalInRightDirection, linkedOpening);
		}
		ScpProfiler.EndCurrentMeasurement();
	}

	/// <summary>
	/// Projects the opening's cut outline along the given normal, over at most MAX_WALL_HEIGHT,
	/// onto the face, and stores a clone of the result as a cutting surface. A face with no surface
	/// yet, or a projection that returns null, gets no cut.
	/// </summary>
	private void ApplyOpeningCutting(ScpSurfaceObject surfaceObject, Vector3 wallNormalInRightDirection, ScpSurfaceOpening opening)
	{
		ScpProfiler.StartMeasurement("get base cutting surface", EMeasurementMode.SUM);
		ScpSurface baseCutSurface = opening.GetBaseCutSurface(wallNormalInRightDirection);
		ScpProfiler.EndCurrentMeasurement();
		float distance = MAX_WALL_HEIGHT;
		ScpSurface surface = surfaceObject.GetSurface();
		if (surface != null)
		{
			ScpProfiler.StartMeasurement("update surface normal", EMeasurementMode.SUM);
			surface.UpdateSurfaceNormal();
			ScpProfiler.EndCurrentMeasurement();
			ScpProfiler.StartMeasurement("project cut surface", EMeasurementMode.COUNT);
			ScpProfiler.EndCurrentMeasurement();
			ScpProfiler.StartMeasurement("project cut surface", EMeasurementMode.SUM);
			ScpSurface projectedSurfaceOn = ScpSurfaceProjecter.GetProjectedSurfaceOn(baseCutSurface, wallNormalInRightDirection, distance, surface);
			projectedSurfaceOn = projectedSurfaceOn?.Clone();
			ScpProfiler.EndCurrentMeasurement();
			if (projectedSurfaceOn != null)
			{
				ScpProfiler.StartMeasurement("update projected surface normal", EMeasurementMode.SUM);
				projectedSurfaceOn.UpdateSurfaceNormal();
				ScpProfiler.EndCurrentMeasurement();
				surfaceObject.AddCuttingSurface(projectedSurfaceOn);
			}
		}
	}

	/// <summary>
	/// Snapshot for saving. Missing filling parameters are stored as element ID -1, and a missing
	/// parent as -1.
	/// </summary>
	public override ScpEntityKeyInfos GetKeyInfos()
	{
		Scp3DSegmentKeyInfos scp3DSegmentKeyInfos = wallBaseSegment.GetKeyInfos() as Scp3DSegmentKeyInfos;
		int elementID = forwardSurfaceFillingParam?.GetElementID() ?? (-1);
		int saveTextureID = backwardSurfaceFillingParam?.GetElementID() ?? (-1);
		int elementID2 = sideSurfaceFillingParam?.GetElementID() ?? (-1);
		return ScpWallKeyInfos.Create(GetEntityID(), (GetParentEntity() != null) ? GetParentEntity().GetEntityID() : (-1), generationSeed, wallHeight, wallPositiveThickness, wallNegativeThickness, elementID, saveTextureID, elementID2, scp3DSegmentKeyInfos);
	}

	public override string GetDefaultEntityName()
	{
		return "Wall" + GetEntityID();
	}

	public override string GetDescription()
	{
		return "WALL[" + GetEntityID() + "] ( " + wallBaseSegment.GetDescription() + " )";
	}

	public override int GetModificationTreePriority()
	{
		return 2;
	}

	/// <summary>
	/// Everything modified along with the wall: linked openings, sub-segment points, sub-segments
	/// and all surface objects, hidden end caps included. The sub-segments must exist, since
	/// GetSubSegmentPoints dereferences them.
	/// </summary>
	public override List<IScpEntity> GetModificationDependantEntities()
	{
		List<IScpEntity> modificationDependantEntities = base.GetModificationDependantEntities();
		foreach (ScpSurfaceOpening linkedOpening in GetLinkedOpenings())
		{
			modificationDependantEntities.Add(linkedOpening);
		}
		modificationDependantEntities.AddRange(GetSubSegmentPoints());
		modificationDependantEntities.AddRange(GetSubSegments());
		modificationDependantEntities.AddRange(GetAllSurfaceObjects());
		return modificationDependantEntities;
	}

	public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
	{
		List<IScpEntity> childrenEntitiesFromWhichThisDepends = base.GetChildrenEntitiesFromWhichThisDepends();
		if (wallBaseSegment != null)
		{
			childrenEntitiesFromWhichThisDepends.Add(wallBaseSegment);
		}
		return childrenEntitiesFromWhichThisDepends;
	}

	public override bool ShouldSendModificationToChild(IScpEntity childEntity)
	{
		return true;
	}

	public override void OnStartModification(IScpEntity sourceEntity)
	{
		base.OnStartModification(sourceEntity);
	}

	/// <summary>
	/// When a modification ends, the thickness flag is cleared, the material on the wall's game
	/// object is refreshed from the forward filling parameter, and connected walls are replanned.
	/// </summary>
	public override void OnEndModification(IScpEntity sourceEntity)
	{
		base.OnEndModification(sourceEntity);
		shouldPropagateToWallLinks = false;
		TileMeshBuilder.GetRef().UpdateMaterialOnGameObject(base.gameObject, GetForwardSurfaceFillingParam());
		PlanGenerationOnConnectedWalls();
	}

	/// <summary>
	/// Helper segments are repositioned before the base handles the update, and neighbours are
	/// replanned afterwards.
	/// </summary>
	public override void OnUpdateModification(IScpEntity sourceEntity)
	{
		UpdateSubSegment();
		base.OnUpdateModification(sourceEntity);
		PlanGenerationOnConnectedWalls();
	}

	/// <summary>
	/// Same path as the update, plus clearing the thickness flag.
	/// </summary>
	public override void OnInstantModification(IScpEntity sourceEntity)
	{
		UpdateSubSegment();
		base.OnInstantModification(sourceEntity);
		shouldPropagateToWallLinks = false;
		PlanGenerationOnConnectedWalls();
	}
}
