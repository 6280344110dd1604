/*
 * Holds the linked data model for clipping two 2D polygons: surface points, the edges joining
 * them, intersection points tying a target edge to a cutting edge, and a parameter bundle. The
 * bundle carries the point, edge and intersection lists together with plane data. Constructing an
 * ScpEdge sets pointA.nextEdge and pointB.previousEdge, so edges built in order chain the points
 * into a loop that can be walked. An intersection point binds itself to its surface points through
 * their intersectionPoint fields, and Destroy undoes that link and unregisters it from both edges.
 * IDs come from static counters shared by every instance.
 */
using System.Collections.Generic;

using UnityEngine;
using ByteCobra.Logging;

public class ScpIntersectionPoint {
  /// <summary>
  /// Shared across all instances and only ever incremented here, so IDs keep rising across clipping
  /// runs; the first ID is 0.
  /// </summary>
  public static int maxID = -1;
  public Vector2 position;
  public int id;
  public bool isFromCutSurface;
  public ScpEdge targetSurfaceEdge;
  public ScpEdge cuttingSurfaceEdge;
  public ScpSurfacePoint intersectionSurfacePoint;
  public ScpSurfacePoint previousCuttingPoint;

  //One intersection point is created for both target and cutting surface, but can have 2 different surface points
  //If cuttingSurfacePoint is null, intersectionSurfacePoint is the ScpSurfacePoint at the position of the intersection
  //otherwise intersectionSurfacePoint is the ScpSurfacePoint at the position of the intersection in the target surface
  //and cuttingSurfacePoint is the ScpSurfacePoint at the position of the intersection in the cutting surface
  public ScpIntersectionPoint(Vector2 position, bool isFromCutSurface, ScpEdge targetSurfaceEdge, ScpEdge cuttingSurfaceEdge, ScpSurfacePoint previousCuttingPoint, ScpSurfacePoint intersectionSurfacePoint = null, ScpSurfacePoint cuttingSurfacePoint = null) {
    id = maxID + 1;
    maxID++;
    this.position = position;
    this.isFromCutSurface = isFromCutSurface;
    this.targetSurfaceEdge = targetSurfaceEdge;
    this.cuttingSurfaceEdge = cuttingSurfaceEdge;
    this.previousCuttingPoint = previousCuttingPoint;
    // When no existing surface point is given, a fresh INTERSECTION-state point is created at the
    // crossing position with the same isFromCutSurface flag.
    if (intersectionSurfacePoint == null) {
      this.intersectionSurfacePoint = new ScpSurfacePoint(position, EPointState.INTERSECTION, isFromCutSurface);
    }
    else {
      this.intersectionSurfacePoint = intersectionSurfacePoint;
    }
    // The back-link is set on whichever point ended up in intersectionSurfacePoint, then also on
    // the cutting-side point if one is given, so both can reach this object. The constructor does
    // not add itself to either edge's intersectionPoints list.
    this.intersectionSurfacePoint.intersectionPoint = this;
    if (cuttingSurfacePoint != null) {
      cuttingSurfacePoint.intersectionPoint = this;
    }
  }

  /// <summary>
  /// Only intersectionSurfacePoint's back-link is cleared, because the cutting-side point is not
  /// kept in a field. Removal from each edge list is by reference and does nothing if the point is
  /// absent.
  /// </summary>
  public void Destroy() {
    if (intersectionSurfacePoint != null) {
      intersectionSurfacePoint.intersectionPoint = null;
    }

    if (targetSurfaceEdge != null) {
      targetSurfaceEdge.intersectionPoints.Remove(this);
    }
    if (cuttingSurfaceEdge != null) {
      cuttingSurfaceEdge.intersectionPoints.Remove(this);
    }
  }
}

public class ScpSurfacePoint {
  public static int maxID = -1;
  public Vector2 position;
  public int id;
  public EPointState pointState;
  public bool isFromCutSurface;
  public ScpEdge previousEdge;
  public ScpEdge nextEdge;
  public ScpIntersectionPoint intersectionPoint;
  public bool isUsed;

  public ScpSurfacePoint(Vector2 position, EPointState pointState, bool isFromCutSurface) {
    id = maxID + 1;
    maxID++;
    this.position = position;
    this.pointState = pointState;
    this.isFromCutSurface = isFromCutSurface;
    isUsed = false;
  }

  /// <summary>
  /// The copy gets a new ID from the constructor but shares the same edges and intersection point.
  /// Those edges still refer to the original point, not the copy.
  /// </summary>
  public ScpSurfacePoint Clone() {
    return new ScpSurfacePoint(position, pointState, isFromCutSurface) {
      previousEdge = previousEdge,
      nextEdge = nextEdge,
      intersectionPoint = intersectionPoint,
      isUsed = isUsed
    };
  }
}

public class ScpEdge {
  public List<ScpIntersectionPoint> intersectionPoints;
  public ScpSurfacePoint pointA;
  public ScpSurfacePoint pointB;

