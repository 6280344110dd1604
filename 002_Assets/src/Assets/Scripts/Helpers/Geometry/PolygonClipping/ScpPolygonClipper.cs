/*
 * Clips one planar surface against another and rebuilds the resulting pieces as surfaces.
 * ClipSurfaces first projects both border loops into the target surface's 2D basis and forces both
 * to clockwise winding. It then normalizes the combined point set, nudges any vertex that lies on
 * the other polygon's edges, and runs GreinerHormann as an intersection or a difference. The 2D
 * results are unnormalized and lifted back into world space using the same origin and axes.
 * ArePolygonIntersecting is a separate separating-axis overlap test on 2D polygons.
 */
using System.Collections.Generic;

using UnityEngine;

using Habrador_Computational_Geometry;

using ByteCobra.Logging;

public static class ScpPolygonClipper {
  /// <summary>
  /// Each resulting piece takes the target's parent entity, plane and axes; the cutting surface
  /// contributes only its outline. Returns null when the 2D clip yields null.
  /// </summary>
  public static List<ScpSurface> ClipSurfaces(ScpSurface targetSurface, ScpSurface cuttingSurface, ESurfaceCuttingMode cuttingMode) {
    Vector3 targetSurfaceNormal = targetSurface.GetWorldSurfaceNormal();
    Vector3 cuttingSurfaceNormal = cuttingSurface.GetWorldSurfaceNormal();
    // A mismatch in direction is only logged, and clipping still proceeds in the target's plane.
    if (!targetSurfaceNormal.AlmostEqual(cuttingSurfaceNormal)) {
      Log.Warning("The surfaces are not in the same direction");
    }

    (List<Vector2> targetSurface2DPoints, List<Vector2> cuttingSurface2DPoints) = GetSurfaces2DPoints(targetSurface, cuttingSurface);

    //make sure both polygons are clockwise
    if (!GeometryHelper.IsPolygonClockwise(targetSurface2DPoints)) {
      // Reverse works in place on the projected lists, so every step below sees the points in
      // clockwise order.
      targetSurface2DPoints.Reverse();
    }
    if (!GeometryHelper.IsPolygonClockwise(cuttingSurface2DPoints)) {
      cuttingSurface2DPoints.Reverse();
    }

    ScpWeilerAthertonPolygonClipper.ClipPolygons(targetSurface2DPoints, cuttingSurface2DPoints, cuttingMode);

    // The 2D points are copied into MyVector2 lists for the GreinerHormann-based overload below.
    List<MyVector2> targetSurface2DPointsMy = new List<MyVector2>();
    List<MyVector2> cuttingSurface2DPointsMy = new List<MyVector2>();
    foreach (Vector2 point in targetSurface2DPoints) {
      targetSurface2DPointsMy.Add(point.ToMyVector2());
    }
    foreach (Vector2 point in cuttingSurface2DPoints) {
      cuttingSurface2DPointsMy.Add(point.ToMyVector2());
    }
    // Any mode other than INTERSECTION is treated as DIFFERENCE.
    BooleanOperation booleanOp = cuttingMode == ESurfaceCuttingMode.INTERSECTION ? BooleanOperation.INTERSECTION : BooleanOperation.DIFFERENCE;
    List<List<MyVector2>> gerinerSurfaces = ClipSurfaces(targetSurface2DPointsMy, cuttingSurface2DPointsMy, booleanOp);
    if (gerinerSurfaces == null) {
      return null;
    }

    List<ScpSurface> clippedSurfaces = new List<ScpSurface>();
    foreach (List<MyVector2> surface2DPoints in gerinerSurfaces) {
      // Each piece is lifted with the target's first border point as origin and the target's axes.
      // This is the same basis used in GetSurfaces2DPoints, so 2D coordinates map back onto the
      // original plane.
      ScpSurface surface = ConvertPolygonToSurface(surface2DPoints, targetSurface.GetSurfaceParentEntity(), targetSurface.GetBorderPoints()[0].GetWorldPosition(), targetSurface.GetSurfaceHorizontalWorldDirection(), targetSurface.GetSurfaceVerticalWorldDirection(), targetSurface.GetWorldSurfaceNormal());
      // A clipped loop can come back with the opposite winding, which flips the computed normal;
      // reversing its border points restores the target's facing.
      if (!surface.GetWorldSurfaceNormal().AlmostEqual(targetSurfaceNormal)) {
        surface.ReverseBorderPoints();
    }
      clippedSurfaces.Add(surface);
    }

    return clippedSurfaces;
  }

