using ByteCobra.Logging;
using Habrador_Computational_Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Clips two polygons with INTERSECTION or DIFFERENCE. The margin and the point ID counter are
/// static, so every call shares them.
/// </summary>
public static class ScpWeilerAthertonPolygonClipper
{
    /// <summary>
    /// Shared by every test here and overwritten at the start of each ClipPolygons call.
    /// </summary>
    private static float _precisionErrorMargin = 0.001f;
    private const float EPSILON = 0.0001f;
    /// <summary>
    /// On the retry every coordinate is multiplied by this while tolerances stay the same. A
    /// polygon 0.002 wide becomes 0.2 wide.
    /// </summary>
    private const float CLIP_RESCALE_FACTOR = 100f;

    private struct ScpPoint2D
    {
        /** [DEBUG PURPOSE ONLY]Many different points can have the same position, so we give each point a unique ID.
        This way we can know if two points are the same and avoid infinite loops.
        What is a point ? 
        - You should not use those in a list of points for a type(order), since they can have the same position.
        - You should create them is either a polygon point or intersection point, and keep them until the end. 
        - Do not create a point, for new position at an intersection, it won't match. Otherwise intersections logic will fail.
        Exception would be when creating a point for the start of a new polygon, but only when direct connection. */
        public int pointID;

        /// <summary>
        /// Keeps values Unity serialized under the old field name "point".
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAs("point")] public Vector2 pos;
        public EPointIntersectionType type;

        /* Will the id Counter, not sure how optimised this is in terms of memory, but should do the job for debugging*/
        private static int _pointIDCounter = 0;


        public ScpPoint2D(Vector2 pos, EPointIntersectionType type)
        {
            //Create a unique id for each point
            pointID = ScpPoint2D._pointIDCounter++;

            this.pos = pos;
            this.type = type;
        }

        public bool IsSameAs(ScpPoint2D other)
        {
            // Identity, not position: two points at the same spot with different IDs differ. This
            // lets a traversal stop at its own start point and not at a coincident vertex.
            return pointID == other.pointID;
        }