  /// <summary>
  /// True if the position is almost equal to either endpoint; a position in the edge's interior
  /// gives false.
  /// </summary>
  public bool IsPartOfEdge(Vector2 position) {
    return pointA.position.AlmostEqual(position) || pointB.position.AlmostEqual(position);
  }

  /// <summary>
  /// Because both ends are wired, a point's nextEdge and previousEdge are whichever edges were last
  /// built with it as pointA and as pointB.
  /// </summary>
  public ScpEdge(ScpSurfacePoint pointA, ScpSurfacePoint pointB) {
    this.pointA = pointA;
    this.pointA.nextEdge = this;
    this.pointB = pointB;
    this.pointB.previousEdge = this;
    this.intersectionPoints = new List<ScpIntersectionPoint>();
  }
}

public class ScpSurfaceCuttingParams {
  public ScpSurface targetSurface;
  public ScpSurface cuttingSurface;
  public List<ScpSurfacePoint> targetSurfacePoints;
  public List<ScpSurfacePoint> cuttingSurfacePoints;
  public List<ScpEdge> targetSurfaceEdges;
  public List<ScpEdge> cuttingSurfaceEdges;
  public List<ScpIntersectionPoint> intersectionPoints;
  public Vector3 horizontalWorldDir;
  public Vector3 verticalWorldDir;
  public Vector3 normal;
  public float normalOffset;
  public ScpMBEntity parentEntity;

  /// <summary>
  /// Builds two listings with coordinates rounded to two decimals. The first adds each point's
  /// state; the second, under the EXCEL marker, gives bare "x, y" lines.
  /// </summary>
  public string GetDebugInfo() {
    string debugInfo = "Target surface points : ";
    foreach (ScpSurfacePoint point in targetSurfacePoints) {
      debugInfo += "\n" + point.position.x.ToString("0.00") + ", " + point.position.y.ToString("0.00") + " " + point.pointState.ToString();
    }
    debugInfo += "\n";
    debugInfo += "Cutting surface points : ";
    foreach (ScpSurfacePoint point in cuttingSurfacePoints) {
      debugInfo += "\n" + point.position.x.ToString("0.00") + ", " + point.position.y.ToString("0.00") + " " + point.pointState.ToString();
    }

    debugInfo += "\n============= EXCEL ================\n";

    debugInfo += "Target surface points : ";
    foreach (ScpSurfacePoint point in targetSurfacePoints) {
      debugInfo += "\n" + point.position.x.ToString("0.00") + ", " + point.position.y.ToString("0.00");
    }
    debugInfo += "\n";
    debugInfo += "Cutting surface points : ";
    foreach (ScpSurfacePoint point in cuttingSurfacePoints) {
      debugInfo += "\n" + point.position.x.ToString("0.00") + ", " + point.position.y.ToString("0.00");
    }

    return debugInfo;
  }

  public ScpSurfaceCuttingParams(ScpSurface targetSurface, ScpSurface cuttingSurface, List<ScpSurfacePoint> targetSurfacePoints, List<ScpSurfacePoint> cuttingSurfacePoints, List<ScpEdge> targetSurfaceEdges, List<ScpEdge> cuttingSurfaceEdges, List<ScpIntersectionPoint> intersectionPoints, Vector3 horizontalWorldDir, Vector3 verticalWorldDir, ScpMBEntity parentEntity, float normalOffset, Vector3 normal) {
    this.targetSurface = targetSurface;
    this.cuttingSurface = cuttingSurface;
    this.targetSurfacePoints = targetSurfacePoints;
    this.cuttingSurfacePoints = cuttingSurfacePoints;
    this.targetSurfaceEdges = targetSurfaceEdges;
    this.cuttingSurfaceEdges = cuttingSurfaceEdges;
    this.intersectionPoints = intersectionPoints;
    this.horizontalWorldDir = horizontalWorldDir;
    this.verticalWorldDir = verticalWorldDir;
    this.parentEntity = parentEntity;
    this.normalOffset = normalOffset;
    this.normal = normal;
  }

  /// <summary>
  /// Matches by position with AlmostEqual, not by reference, and returns the first hit or null.
  /// With shouldBePointAInEdge true it finds the edge starting at the point, otherwise the edge
  /// ending there; shouldBeCuttingEdge picks which edge list is searched.
  /// </summary>
  public ScpEdge FindEdgeWithPoint(ScpSurfacePoint pointToFind, bool shouldBeCuttingEdge, bool shouldBePointAInEdge) {
    if (shouldBeCuttingEdge) {
      return cuttingSurfaceEdges.Find(x => (x.pointA.position.AlmostEqual(pointToFind.position) && shouldBePointAInEdge) || (x.pointB.position.AlmostEqual(pointToFind.position) && !shouldBePointAInEdge));
    }
    else {
      return targetSurfaceEdges.Find(x => (x.pointA.position.AlmostEqual(pointToFind.position) && shouldBePointAInEdge) || (x.pointB.position.AlmostEqual(pointToFind.position) && !shouldBePointAInEdge));
    }
  }
}