  /// <summary>
  /// Works purely in 2D and returns one point list per resulting polygon, in the caller's 2D units.
  /// </summary>
  public static List<List<MyVector2>> ClipSurfaces(List<MyVector2> targetSurface2DPoints, List<MyVector2> cuttingSurface2DPoints, BooleanOperation booleanOperation) {
    //normalize the vertex coordinates
    List<MyVector2> all2DPoints = new List<MyVector2>();
    all2DPoints.AddRange(targetSurface2DPoints);
    all2DPoints.AddRange(cuttingSurface2DPoints);
    // One normalizer is built from both polygons so they share a single transform, and that same
    // transform is undone on every result.
    Normalizer2 norm = new Normalizer2(all2DPoints);
    List<MyVector2> targetSurface2DPointsNormalized = norm.Normalize(targetSurface2DPoints);
    List<MyVector2> cuttingSurface2DPointsNormalized = norm.Normalize(cuttingSurface2DPoints);

    //Test for degeneracies
    while (HasDegeneracies(targetSurface2DPointsNormalized, cuttingSurface2DPointsNormalized)) {
      Log.Debug("The polygons have degeneracies");
    }

    //process the polygons using normalized float coordinates
    List<List<MyVector2>> vertices_loc_gh = GreinerHormann.ClipPolygons(targetSurface2DPointsNormalized, cuttingSurface2DPointsNormalized, booleanOperation, true);

    //unnormalize the results
    List<List<MyVector2>> gerinerSurfaces = new List<List<MyVector2>>();
    foreach (List<MyVector2> polygon in vertices_loc_gh) {
      // Results come back in normalized space and must be mapped back with the same Normalizer2
      // instance.
      List<MyVector2> pointsUnnormalized = norm.UnNormalize(polygon);
      gerinerSurfaces.Add(pointsUnnormalized);
    }

    return gerinerSurfaces;
  }

  /// <summary>
  /// Both outlines are expressed in the target surface's basis, with its first border point as
  /// origin and its horizontal and vertical directions as axes, so the cutting points land in the
  /// same 2D frame.
  /// </summary>
  private static (List<Vector2> targetSurface2DPoints, List<Vector2> cuttingSurface2DPoints) GetSurfaces2DPoints(ScpSurface targetSurface, ScpSurface cuttingSurface) {
    Vector3 worldOrigin = targetSurface.GetBorderPoints()[0].GetWorldPosition();
    Vector3 worldHorizontal = targetSurface.GetSurfaceHorizontalWorldDirection();
    Vector3 worldVertical = targetSurface.GetSurfaceVerticalWorldDirection();

    List<Vector2> targetSurface2DPoints = new List<Vector2>();
    foreach (ScpWorldPoint borderPoint in targetSurface.GetBorderPoints()) {
      Vector2 pointIn2D = borderPoint.GetWorldPosition().ConvertIn2DBase(worldOrigin, worldHorizontal, worldVertical);
      targetSurface2DPoints.Add(pointIn2D);
    }
    List<Vector2> cuttingSurface2DPoints = new List<Vector2>();
    foreach (ScpWorldPoint borderPoint in cuttingSurface.GetBorderPoints()) {
      Vector2 pointIn2D = borderPoint.GetWorldPosition().ConvertIn2DBase(worldOrigin, worldHorizontal, worldVertical);
      cuttingSurface2DPoints.Add(pointIn2D);
    }

    return (targetSurface2DPoints, cuttingSurface2DPoints);
  }

  /// <summary>
  /// Mutates the passed polygon: consecutive points that are almost equal are collapsed, including
  /// the last-to-first pair through the modulo. Example: for A, A', B with A≈A', i=0 removes A and
  /// i steps back, so A' is then compared with B.
  /// </summary>
  private static ScpSurface ConvertPolygonToSurface(List<MyVector2> polygon, ScpMBEntity parentMbEntity, Vector3 worldOrigin, Vector3 worldHorizontal, Vector3 worldVertical, Vector3 worldNormal) {
    for (int i = 0; i < polygon.Count; i++) {
      MyVector2 point = polygon[i];
      MyVector2 nextPoint = polygon[(i + 1) % polygon.Count];
      if (point.AlmostEqual(nextPoint)) {
        polygon.RemoveAt(i);
        i--;
      }
    }

    // This is the plane's offset from the world origin along the normal, passed to
    // ConvertToWorldPos for each point.
    float normalOffset = Vector3.Dot(worldOrigin, worldNormal);

    List<ScpWorldPoint> borderPoints = new List<ScpWorldPoint>();
    foreach (MyVector2 point2d in polygon) {
      ScpWorldPoint borderPoint = ScpWorldPoint.CreateWorld(ConvertToWorldPos(point2d.ToVector2(), worldOrigin, worldHorizontal, worldVertical, normalOffset, worldNormal), parentMbEntity, parentMbEntity);
      borderPoints.Add(borderPoint);
    }
    // The caller compares this surface's normal with the target's and may reverse its border
    // points.
    return new ScpSurface(borderPoints, parentMbEntity, worldHorizontal, worldVertical);
  }

  private static Vector3 ConvertToWorldPos(Vector2 pointIn2D, Vector3 origin, Vector3 horizontalDir, Vector3 verticalDir, float normalOffset, Vector3 normal) {
    // The point is mapped with ConvertIn3DBase, then shifted along the normal by normalOffset
    // minus the origin's own offset along the normal.
    return ((pointIn2D.ConvertIn3DBase(origin, horizontalDir, verticalDir) + (normal * normalOffset)) - (normal * Vector3.Dot(origin, normal)));
  }

