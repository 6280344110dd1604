/*
 * Holds a room's border points, bounding walls and floor objects, and derives corner points of its
 * border from pairs of walls. Wall membership is two-way: each setter that adds or removes a wall
 * here also calls AddRoom or RemoveRoom on that wall, so rooms and walls stay linked. Create fills
 * a new or reused instance. A border point between two walls comes from their shared endpoint, and
 * for non-centre border types from intersecting lines offset by wall thickness.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using ColorPicker;
using Habrador_Computational_Geometry;
using UnityEngine;

public class ScpRoom : ScpEntity
{
    #region Attributes

    #region Structural

    /// <summary>
    /// Replaced by reference in SetProperties; the caller's list becomes the room's list.
    /// </summary>
    private List<ScpWorldPoint> _borderPoints = new();

    /// <summary>
    /// Every wall in this list has had AddRoom(this) called on it; keep changes going through the
    /// setters below so that link holds.
    /// </summary>
    private List<ScpWall> _borderWalls = new();

    private List<ScpFloorObject> _floorObjects = new();

    #endregion
	
    #endregion

    #region Setters

    /// <summary>
    /// Returns the live list, not a copy; editing it bypasses the wall links kept by the setters.
    /// </summary>
    public List<ScpWall> GetBorderWalls()
    {
	    return _borderWalls;
    }

    /// <summary>
    /// Each wall drops its link to this room before the list is emptied, so no wall keeps pointing
    /// at a room that no longer lists it.
    /// </summary>
    public void ClearBorderWalls()
    {
	    foreach (ScpWall borderWall in _borderWalls)
	    {
		    borderWall.RemoveRoom(this);
	    }
	    
	    _borderWalls.Clear();
    }

    /// <summary>
    /// Old walls are unlinked first, then the new ones are linked and the caller's list is adopted
    /// by reference.
    /// </summary>
    public void SetBorderWalls(List<ScpWall> walls)
    {
	    ClearBorderWalls();
	    
	    foreach (ScpWall borderWall in walls)
	    {
		    borderWall.AddRoom(this);
	    }
	    
	    _borderWalls = walls;
    }
    
    /// <summary>
    /// A wall already in the list is ignored, so AddRoom is never called twice for the same wall
    /// from here.
    /// </summary>
    public void AddBorderWall(ScpWall newWall)
    {
	    if (_borderWalls.Contains(newWall))
	    {
		    return;
	    }
	    
	    newWall.AddRoom(this);
	    _borderWalls.Add(newWall);
    }
    
    
    /// <summary>
    /// Does nothing for a wall that isn't listed, so RemoveRoom is only called on walls this room
    /// actually holds.
    /// </summary>
    public void RemoveBorderWall(ScpWall wall)
    {
	    if (!_borderWalls.Contains(wall))
	    {
		    return;
	    }
	    
	    wall.RemoveRoom(this);
	    _borderWalls.Remove(wall);
    }
    

    public List<ScpFloorObject> GetFloorObjects()
    {
	    return _floorObjects;
    }
    
    #endregion
    
    #region Initialization

    /// <summary>
    /// Reuses existingRoom when one is given, otherwise builds a new one; the ID (default -1) and
    /// registration flag are set before SetProperties and Initialize, so both run with them in
    /// place. The entity name is passed as an empty string.
    /// </summary>
    public static ScpRoom Create(ScpRoom existingRoom, IScpEntity parentEntity, List<ScpWorldPoint> borderPoints, List<ScpWall> borderWalls, List<ScpFloorObject> floorObjects, ScpTool toolOwner, int entityID = -1, bool shouldRegisterEntity = true)
    {
	    if (existingRoom == null)
	    {
		    existingRoom = new ScpRoom();
	    }

	    existingRoom.SetEntityID(entityID);
	    existingRoom.SetShouldRegisterEntity(shouldRegisterEntity);
	    
	    existingRoom.SetProperties(parentEntity, "", toolOwner, borderPoints, borderWalls, floorObjects);
	    existingRoom.Initialize();
	    return existingRoom;
    }
    
    /// <summary>
    /// Runs the base three-argument overload first, then relinks walls; floor objects and border
    /// points are taken by reference.
    /// </summary>
    public void SetProperties(IScpEntity parentEntity, string newEntityName, ScpTool toolOwner, List<ScpWorldPoint> borderPoints, List<ScpWall> borderWalls, List<ScpFloorObject> floorObjects)
    {
	    SetProperties(parentEntity, newEntityName, toolOwner);
	    
	    SetBorderWalls(borderWalls);
	    
	    _floorObjects = floorObjects;
	    _borderPoints = borderPoints;
    }

    public override void Initialize()
    {
	    base.Initialize();
    }


    #endregion
    
    #region Border
    
    /// <summary>
    /// CENTER uses wall axis points with no offset; INNER offsets to the opposite side of OUTER;
    /// OUTER_ADAPTIVE behaves like OUTER except walls shared by more than one room get no offset.
    /// </summary>
    public enum ERoomBorderType
    {
	    CENTER,
	    INNER,
	    OUTER,
	    OUTER_ADAPTIVE
    }

    /// <summary>
    /// Returns the stored list itself, whatever border type is passed.
    /// </summary>
    public List<ScpWorldPoint> GetBorderPoints(ERoomBorderType roomBorderType = ERoomBorderType.CENTER)
    {
	    return _borderPoints;
    }
    
    
    /// <summary>
    /// Endpoint pairs are tested in the order A-A, A-B, B-A, B-B within the default epsilon, and
    /// the first match wins; the first item is always wall1's point, the second wall2's. Example:
    /// wall1 (0,0,0)-(4,0,0) and wall2 (4,0,0)-(4,0,3) match on B-A and return (wall1.B, wall2.A).
    /// Walls with no shared endpoint give (null, null).
    /// </summary>
    private (ScpWorldPoint, ScpWorldPoint) GetWallsCommonPoint(ScpWall wall1, ScpWall wall2)
    {
	    Scp3DSegment wallSegment1 = wall1.GetWallBaseSegment();
	    Scp3DSegment wallSegment2 = wall2.GetWallBaseSegment();
	    
	    ScpWorldPoint wall1PointA = wallSegment1.GetPointA();
	    ScpWorldPoint wall1PointB = wallSegment1.GetPointB();
	    
	    ScpWorldPoint wall2PointA = wallSegment2.GetPointA();
	    ScpWorldPoint wall2PointB = wallSegment2.GetPointB();
	    
	    Vector3 lastWallPointPosition = wall1PointA.GetWorldPosition();
	    Vector3 lastWallPointBPosition = wall1PointB.GetWorldPosition();
	    Vector3 currentWallPoint = wall2PointA.GetWorldPosition();
	    Vector3 currentWallPointB = wall2PointB.GetWorldPosition();
	    
	    if (lastWallPointPosition.AlmostEqual(currentWallPoint, UnityExtensions.DEFAULT_EPSILON))
	    {
		    return (wall1PointA, wall2PointA);
	    }
	    
	    if (lastWallPointPosition.AlmostEqual(currentWallPointB, UnityExtensions.DEFAULT_EPSILON))
	    {
		    return (wall1PointA, wall2PointB);
	    }
	    
	    if (lastWallPointBPosition.AlmostEqual(currentWallPoint, UnityExtensions.DEFAULT_EPSILON))
	    {
		    return (wall1PointB, wall2PointA);
	    }
	    
	    if (lastWallPointBPosition.AlmostEqual(currentWallPointB, UnityExtensions.DEFAULT_EPSILON))
	    {
		    return (wall1PointB, wall2PointB);
	    }

	    return (null, null);
    }

    /// <summary>
    /// Returns null when the walls don't touch. For CENTER it returns wall1's existing point
    /// object; every other type yields a newly created world point.
    /// </summary>
    private ScpWorldPoint GetBorderPointBetweenWalls(ScpWall wall1, ScpWall wall2, ERoomBorderType roomBorderType)
    {
	    (ScpWorldPoint commonPoint1, ScpWorldPoint commonPoint2) = GetWallsCommonPoint(wall1, wall2);

	    if (commonPoint1 == null || commonPoint2 == null)
	    {
		    return null;
	    }
	    
	    if (roomBorderType == ERoomBorderType.CENTER)
	    {
		    return commonPoint1;
	    }

	    return GetNewBorderPointPosition(wall1, wall2, commonPoint1, commonPoint2, roomBorderType);
    }
    
    /// <summary>
    /// isFromWall is true for wall1 and false for wall2, and isLeftWing tells whether the corner is
    /// the wall's point A. Because wall1's direction runs into the corner and wall2's runs out of
    /// it, the side facing the shared normal flips with segment orientation, so the two thickness
    /// values swap whenever these flags differ.
    /// </summary>
    private float GetWallThicknessForBorderType(ScpWall wall, ScpWorldPoint commonPoint, bool isFromWall, ERoomBorderType borderType)
    {
	    if (borderType == ERoomBorderType.CENTER)
	    {
		    return 0;
	    }
	    
	    float iOffset = wall.GetWallThickness(true);
	    float oOffset = wall.GetWallThickness(false);

	    bool isLeftWing = wall.GetWallBaseSegment().GetPointA() == commonPoint;
	    
	    if (borderType == ERoomBorderType.INNER)
	    {
		    if (isFromWall == isLeftWing)
		    {
			    return iOffset;
		    }
		    
		    return oOffset;
	    }
	    
	    if (borderType == ERoomBorderType.OUTER)
	    {
		    if (isFromWall == isLeftWing)
		    {
			    return oOffset;
		    }
		    
		    return iOffset;
	    }
	    
	    if (borderType == ERoomBorderType.OUTER_ADAPTIVE)
	    {
		    // A wall bordering several rooms contributes no offset, so the border stays on that
		    // wall's axis.
		    if (wall.GetRooms().Count > 1)
		    {
			    return 0;
		    }
		    
		    if (isFromWall == isLeftWing)
		    {
			    return oOffset;
		    }
		    
		    return iOffset;
	    }
	    
	    return 0;
    }
    
    private ScpWorldPoint GetNewBorderPointPosition(ScpWall wall1, ScpWall wall2, ScpWorldPoint commonPoint1, ScpWorldPoint commonPoint2, ERoomBorderType roomBorderType)
    {
	    // -1 flips both normals so INNER offsets go to the side opposite OUTER and OUTER_ADAPTIVE.
	    int orientation = roomBorderType == ERoomBorderType.INNER ? -1 : 1;


	    float offsetFromWall = GetWallThicknessForBorderType(wall1, commonPoint1, true, roomBorderType);
	    float offsetFromWall2 = GetWallThicknessForBorderType(wall2, commonPoint2, false, roomBorderType);
	    
	    
	    ScpWorldPoint otherPointOfWall = wall1.GetWallBaseSegment().GetOtherWP(commonPoint1);
	    Vector3 commonPointPosition = commonPoint1.GetWorldPosition();
	    
	    // wall1's direction points into the corner and wall2's (below) points away from it, so
	    // both follow the same path through the corner and their cross products with up land on
	    // the same side. Example: direction (1,0,0) crossed with up gives normal (0,0,1).
	    Vector3 direction = (commonPointPosition - otherPointOfWall.GetWorldPosition()).normalized;
	    Vector2 direction2D = new Vector2(direction.x, direction.z).normalized;
	    Vector3 normal = Vector3.Cross(direction, Vector3.up) * orientation;

	    ScpWorldPoint otherPointOfWall2 = wall2.GetWallBaseSegment().GetOtherWP(commonPoint2);
	    Vector3 commonPoint2Position = commonPoint2.GetWorldPosition();

	    Vector3 direction2 = (otherPointOfWall2.GetWorldPosition() - commonPoint2Position).normalized;
	    Vector2 direction2D2 = new Vector2(direction2.x, direction2.z).normalized;
	    Vector3 normal2 = Vector3.Cross(direction2, Vector3.up) * orientation;
	    
	    // Each wall axis is shifted by its own offset along its normal, and the two shifted lines
	    // are intersected in the XZ plane. Example, OUTER with 0.1 on both walls from the example
	    // above: wall1 line passes (4, 0.1) along (1,0), wall2 line passes (3.9, 0) along (0,1),
	    // meeting at (3.9, 0.1).
	    Vector3 offsetPosition = commonPointPosition + normal * offsetFromWall;
	    Vector2 offsetPosition2D = new Vector2(offsetPosition.x, offsetPosition.z);
	    
	    Vector3 offsetPosition2 = commonPoint2Position + normal2 * offsetFromWall2;
	    Vector2 offsetPosition2D2 = new Vector2(offsetPosition2.x, offsetPosition2.z);

	    
	    // When the helper finds no intersection, the corner is pushed along wall1's normal by the
	    // larger of the two offsets instead.
	    if (!GeometryHelper.IntersectInfiniteLines2D(offsetPosition2D, direction2D, offsetPosition2D2, direction2D2, out Vector2 intersectPoint))
	    {
		    float maxOffset = Mathf.Max(offsetFromWall, offsetFromWall2);
		    
		    return ScpWorldPoint.CreateWorld(commonPointPosition + normal * maxOffset);
	    }
	    
	    // The 2D result is lifted back using the corner's own height.
	    return ScpWorldPoint.CreateWorld(new Vector3(intersectPoint.x, commonPointPosition.y, intersectPoint.y));
    }
    
    #endregion
}
