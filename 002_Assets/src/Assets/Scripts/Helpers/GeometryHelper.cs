/*
 * Static 2D and 3D geometry routines. They cover point and segment tests, line intersections,
 * nearest points, plane fitting, polygon orientation, containment, validity, offsetting and
 * simplification, Clipper2 unions, ear-clipping triangulation, splitting of long triangle edges,
 * and renderer bounds. Most 2D tests are built on DistanceToSegment and on the Cross and
 * Orientation determinants, with EPSILON as the default distance tolerance. Intersection and area
 * code works in double, and parallel tests scale their thresholds by the vector lengths, so the
 * answer does not depend on units. The triangle routines return flat index lists read three at a
 * time, keeping the input winding.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using Clipper2Lib;
using UnityEngine;

// Computational geometry used by the entities, tools, cutting helpers and geometry data builders.
// 2D conventions: (x, y) as in Unity's X/Y plane; a polygon is clockwise when its signed (shoelace) area is negative.
// 3D conventions: a polygon is clockwise seen from the side its winding normal (sum of the edge cross products) points to,
// which is the side a Unity triangle (a, b, c) faces.
public static class GeometryHelper
{
    /// <summary>
    /// Default distance tolerance for point-on-segment and border tests. IsPolygonValid also uses
    /// its square (1e-8) as the minimum area.
    /// </summary>
    private const float EPSILON = 0.0001f;
    /// <summary>
    /// Largest distance a point may have from the fitted plane in AreWorldPointsOnSamePlane.
    /// </summary>
    private const float PLANE_EPSILON = 0.001f;
    /// <summary>
    /// Decimals Clipper keeps, so union coordinates are rounded to 0.0001.
    /// </summary>
    private const int CLIPPER_DECIMAL_PRECISION = 4;

    //-------------- SEGMENTS AND LINES --------------

    public static bool Is2DPointOnSegment(Vector2 point, Vector2 segmentStart, Vector2 segmentEnd, float epsilon = EPSILON)
    {
        // A distance test, so a point within epsilon past either end still counts as on the
        // segment.
        return DistanceToSegment(point, segmentStart, segmentEnd) <= epsilon;
    }

    public static bool Is3DPointOnSegment(Vector3 point, Vector3 segmentStart, Vector3 segmentEnd, float epsilon = EPSILON)
    {
        // The 3D equivalent, using the nearest point clamped to the segment.
        return Vector3.Distance(point, NearestPointOnFiniteLine(segmentStart, segmentEnd, point)) <= epsilon;
    }

    public static bool Is3DPointOnPolygonBorder(Vector3 point, List<Vector3> polygon, float epsilon = EPSILON)
    {
        for (int i = 0; i < polygon.Count; i++)
        {
            // The modulo wraps the last point back to the first, so the polygon is closed without
            // repeating its first point.
            if (Is3DPointOnSegment(point, polygon[i], polygon[(i + 1) % polygon.Count], epsilon))
            {
                return true;
            }
        }

        return false;
    }

    public static bool Is2DPointLeftOfLine(Vector2 linePointA, Vector2 linePointB, Vector2 point)
    {
        // A positive cross product means a counterclockwise turn, and collinear points return
        // false. For A(0,0), B(1,0), P(0,1), the cross is 1·1 − 0·0 = 1, so P is on the left.
        return Cross(linePointB - linePointA, point - linePointA) > 0;
    }

    public static bool AreLinesParallel(Vector2 line1Start, Vector2 line1End, Vector2 line2Start, Vector2 line2End, float epsilon = EPSILON)
    {
        // After normalizing, the cross product is the sine of the angle between the lines. A
        // zero-length line normalizes to the zero vector and is reported as parallel.
        Vector2 direction1 = (line1End - line1Start).normalized;
        Vector2 direction2 = (line2End - line2Start).normalized;
        return Mathf.Abs(Cross(direction1, direction2)) <= epsilon;
    }

    // Intersection of the segments [a1, a2] and [b1, b2], ends included (within epsilon). Parallel segments do not intersect.
    public static bool IntersectLineSegments2D(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2, out Vector2 intersection, float epsilon = EPSILON)
    {
        intersection = Vector2.zero;
        // r and s are the direction vectors of the two segments, and the denominator is their 2D
        // cross product.
        double rx = a2.x - a1.x, ry = a2.y - a1.y;
        double sx = b2.x - b1.x, sy = b2.y - b1.y;
        double rLength = Math.Sqrt(rx * rx + ry * ry);
        double sLength = Math.Sqrt(sx * sx + sy * sy);
        double denominator = rx * sy - ry * sx;
        // Rejects angles whose sine is at most 1e-9, measured relative to the lengths, as well as
        // zero-length segments. Collinear segments therefore never report an intersection.
        if (Math.Abs(denominator) <= 1e-9 * rLength * sLength || rLength <= 0 || sLength <= 0)
        {
            return false;
        }

        double qx = b1.x - a1.x, qy = b1.y - a1.y;
        // t is the position along the first segment and u along the second; each lies in [0, 1]
        // inside its segment.
        double t = (qx * sy - qy * sx) / denominator;
        double u = (qx * ry - qy * rx) / denominator;
        // The distance epsilon is turned into parameter units. For a segment of length 2 and
        // epsilon 0.0001, the margin is 0.00005, so ends missing by up to 0.0001 still count.
        double tMargin = epsilon / rLength;
        double uMargin = epsilon / sLength;
        if (t < -tMargin || t > 1 + tMargin || u < -uMargin || u > 1 + uMargin)
        {
            return false;
        }

        intersection = new Vector2((float)(a1.x + t * rx), (float)(a1.y + t * ry));
        return true;
    }

    // Intersection of the infinite lines (point1, direction1) and (point2, direction2); false when they are parallel.
    public static bool IntersectInfiniteLines2D(Vector2 point1, Vector2 direction1, Vector2 point2, Vector2 direction2, out Vector2 intersection)
    {
        intersection = Vector2.zero;
        // This is the cross product of the two directions; the threshold below is scaled by their
        // magnitudes, so the directions need not be unit vectors.
        double denominator = (double)direction1.x * direction2.y - (double)direction1.y * direction2.x;
        if (Math.Abs(denominator) <= 1e-9 * direction1.magnitude * direction2.magnitude || denominator == 0)
        {
            return false;
        }

        double qx = point2.x - point1.x, qy = point2.y - point1.y;
        double t = (qx * direction2.y - qy * direction2.x) / denominator;
        // The result is point1 + t·direction1, with t measured in units of direction1's length.
        intersection = new Vector2((float)(point1.x + t * direction1.x), (float)(point1.y + t * direction1.y));
        return true;
    }

    // True when the diagonal [diagonalStart, diagonalEnd] and the edge [edgeStart, edgeEnd] cross or touch anywhere
    // except at an end they share.
    public static bool DiagonalIntersectWithPolygonEdge(Vector2 diagonalStart, Vector2 diagonalEnd, Vector2 edgeStart, Vector2 edgeEnd)
    {
        // A proper crossing needs each segment's ends strictly on opposite sides of the other
        // segment. Collinear or touching cases fall through to the end tests.
        double o1 = Orientation(diagonalStart, diagonalEnd, edgeStart);
        double o2 = Orientation(diagonalStart, diagonalEnd, edgeEnd);
        double o3 = Orientation(edgeStart, edgeEnd, diagonalStart);
        double o4 = Orientation(edgeStart, edgeEnd, diagonalEnd);
        if (o1 * o2 < 0 && o3 * o4 < 0)
        {
            return true;
        }

        // Touching means an end lies within EPSILON of the other segment without being one of its
        // ends. Diagonal (0,0)-(2,0) and edge (1,0)-(1,1) have no proper crossing, but (1,0) lies
        // inside the diagonal, so this returns true.
        return IsEndTouchingOtherSegment(edgeStart, diagonalStart, diagonalEnd)
               || IsEndTouchingOtherSegment(edgeEnd, diagonalStart, diagonalEnd)
               || IsEndTouchingOtherSegment(diagonalStart, edgeStart, edgeEnd)
               || IsEndTouchingOtherSegment(diagonalEnd, edgeStart, edgeEnd);
    }

    // The polygon is given as its list of border points in order (a closed loop repeats its first point at the end).
    public static bool IsSegmentCuttingPolygon(List<Vector2> polygon, Vector2 segmentStart, Vector2 segmentEnd)
    {
        // Only consecutive pairs are tested, so the closing edge is checked only when the list
        // repeats its first point at the end.
        for (int i = 0; i + 1 < polygon.Count; i++)
        {
            if (DiagonalIntersectWithPolygonEdge(segmentStart, segmentEnd, polygon[i], polygon[i + 1]))
            {
                return true;
            }
        }

        return false;
    }

    //-------------- NEAREST POINTS --------------

    public static Vector3 NearestPointOnFiniteLine(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
    {
        Vector3 line = lineEnd - lineStart;
        float lengthSquared = Vector3.Dot(line, line);
        // A zero-length segment reduces to its start point.
        if (lengthSquared <= 0)
        {
            return lineStart;
        }

        // The projection parameter is clamped to [0, 1] to stay between the two ends.
        float t = Mathf.Clamp01(Vector3.Dot(point - lineStart, line) / lengthSquared);
        return lineStart + line * t;
    }

    public static Vector3 NearestPointOnHalfFiniteLine(Vector3 lineOrigin, Vector3 lineDirection, Vector3 point)
    {
        float lengthSquared = Vector3.Dot(lineDirection, lineDirection);
        if (lengthSquared <= 0)
        {
            return lineOrigin;
        }

        // Clamped only below, so the result can run past lineOrigin in the direction's sense but
        // never behind it.
        float t = Mathf.Max(0f, Vector3.Dot(point - lineOrigin, lineDirection) / lengthSquared);
        return lineOrigin + lineDirection * t;
    }

    public static Vector3 GetNearestPointOnAxis(Vector3 pointOnAxis, Vector3 axisDirection, Vector3 point)
    {
        float lengthSquared = Vector3.Dot(axisDirection, axisDirection);
        if (lengthSquared <= 0)
        {
            return pointOnAxis;
        }

        // Not clamped: this is the projection onto the infinite axis, and the direction need not
        // be unit length.
        return pointOnAxis + axisDirection * (Vector3.Dot(point - pointOnAxis, axisDirection) / lengthSquared);
    }

    // Point of the segment [segmentStart, segmentEnd] (of its line when shouldClampToSegment is false) closest to the ray,
    // the ray being followed up to maxRayDistance.
    public static Vector3 GetNearestPointBetweenSegmentAndRay(Vector3 segmentStart, Vector3 segmentEnd, Ray ray, bool shouldClampToSegment, out float distanceFromRay, float maxRayDistance)
    {
        Vector3 segment = segmentEnd - segmentStart;
        Vector3 rayDirection = ray.direction;
        Vector3 fromRayOrigin = segmentStart - ray.origin;
        // These dot products define the closest points of two lines: t along the segment and s
        // along the ray.
        float a = Vector3.Dot(segment, segment);
        float b = Vector3.Dot(segment, rayDirection);
        float c = Vector3.Dot(segment, fromRayOrigin);
        float e = Vector3.Dot(rayDirection, rayDirection);
        float f = Vector3.Dot(rayDirection, fromRayOrigin);

        float t = 0f;
        float s;
        // A zero-length segment: the closest ray point is the projection of segmentStart, clamped
        // to [0, maxRayDistance].
        if (a <= 0f)
        {
            s = e > 0f ? Mathf.Clamp(f / e, 0f, maxRayDistance) : 0f;
        }
        else
        {
            float denominator = a * e - b * b;
            // The denominator equals |segment|²·|direction|²·sin² of the angle between them. When
            // the two are near parallel, t stays 0, so the search starts from segmentStart.
            if (denominator > 1e-9f * a * e)
            {
                t = (b * f - c * e) / denominator;
                if (shouldClampToSegment)
                {
                    t = Mathf.Clamp01(t);
                }
            }

            // Unity keeps a Ray's direction normalized, so s is a distance along the ray. If s
            // falls outside [0, maxRayDistance], it is clamped, and t is recomputed as the segment
            // point closest to that clamped ray point.
            s = e > 0f ? (b * t + f) / e : 0f;
            if (s < 0f || s > maxRayDistance)
            {
                s = Mathf.Clamp(s, 0f, maxRayDistance);
                t = (b * s - c) / a;
                if (shouldClampToSegment)
                {
                    t = Mathf.Clamp01(t);
                }
            }
        }

        Vector3 pointOnSegment = segmentStart + segment * t;
        Vector3 pointOnRay = ray.origin + rayDirection * s;
        // The distance between the two closest points, returned alongside the segment point.
        distanceFromRay = Vector3.Distance(pointOnSegment, pointOnRay);
        return pointOnSegment;
    }

    //-------------- PLANES --------------

    public static Vector3 GetBorderPointsNormal(List<ScpWorldPoint> borderPoints)
    {
        // Returns the zero vector when there are fewer than three points or all are collinear.
        return GetWindingNormal(GetWorldPositions(borderPoints)).normalized;
    }

    public static bool AreWorldPointsOnSamePlane(List<ScpWorldPoint> worldPoints, out Plane plane)
    {
        List<Vector3> positions = GetWorldPositions(worldPoints);
        // On failure the plane still gets a value: normal up, through the first point, or through
        // the origin for an empty list.
        Vector3 origin = positions.Count > 0 ? positions[0] : Vector3.zero;
        Vector3 windingNormal = GetWindingNormal(positions);
        if (positions.Count < 3 || windingNormal.magnitude <= 1e-8f)
        {
            plane = new Plane(Vector3.up, origin);
            return false;
        }

        Vector3 normal = windingNormal.normalized;
        plane = new Plane(normal, origin);
        foreach (Vector3 position in positions)
        {
            // Every point must lie within PLANE_EPSILON of the plane through the first point along
            // the winding normal.
            if (Mathf.Abs(Vector3.Dot(position - origin, normal)) > PLANE_EPSILON)
            {
                return false;
            }
        }

        return true;
    }

    public static Vector3 GetClosestPointOnPlane(Vector3 point, Plane plane, Vector3 pointOnPlane)
    {
        Vector3 normal = plane.normal;
        // Projects along plane.normal through pointOnPlane. The plane's own distance is not read,
        // so pointOnPlane decides where the plane lies.
        return point - normal * Vector3.Dot(point - pointOnPlane, normal);
    }

    //-------------- POLYGONS --------------

    public static bool IsPolygonClockwise(List<Vector2> polygon)
    {
        // Shoelace sign: (0,0), (0,1), (1,1), (1,0) has area −1, so it is clockwise with y
        // pointing up.
        return GetSignedArea(polygon) < 0;
    }

    public static bool IsPolygonClockwise(List<Vector2Int> polygon)
    {
        return IsPolygonClockwise(ToVector2List(polygon));
    }

    public static bool IsWPPolygonClockwise(List<ScpWorldPoint> polygon, Vector3 viewUpDirection)
    {
        // Clockwise when the winding normal points toward viewUpDirection (positive dot product),
        // following the 3D convention above.
        return Vector3.Dot(GetWindingNormal(GetWorldPositions(polygon)), viewUpDirection) > 0;
    }

    // Reorders the 4 corners of a rectangle in place: clockwise, starting with the lowest-left corner.
    public static void ReorderRectToBeClockwise(List<Vector2> rect)
    {
        // The centroid of the corners, used as the centre for the angle sort.
        Vector2 center = Vector2.zero;
        foreach (Vector2 corner in rect)
        {
            center += corner;
        }
        center /= rect.Count;

        // The comparison puts B before A, so corners come in decreasing atan2 angle, which is
        // clockwise. The square (0,0), (1,0), (1,1), (0,1) sorts to (0,1), (1,1), (1,0), (0,0).
        rect.Sort((cornerA, cornerB) => Math.Atan2(cornerB.y - center.y, cornerB.x - center.x)
            .CompareTo(Math.Atan2(cornerA.y - center.y, cornerA.x - center.x)));

        int firstIndex = 0;
        for (int i = 1; i < rect.Count; i++)
        {
            // The start corner is the one with the smallest x + y; on ties the earlier corner is
            // kept. In the square above this is (0,0), at sorted index 3.
            if (rect[i].x + rect[i].y < rect[firstIndex].x + rect[firstIndex].y)
            {
                firstIndex = i;
            }
        }
        rect.ReorderToHaveFirstIndexAs(firstIndex);
    }

    // Points closer than epsilon to the border count as inside, or as outside when isBorderInside is false
    // (the polygon clipper passes true: its results, made of border points, must lie inside the target).
    public static bool IsPointInsidePolygon(List<Vector2> polygon, Vector2 point, float epsilon = EPSILON, bool isBorderInside = true)
    {
        int count = polygon.Count;
        if (count < 3)
        {
            // Fewer than three points enclose nothing.
            return false;
        }

        for (int i = 0; i < count; i++)
        {
            // The border band is checked before crossing parity, which is not reliable for points
            // lying on an edge.
            if (DistanceToSegment(point, polygon[i], polygon[(i + 1) % count]) <= epsilon)
            {
                return isBorderInside;
            }
        }

        bool isInside = false;
        for (int i = 0, j = count - 1; i < count; j = i++)
        {
            Vector2 pointI = polygon[i];
            Vector2 pointJ = polygon[j];
            // Casts a ray toward +x and flips on each edge it crosses. The half-open test counts a
            // vertex at exactly point.y once, and because it requires different y values it also
            // prevents division by zero below.
            if ((pointI.y > point.y) != (pointJ.y > point.y))
            {
                double crossingX = pointI.x + (double)(point.y - pointI.y) * (pointJ.x - pointI.x) / (pointJ.y - pointI.y);
                if (point.x < crossingX)
                {
                    isInside = !isInside;
                }
            }
        }

        return isInside;
    }

    public static bool IsPointInsidePolygon(List<Vector2Int> polygon, Vector2Int point, float epsilon = EPSILON, bool isBorderInside = true)
    {
        // The integer points are converted to floats; epsilon keeps the same units.
        return IsPointInsidePolygon(ToVector2List(polygon), point, epsilon, isBorderInside);
    }

    public static bool ArePointsInsidePolygon(List<Vector2> points, List<Vector2> polygon)
    {
        foreach (Vector2 point in points)
        {
            // Uses the default epsilon, so points on the border count as inside.
            if (!IsPointInsidePolygon(polygon, point))
            {
                return false;
            }
        }

        return true;
    }

    // The triangle is converted in the 2D base (horizontalDirection, verticalDirection); its border counts as inside.
    public static bool IsPointInsideTriangle(Vector3 point, Vector3[] triangle, Vector3 horizontalDirection, Vector3 verticalDirection)
    {
        // The 2D base is anchored at the first corner, so that corner maps to the base's origin.
        Vector3 origin = triangle[0];
        Vector2 point2D = point.ConvertIn2DBase(origin, horizontalDirection, verticalDirection);
        Vector2 a = triangle[0].ConvertIn2DBase(origin, horizontalDirection, verticalDirection);
        Vector2 b = triangle[1].ConvertIn2DBase(origin, horizontalDirection, verticalDirection);
        Vector2 c = triangle[2].ConvertIn2DBase(origin, horizontalDirection, verticalDirection);

        if (DistanceToSegment(point2D, a, b) <= EPSILON || DistanceToSegment(point2D, b, c) <= EPSILON
            || DistanceToSegment(point2D, c, a) <= EPSILON)
        {
            return true;
        }

        // The point is inside when the three edge cross products do not have mixed signs, which
        // works for either winding.
        float crossAB = Cross(b - a, point2D - a);
        float crossBC = Cross(c - b, point2D - b);
        float crossCA = Cross(a - c, point2D - c);
        bool hasNegative = crossAB < 0 || crossBC < 0 || crossCA < 0;
        bool hasPositive = crossAB > 0 || crossBC > 0 || crossCA > 0;
        return !(hasNegative && hasPositive);
    }

    // A valid polygon has at least 3 points, an area, no repeated consecutive point and no crossing edges.
    public static bool IsPolygonValid(List<Vector2> polygon)
    {
        int count = polygon.Count;
        // Also rejects near-zero area, below EPSILON² = 1e-8, for example collinear points.
        if (count < 3 || Math.Abs(GetSignedArea(polygon)) <= EPSILON * EPSILON)
        {
            return false;
        }

        for (int i = 0; i < count; i++)
        {
            // The modulo includes the pair formed by the last and first points.
            if (polygon[i].AlmostEqual(polygon[(i + 1) % count]))
            {
                return false;
            }
        }

        for (int i = 0; i < count; i++)
        {
            // Starting at i + 2 skips the neighbouring edge. The pair made of the first and last
            // edges is skipped as well, because those edges share point 0.
            for (int j = i + 2; j < count; j++)
            {
                if (i == 0 && j == count - 1)
                {
                    continue;
                }

                if (IntersectLineSegments2D(polygon[i], polygon[(i + 1) % count], polygon[j], polygon[(j + 1) % count], out _))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public static void RemoveAlignedMidWorldPoints(List<ScpWorldPoint> polygon)
    {
        bool hasRemovedPoint = true;
        // Removes one point lying between its two neighbours, then restarts the scan. This stops
        // once a pass removes nothing or three points remain; a square with an extra midpoint on
        // one side ends with its four corners.
        while (hasRemovedPoint && polygon.Count > 3)
        {
            hasRemovedPoint = false;
            for (int i = 0; i < polygon.Count; i++)
            {
                Vector3 previous = polygon[(i + polygon.Count - 1) % polygon.Count].GetWorldPosition();
                Vector3 current = polygon[i].GetWorldPosition();
                Vector3 next = polygon[(i + 1) % polygon.Count].GetWorldPosition();
                if (Is3DPointOnSegment(current, previous, next))
                {
                    polygon.RemoveAt(i);
                    hasRemovedPoint = true;
                    break;
                }
            }
        }
    }

    // Moves every edge i (from point i to point i + 1) outward by edgeOffsets[i] (0 when missing); the new corners are the
    // crossings of the moved edges.
    public static List<Vector2> ResizePolygon(List<Vector2> polygon, List<float> edgeOffsets)
    {
        int count = polygon.Count;
        if (count < 3)
        {
            return new List<Vector2>(polygon);
        }

        // The winding decides which side of each edge is outward.
        bool isClockwise = IsPolygonClockwise(polygon);
        Vector2[] edgeDirections = new Vector2[count];
        Vector2[] edgePoints = new Vector2[count];
        for (int i = 0; i < count; i++)
        {
            Vector2 direction = (polygon[(i + 1) % count] - polygon[i]).normalized;
            // For a clockwise polygon (y up), the left normal (−dy, dx) points outward; for a
            // counterclockwise one, the right normal does. Negative offsets move the edge inward.
            Vector2 outwardNormal = isClockwise ? new Vector2(-direction.y, direction.x) : new Vector2(direction.y, -direction.x);
            // A null or short offset list leaves the remaining edges in place.
            float offset = edgeOffsets != null && i < edgeOffsets.Count ? edgeOffsets[i] : 0f;
            edgeDirections[i] = direction;
            edgePoints[i] = polygon[i] + outwardNormal * offset;
        }

        List<Vector2> resizedPolygon = new List<Vector2>();
        for (int i = 0; i < count; i++)
        {
            int previousEdge = (i + count - 1) % count;
            // Corner i is where the moved previous edge meets moved edge i. The square (0,0),
            // (0,1), (1,1), (1,0) with all offsets 1 gives (−1,−1), (−1,2), (2,2), (2,−1).
            if (IntersectInfiniteLines2D(edgePoints[previousEdge], edgeDirections[previousEdge], edgePoints[i], edgeDirections[i], out Vector2 corner))
            {
                resizedPolygon.Add(corner);
            }
            else
            {
                // Parallel consecutive edges have no crossing, so the moved start of edge i is
                // used instead.
                resizedPolygon.Add(edgePoints[i]);
            }
        }

        return resizedPolygon;
    }

    // Ramer-Douglas-Peucker on the border points taken in order; the first and last points are kept, and every kept point
    // is one of the given points.
    public static List<Vector2> SimplifyPolygonBorders(List<Vector2> borderPoints, float tolerance, bool shouldDebug = false)
    {
        int count = borderPoints.Count;
        if (count < 3)
        {
            return new List<Vector2>(borderPoints);
        }

        bool[] isKept = new bool[count];
        isKept[0] = true;
        isKept[count - 1] = true;
        // Uses an explicit stack of index ranges instead of recursion.
        Stack<(int, int)> ranges = new Stack<(int, int)>();
        ranges.Push((0, count - 1));
        while (ranges.Count > 0)
        {
            (int first, int last) = ranges.Pop();
            float maxDistance = -1f;
            int farthestIndex = -1;
            for (int i = first + 1; i < last; i++)
            {
                // Distance to the chord between the range's ends. When the first and last points
                // coincide, as in a closed loop, the chord has zero length and this becomes the
                // distance to that point.
                float distance = DistanceToSegment(borderPoints[i], borderPoints[first], borderPoints[last]);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    farthestIndex = i;
                }
            }

            // The farthest point is kept, and both halves are searched again only when it lies
            // beyond tolerance. Ranges with no interior point end here.
            if (farthestIndex >= 0 && maxDistance > tolerance)
            {
                isKept[farthestIndex] = true;
                ranges.Push((first, farthestIndex));
                ranges.Push((farthestIndex, last));
            }
        }

        // Kept points are written out in their original order.
        List<Vector2> simplifiedPoints = new List<Vector2>();
        for (int i = 0; i < count; i++)
        {
            if (isKept[i])
            {
                simplifiedPoints.Add(borderPoints[i]);
            }
        }

        if (shouldDebug)
        {
            Log.Debug("GeometryHelper.SimplifyPolygonBorders: " + count + " points simplified to " + simplifiedPoints.Count);
        }

        return simplifiedPoints;
    }

    // Union of two polygons that touch or overlap, in the orientation of the first one; null when the union is not a
    // single polygon without hole.
    public static List<Vector2> TryMergingPolygons(List<Vector2> polygonA, List<Vector2> polygonB)
    {
        PathsD subject = new PathsD { ToPathD(polygonA) };
        PathsD clip = new PathsD { ToPathD(polygonB) };
        // Uses the NonZero fill rule, and coordinates pass through Clipper rounded to
        // CLIPPER_DECIMAL_PRECISION decimals.
        PathsD union = Clipper.Union(subject, clip, FillRule.NonZero, CLIPPER_DECIMAL_PRECISION);
        // An empty result or separate pieces give a count other than one, and so null.
        if (union.Count != 1)
        {
            return null;
        }

        List<Vector2> mergedPolygon = new List<Vector2>();
        foreach (PointD point in union[0])
        {
            mergedPolygon.Add(new Vector2((float)point.x, (float)point.y));
        }

        // Clipper's output winding is not tied to the input, so it is reversed when needed to
        // match polygonA.
        if (IsPolygonClockwise(mergedPolygon) != IsPolygonClockwise(polygonA))
        {
            mergedPolygon.Reverse();
        }

        return mergedPolygon;
    }

    //-------------- TRIANGULATION --------------

    // Ear clipping of a simple polygon; the triangles are indices into the polygon and keep its winding.
    public static List<int> Triangulate(List<Vector2> polygon)
    {
        List<int> triangles = new List<int>();
        if (polygon == null || polygon.Count < 3)
        {
            return triangles;
        }

        // The sign of the area gives the winding every ear must share.
        double orientation = GetSignedArea(polygon) >= 0 ? 1 : -1;
        List<int> remaining = new List<int>();
        for (int i = 0; i < polygon.Count; i++)
        {
            remaining.Add(i);
        }

        int current = 0;
        int failedAttempts = 0;
        bool isStrict = true;
        while (remaining.Count > 3)
        {
            // failedAttempts counts consecutive rejections. After a full pass with no ear, one
            // relaxed pass checks convexity only; if that also fails, the loop stops and the
            // remaining vertices are not triangulated.
            if (failedAttempts >= remaining.Count)
            {
                if (!isStrict)
                {
                    break;
                }
                isStrict = false;
                failedAttempts = 0;
            }

            // Wraps current after removals have shortened the list.
            current %= remaining.Count;
            int previousVertex = remaining[(current + remaining.Count - 1) % remaining.Count];
            int currentVertex = remaining[current];
            int nextVertex = remaining[(current + 1) % remaining.Count];
            if (IsEar(polygon, remaining, previousVertex, currentVertex, nextVertex, orientation, isStrict))
            {
                triangles.Add(previousVertex);
                triangles.Add(currentVertex);
                triangles.Add(nextVertex);
                // After removal, current indexes the ear's next vertex, so the search resumes
                // there.
                remaining.RemoveAt(current);
                failedAttempts = 0;
                // Each success restores the strict containment test.
                isStrict = true;
            }
            else
            {
                current++;
                failedAttempts++;
            }
        }

        // The last three vertices are added only if they turn with the polygon's winding; a
        // collinear or reversed remainder is dropped. A square gives one ear plus this final
        // triangle: six indices.
        if (remaining.Count == 3 && orientation * Orientation(polygon[remaining[0]], polygon[remaining[1]], polygon[remaining[2]]) > 0)
        {
            triangles.Add(remaining[0]);
            triangles.Add(remaining[1]);
            triangles.Add(remaining[2]);
        }

        return triangles;
    }

    public static List<int> Triangulate(List<Vector2Int> polygon)
    {
        return Triangulate(ToVector2List(polygon));
    }

    // Splits every edge longer than maxEdgeLength at its middle until none is, splitting the triangles on both sides of
    // each split edge. The returned vertices start with the given ones; the triangles keep their winding.
    public static (List<Vector3>, List<int>) DensifyTriangulationOnEdgeLength(List<Vector3> vertices, List<int> triangles, float maxEdgeLength)
    {
        // The inputs are copied and never modified. A non-positive limit returns the copies
        // unchanged.
        List<Vector3> newVertices = new List<Vector3>(vertices);
        List<int> newTriangles = new List<int>(triangles);
        if (maxEdgeLength <= 0)
        {
            return (newVertices, newTriangles);
        }

        // Kept across passes so that an edge shared by two triangles gets a single middle vertex,
        // and the two halves stay connected.
        Dictionary<long, int> edgeMiddles = new Dictionary<long, int>();
        bool hasSplitEdge = true;
        while (hasSplitEdge)
        {
            hasSplitEdge = false;
            HashSet<long> edgesToSplit = new HashSet<long>();
            for (int t = 0; t + 2 < newTriangles.Count; t += 3)
            {
                int longestStart = -1, longestEnd = -1;
                // Starting the search at maxEdgeLength means only edges strictly longer than the
                // limit are candidates, and only the longest one in each triangle is marked.
                float longestLength = maxEdgeLength;
                for (int k = 0; k < 3; k++)
                {
                    int start = newTriangles[t + k];
                    int end = newTriangles[t + (k + 1) % 3];
                    float length = Vector3.Distance(newVertices[start], newVertices[end]);
                    if (length > longestLength)
                    {
                        longestLength = length;
                        longestStart = start;
                        longestEnd = end;
                    }
                }

                if (longestStart >= 0)
                {
                    // Keys do not depend on edge direction, so a neighbour marking the same edge
                    // adds nothing new.
                    edgesToSplit.Add(GetEdgeKey(longestStart, longestEnd));
                }
            }

            if (edgesToSplit.Count == 0)
            {
                break;
            }

            hasSplitEdge = true;
            List<int> splitTriangles = new List<int>();
            for (int t = 0; t + 2 < newTriangles.Count; t += 3)
            {
                // Each triangle is split by every marked edge it has, including edges marked
                // because of a neighbour. Passes repeat until no edge exceeds the limit: a
                // hypotenuse of 4.24 with a limit of 2 is halved to 2.12, then to 1.06.
                SplitTriangle(newTriangles[t], newTriangles[t + 1], newTriangles[t + 2], edgesToSplit, edgeMiddles, newVertices, splitTriangles);
            }
            newTriangles = splitTriangles;
        }

        return (newVertices, newTriangles);
    }

    //-------------- MESHES --------------

    public static Bounds GetObjectMeshBounds(GameObject gameObject)
    {
        // Bounds of every renderer on the object and its children, merged in world space.
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        if (renderers.Length == 0)
        {
            // With no renderer, the result is zero-size bounds at the object's position.
            return new Bounds(gameObject.transform.position, Vector3.zero);
        }

        Bounds bounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            bounds.Encapsulate(renderers[i].bounds);
        }

        return bounds;
    }

    //-------------- INTERNAL --------------

    private static float Cross(Vector2 a, Vector2 b)
    {
        // The z component of the 3D cross product: positive when b lies counterclockwise from a.
        return a.x * b.y - a.y * b.x;
    }

    private static double Orientation(Vector2 a, Vector2 b, Vector2 c)
    {
        // Twice the signed area of triangle (a, b, c), computed in double. It is positive for a
        // counterclockwise turn.
        return ((double)b.x - a.x) * ((double)c.y - a.y) - ((double)b.y - a.y) * ((double)c.x - a.x);
    }

    private static float DistanceToSegment(Vector2 point, Vector2 segmentStart, Vector2 segmentEnd)
    {
        Vector2 segment = segmentEnd - segmentStart;
        float lengthSquared = Vector2.Dot(segment, segment);
        if (lengthSquared <= 0)
        {
            // A zero-length segment reduces to its single point.
            return Vector2.Distance(point, segmentStart);
        }

        float t = Mathf.Clamp01(Vector2.Dot(point - segmentStart, segment) / lengthSquared);
        return Vector2.Distance(point, segmentStart + segment * t);
    }

    private static bool IsEndTouchingOtherSegment(Vector2 end, Vector2 segmentStart, Vector2 segmentEnd)
    {
        // The end must lie within EPSILON of the segment without almost equalling either of its
        // ends, so shared corners do not count as touching.
        return DistanceToSegment(end, segmentStart, segmentEnd) <= EPSILON
               && !end.AlmostEqual(segmentStart) && !end.AlmostEqual(segmentEnd);
    }

    private static double GetSignedArea(List<Vector2> polygon)
    {
        double doubleArea = 0;
        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 current = polygon[i];
            Vector2 next = polygon[(i + 1) % polygon.Count];
            // Shoelace term for one edge; the modulo closes the loop. Halving the sum gives the
            // signed area.
            doubleArea += (double)current.x * next.y - (double)next.x * current.y;
        }

        return doubleArea / 2;
    }

    private static Vector3 GetWindingNormal(List<Vector3> polygon)
    {
        Vector3 normal = Vector3.zero;
        if (polygon.Count < 3)
        {
            return normal;
        }

        // Sums the cross products of a fan from the first point. For a planar polygon this gives
        // twice its area along the normal; collinear points give zero.
        Vector3 origin = polygon[0];
        for (int i = 1; i + 1 < polygon.Count; i++)
        {
            normal += Vector3.Cross(polygon[i] - origin, polygon[i + 1] - origin);
        }

        return normal;
    }

    private static List<Vector3> GetWorldPositions(List<ScpWorldPoint> worldPoints)
    {
        List<Vector3> positions = new List<Vector3>();
        foreach (ScpWorldPoint worldPoint in worldPoints)
        {
            positions.Add(worldPoint.GetWorldPosition());
        }

        return positions;
    }

    private static List<Vector2> ToVector2List(List<Vector2Int> points)
    {
        List<Vector2> vectors = new List<Vector2>();
        foreach (Vector2Int point in points)
        {
            vectors.Add(new Vector2(point.x, point.y));
        }

        return vectors;
    }

    private static PathD ToPathD(List<Vector2> polygon)
    {
        PathD path = new PathD();
        foreach (Vector2 point in polygon)
        {
            path.Add(new PointD(point.x, point.y));
        }

        return path;
    }

    private static bool IsEar(List<Vector2> polygon, List<int> remaining, int previousVertex, int currentVertex, int nextVertex, double orientation, bool isStrict)
    {
        Vector2 a = polygon[previousVertex];
        Vector2 b = polygon[currentVertex];
        Vector2 c = polygon[nextVertex];
        // A reflex or collinear corner is never an ear.
        if (orientation * Orientation(a, b, c) <= 0)
        {
            return false;
        }

        // The relaxed mode skips the test for other vertices inside the triangle.
        if (!isStrict)
        {
            return true;
        }

        foreach (int vertex in remaining)
        {
            if (vertex == previousVertex || vertex == currentVertex || vertex == nextVertex)
            {
                continue;
            }

            Vector2 point = polygon[vertex];
            // Vertices repeating one of the triangle's corners are ignored, so duplicate points do
            // not block an ear.
            if (point.AlmostEqual(a) || point.AlmostEqual(b) || point.AlmostEqual(c))
            {
                continue;
            }

            // A vertex inside the candidate triangle, or on its border, blocks the ear.
            if (orientation * Orientation(a, b, point) >= 0 && orientation * Orientation(b, c, point) >= 0
                && orientation * Orientation(c, a, point) >= 0)
            {
                return false;
            }
        }

        return true;
    }

    private static long GetEdgeKey(int vertexA, int vertexB)
    {
        int min = Math.Min(vertexA, vertexB);
        int max = Math.Max(vertexA, vertexB);
        // The smaller index goes in the high 32 bits and the larger in the low ones, so (5, 2) and
        // (2, 5) share the key (2 << 32) | 5.
        return ((long)min << 32) | (uint)max;
    }

    private static int GetEdgeMiddle(int vertexA, int vertexB, Dictionary<long, int> edgeMiddles, List<Vector3> vertices)
    {
        long key = GetEdgeKey(vertexA, vertexB);
        if (!edgeMiddles.TryGetValue(key, out int middle))
        {
            // A new middle vertex is appended at the end and cached, so every later request for
            // the same edge returns the same index.
            middle = vertices.Count;
            vertices.Add((vertices[vertexA] + vertices[vertexB]) * 0.5f);
            edgeMiddles[key] = middle;
        }

        return middle;
    }

    private static void SplitTriangle(int a, int b, int c, HashSet<long> edgesToSplit, Dictionary<long, int> edgeMiddles, List<Vector3> vertices, List<int> triangles)
    {
        bool splitAB = edgesToSplit.Contains(GetEdgeKey(a, b));
        bool splitBC = edgesToSplit.Contains(GetEdgeKey(b, c));
        bool splitCA = edgesToSplit.Contains(GetEdgeKey(c, a));
        int splitCount = (splitAB ? 1 : 0) + (splitBC ? 1 : 0) + (splitCA ? 1 : 0);

        // With no split edge the triangle is kept as it is. With three, it becomes three corner
        // triangles plus the inner triangle of the middles, all with the original winding.
        if (splitCount == 0)
        {
            triangles.AddRange(new[] { a, b, c });
            return;
        }

        if (splitCount == 3)
        {
            int middleAB = GetEdgeMiddle(a, b, edgeMiddles, vertices);
            int middleBC = GetEdgeMiddle(b, c, edgeMiddles, vertices);
            int middleCA = GetEdgeMiddle(c, a, edgeMiddles, vertices);
            triangles.AddRange(new[] { a, middleAB, middleCA, middleAB, b, middleBC, middleCA, middleBC, c, middleAB, middleBC, middleCA });
            return;
        }

        // Rotate (a, b, c) so that the split edges come first: (a, b) for one, (a, b) and (b, c) for two.
        if (splitCount == 1)
        {
            if (splitBC)
            {
                (a, b, c) = (b, c, a);
            }
            else if (splitCA)
            {
                (a, b, c) = (c, a, b);
            }

            // One split edge, rotated to (a, b), gives the halves (a, m, c) and (m, b, c).
            int middle = GetEdgeMiddle(a, b, edgeMiddles, vertices);
            triangles.AddRange(new[] { a, middle, c, middle, b, c });
            return;
        }

        // The rotations move the two split edges to (a, b) and (b, c). The result is the corner
        // triangle at b plus the quad a, m1, m2, c, cut along a–m2.
        if (splitBC && splitCA)
        {
            (a, b, c) = (b, c, a);
        }
        else if (splitCA && splitAB)
        {
            (a, b, c) = (c, a, b);
        }

        int firstMiddle = GetEdgeMiddle(a, b, edgeMiddles, vertices);
        int secondMiddle = GetEdgeMiddle(b, c, edgeMiddles, vertices);
        triangles.AddRange(new[] { firstMiddle, b, secondMiddle, a, firstMiddle, secondMiddle, a, secondMiddle, c });
    }
}