        public static void ResetPointIDCounter()
        {
            _pointIDCounter = 0;
        }
    }

    public enum EClippingOperation
    {
        INTERSECTION,
        DIFFERENCE
    }

    /// <summary>
    /// One crossing, with the edge index on each polygon (edge k runs from vertex k to k + 1).
    /// These indexes place it in both lists.
    /// </summary>
    private struct ScpIntersection
    {
        public ScpPoint2D point;
        public int targetPolygonEdgeIndex;
        public int clippingPolygonEdgeIndex;

        public ScpIntersection(ScpPoint2D point, int targetPolygonEdgeIndex, int clippingPolygonEdgeIndex)
        {
            this.point = point;
            this.targetPolygonEdgeIndex = targetPolygonEdgeIndex;
            this.clippingPolygonEdgeIndex = clippingPolygonEdgeIndex;
        }
    }

    public enum EPointIntersectionType
    {
        NONE,
        /// <summary>
        /// UNLABELED marks intersections found but not yet classified. NONE marks plain input
        /// vertices.
        /// </summary>
        UNLABELED,
        ENTERING,
        LEAVING,
        BOUNCING,
        ON_BORDER
    }

    /// <summary>
    /// Determines if a point belongs to the edges of a polygon.
    /// </summary>
    /// <param name="point">The point to check.</param>
    /// <param name="polygon">The polygon which to check.</param>
    /// <returns></returns>
    private static bool PointBelongToPolygonEdges(Vector2 point, List<ScpPoint2D> polygon)
    {
        for (int i = 0; i < polygon.Count; i++)
        {
            ScpPoint2D p1 = polygon[i];
            ScpPoint2D p2 = polygon[(i + 1) % polygon.Count];

            // Per edge, the direction from p1 must match the edge and the point must lie on the
            // segment; the last edge wraps to the first.
            Vector2 ab = (p2.pos - p1.pos).normalized;
            Vector2 ac1 = point - p1.pos;
            Vector2 ac2 = ac1.normalized;

            float distanceAb = Vector2.Distance(p1.pos, p2.pos);
            float distanceAc1 = ac1.magnitude;

            // The direction tolerance is scaled by edge length over distance from p1. On a 10-long
            // edge, a point 2 from p1 gets 0.0001 * 5 = 0.0005 with the margin used while
            // clipping.
            if (ab.AlmostEqual(ac2, _precisionErrorMargin * (distanceAb / distanceAc1)) &&
                point.IsOnSegment2D(p1.pos, p2.pos, _precisionErrorMargin))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Check if a point is inside a polygon.
    /// Points which are outside but verticaly aligned with a vertex of the polygon are countad has outside.
    /// Points which are on a border are not considered inside.
    /// </summary>
    private static bool IsPointInsidePolygon(Vector2 point, List<ScpPoint2D> polygon)
    {
        return GeometryHelper.IsPointInsidePolygon(ConvertToVector2s(polygon), point, _precisionErrorMargin,
            true);
    }


    /// <summary>
    /// Find all intersections between two polygons and create two new list with intersection points labeled.
    /// Returns the number of intersections.
    /// Can be <paramref name="targetPolygon"/> if no intersection was found.
    /// </summary>
    /// <param name="targetPolygon">clockwise target polygon</param>
    /// <param name="clippingPolygon">clockwise clipping polygon</param>
    /// <param name="targetPolygonWithIntersections">
    /// un or badly initialized list that will get filled with new list of points including intersections.
    /// Points have types ONLY IF they are intersections
    /// </param>
    /// <param name="clippingPolygonWithIntersections">
    /// un or badly initialized list that will get filled with new list of points including intersections.
    /// Points have types ONLY IF they are intersections
    /// </param>
    /// <returns>
    /// Returns <b>-1</b> if an error occured.<br/>
    /// Returns <b>0</b> if no intersection was found.<br/>
    /// Returns <b>Positif number</b> if intersections were found.<br/>
    /// </returns>
    private static int FindIntersectionsBetweenPolygons(List<ScpPoint2D> targetPolygon,
        List<ScpPoint2D> clippingPolygon, ref List<ScpPoint2D> targetPolygonWithIntersections,
        ref List<ScpPoint2D> clippingPolygonWithIntersections)
    {
        //Profiler
        ScpProfiler.StartMeasurement("FindallIntersections");
        // Order matters: find intersections, merge, build lists, then label. Each step needs the
        // previous step's output.
        List<ScpIntersection> allIntersections =
            FindAllIntersectionsBetweenPolygons(targetPolygon, clippingPolygon);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("MergeCloseIntersections");
        // Copies, so the merge replaces entries only in local lists. The caller's lists keep their
        // plain vertices, which ClipPolygons later uses for validation and as no-intersection
        // results.
        targetPolygon = new List<ScpPoint2D>(targetPolygon);
        clippingPolygon = new List<ScpPoint2D>(clippingPolygon);
        // Vertices within the margin of an intersection are replaced by that intersection point,
        // taking its ID and UNLABELED type. This must run before
        // CreatePolygonListWithIntersections, which keeps only one of a vertex and an intersection
        // that compare equal.
        MergeCloseIntersectionPointsToPolygon(allIntersections, targetPolygon);
        MergeCloseIntersectionPointsToPolygon(allIntersections, clippingPolygon);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("CreatePolygonListWithIntersections");
        targetPolygonWithIntersections =
            CreatePolygonListWithIntersections(targetPolygon, allIntersections, true);
        clippingPolygonWithIntersections = CreatePolygonListWithIntersections(clippingPolygon,
            allIntersections, false);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("LabelAllIntersections");
        LabelAllIntersections(targetPolygon, targetPolygonWithIntersections,
            clippingPolygonWithIntersections);
        ScpProfiler.EndCurrentMeasurement();

        int intersectionCount = 0;
        foreach (ScpPoint2D p in clippingPolygonWithIntersections)
        {
            // Only ENTERING and BOUNCING count. If every intersection is LEAVING or ON_BORDER the
            // result is 0, and ClipPolygons takes the containment path instead of the traversal.
            if (p.type == EPointIntersectionType.BOUNCING || p.type == EPointIntersectionType.ENTERING)
            {
                intersectionCount++;
            }
        }

        return intersectionCount;
    }

    /// <summary>
    /// Builds the ring edge by edge: the start vertex, then that edge's intersections ordered from
    /// it. An intersection on the start vertex takes the vertex's place. A vertex already emitted
    /// as the previous edge's last intersection is not emitted again.
    /// </summary>
    private static List<ScpPoint2D> CreatePolygonListWithIntersections(List<ScpPoint2D> polygon,
        List<ScpIntersection> allIntersections, bool isTargetPolygon)
    {
        List<ScpPoint2D> polygonWithIntersections = new List<ScpPoint2D>();

        for (int i = 0; i < polygon.Count; i++)
        {
            Vector2 edgePoint1 = polygon[i].pos;
            Vector2 edgePoint2 = polygon[(i + 1) % polygon.Count].pos;

            List<ScpIntersection> intersectionsBelongingToEdge =
                GetIntersectionsBelongingToEdgeInSortedOrder(allIntersections, isTargetPolygon, i,
                    polygon[i].pos);

            int j = 0;
            bool shouldFirstIntersectionBeReplaceASimpleEdgePoint =
                intersectionsBelongingToEdge.Count > 0 &&
                edgePoint1.AlmostEqual(intersectionsBelongingToEdge[0].point.pos, _precisionErrorMargin);

            bool isLastPointAddedSameAsEdgePoint = polygonWithIntersections.Count > 0 &&
                                                   edgePoint1.AlmostEqual(
                                                       polygonWithIntersections.Last().pos,
                                                       _precisionErrorMargin);

            //Don't add the same point a second time
            if (shouldFirstIntersectionBeReplaceASimpleEdgePoint && isLastPointAddedSameAsEdgePoint)
            {
                j = 1; //ignore the intersection 
            }
            else if (shouldFirstIntersectionBeReplaceASimpleEdgePoint)
            {
                polygonWithIntersections.Add(
                    intersectionsBelongingToEdge[0].point); //edge point doesn't exists, replaced by the intersection point
                j = 1; //ignore the intersection for the rest
            }
            else
            {
                if (!isLastPointAddedSameAsEdgePoint)
                {
                    polygonWithIntersections.Add(polygon[i]); // add the edge point to the new polygon
                }
            }

            while (j < intersectionsBelongingToEdge.Count)
            {
                polygonWithIntersections.Add(intersectionsBelongingToEdge[j].point);
                j++;
            }
        }

        //Final eventually removed duplicated point if the last edge had an intersection on the same position as the first edge
        if (polygonWithIntersections.Count > 1 &&
            polygonWithIntersections.Last().pos.AlmostEqual(polygonWithIntersections.First().pos,
                _precisionErrorMargin))
        {
            if (polygonWithIntersections.First().type == EPointIntersectionType.NONE)
            {
                polygonWithIntersections.RemoveAt(0);
            }
            else
            {
                polygonWithIntersections.RemoveAt(polygonWithIntersections.Count - 1);
            }
        }

        return polygonWithIntersections;
    }

    /// <summary>
    /// Insertion sort by distance from the edge start. An intersection within the margin of a
    /// neighbour is dropped, such as the two hits made where an edge passes through a vertex shared
    /// by two edges of the other polygon. Only a strictly smaller distance inserts earlier, so ties
    /// keep arrival order.
    /// </summary>
    private static List<ScpIntersection> GetIntersectionsBelongingToEdgeInSortedOrder(
        List<ScpIntersection> allIntersections, bool isTargetPolygon, int edgeIndex, Vector2 edgesStartPoint)
    {
        List<ScpIntersection> intersections = new List<ScpIntersection>();
        List<float> intersectionsDistances = new List<float>();

        foreach (ScpIntersection intersection in allIntersections)
        {
            ScpIntersection intersectionCopy = intersection;

            bool doesIntersectionBelongToEdge = isTargetPolygon
                ? intersectionCopy.targetPolygonEdgeIndex == edgeIndex
                : intersectionCopy.clippingPolygonEdgeIndex == edgeIndex;

            if (doesIntersectionBelongToEdge)
            {
                float distanceToPoint1 =
                    Vector2.Distance(edgesStartPoint,
                        intersectionCopy.point.pos); //distance from edge start point

                if (intersections.Count == 0)
                {
                    intersections.Add(intersectionCopy);
                    intersectionsDistances.Add(distanceToPoint1);
                }
                else
                {
                    bool isIntersectionInserted = false;
                    for (int i = 0; i < intersections.Count; i++)
                    {
                        if (distanceToPoint1 < intersectionsDistances[i])
                        {
                            //Check duplicated, can happen if 2 intersections are 2 close to edges
                            if (i > 0 && intersections[i - 1].point.pos.AlmostEqual(intersectionCopy.point.pos,
                                    _precisionErrorMargin))
                            {
                                // can be to 2 close to the previous one
                                isIntersectionInserted = true;
                                break;
                            }
                            else if (intersections[i].point.pos.AlmostEqual(intersectionCopy.point.pos,
                                         _precisionErrorMargin))
                            {
                                // can be to 2 close to the current one
                                isIntersectionInserted = true;
                                break;
                            }

                            //No duplicate found, insert the new intersection
                            intersections.Insert(i, intersectionCopy);
                            intersectionsDistances.Insert(i, distanceToPoint1);
                            isIntersectionInserted = true;
                            break;
                        }
                    }

                    if (!isIntersectionInserted)
                    {
                        //Check for duplicated
                        if (intersections.Count == 0 ||
                            !intersections.Last().point.pos.AlmostEqual(intersectionCopy.point.pos,
                                _precisionErrorMargin))
                        {
                            intersections.Add(intersectionCopy);
                            intersectionsDistances.Add(distanceToPoint1);
                        }
                    }
                }
            }
        }

        return intersections;
    }

    /// <summary>
    /// Modifies all given intersections to the one in the polygon if they are close enough.
    /// </summary>
    /// <param name="allIntersections"></param>
    /// <param name="polygon"></param>
    private static void MergeCloseIntersectionPointsToPolygon(List<ScpIntersection> allIntersections,
        List<ScpPoint2D> polygon)
    {
        // For each vertex the first intersection within the margin wins. The intersection list is
        // not changed.
        for (int i = 0; i < polygon.Count; i++)
        {
            ScpPoint2D point = polygon[i];

            for (int j = 0; j < allIntersections.Count; j++)
            {
                ScpIntersection intersection = allIntersections[j];

                if (point.pos.AlmostEqual(intersection.point.pos, _precisionErrorMargin))
                {
                    polygon[i] = intersection.point;
                    break;
                }
            }
        }
    }


    private static List<ScpIntersection> FindAllIntersectionsBetweenPolygons(List<ScpPoint2D> targetPolygon,
        List<ScpPoint2D> clippingPolygon)
    {
        List<ScpIntersection> allIntersections = new List<ScpIntersection>();

        for (int i = 0; i < targetPolygon.Count; i++)
        {
            List<ScpIntersection> intersections =
                FindIntersectionsBetweenEdgeAndPolygon(targetPolygon, i, clippingPolygon);

            allIntersections.AddRange(intersections);
        }

        return allIntersections;
    }

    /// <summary>
    /// Look for the intersection between a polygon edge and another polygon edges.
    /// </summary>
    /// <param name="targetPolygon"></param>
    /// <param name="pointFromIndex">start point index of the edge which should be checked</param>
    /// <param name="clippingPolygon"></param>
    /// <returns></returns>
    private static List<ScpIntersection> FindIntersectionsBetweenEdgeAndPolygon(List<ScpPoint2D> targetPolygon,
        int pointFromIndex, List<ScpPoint2D> clippingPolygon)
    {
        List<ScpIntersection> intersections = new List<ScpIntersection>();

        ScpPoint2D p1 = targetPolygon[pointFromIndex];
        ScpPoint2D p2 = targetPolygon[(pointFromIndex + 1) % targetPolygon.Count];

        for (int j = 0; j < clippingPolygon.Count; j++)
        {
            ScpPoint2D p3 = clippingPolygon[j];
            ScpPoint2D p4 = clippingPolygon[(j + 1) % clippingPolygon.Count];

            // Edge pairs judged parallel within the margin add no intersection.
            if (GeometryHelper.AreLinesParallel(p1.pos, p2.pos, p3.pos, p4.pos, _precisionErrorMargin))
            {
                continue;
            }

            Vector2 intersection;
            bool intersect = GeometryHelper.IntersectLineSegments2D(p1.pos, p2.pos, p3.pos, p4.pos,
                out intersection, _precisionErrorMargin);

            if (!intersect)
            {
                continue;
            }


            // Each intersection gets its own ID here. The same point value is later placed in both
            // lists.
            ScpPoint2D newPoint = new ScpPoint2D(intersection, EPointIntersectionType.UNLABELED);
            intersections.Add(new ScpIntersection(newPoint, pointFromIndex, j));
        }

        return intersections;
    }

    /// <summary>
    /// Label intersections as ENTERING, LEAVING or BOUNCING (in beetween the two cases)
    /// Modify intersections in <paramref name="clippingPolygonWithIntersections"/> and <paramref name="targetPolygonWithIntersections"/> to replace the UNLABELED type.
    /// Corresponding intersections to each other (ex: one is entering, the other is leaveing) keep the same position.<br/>
    /// <b>NO new intersections are added to lists duplicate or otherwise</b>
    /// </summary>
    /// <param name="targetPolygon">Target polygon without intersections</param>
    /// <param name="targetPolygonWithIntersections"></param>
    /// <param name="clippingPolygonWithIntersections"></param>
    private static void LabelAllIntersections(List<ScpPoint2D> targetPolygon,
        List<ScpPoint2D> targetPolygonWithIntersections, List<ScpPoint2D> clippingPolygonWithIntersections)
    {
        // Walks only the clipping list. Each label is written into both lists, so the target list
        // needs no pass of its own. A missing counterpart throws, which ClipPolygons turns into a
        // retry or null.
        for (int i = 0; i < clippingPolygonWithIntersections.Count; i++)
        {
            ScpPoint2D clippingPoint = clippingPolygonWithIntersections[i];

            if (clippingPoint.type == EPointIntersectionType.UNLABELED)
            {
                //Find the corresponding intersection in the target polygon
                int targetIntersectionIndex =
                    GetCorrespondingIntersectionIndexInOtherPolygon(targetPolygonWithIntersections,
                        clippingPoint);

                if (targetIntersectionIndex == -1)
                {
                    throw new Exception(
                        "Could not find the corresponding intersection in the target polygon");
                }

                LabelIntersection(targetPolygonWithIntersections, clippingPolygonWithIntersections, i,
                    targetIntersectionIndex);
            }
        }
    }

    private static void LabelIntersection(List<ScpPoint2D> targetPolygonWithIntersections,
        List<ScpPoint2D> clippingPolygonWithIntersections, int indexIntersectionPointInClippingPoly,
        int indexIntersectionPointInTargetPoly)
    {
        ScpPoint2D clippingPoint = clippingPolygonWithIntersections[indexIntersectionPointInClippingPoly];
        // Adding Count keeps the index non-negative, so index 0 takes the last point as its
        // previous one.
        ScpPoint2D prevClippingPoint = clippingPolygonWithIntersections[
            (indexIntersectionPointInClippingPoly - 1 + clippingPolygonWithIntersections.Count) %
            clippingPolygonWithIntersections.Count];
        ScpPoint2D beforePoint = clippingPolygonWithIntersections[
            (indexIntersectionPointInClippingPoly + 1) %
            clippingPolygonWithIntersections.Count];

        // The probes are midpoints of the two clipping edges meeting at the intersection, so they
        // sit off the intersection itself. Intersection (2,0) with neighbours (0,0) and (2,4)
        // gives probes (1,0) and (2,2).
        Vector2
            point1 = (clippingPoint.pos + prevClippingPoint.pos) /
                     2f; // Point between intersection and point before it
        Vector2 point2 =
            (clippingPoint.pos + beforePoint.pos) / 2f; // Point between intersection and point after it

        // A new point gets a new pointID, and it is written into both lists at the matched
        // indexes. After labeling, each intersection carries one ID shared by the target and
        // clipping lists, and IsSameAs and visitedPoints rely on that.
        ScpPoint2D intersectionLabeled = new ScpPoint2D(clippingPoint.pos,
            GetIntersectionLabel(targetPolygonWithIntersections, point1, point2));

        // We have to change both clipping and target polygon since they share the same intersections
        targetPolygonWithIntersections[indexIntersectionPointInTargetPoly] = intersectionLabeled;
        clippingPolygonWithIntersections[indexIntersectionPointInClippingPoly] = intersectionLabeled;
    }

    // Get the intersection if the intersection is entering or leaving
    private static EPointIntersectionType GetIntersectionLabel(List<ScpPoint2D> targetPolygon,
        Vector2 beforePoint, Vector2 afterPoint)
    {
        // Order of tests: after-midpoint on a target edge gives ON_BORDER; after-midpoint outside
        // gives LEAVING; after inside with before outside or on an edge gives ENTERING; both
        // inside gives BOUNCING.
        if (PointBelongToPolygonEdges(afterPoint, targetPolygon))
        {
            return EPointIntersectionType.ON_BORDER;
        }

        if (!IsPointInsidePolygon(afterPoint, targetPolygon))
        {
            return EPointIntersectionType.LEAVING;
        }

        bool isOnBorders = PointBelongToPolygonEdges(beforePoint, targetPolygon);
        if (!IsPointInsidePolygon(beforePoint, targetPolygon) || isOnBorders)
        {
            return EPointIntersectionType.ENTERING;
        }

        return EPointIntersectionType.BOUNCING;
    }

    private static bool IsPolygonValid(List<ScpPoint2D> polygon, bool shouldCheckSelfIntersection = true)
    {
        // Rejects fewer than 3 points, a vertex lying on a non-neighbouring edge, and a triangle
        // with coinciding vertices or parallel sides. Each failure logs and draws the polygon for
        // 10 seconds.
        if (polygon.Count < 3)
        {
            Log.Warning("Polygon has less than 3 points");
            DebugPolygon(polygon, Color.magenta, 10f);
            return false;
        }

        if (shouldCheckSelfIntersection && HasPointsBelongingToOtherEdges(polygon))
        {
            string debugString = GetPolygonDebugString(polygon);
            Log.Warning("Polygon is self intersecting \n" + debugString);
            DebugPolygon(polygon, Color.yellow, 10f);
            return false;
        }

        if (polygon.Count == 3 && IsTriangleAlmostNull(polygon))
        {
            Log.Warning("Triangle is almost null");
            DebugPolygon(polygon, Color.red, 10f);
            return false;
        }

        return true;
    }


    /// <summary>
    /// Checks if one of the points of the polygon is not on an edge of another point of the same polygon.
    /// </summary>
    /// <param name="polygon"></param>
    /// <returns></returns>
    private static bool HasPointsBelongingToOtherEdges(List<ScpPoint2D> polygon)
    {
        for (int i = 0; i < polygon.Count; i++)
        {
            ScpPoint2D point = polygon[i];

            for (int j = 0; j < polygon.Count; j++)
            {
                // Edges starting at i - 1, i and i + 1 are skipped, and the wrap test keeps 0 and
                // Count - 1 apart. With 5 points, vertex 2 is tested against edges 0 and 4 only.
                if (Mathf.Abs(i - j) > 1 && Mathf.Abs(i - j) != polygon.Count - 1)
                {
                    ScpPoint2D point1 = polygon[j];
                    ScpPoint2D point2 = polygon[(j + 1) % polygon.Count];

                    if (point.pos.IsOnSegment2D(point1.pos, point2.pos, _precisionErrorMargin))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private static bool IsTriangleAlmostNull(List<ScpPoint2D> triangle)
    {
        Vector2 a = triangle[0].pos;
        Vector2 b = triangle[1].pos;
        Vector2 c = triangle[2].pos;

        if (a.AlmostEqual(b, _precisionErrorMargin) || a.AlmostEqual(c, _precisionErrorMargin) ||
            b.AlmostEqual(c, _precisionErrorMargin))
        {
            return true;
        }

        if (GeometryHelper.AreLinesParallel(a, b, a, c, _precisionErrorMargin) ||
            GeometryHelper.AreLinesParallel(a, b, b, c, _precisionErrorMargin) ||
            GeometryHelper.AreLinesParallel(a, c, b, c, _precisionErrorMargin))
        {
            return true;
        }

        return false;
    }

    private static bool IsClippingResultValid(List<ScpPoint2D> targetPolygon,
        List<ScpPoint2D> clippingPolygon, List<List<ScpPoint2D>> resultPolygons,
        EClippingOperation operation)
    {
        if (resultPolygons == null)
        {
            Log.Warning("Clipping result is null");
            return false;
        }

        foreach (List<ScpPoint2D> resultPolygon in resultPolygons)
        {
            // Result polygons skip the self-intersection test. An invalid one throws, so the catch
            // in ClipPolygons can retry at a larger scale.
            if (!IsPolygonValid(resultPolygon, false))
            {
                throw new Exception("One of the result polygon is not valid");
            }

            if (!ArePolygonPointsRelationValid(resultPolygon, targetPolygon, clippingPolygon, operation))
            {
                return false;
            }
        }

        return true;
    }


    private static bool ArePolygonPointsRelationValid(List<ScpPoint2D> resultPolygon,
        List<ScpPoint2D> targetPolygon, List<ScpPoint2D> clippingPolygon, EClippingOperation clippingOperation)
    {
        return clippingOperation switch
        {
            EClippingOperation.DIFFERENCE => ArePolygonPointsRelationValidOnDifference(resultPolygon,
                targetPolygon, clippingPolygon),
            EClippingOperation.INTERSECTION => ArePolygonPointsRelationValidOnIntersection(resultPolygon,
                targetPolygon, clippingPolygon),
            _ => false
        };
    }

    private static bool
        ArePolygonPointsRelationValidOnDifference(List<ScpPoint2D> resultPolygon, List<ScpPoint2D> targetPolygon,
            List<ScpPoint2D> clippingPolygon)
    {
        // Every result vertex must be inside the target, and either on a clipping edge or outside
        // the clipping polygon. A failure throws rather than returning false.
        foreach (ScpPoint2D point in resultPolygon)
        {
            if (!IsPointInsidePolygon(point.pos, targetPolygon))
            {
                throw new Exception(point.pos + " is not inside the target polygon");
            }

            if (!PointBelongToPolygonEdges(point.pos, clippingPolygon) &&
                IsPointInsidePolygon(point.pos, clippingPolygon))
            {
                throw new Exception(point.pos + " is inside the clipping polygon");
            }
        }

        return true;
    }

    private static bool
        ArePolygonPointsRelationValidOnIntersection(List<ScpPoint2D> resultPolygon, List<ScpPoint2D> targetPolygon,
            List<ScpPoint2D> clippingPolygon)
    {
        foreach (ScpPoint2D point in resultPolygon)
        {
            if (!IsPointInsidePolygon(point.pos, targetPolygon))
            {
                throw new Exception(point.pos + " is not inside the target polygon");
            }

            if (!IsPointInsidePolygon(point.pos, clippingPolygon))
            {
                throw new Exception(point.pos + " is not inside the clipping polygon");
            }
        }

        return true;
    }

    /// <summary>
    /// If some exception are raised during clipping with original values, will try to clip with rescaled values.
    /// Rescaling means will multiply all points by an amount (usually 100).
    /// Why ? When polygons are too small, e.g. 1º or 0.1º, the floats precision is not enough to have repetable results OR result is incorrect.
    /// </summary>
    private static List<List<ScpPoint2D>> ClipPolygonsWithRescale(List<ScpPoint2D> targetPolygon,
        List<ScpPoint2D> clippingPolygon, EClippingOperation operation, float rescaleFactor,
        float precision = EPSILON)
    {
        // Scales both inputs up, clips once more with rescaling disabled, then scales each result
        // back.
        Log.Debug("Clipping with rescale " + operation.ToString());

        List<ScpPoint2D> rescaledTargetPolygon = RescalePolygon(targetPolygon, rescaleFactor);
        List<ScpPoint2D> rescaledClippingPolygon = RescalePolygon(clippingPolygon, rescaleFactor);
        List<List<ScpPoint2D>> rescaledResult = ClipPolygons(rescaledTargetPolygon,
            rescaledClippingPolygon, operation, precision, rescaleFactor, false);

        if (rescaledResult == null)
        {
            return null;
        }

        List<List<ScpPoint2D>> targetResult = new List<List<ScpPoint2D>>();

        foreach (List<ScpPoint2D> polygon in rescaledResult)
        {
            // Scaling back by the reciprocal: (12.5, 40) from the scaled run becomes (0.125, 0.4).
            List<ScpPoint2D> polygonUntouch = RescalePolygon(polygon, 1 / rescaleFactor);
            targetResult.Add(polygonUntouch);
        }

        return targetResult;
    }

    /// <summary>
    /// Rescale all points of the given polygon by the given factor.
    /// </summary>
    /// <param name="polygon"></param>
    /// <param name="rescaleFactor"></param>
    /// <returns></returns>
    static List<ScpPoint2D> RescalePolygon(List<ScpPoint2D> polygon, float rescaleFactor)
    {
        // Builds new points, so copies get new IDs but keep their types, and the given list is not
        // changed.
        List<ScpPoint2D> rescaledPolygon = new List<ScpPoint2D>();

        foreach (ScpPoint2D point2D in polygon)
        {
            Vector2 rescaledPoint = point2D.pos * rescaleFactor;
            rescaledPolygon.Add(new ScpPoint2D(rescaledPoint, point2D.type));
        }

        return rescaledPolygon;
    }

    private static List<List<ScpPoint2D>> ClipPolygons(List<ScpPoint2D> targetPolygon,
        List<ScpPoint2D> clippingPolygon, EClippingOperation operation, float precision = EPSILON,
        float rescaleFactor = 1f, bool bAllowRescale = true)
    {
        // Every test in this class reads this shared margin, so it is set before any test runs.
        // The rescaled retry keeps the same value while coordinates grow 100x, so 0.0001 there
        // equals 0.000001 in the caller's units.
        _precisionErrorMargin = precision;

        /** Validation */
        if (!IsPolygonValid(targetPolygon) || !IsPolygonValid(clippingPolygon))
        {
            return null;
        }

        bool isTargetClockwise = GeometryHelper.IsPolygonClockwise(ConvertToVector2s(targetPolygon));
        bool isClippingClockwise = GeometryHelper.IsPolygonClockwise(ConvertToVector2s(clippingPolygon));
        if (isTargetClockwise == false)
        {
            // Reverse works in place, so the caller's list is reordered. The traversal and the
            // hole cutting expect both polygons clockwise.
            targetPolygon.Reverse();
        }

        if (isClippingClockwise == false)
        {
            clippingPolygon.Reverse();
        }

        /** This is the result of the clipping. Can be modified and cancelled depending on the operation. */
        List<List<ScpPoint2D>> resultPolygons = null;

        try
        {
            /* Find the intersections */
            ScpProfiler.StartMeasurement("FindIntersections");
            List<ScpPoint2D> targetPolygonWithIntersections = new List<ScpPoint2D>();
            List<ScpPoint2D> clippingPolygonWithIntersections = new List<ScpPoint2D>();
            int intersections = FindIntersectionsBetweenPolygons(targetPolygon, clippingPolygon,
                ref targetPolygonWithIntersections, ref clippingPolygonWithIntersections);
            ScpProfiler.EndCurrentMeasurement();

            if (intersections > 0)
            {
                ScpProfiler.StartMeasurement("ClipWithIntersections");
                resultPolygons = ComputeClippingFromPolygonWithIntersections(targetPolygonWithIntersections,
                    clippingPolygonWithIntersections, operation);
                ScpProfiler.EndCurrentMeasurement();
            }
            else
            {
                // No intersection case
                ScpProfiler.StartMeasurement("ClipWithoutIntersections");
                resultPolygons = ComputeClippingFromPolygonWithoutIntersections(
                    targetPolygonWithIntersections, clippingPolygonWithIntersections, targetPolygon,
                    clippingPolygon, operation);
                ScpProfiler.EndCurrentMeasurement();
            }

            /** At this point, polygons can be in the wrong orientation, let's fix it. */
            if (resultPolygons == null)
            {
                return null;
            }

            // Results come out clockwise. Only the target's original winding decides whether they
            // are flipped back.
            if (isTargetClockwise == false)
            {
                foreach (List<ScpPoint2D> polygon in resultPolygons)
                {
                    polygon.Reverse();
                }
            }

            /** Validation */
            if (!IsClippingResultValid(targetPolygon, clippingPolygon, resultPolygons, operation))
            {
                return null;
            }


            return resultPolygons;
        }
        catch (Exception e)
        {
            //Reverse polygons to avoid exception in next iteration
            if (isTargetClockwise == false)
            {
                targetPolygon.Reverse();
            }

            if (isClippingClockwise == false)
            {
                clippingPolygon.Reverse();
            }

            // A first failure is retried once at CLIP_RESCALE_FACTOR. The retry passes
            // bAllowRescale false, so a second failure logs and returns null instead of recursing.
            if (bAllowRescale)
            {
                return ClipPolygonsWithRescale(targetPolygon, clippingPolygon, operation, CLIP_RESCALE_FACTOR,
                    precision);
            }
            else
            {
                // Inside the retry, data is scaled back by 1 / rescaleFactor so the warning
                // reports coordinates in the caller's units. resultPolygons is non-null here only
                // if the exception came after the traversal, such as from result validation.
                if (!rescaleFactor.AlmostEqual(1f, EPSILON) && resultPolygons != null)
                {
                    for (int i = 0; i < resultPolygons.Count; i++)
                    {
                        resultPolygons[i] = RescalePolygon(resultPolygons[i], 1 / rescaleFactor);
                    }

                    targetPolygon = RescalePolygon(targetPolygon, 1 / rescaleFactor);
                    clippingPolygon = RescalePolygon(clippingPolygon, 1 / rescaleFactor);
                }

                string polyStringDebug = GetPolygonDebugString(targetPolygon);
                string clippingStringDebug = GetPolygonDebugString(clippingPolygon);

                string resultStringDebug = "null";
                if (resultPolygons != null)
                {
                    resultStringDebug = "";

                    foreach (List<ScpPoint2D> resultPolygon in resultPolygons)
                    {
                        resultStringDebug += GetPolygonDebugString(resultPolygon) + "\n";
                        DebugPolygon(resultPolygon, Color.yellow,
                            10f);
                    }
                }


                Log.Warning("Error while clipping polygons in " + operation.ToString() + ": " + e.Message
                            + "\n Result: \n" + resultStringDebug
                            + "\n Target: \n" + polyStringDebug
                            + "\n Cutting: \n" + clippingStringDebug);

                return null;
            }
        }
    }


    /// <summary>
    /// If the given polygons do not intersect (or one is fully contained inside the other), the resulting clipping polygon must follow some rules that are not usually applied.
    /// This method will apply those rules.
    /// </summary>
    /// <param name="targetPolygonWithIntersections"></param>
    /// <param name="clippingPolygonWithIntersections"></param>
    /// <param name="targetPolygon"></param>
    /// <param name="clippingPolygon"></param>
    /// <param name="clippingOperation"></param>
    /// <returns>
    /// Returns <c>null</c> polygons do not intersect.
    /// Returns a list of polygons that are the result of the clipping operation.</returns>
    private static List<List<ScpPoint2D>> ComputeClippingFromPolygonWithoutIntersections(
        List<ScpPoint2D> targetPolygonWithIntersections, List<ScpPoint2D> clippingPolygonWithIntersections,
        List<ScpPoint2D> targetPolygon, List<ScpPoint2D> clippingPolygon,
        EClippingOperation clippingOperation)
    {
        // Reached when no ENTERING or BOUNCING label exists. Clip inside target gives the target
        // with a hole for DIFFERENCE, or the clipping polygon for INTERSECTION. Target inside clip
        // gives nothing or the target. Otherwise the result is nothing or the target. The
        // clip-inside case is tested first.
        bool isTargetPolygonInClippingPolygon =
            IsPolygonFullyInsideOtherPolygon(targetPolygonWithIntersections,
                clippingPolygonWithIntersections);
        bool isClippingPolygonInTargetPolygon =
            IsPolygonFullyInsideOtherPolygon(clippingPolygonWithIntersections,
                targetPolygonWithIntersections);

        if (isClippingPolygonInTargetPolygon)
        {
            if (clippingOperation == EClippingOperation.DIFFERENCE)
            {
                return TruncateHoleInPolygon(targetPolygonWithIntersections,
                    clippingPolygonWithIntersections);
            }
            else if (clippingOperation == EClippingOperation.INTERSECTION)
            {
                List<List<ScpPoint2D>> result = new List<List<ScpPoint2D>>();
                // The input list itself is returned, so the orientation flip in ClipPolygons acts
                // on it too.
                result.Add(clippingPolygon);
                return result;
            }
        }
        else if (isTargetPolygonInClippingPolygon == true)
        {
            if (clippingOperation == EClippingOperation.DIFFERENCE)
            {
                return new List<List<ScpPoint2D>>();
            }
            else if (clippingOperation == EClippingOperation.INTERSECTION)
            {
                List<List<ScpPoint2D>> result = new List<List<ScpPoint2D>>();
                result.Add(targetPolygon);
                return result;
            }
        }
        else
        {
            // They don't intersect at all
            if (clippingOperation == EClippingOperation.INTERSECTION)
            {
                return new List<List<ScpPoint2D>>();
            }
            else if (clippingOperation == EClippingOperation.DIFFERENCE)
            {
                List<List<ScpPoint2D>> result = new List<List<ScpPoint2D>>();
                result.Add(targetPolygon);
                return result;
            }
        }

        return null;
    }

    private static bool IsPolygonFullyInsideOtherPolygon(List<ScpPoint2D> polygon, List<ScpPoint2D> otherPolygon)
    {
        // Tests vertices only. An empty polygon counts as inside.
        foreach (ScpPoint2D point in polygon)
        {
            if (!IsPointInsidePolygon(point.pos, otherPolygon))
            {
                return false;
            }
        }

        return true;
    }

    private static bool IsPolygonPointInsideOtherPolygon(List<ScpPoint2D> polygon, List<ScpPoint2D> otherPolygon)
    {
        // find a point which is not a leaving
        ScpPoint2D pointToCheck = new ScpPoint2D(Vector2.zero, EPointIntersectionType.NONE);
        bool pointFound = false;
        foreach (ScpPoint2D point in polygon)
        {
            if (point.type != EPointIntersectionType.LEAVING)
            {
                pointFound = true;
                pointToCheck = point;
                if (point.type != EPointIntersectionType.ON_BORDER)
                {
                    //there is still a point which is on bouncing, no need to search for a better one
                    break;
                }
            }
        }

        // can happen if all points are leaving
        if (pointFound == false)
        {
            return false;
        }

        return IsPointInsidePolygon(pointToCheck.pos, otherPolygon);
    }

    /*Algorithm to compute the clipping of two polygons based on there intersection*/
    private static List<List<ScpPoint2D>> ComputeClippingFromPolygonWithIntersections(
        List<ScpPoint2D> targetPolygonWithIntersections, List<ScpPoint2D> clippingPolygonWithIntersections,
        EClippingOperation clippingOperation)
    {
        List<List<ScpPoint2D>> resultPolygons = new List<List<ScpPoint2D>>();

        List<int> visitedPoints = new List<int>();

        // DIFFERENCE walks the target and INTERSECTION walks the clipping polygon.
        // CreatePolygonFromStartPoint picks the same list, so index i stays valid there.
        List<ScpPoint2D> firstPolygonTraversal =
            clippingOperation == EClippingOperation.DIFFERENCE
                ? targetPolygonWithIntersections
                : clippingPolygonWithIntersections;
        for (int i = 0; i < firstPolygonTraversal.Count; i++)
        {
            ScpPoint2D currentPoint = firstPolygonTraversal[i];

            // The third argument is true for INTERSECTION and false for DIFFERENCE, which is the
            // opposite of the list being scanned. So DIFFERENCE starts only from ENTERING or
            // BOUNCING target points. INTERSECTION starts from any clipping intersection that is
            // not LEAVING.
            if (!ShouldSwitchToOtherPolygonList(currentPoint, clippingOperation,
                    clippingOperation == EClippingOperation.INTERSECTION))
            {
                continue;
            }

            // Points already used in an INTERSECTION result cannot start another one. For
            // DIFFERENCE only visited ENTERING points are skipped, so a visited BOUNCING point can
            // start a new result.
            if (clippingOperation == EClippingOperation.INTERSECTION && visitedPoints.Contains(currentPoint.pointID))
            {
                continue;
            }

            if (currentPoint.type == EPointIntersectionType.ENTERING &&
                visitedPoints.Contains(currentPoint.pointID))
            {
                continue;
            }

            List<ScpPoint2D> resultPolygon = CreatePolygonFromStartPoint(targetPolygonWithIntersections,
                clippingPolygonWithIntersections, i, clippingOperation);
            foreach (ScpPoint2D point in resultPolygon)
            {
                // Visited points are tracked by ID, not position. This works only because labeling
                // gave each intersection one ID shared by both lists.
                visitedPoints.Add(point.pointID);
            }

            resultPolygons.Add(resultPolygon);
        }

        return resultPolygons;
    }

    /// <summary>
    /// the start point MUST BE an intersection 
    /// </summary>
    /// <param name="targetPolygonWithIntersections"></param>
    /// <param name="clippingPolygonWithIntersections"></param>
    /// <param name="startPointIndex"></param>
    /// <param name="clippingOperation"></param>
    /// <returns></returns>
    private static List<ScpPoint2D> CreatePolygonFromStartPoint(List<ScpPoint2D> targetPolygonWithIntersections,
        List<ScpPoint2D> clippingPolygonWithIntersections, int startPointIndex,
        EClippingOperation clippingOperation)
    {
        // The starting list must be the one ComputeClippingFromPolygonWithIntersections scanned to
        // get startPointIndex: the target for DIFFERENCE, the clipping polygon for INTERSECTION.
        bool onTargetPolygon = clippingOperation == EClippingOperation.DIFFERENCE;
        List<ScpPoint2D> currentPolygon = onTargetPolygon
            ? targetPolygonWithIntersections
            : clippingPolygonWithIntersections;
        ScpPoint2D startPoint = currentPolygon[startPointIndex];

        // Means during the while loop we will look for the next point in the other polygon
        ScpPoint2D currentPoint = startPoint;
        int currentPointIndex = startPointIndex;

        List<ScpPoint2D> resultPolygon = new List<ScpPoint2D>();

        // Traverse for one polygon until we reach the start point
        // But, at some point we will find an intersection and switch the polygon for traversal
        // This will happen more than once
        int infiniteLoopBreaker = 0;
        // Runs until the walk is back at the start point by ID. Count > 1 lets the first pass
        // leave the start point. Each pass covers one stretch of one list. After 1000 passes it
        // throws, and ClipPolygons turns that into a rescaled retry or null.
        while (!(resultPolygon.Count > 1 && currentPoint.IsSameAs(startPoint)) && infiniteLoopBreaker < 1000)
        {
            currentPoint = GetNextPointsInPolygon(startPoint, currentPolygon, currentPointIndex,
                clippingOperation, onTargetPolygon, ref resultPolygon);

            // So we detect that we have reached the starting point, no need to try and find more
            // If we don't do that next instructions can detect the startpoint as a point to switch the polygons
            // to do so, we log when we start the loop from a new point, we can do that because we label all intersection from the 2 side
            if (currentPoint.IsSameAs(startPoint))
            {
                break;
            }

            onTargetPolygon = !onTargetPolygon; // Swap polygon traversal to the other as current point is an intersection
            currentPolygon = onTargetPolygon ? targetPolygonWithIntersections : clippingPolygonWithIntersections;
            
            // The switch point is found in the other list by position within EPSILON. It becomes
            // the first point of the next stretch, so it is added once, at that point. A -1 here
            // makes the indexer throw, which ClipPolygons catches.
            currentPointIndex = GetCorrespondingIntersectionIndexInOtherPolygon(currentPolygon, currentPoint);
            currentPoint = currentPolygon[currentPointIndex];

            infiniteLoopBreaker++;
        }

        if (infiniteLoopBreaker >= 1000)
        {
            throw new Exception("Infinite loop detected in CreatePolygonFromStartPoint");
        }

        return resultPolygon;
    }

    /// <summary>
    /// Goes from point to point in the given polygon until detecting an intersection which should indicates to switch to the other polygon. <br/>
    /// And for each point visited, add it to the result polygon.
    /// </summary>
    /// <param name="polygonStartPoint"></param>
    /// <param name="polygon"></param>
    /// <param name="startPointIndex"></param>
    /// <param name="clippingOperation"></param>
    /// <param name="resultPolygon">all point added in this method will be added to this polygon</param>
    /// <returns>
    /// Returns the first intersection that indicates to switch the polygon. <br/>
    /// </returns>
    private static ScpPoint2D GetNextPointsInPolygon(ScpPoint2D polygonStartPoint, List<ScpPoint2D> polygon,
        int startPointIndex, EClippingOperation clippingOperation, bool isOnTargetPolygon,
        ref List<ScpPoint2D> resultPolygon)
    {
        //add the start point no matter what
        resultPolygon.Add(polygon[startPointIndex]);


        // IF Difference, we have to traverse in the opposite way if we are traversing the clipping polygon.
        int pointSkip = 1;
        if (isOnTargetPolygon == false && clippingOperation == EClippingOperation.DIFFERENCE)
        {
            // Count - 1 is a step of -1 modulo Count. With 6 points, index 2 goes to (2 + 5) % 6 =
            // 1. For DIFFERENCE, the clipping polygon is walked against its winding.
            pointSkip = polygon.Count - 1; // Go backwards
        }

        // Go from point to point until reaching an intersection or back to the polygon start point
        int currentPointIndex = (startPointIndex + pointSkip) % polygon.Count;
        int infiniteLoopBreaker = 0;
        // Stops at the first point that calls for a switch, or at the start point by ID. That
        // point is returned, not added. It is added as the first point of the next stretch, or it
        // closes the ring.
        while (!polygonStartPoint.IsSameAs(polygon[currentPointIndex]) && !ShouldSwitchToOtherPolygonList(
                   polygon[currentPointIndex], clippingOperation, isOnTargetPolygon) &&
               infiniteLoopBreaker < 1000)
        {
            resultPolygon.Add(polygon[
                currentPointIndex]); // Keep on adding points if we haven't met an intersection point
            currentPointIndex = (currentPointIndex + pointSkip) % polygon.Count;

            infiniteLoopBreaker++;
        }

        if (infiniteLoopBreaker >= 1000)
        {
            throw new Exception("Infinite loop detected in GetNextPointsInPolygon");
        }

        return polygon[currentPointIndex]; // Return the point that should trigger the switch
    }

    /// <summary>
    /// Finds the corresponding intersection in the other polygon. The clipping is a list with entering and leaving
    /// </summary>
    /// <param name="otherPolygon">polygons with intersections</param>
    /// <param name="intersection"></param>
    /// <returns></returns>
    private static int GetCorrespondingIntersectionIndexInOtherPolygon(List<ScpPoint2D> otherPolygon,
        ScpPoint2D intersection)
    {
        // Only an intersection can have a counterpart. The first point within EPSILON wins.
        // EPSILON is fixed and does not follow the precision given to ClipPolygons.
        if (intersection.type == EPointIntersectionType.NONE)
        {
            throw new ArgumentException("The point should be an intersection");
        }

        for (int i = 0; i < otherPolygon.Count; i++)
        {
            if (otherPolygon[i].pos.AlmostEqual(intersection.pos, EPSILON))
            {
                return i;
            }
        }

        // Did not found it. Not supposed to happend
        return -1;
    }

    /// <summary>
    /// Indicates if the current point is an intersection and if it requires to switch the polygon list for traversal.<br/>
    /// For example when x intersection:<br/>
    /// - travel polygon is entering a clipping polygon, current point is the intersection on the target -> true, need to add clipping points &amp; begin counting
    /// - travel polygon is leaving a clipping polygon, current point is the intersection on the target -> false
    /// - travel polygon is leaving a target polygon, current point is the intersection on the clip -> no need to reverse polygon counting
    /// - travel polygon is entering a target polygon, current point is the intersection on the clip -> still counting
    /// </summary>
    /// <param name="currentPoint"></param>
    /// <param name="clippingOperation"></param>
    /// <param name="isCurrentlyOnTargetPolygon"></param>
    /// <returns></returns>
    private static bool ShouldSwitchToOtherPolygonList(ScpPoint2D currentPoint,
        EClippingOperation clippingOperation, bool isCurrentlyOnTargetPolygon)
    {
        if (currentPoint.type == EPointIntersectionType.NONE)
        {
            return false; // Current point is not an intersection
        }

        // INTERSECTION: on the target, switch at anything but LEAVING; on the clipping polygon,
        // switch only at LEAVING.
        if (clippingOperation == EClippingOperation.INTERSECTION)
        {
            if (isCurrentlyOnTargetPolygon)
            {
                return currentPoint.type != EPointIntersectionType.LEAVING;
            }
            else
            {
                return currentPoint.type == EPointIntersectionType.LEAVING;
            }
        }

        if (clippingOperation == EClippingOperation.DIFFERENCE)
        {
            // DIFFERENCE: on the target, switch at LEAVING, ON_BORDER or BOUNCING; on the clipping
            // polygon, switch at ENTERING or BOUNCING.
            if (isCurrentlyOnTargetPolygon)
            {
                return currentPoint.type == EPointIntersectionType.LEAVING ||
                       currentPoint.type == EPointIntersectionType.ON_BORDER ||
                       currentPoint.type == EPointIntersectionType.BOUNCING;
            }
            else
            {
                return currentPoint.type == EPointIntersectionType.ENTERING ||
                       currentPoint.type == EPointIntersectionType.BOUNCING;
            }
        }

        return false;
    }

    /// <summary>
    /// Cuts a hole lying fully inside poly by joining the two rings with two non-crossing bridges,
    /// A–B and C–D. The bridges split the ring with its hole into two simple polygons. Each part
    /// runs forward along poly and backward along clipPoly, because both inputs are clockwise and
    /// the hole boundary must run the other way.
    /// </summary>
    private static List<List<ScpPoint2D>> TruncateHoleInPolygon(List<ScpPoint2D> poly, List<ScpPoint2D> clipPoly)
    {
        (int diagPolyPointIndex, int diagClipPolyPointIndex) = FindUnintersectedDiagonalBetweenPolygons(poly, clipPoly);
        (int receivingUnidirectionalPointIndexPoly, int receivingUnidirectionalPointIndexClipPoly) =
            FindUnintersectedDiagonalBetweenPolygons(poly, clipPoly,
                diagPolyPointIndex,
                diagClipPolyPointIndex);


        // Without two bridges the hole cannot be cut. The null goes up through ClipPolygons as a
        // failed clip.
        if (diagPolyPointIndex == -1 || diagClipPolyPointIndex == -1 ||
            receivingUnidirectionalPointIndexPoly == -1 || receivingUnidirectionalPointIndexClipPoly == -1)
        {
            Log.Error("Could not find a diagonal between the polygons");
            return null;
        }

        // Polygon 1's connection to clipping polygon
        List<ScpPoint2D> polygonPartiteX = new List<ScpPoint2D>();

        // Polygon 2's connection to clipping polygon
        List<ScpPoint2D> polygonPartiteY = new List<ScpPoint2D>();


        // First part: poly from iA forward to iD, then clipPoly from jC backward to jB. Both
        // bridges become edges of this part.
        int polyCountPartiteX = diagPolyPointIndex;

        int infiniteLoopBreaker = 0;
        while (infiniteLoopBreaker < 1000)
        {
            //  i=iA; i!=iD; i=(i+1) % nA
            ScpPoint2D point = poly[polyCountPartiteX];
            polygonPartiteX.Add(point);

            if (polyCountPartiteX == receivingUnidirectionalPointIndexPoly)
            {
                break;
            }

            polyCountPartiteX = MathUtility.ClampListIndex(polyCountPartiteX + 1, poly.Count);

            infiniteLoopBreaker++;
        }

        //  j=jC; j!=jB; j=(j--) % nB
        infiniteLoopBreaker = 0;
        int clippingCountPartiteX = receivingUnidirectionalPointIndexClipPoly;
        while (infiniteLoopBreaker < 1000)
        {
            ScpPoint2D point = clipPoly[clippingCountPartiteX];
            polygonPartiteX.Add(point);

            if (clippingCountPartiteX == diagClipPolyPointIndex)
            {
                break;
            }

            clippingCountPartiteX = MathUtility.ClampListIndex(clippingCountPartiteX - 1, clipPoly.Count);

            infiniteLoopBreaker++;
        }


        //  i=iD; i!=iA; i=(i+1) % nA
        infiniteLoopBreaker = 0;
        // Second part: poly from iD forward to iA, then clipPoly from jB backward to jC. The
        // bridge endpoints appear in both parts.
        int countPartiteY = receivingUnidirectionalPointIndexPoly;
        while (infiniteLoopBreaker < 1000)
        {
            ScpPoint2D point = poly[countPartiteY];
            polygonPartiteY.Add(point);

            if (countPartiteY == diagPolyPointIndex)
            {
                break;
            }

            countPartiteY = MathUtility.ClampListIndex(countPartiteY + 1, poly.Count);

            infiniteLoopBreaker++;
        }

        //  j=jB; j!=jC; j=(j--) % nB
        infiniteLoopBreaker = 0;
        clippingCountPartiteX = diagClipPolyPointIndex;
        while (infiniteLoopBreaker < 1000)
        {
            ScpPoint2D point = clipPoly[clippingCountPartiteX];
            polygonPartiteY.Add(point);

            if (clippingCountPartiteX == receivingUnidirectionalPointIndexClipPoly)
            {
                break;
            }

            clippingCountPartiteX = MathUtility.ClampListIndex(clippingCountPartiteX - 1, clipPoly.Count);

            infiniteLoopBreaker++;
        }

        List<List<ScpPoint2D>> result = new List<List<ScpPoint2D>>();
        result.Add(polygonPartiteX);
        result.Add(polygonPartiteY);

        return result;
    }

    /// <summary>
    /// Returns the index of the point in the polygon that is closest to the other polygon that a connection (line) can be build without intersecting any other polygon's edges or the current polygon edges.
    /// This is done so that connection between both polygons is unidirectional.<br/>
    /// {@link FindUnintersectedDiagonalBetweenPolygons}.<br/>
    /// In the result returns a tuple with polygon A and B. Negative if none found.
    /// </summary>
    /// <param name="poly"></param>
    /// <param name="clipPoly"></param>
    /// <param name="diagPolyPointIndex">index of the point in polygon which is already diagonaly connected to polygon</param>
    /// <param name="diagClipPolyPointIndex">index of the point in clippiung which is already diagonaly connected to polygon</param>
    /// <returns></returns>
    private static (int indexPolyPointFound, int indexClipPolyPointFound) FindUnintersectedDiagonalBetweenPolygons(
        List<ScpPoint2D> poly, List<ScpPoint2D> clipPoly, int diagPolyPointIndex = -1,
        int diagClipPolyPointIndex = -1)
    {
        // Returns the first pair in scan order that passes. On the second call, pairs that reuse
        // an endpoint index of the first bridge are skipped, and candidates crossing it are
        // rejected.
        for (int i = 0; i < poly.Count; i++)
        {
            for (int j = 0; j < clipPoly.Count; j++)
            {
                ScpPoint2D p1 = poly[i];
                ScpPoint2D p2 = clipPoly[j];

                // only checking uni side bridge.
                //the bridge does not have to DIRECTLY intersect with the other polygon
                if (i == diagPolyPointIndex || j == diagClipPolyPointIndex ||
                    p1.pos.AlmostEqual(p2.pos, EPSILON))
                {
                    continue;
                }

                bool doesBridgeIntersectPoly = DoesDiagonalIntersectWithPoly(poly, p1, p2);
                bool doesBridgeIntersectClipPoly = DoesDiagonalIntersectWithPoly(clipPoly, p1, p2);

                if (doesBridgeIntersectPoly || doesBridgeIntersectClipPoly)
                {
                    continue;
                }

                // does connection intersect with already existing ones ?
                if (diagClipPolyPointIndex != -1 &&
                    diagClipPolyPointIndex != -1 &&
                    GeometryHelper.IntersectLineSegments2D(p1.pos, p2.pos,
                        poly[diagPolyPointIndex].pos, clipPoly[diagClipPolyPointIndex].pos, out Vector2 _,
                        _precisionErrorMargin))
                {
                    continue;
                }

                return (i, j);
            }
        }

        return (-1, -1);
    }

    /// <summary>
    /// Returns true if the diagonal intersects with the polygon.
    /// Does not check if two segment are equals.
    /// </summary>
    /// <param name="poly">polygon to check</param>
    /// <param name="diagPoint1">Segment first point</param>
    /// <param name="diagPoint2">Segment second point</param>
    /// <returns></returns>
    private static bool DoesDiagonalIntersectWithPoly(List<ScpPoint2D> poly, ScpPoint2D diagPoint1,
        ScpPoint2D diagPoint2)
    {
        for (int i = 0; i < poly.Count; i++)
        {
            ScpPoint2D p1 = poly[i];
            ScpPoint2D p2 =
                poly[MathUtility.ClampListIndex(i + 1, poly.Count)]; //goes back to the first point if necessary

            // Edges touching either end of the bridge are ignored, otherwise the bridge would
            // always meet the edges at its own endpoints.
            if (p1.pos.AlmostEqual(diagPoint1.pos, EPSILON) || p2.pos.AlmostEqual(diagPoint1.pos, EPSILON) ||
                p1.pos.AlmostEqual(diagPoint2.pos, EPSILON) ||
                p2.pos.AlmostEqual(diagPoint2.pos, EPSILON))
            {
                continue;
            }

            bool doesBridgeIntersect = GeometryHelper.IntersectLineSegments2D(diagPoint1.pos, diagPoint2.pos,
                p1.pos, p2.pos, out Vector2 _, _precisionErrorMargin);

            if (doesBridgeIntersect)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Clip 2 surfaces & return the result in a list of surfaces.
    /// It is also handling surfaces with holes, just like the other part of code.
    /// </summary>
    /// <param name="targetSurface">surface to clip</param>
    /// <param name="clippingSurface">shape which is used to cut</param>
    /// <param name="cuttingMode">choose between INTERSECTION or DIFFERENCE</param>
    /// <returns></returns>
    public static List<ScpSurface> ClipSurfaces(ScpSurface targetSurface, ScpSurface clippingSurface,
        ESurfaceCuttingMode cuttingMode)
    {
        EClippingOperation operation = cuttingMode == ESurfaceCuttingMode.INTERSECTION
            ? EClippingOperation.INTERSECTION
            : EClippingOperation.DIFFERENCE;
        return ClipSurfaces(targetSurface, clippingSurface, operation);
    }

    /// <summary>
    /// Clip 2 surfaces & return the result in a list of surfaces.
    /// </summary>
    /// <param name="targetSurface">surface to clip</param>
    /// <param name="clippingSurface">shape which is used to cut</param>
    /// <param name="operation">choose between INTERSECTION or DIFFERENCE</param>
    /// <returns></returns>
    public static List<ScpSurface> ClipSurfaces(ScpSurface targetSurface, ScpSurface clippingSurface,
        EClippingOperation operation)
    {
        ScpProfiler.StartMeasurement("GetSurface points 2D");
        // Restarts IDs for this clip.
        ScpPoint2D.ResetPointIDCounter();
        // Both surfaces are projected into the target's 2D base. Results go back to 3D with the
        // same origin and axes.
        var (targetSurfacePolygon, cuttingSurfacePolygon) = GetSurfaces2DPoints(targetSurface, clippingSurface);
        ScpProfiler.EndCurrentMeasurement();

        ScpProfiler.StartMeasurement("ClipPolygons");
        List<List<ScpPoint2D>> result =
            ClipPolygons(targetSurfacePolygon, cuttingSurfacePolygon, operation, EPSILON, 1f, true);
        ScpProfiler.EndCurrentMeasurement();

        if (result == null)
        {
            return null;
        }

        List<ScpSurface> resultSurfaces = new List<ScpSurface>();
        foreach (List<ScpPoint2D> polygon in result)
        {
            ScpSurface newSurface = ConvertPolygonToSurface(polygon, targetSurface.GetSurfaceParentEntity(),
                targetSurface.GetBorderPoints()[0].GetWorldPosition(),
                targetSurface.GetSurfaceHorizontalWorldDirection(),
                targetSurface.GetSurfaceVerticalWorldDirection(), targetSurface.GetWorldSurfaceNormal());

            // Results with fewer than 3 border points after duplicate removal are dropped. The
            // list may be empty, while null means the clip failed.
            if (newSurface.GetBorderPoints().Count >= 3)
            {
                resultSurfaces.Add(newSurface);
            }
        }

        return resultSurfaces;
    }

    /// <summary>
    /// Clip 2 polygons & return the result in a list of polygons.
    /// </summary>
    /// <param name="targetPolygon">polygon to clip</param>
    /// <param name="clippingPolygon">shape which is used to cut</param>
    /// <param name="cuttingMode">choose between INTERSECTION or DIFFERENCE</param>
    /// <returns></returns>
    public static List<List<Vector2>> ClipPolygons(List<Vector2> targetPolygon, List<Vector2> clippingPolygon,
        ESurfaceCuttingMode cuttingMode)
    {
        EClippingOperation operation = cuttingMode == ESurfaceCuttingMode.INTERSECTION
            ? EClippingOperation.INTERSECTION
            : EClippingOperation.DIFFERENCE;
        return ClipPolygons(targetPolygon, clippingPolygon, operation);
    }

    /// <summary>
    /// Clip 2 polygons & return the result in a list of surfaces.
    /// </summary>
    /// <param name="targetPolygon">polygon to clip</param>
    /// <param name="clippingPolygon">shape which is used to cut</param>
    /// <param name="operation">choose between INTERSECTION or DIFFERENCE</param>
    /// <returns></returns>
    public static List<List<Vector2>> ClipPolygons(List<Vector2> targetPolygon, List<Vector2> clippingPolygon,
        EClippingOperation operation)
    {
        // Same ID reset as ClipSurfaces; every input point starts as NONE.
        ScpPoint2D.ResetPointIDCounter();
        List<ScpPoint2D> targetPoly = ConvertToPoint2Ds(targetPolygon);
        List<ScpPoint2D> clippingPoly = ConvertToPoint2Ds(clippingPolygon);

        List<List<ScpPoint2D>> result =
            ClipPolygons(targetPoly, clippingPoly, operation, EPSILON, 1f, true);

        if (result == null)
        {
            return null;
        }

        List<List<Vector2>> polygon2D = new List<List<Vector2>>();
        foreach (List<ScpPoint2D> polygon in result)
        {
            polygon2D.Add(ConvertToVector2s(polygon));
        }

        return polygon2D;
    }

    private static List<ScpPoint2D> ConvertToPoint2Ds(List<Vector2> points)
    {
        List<ScpPoint2D> point2Ds = new List<ScpPoint2D>();
        foreach (Vector2 v in points)
        {
            point2Ds.Add(new ScpPoint2D(v, EPointIntersectionType.NONE));
        }

        return point2Ds;
    }

    private static List<Vector2> ConvertToVector2s(List<ScpPoint2D> points)
    {
        List<Vector2> vector2s = new List<Vector2>();
        foreach (ScpPoint2D p in points)
        {
            vector2s.Add(p.pos);
        }

        return vector2s;
    }

    private static (List<ScpPoint2D> targetPolygon, List<ScpPoint2D> cuttingPolygon) GetSurfaces2DPoints(
        ScpSurface targetSurface, ScpSurface cuttingSurface)
    {
        // NOTE probably slow approuch
        Vector3 worldOrigin = targetSurface.GetBorderPoints()[0].GetWorldPosition();
        Vector3 worldHorizontal = targetSurface.GetSurfaceHorizontalWorldDirection();
        Vector3 worldVertical = targetSurface.GetSurfaceVerticalWorldDirection();

        List<ScpPoint2D> targetPoly = new List<ScpPoint2D>();
        foreach (ScpWorldPoint point in targetSurface.GetBorderPoints())
        {
            Vector2 v = point.GetWorldPosition().ConvertIn2DBase(worldOrigin, worldHorizontal, worldVertical);
            targetPoly.Add(new ScpPoint2D(v, EPointIntersectionType.NONE));
        }

        List<ScpPoint2D> cuttingPoly = new List<ScpPoint2D>();
        foreach (ScpWorldPoint point in cuttingSurface.GetBorderPoints())
        {
            Vector2 v = point.GetWorldPosition().ConvertIn2DBase(worldOrigin, worldHorizontal, worldVertical);
            cuttingPoly.Add(new ScpPoint2D(v, EPointIntersectionType.NONE));
        }

        // Look if duplicate exists in cut polygon, can be the intersection point precision error
        for (int i = 0; i < targetPoly.Count; i++)
        {
            ScpPoint2D targetPoint = targetPoly[i];

            for (int j = 0; j < cuttingPoly.Count; j++)
            {
                ScpPoint2D cuttingPoint = cuttingPoly[j];
                // Runs before ClipPolygons sets the margin, so it uses the value the previous clip
                // left; 0.001 applies only on the very first call. A cutting vertex that matches a
                // target vertex is replaced by that target point with its ID, so shared corners
                // have identical positions.
                if (targetPoint.pos.AlmostEqual(cuttingPoint.pos, _precisionErrorMargin))
                {
                    cuttingPoly.RemoveAt(j);
                    cuttingPoly.Insert(j, targetPoint);
                }
            }
        }


        return (targetPoly, cuttingPoly);
    }

    private static ScpSurface ConvertPolygonToSurface(List<ScpPoint2D> polygon, ScpMBEntity parentMbEntity,
        Vector3 worldOrigin, Vector3 worldHorizontal, Vector3 worldVertical, Vector3 worldNormal)
    {
        //remove duplicates from polygon
        for (int i = 0; i < polygon.Count; i++)
        {
            ScpPoint2D p1 = polygon[i];
            ScpPoint2D p2 = polygon[(i + 1) % polygon.Count];

            if (p1.pos.AlmostEqual(p2.pos, EPSILON))
            {
                polygon.RemoveAt(i);
                i--;
            }
        }

        float worldOffset = Vector3.Dot(worldOrigin, worldNormal);

        List<ScpWorldPoint> worldPoints = new List<ScpWorldPoint>();
        foreach (ScpPoint2D point2D in polygon)
        {
            ScpWorldPoint point = ScpWorldPoint.CreateWorld(
                ConvertToWorldPos(point2D.pos, worldOrigin, worldHorizontal, worldVertical, worldOffset, worldNormal),
                parentMbEntity, parentMbEntity);
            worldPoints.Add(point);
        }

        return new ScpSurface(worldPoints, parentMbEntity, worldHorizontal, worldVertical);
    }

    private static Vector3 ConvertToWorldPos(Vector2 pointIn2D, Vector3 origin, Vector3 horizontalDir,
        Vector3 verticalDir, float normalOffset, Vector3 normal)
    {
        return pointIn2D.ConvertIn3DBase(origin, horizontalDir, verticalDir) + normal * normalOffset -
               normal * Vector3.Dot(origin, normal);
    }

    private static string GetPolygonDebugString(List<ScpPoint2D> polygon)
    {
        string stringDebug = "";
        foreach (ScpPoint2D point in polygon)
        {
            ScpPoint2D point1 = point;
            stringDebug += point1.pos.x.ToString() + ", " + point1.pos.y.ToString() + "\n";
        }

        // Repeats the first point so the printed ring is closed.
        stringDebug += polygon[0].pos.x.ToString() + ", " + polygon[0].pos.y.ToString() + "\n";
        return stringDebug;
    }

    private static void DebugPolygon(List<ScpPoint2D> polygon, Color color, float duration)
    {
        for (int i = 0; i < polygon.Count; i++)
        {
            ScpPoint2D p1 = polygon[i];
            ScpPoint2D p2 = polygon[(i + 1) % polygon.Count];

            // Vector2 arguments become Vector3 with z = 0, and each line stays drawn for duration
            // seconds.
            Debug.DrawLine(p1.pos, p2.pos, color, duration);
        }
    }
}