  /// <summary>
  /// Checks target vertices against cutting edges first, then the reverse. The first vertex found
  /// on an edge is pushed 0.001 normalized units along that edge's perpendicular, in place, and
  /// true is returned so the caller loops again.
  /// </summary>
  private static bool HasDegeneracies(List<MyVector2> targetSurface2DPointsNormalized, List<MyVector2> cuttingSurface2DPointsNormalized) {
    for (int i = 0; i < targetSurface2DPointsNormalized.Count; i++) {
      MyVector2 point = targetSurface2DPointsNormalized[i];
      MyVector2 edgePerpendicularDir;
      if (IsPointOnEdge(point, cuttingSurface2DPointsNormalized, out edgePerpendicularDir)) {
        targetSurface2DPointsNormalized[i] = targetSurface2DPointsNormalized[i] + edgePerpendicularDir * 0.001f;
        return true;
      }
    }

    for (int i = 0; i < cuttingSurface2DPointsNormalized.Count; i++) {
      MyVector2 point = cuttingSurface2DPointsNormalized[i];
      MyVector2 edgePerpendicularDir;
      if (IsPointOnEdge(point, targetSurface2DPointsNormalized, out edgePerpendicularDir)) {
        cuttingSurface2DPointsNormalized[i] = cuttingSurface2DPointsNormalized[i] + edgePerpendicularDir * 0.001f;
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Returns at the first edge, in order, whose segment contains the point. The out direction is a
  /// unit perpendicular to that edge and stays the zero vector when no edge matches.
  /// </summary>
  private static bool IsPointOnEdge(MyVector2 point, List<MyVector2> polygon, out MyVector2 edgePerpendicularDir) {
    edgePerpendicularDir = new MyVector2();

    for (int i = 0; i < polygon.Count; i++) {
      MyVector2 edgeStart = polygon[i];
      MyVector2 edgeEnd = polygon[(i + 1) % polygon.Count];

      if (GeometryHelper.Is2DPointOnSegment(point.ToVector2(), edgeStart.ToVector2(), edgeEnd.ToVector2())) {
        edgePerpendicularDir = (edgeEnd - edgeStart).Normalized();
        // Rotating the unit edge direction (x, y) to (-y, x) gives the perpendicular; for example,
        // direction (1, 0) becomes (0, 1).
        edgePerpendicularDir = new MyVector2(-edgePerpendicularDir.y, edgePerpendicularDir.x);

        // The perpendicular's sign is flipped when IsPointLeftOfVector reports the point as left
        // of the edge.
        if (_Geometry.IsPointLeftOfVector(edgeStart, edgeEnd, point)) {
          edgePerpendicularDir = -edgePerpendicularDir;
        }
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Separating-axis test: two convex polygons are disjoint exactly when their projections onto
  /// some edge normal do not overlap, so a single separating axis is enough to return false. Fewer
  /// than three points on either side also returns false.
  /// </summary>
  public static bool ArePolygonIntersecting(List<Vector2> polygon1, List<Vector2> polygon2) {
    if (polygon1.Count < 3 || polygon2.Count < 3) {
      return false;
    }

    //Projection on all normal of edges to test if they are overlapping
    for (int i = 0; i < polygon1.Count; i++) {
      Vector2 edgeDirection = polygon1[(i + 1) % polygon1.Count] - polygon1[i];
      // The normal is not normalized; because both polygons are projected onto the same axis, its
      // scale does not change the overlap result.
      Vector2 edgeNormal = new Vector2(-edgeDirection.y, edgeDirection.x);
      if (!IsProjectionOverlap(polygon1, polygon2, edgeNormal)) {
        return false;
      }
    }

    for (int i = 0; i < polygon2.Count; i++) {
      Vector2 edgeDirection = polygon2[(i + 1) % polygon2.Count] - polygon2[i];
      Vector2 edgeNormal = new Vector2(-edgeDirection.y, edgeDirection.x);
      if (!IsProjectionOverlap(polygon1, polygon2, edgeNormal)) {
        return false;
      }
    }

    return true;
  }

  private static bool IsProjectionOverlap(List<Vector2> polygon1, List<Vector2> polygon2, Vector2 axis) {
    ProjectPolygon(polygon1, axis, out float minPolygon1, out float maxPolygon1);
    ProjectPolygon(polygon2, axis, out float minPolygon2, out float maxPolygon2);
    // Touching intervals count as overlapping, since only a strict gap separates them.
    return !(maxPolygon1 < minPolygon2 || maxPolygon2 < minPolygon1);
  }

  /// <summary>
  /// Needs at least one point, because polygon[0] seeds both bounds; ArePolygonIntersecting only
  /// calls it with three or more.
  /// </summary>
  private static void ProjectPolygon(List<Vector2> polygon, Vector2 axis, out float min, out float max) {
    min = Vector2.Dot(polygon[0], axis);
    max = min;
    for (int i = 1; i < polygon.Count; i++) {
      float projection = Vector2.Dot(polygon[i], axis);
      if (projection < min) {
        min = projection;
      }
      else if (projection > max) {
        max = projection;
      }
    }
  }
}
