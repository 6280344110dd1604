/*
 * Cuts a surface with another, either by delegating to a Weiler-Atherton clipper or through a
 * triangle-based pipeline whose public steps each consume the previous step's output.
 * PrepareSurfaceCuttingData projects both surfaces into the target's 2D basis, classifies every
 * border point against the other polygon and records edge crossings. GetAllTrianglesEdges picks
 * non-crossing edges among the kept points, BuildTrianglesFromEdges closes them into triangles,
 * and MergeTriangles grows those into polygons. Edges, crossing lists, triangles and polygons
 * share the same point objects and often compare them by reference, so keeping one instance per
 * position matters. Bounding spheres give a separate hidden, visible or cutting estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;

public static class ScpSurfaceCuttingHelper1
{
    /// <summary>
    /// Pools the border points of both surfaces into one list and asks GeometryHelper whether they
    /// all lie on a single plane; the plane it reports through the out parameter is discarded.
    /// </summary>
    private static Boolean AreSurfacesOnSamePlane(ScpSurface surface1, ScpSurface surface2)
    {
        List<ScpWorldPoint> points = new List<ScpWorldPoint>();
        points.AddRange(surface1.GetBorderPoints());
        points.AddRange(surface2.GetBorderPoints());
        return GeometryHelper.AreWorldPointsOnSamePlane(points, out _);
    }

    /// <summary>
    /// Returns null, after a warning, when either surface has fewer than three border points or the
    /// two are not coplanar. Otherwise both surfaces are expressed in one 2D frame, each point is
    /// classified against the other polygon, and crossings are stored on the edges. The returned
    /// data stays mutable: later steps add edge references to its points and delete them again.
    /// </summary>
    public static SCH_SurfaceCuttingData PrepareSurfaceCuttingData(ScpSurface targetSurface, ScpSurface cuttingSurface)
    {
        if (targetSurface.GetBorderPoints().Count < 3 || cuttingSurface.GetBorderPoints().Count < 3)
        {
            Log.Warning("Surfaces do not have enough points");
            return null;
        }
        if (!AreSurfacesOnSamePlane(targetSurface, cuttingSurface))
        {
            Log.Warning("Surfaces are not on the same plane");
            return null;
        }

        // Both surfaces use the target's first border point as origin and the target's axes, so
        // their 2D coordinates are comparable; projecting the cutting surface in its own basis
        // would place it in a different frame.
        Vector3 worldOrigin = targetSurface.GetBorderPoints()[0].GetWorldPosition();
        Vector3 horizontal = targetSurface.GetSurfaceHorizontalWorldDirection();
        Vector3 vertical = targetSurface.GetSurfaceVerticalWorldDirection();

        SCH_Surface2D targetSurface2D = CreateSurface2D(targetSurface, worldOrigin, horizontal, vertical, SCH_ESurfaceOrigin.TARGET);
        SCH_Surface2D cuttingSurface2D = CreateSurface2D(cuttingSurface, worldOrigin, horizontal, vertical, SCH_ESurfaceOrigin.CUTTING);

        // Classification runs in both directions before crossings are searched;
        // AddIntersectionPoint may afterwards turn an endpoint's relation into INTERSECTION when a
        // crossing lands exactly on it.
        FindSurfacePointsRelationsToOtherSurface(targetSurface2D, cuttingSurface2D);
        FindSurfacePointsRelationsToOtherSurface(cuttingSurface2D, targetSurface2D);

        FindIntersectionsPoints(targetSurface2D, cuttingSurface2D);

        return new SCH_SurfaceCuttingData(targetSurface2D, cuttingSurface2D);
    }

    /// <summary>
    /// Builds one SCH_SurfacePoint per border point, in border order, with relation NONE until
    /// classification overwrites it.
    /// </summary>
    private static List<SCH_SurfacePoint> ConvertSurfaceTo2DPoints(ScpSurface surface, Vector3 worldOrigin, SCH_ESurfaceOrigin surfaceOrigin, Vector3 worldHorizontal, Vector3 worldVertical)
    {
        List<SCH_SurfacePoint> points = new List<SCH_SurfacePoint>();

        foreach (ScpWorldPoint point in surface.GetBorderPoints())
        {
            Vector2 pointIn2D = point.GetWorldPosition().ConvertIn2DBase(worldOrigin, worldHorizontal, worldVertical);
            points.Add(new SCH_SurfacePoint(pointIn2D, SCH_ERelationToOtherSurface.NONE, surfaceOrigin));
        }

        // Reversing counter-clockwise input gives both polygons the same clockwise winding, which
        // CreateEdges then inherits.
        if (!GeometryHelper.IsPolygonClockwise(points.Select(p => p.position).ToList()))
        {
            points.Reverse();
        }

        return points;
    }

    /// <summary>
    /// Builds a closed loop: edge i runs from point i to point i+1 and the modulo wraps the last
    /// edge back to point 0, so with 4 points edge 3 runs from point 3 to point 0. Edges hold the
    /// same point objects as the list, so a change made through an edge is seen in the surface's
    /// point list.
    /// </summary>
    private static List<SCH_SurfaceEdge> CreateEdges(List<SCH_SurfacePoint> surfacePoints)
    {
        List<SCH_SurfaceEdge> edges = new List<SCH_SurfaceEdge>();
        for (int pointIndex = 0; pointIndex < surfacePoints.Count; pointIndex++)
        {
            SCH_SurfacePoint startPoint = surfacePoints[pointIndex];
            SCH_SurfacePoint endPoint = surfacePoints[(pointIndex + 1) % surfacePoints.Count];
            edges.Add(new SCH_SurfaceEdge(startPoint, endPoint));
        }
        return edges;
    }

    private static SCH_Surface2D CreateSurface2D(ScpSurface surface, Vector3 worldOrigin, Vector3 worldHorizontal, Vector3 worldVertical, SCH_ESurfaceOrigin surfaceOrigin)
    {
        List<SCH_SurfacePoint> surfacePoints = ConvertSurfaceTo2DPoints(surface, worldOrigin, surfaceOrigin, worldHorizontal, worldVertical);
        List<SCH_SurfaceEdge> surfaceEdges = CreateEdges(surfacePoints);
        return new SCH_Surface2D(surfacePoints, surfaceEdges, surfaceOrigin);
    }

    private static void FindSurfacePointsRelationsToOtherSurface(SCH_Surface2D surface2D, SCH_Surface2D otherSurface)
    {
        foreach (SCH_SurfacePoint point in surface2D.surfacePoints)
        {
            FindSurfacePointRelationToOtherSurface(point, otherSurface);
        }
    }

    /// <summary>
    /// Edge contact is checked first so that a point within 0.0001 of the other polygon's boundary
    /// is marked INTERSECTION instead of being left to the inside test, whose answer on a boundary
    /// depends on GeometryHelper. Only points off every edge are labelled INSIDE or OUTSIDE.
    /// </summary>
    private static void FindSurfacePointRelationToOtherSurface(SCH_SurfacePoint surfacePoint, SCH_Surface2D otherSurface)
    {
        foreach (SCH_SurfaceEdge edge in otherSurface.surfaceEdges)
        {
            if (GeometryHelper.Is2DPointOnSegment(surfacePoint.position, edge.startSurfacePoint.position, edge.endSurfacePoint.position, 0.0001f))
            {
                surfacePoint.relationToOtherSurface = SCH_ERelationToOtherSurface.INTERSECTION;
                return;
            }
        }

        if (GeometryHelper.IsPointInsidePolygon(otherSurface.GetSurfacePointsPositions(), surfacePoint.position, 0.0001f))
        {
            surfacePoint.relationToOtherSurface = SCH_ERelationToOtherSurface.INSIDE;
        }
        else
        {
            surfacePoint.relationToOtherSurface = SCH_ERelationToOtherSurface.OUTSIDE;
        }
    }

    /// <summary>
    /// Tests every target edge against every cutting edge, so the work grows with the product of
    /// their edge counts.
    /// </summary>
    private static void FindIntersectionsPoints(SCH_Surface2D targetSurface, SCH_Surface2D cuttingSurface)
    {
        foreach (SCH_SurfaceEdge targetEdge in targetSurface.surfaceEdges)
        {
            foreach (SCH_SurfaceEdge cuttingEdge in cuttingSurface.surfaceEdges)
            {
                // IsSubEdgeOf is true when both endpoints of one edge lie on the other, meaning
                // the two overlap along a line and one contains the other; identical edges make
                // both flags true.
                Boolean isTargetEdgeSubEdge = targetEdge.IsSubEdgeOf(cuttingEdge);
                Boolean isCuttingEdgeSubEdge = cuttingEdge.IsSubEdgeOf(targetEdge);
                if (isTargetEdgeSubEdge || isCuttingEdgeSubEdge)
                {
                    // For a collinear containment the contained edge's endpoints are the contact
                    // points, recorded on both edges. Example: target edge (0,0)-(10,0) and
                    // cutting edge (2,0)-(5,0) add (2,0) and (5,0) to the target edge's crossings,
                    // while on the cutting edge they match its own endpoints and only mark them
                    // INTERSECTION.
                    SCH_SurfaceEdge subEdge = isTargetEdgeSubEdge ? targetEdge : cuttingEdge;
                    SafeAddIntersectionPointBetweenEdges(targetEdge, cuttingEdge, subEdge.startSurfacePoint);
                    SafeAddIntersectionPointBetweenEdges(targetEdge, cuttingEdge, subEdge.endSurfacePoint);
                }
                else
                {
                    // Pairs that do not contain one another get at most one crossing point; null
                    // means none was found.
                    SCH_SurfacePoint intersectionPoint = GetIntersectionPointBetweenEdges(targetEdge, cuttingEdge);
                    if (intersectionPoint != null)
                    {
                        SafeAddIntersectionPointBetweenEdges(targetEdge, cuttingEdge, intersectionPoint);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Before adding, the point is swapped for an existing endpoint object of either edge at the
    /// same position within 0.0001, so a crossing at a vertex reuses that vertex instead of
    /// creating a second object. Both edges then receive the same instance, which keeps later
    /// reference comparisons and Contains checks consistent.
    /// </summary>
    private static void SafeAddIntersectionPointBetweenEdges(SCH_SurfaceEdge edge, SCH_SurfaceEdge cuttingEdge, SCH_SurfacePoint intersectionPoint)
    {
        if (edge.HasPoint(intersectionPoint.position))
            intersectionPoint = edge.GetPoint(intersectionPoint.position);
        if (cuttingEdge.HasPoint(intersectionPoint.position))
            intersectionPoint = cuttingEdge.GetPoint(intersectionPoint.position);

        edge.AddIntersectionPoint(intersectionPoint);
        cuttingEdge.AddIntersectionPoint(intersectionPoint);
    }

    /// <summary>
    /// Returns null for parallel directions within 0.0001 or for segments that do not meet. The new
    /// point is tagged INTERSECTION and, whichever edge it came from, origin TARGET.
    /// </summary>
    private static SCH_SurfacePoint GetIntersectionPointBetweenEdges(SCH_SurfaceEdge edge1, SCH_SurfaceEdge edge2)
    {
        Vector2 dir1 = edge1.GetDirection();
        Vector2 dir2 = edge2.GetDirection();
        Vector2 start1 = edge1.GetStartPosition();
        Vector2 start2 = edge2.GetStartPosition();
        Vector2 end1 = edge1.GetEndPosition();
        Vector2 end2 = edge2.GetEndPosition();

        if (dir1.IsParallelTo(dir2, 0.0001f))
        {
            return null;
        }

        if (!GeometryHelper.IntersectLineSegments2D(start1, end1, start2, end2, out Vector2 intersection, 0.0001f))
        {
            return null;
        }

        return new SCH_SurfacePoint(intersection, SCH_ERelationToOtherSurface.INTERSECTION, SCH_ESurfaceOrigin.TARGET);
    }

    #region EDGES KEEPING MERGING

    /// <summary>
    /// Returns the candidate triangle edges for the given mode. Every pair of relevant points is
    /// tried once, in list order, and a candidate is kept greedily unless it crosses an accepted
    /// edge or a boundary sub-edge, so the result depends on the order of the points. Edges whose
    /// midpoint falls in the wrong region are removed afterwards. With n relevant points up to
    /// n(n-1)/2 candidates are tested, each against every accepted and boundary edge.
    /// </summary>
    public static List<SCH_SurfaceEdge> GetAllTrianglesEdges(ESurfaceCuttingMode cuttingMode, SCH_SurfaceCuttingData cuttingData)
    {
        List<SCH_SurfacePoint> relevantSurfacePoints = CreateRelevantSurfacePointsList(cuttingMode, cuttingData);
        List<SCH_SurfaceEdge> relevantTrianglesEdges = GetRelevantTrianglesEdges(cuttingData, relevantSurfacePoints);
        List<SCH_SurfaceEdge> trianglesEdges = new List<SCH_SurfaceEdge>();
        
        // Create all possible edges from relevant surface points
        for (Int32 edgeStartPointIndex = 0; edgeStartPointIndex < relevantSurfacePoints.Count; edgeStartPointIndex++)
        {
            SCH_SurfacePoint edgeStartPoint = relevantSurfacePoints[edgeStartPointIndex];
            for (Int32 edgeEndPointIndex = edgeStartPointIndex + 1; edgeEndPointIndex < relevantSurfacePoints.Count; edgeEndPointIndex++)
            {
                SCH_SurfacePoint edgeEndPoint = relevantSurfacePoints[edgeEndPointIndex];
                SCH_SurfaceEdge possibleEdge = new SCH_SurfaceEdge(edgeStartPoint, edgeEndPoint);

                // The boundary test allows superposition, so the boundary sub-edges themselves
                // pass and can be accepted; the accepted-edge test does not, so a candidate lying
                // exactly on an accepted edge is rejected.
                if (!EdgeIntersectsOtherEdges(possibleEdge, trianglesEdges, false) && !EdgeIntersectsOtherEdges(possibleEdge, relevantTrianglesEdges, true))
                {
                    trianglesEdges.Add(possibleEdge);   
                }
            }
        }
        
        FilterTrianglesEdgesOnCuttingMode(cuttingMode, trianglesEdges, cuttingData);
        return trianglesEdges;
    }

    /// <summary>
    /// Returns true at the first listed edge that IntersectsWithEdge reports; an empty list gives
    /// false. The superposition flag is passed through unchanged.
    /// </summary>
    private static Boolean EdgeIntersectsOtherEdges(SCH_SurfaceEdge edge, List<SCH_SurfaceEdge> edges, Boolean bAllowEdgeSuperposition)
    {
        foreach (SCH_SurfaceEdge otherEdge in edges)
        {
            if (edge.IntersectsWithEdge(otherEdge, bAllowEdgeSuperposition))
            {
                return true;   
             }
        }
        return false;
    }
    
    /// <summary>
    /// Gathers, in this order, the target points, the cutting points and the deduplicated crossing
    /// points that the mode keeps. The order matters because GetAllTrianglesEdges tries point pairs
    /// in list order.
    /// </summary>
    private static List<SCH_SurfacePoint> CreateRelevantSurfacePointsList(ESurfaceCuttingMode cuttingMode, SCH_SurfaceCuttingData cuttingData) 
    {
        List<SCH_SurfacePoint> relevantSurfacePoints = new List<SCH_SurfacePoint>();

        // Add all target surface points that meet the criteria
        foreach (SCH_SurfacePoint point in cuttingData.targetSurface.surfacePoints)
        {
            if (ShouldAddPoint(cuttingMode, point.relationToOtherSurface, SCH_ESurfaceOrigin.TARGET))
            {
                relevantSurfacePoints.Add(point);
            }
        }

        // Add all cutting surface points that meet the criteria
        foreach (SCH_SurfacePoint point in cuttingData.cuttingSurface.surfacePoints)
        {
            if (ShouldAddPoint(cuttingMode, point.relationToOtherSurface, SCH_ESurfaceOrigin.CUTTING))
            {
                // Make sure this point is not in the same position as another existing point, otherwise don't add it
                Boolean pointAlreadyExists = false;
                // Positions are compared rather than references because a cutting vertex lying on
                // a target vertex is a separate object at the same place; the target's object is
                // the one kept.
                foreach (SCH_SurfacePoint existingPoint in relevantSurfacePoints)
                {
                    if (existingPoint.position.AlmostEqual(point.position, 0.0001f))
                    {
                        pointAlreadyExists = true;
                        break;
                    }
                }
                if (pointAlreadyExists) continue;

                relevantSurfacePoints.Add(point);
            }
        }

        // Add intersection points
        foreach (SCH_SurfacePoint point in cuttingData.GetIntersectionPoints(true))
        {
            // Contains compares references, since SCH_SurfacePoint does not override equality: a
            // crossing that is the same object as an added endpoint is skipped, while a different
            // object at an existing position is still added.
            if (relevantSurfacePoints.Contains(point)) 
                continue;
                
            relevantSurfacePoints.Add(point);
        }

        return relevantSurfacePoints;
    }

    /// <summary>
    /// Target points in TRUNCATE drop only INSIDE, target points in INTERSECTION drop only OUTSIDE,
    /// and cutting points drop only OUTSIDE whatever the mode. A target point under any other mode,
    /// or an unknown origin, gives false. NONE and INTERSECTION are kept in both named modes.
    /// </summary>
    private static Boolean ShouldAddPoint(ESurfaceCuttingMode cuttingMode, SCH_ERelationToOtherSurface pointRelationToOtherSurface, SCH_ESurfaceOrigin pointSurfaceOrigin) 
    {
        if (pointSurfaceOrigin == SCH_ESurfaceOrigin.TARGET) 
        {
            if (cuttingMode == ESurfaceCuttingMode.TRUNCATE)
            {
                // When subtracting, only keep target surface points that are not inside the cutting surface
                if (pointRelationToOtherSurface == SCH_ERelationToOtherSurface.INSIDE)
                    return false;
                return true;
            }
            else if (cuttingMode == ESurfaceCuttingMode.INTERSECTION)
            {
                // When intersecting, keep everything except outside points
                if (pointRelationToOtherSurface == SCH_ERelationToOtherSurface.OUTSIDE)
                    return false;
                return true;
            }
        } 
        else if (pointSurfaceOrigin == SCH_ESurfaceOrigin.CUTTING)
        {
            // Keep every cutting points except outside points
            if (pointRelationToOtherSurface == SCH_ERelationToOtherSurface.OUTSIDE)
                return false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Splits every boundary edge of both surfaces at its recorded crossings and keeps each piece
    /// whose two endpoints both match relevant points by position. These pieces are the constraints
    /// that candidate edges must not cross.
    /// </summary>
    private static List<SCH_SurfaceEdge> GetRelevantTrianglesEdges(SCH_SurfaceCuttingData cuttingData, List<SCH_SurfacePoint> relevantSurfacePoints) 
    {
        List<SCH_SurfaceEdge> relevantTrianglesEdges = new List<SCH_SurfaceEdge>();

        foreach (SCH_SurfaceEdge edge in cuttingData.targetSurface.surfaceEdges) 
        {
            foreach (SCH_SurfaceEdge subEdge in edge.GetSubEdges()) 
            {
                if (ContainesEdgesPoints(relevantSurfacePoints, subEdge))
                {
                    relevantTrianglesEdges.Add(subEdge);
                }
            }
        }
        foreach (SCH_SurfaceEdge edge in cuttingData.cuttingSurface.surfaceEdges) 
        {
            foreach (SCH_SurfaceEdge subEdge in edge.GetSubEdges()) 
            {
                if (ContainesEdgesPoints(relevantSurfacePoints, subEdge))
                {
                    relevantTrianglesEdges.Add(subEdge);
                }
            }
        }

        return relevantTrianglesEdges;
    }

    /// <summary>
    /// Returns true as soon as both the edge's start and end positions have been matched within
    /// 0.0001 by points of the list, possibly by one point for a zero-length edge; an empty list
    /// gives false.
    /// </summary>
    private static Boolean ContainesEdgesPoints(List<SCH_SurfacePoint> points, SCH_SurfaceEdge edge) 
    {
        Boolean isStartPointOnEdge = false;
        Boolean isEndPointOnEdge = false;
        
        foreach (SCH_SurfacePoint point in points)
        {
            if (point.position.AlmostEqual(edge.startSurfacePoint.position, 0.0001f))
                isStartPointOnEdge = true;
            if (point.position.AlmostEqual(edge.endSurfacePoint.position, 0.0001f))
                isEndPointOnEdge = true;
            if (isStartPointOnEdge && isEndPointOnEdge)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Filters by each edge's midpoint, iterating backwards so RemoveAt does not shift items not
    /// yet visited. In TRUNCATE an edge goes when its midpoint is strictly inside the cutting
    /// surface or not inside the target; a midpoint on the cutting boundary fails the strict test
    /// and survives it. In INTERSECTION an edge goes when its midpoint is not inside either
    /// surface, using the non-strict test for both. Other modes keep every edge.
    /// </summary>
    private static void FilterTrianglesEdgesOnCuttingMode(ESurfaceCuttingMode cuttingMode, List<SCH_SurfaceEdge> trianglesEdges, SCH_SurfaceCuttingData cuttingData) 
    {
        if (cuttingMode == ESurfaceCuttingMode.TRUNCATE)
        {
            for (int i = trianglesEdges.Count - 1; i >= 0; i--)
            {
                Vector2 edgeMiddlePoint = trianglesEdges[i].GetMiddlePosition();

                // It the edge is in the cutting mesh, remove it
                if (cuttingData.cuttingSurface.IsPointInside(edgeMiddlePoint, true))
                {
                    trianglesEdges.RemoveAt(i);
                    continue;
                }

                // If the edge is outside the target mesh, remove it
                if (!cuttingData.targetSurface.IsPointInside(edgeMiddlePoint, false))
                {
                    trianglesEdges.RemoveAt(i);
                    continue;
                }
            }
        } else if (cuttingMode == ESurfaceCuttingMode.INTERSECTION)
        {
            for (int i = trianglesEdges.Count - 1; i >= 0; i--)
            {
                Vector2 edgeMiddlePoint = trianglesEdges[i].GetMiddlePosition();

                // If the edge is outside the cutting mesh, remove it
                if (!cuttingData.cuttingSurface.IsPointInside(edgeMiddlePoint))
                {
                    trianglesEdges.RemoveAt(i);
                    continue;
                }
                // If the edge is outside the target mesh, remove it
                if (!cuttingData.targetSurface.IsPointInside(edgeMiddlePoint, false))
                {
                    trianglesEdges.RemoveAt(i);
                    continue;
                }

            }
        }
    }

    #endregion

    /// <summary>
    /// Consumes trianglesEdges: each pass takes the first remaining edge, collects every valid
    /// triangle it closes with two other remaining edges, then removes and detaches it. Because a
    /// processed edge leaves the adjacency lists, a triangle is found only through whichever of its
    /// edges comes first and is not reported twice. The list passed in is empty on return, and the
    /// points' adjacency lists are appended to, not cleared, at the start.
    /// </summary>
    public static List<SCH_Triangle> BuildTrianglesFromEdges(List<SCH_SurfaceEdge> trianglesEdges, SCH_SurfaceCuttingData cuttingData)
    {
        // Fill the triangles edges references in the surface points
        FillPointsEdgesReferences(trianglesEdges);
    
        List<SCH_Triangle> finalTriangles = new List<SCH_Triangle>();
        
        // Create triangles until there's no edge remainning :
        while (trianglesEdges.Count > 0)
        {
            SCH_SurfaceEdge firstEdge = trianglesEdges[0];
            SCH_SurfacePoint point1 = firstEdge.startSurfacePoint;
            SCH_SurfacePoint point3 = firstEdge.endSurfacePoint;
            List<SCH_SurfaceEdge> currentEdges = new List<SCH_SurfaceEdge>(); 
            currentEdges.Add(firstEdge);
            SCH_EdgePath currentEdgePath = new SCH_EdgePath(currentEdges);
            
            // The search starts from the first edge's end point and must come back to its start,
            // as in A-B, then B-C, then C-A.
            List<SCH_EdgePath> possibleEdgePaths = FindEdgesPathToPoint(point3, currentEdgePath, point1, 3);    // There have to be 3 edges in the path to create a triangle
            
            foreach (SCH_EdgePath edgePath in possibleEdgePaths)
            {
                SCH_Triangle newTriangle = new SCH_Triangle(edgePath);
                if (IsTriangleValid(newTriangle, cuttingData))
                {
                    finalTriangles.Add(newTriangle);   
                }
            }

            // Removing the edge lets the loop finish; Delete detaches it from both endpoints so
            // later searches cannot walk over it.
            trianglesEdges.Remove(firstEdge);
            firstEdge.Delete();
        }
        
        return finalTriangles;
    }

    /// <summary>
    /// Null cutting data accepts every triangle. Otherwise a triangle is rejected when, for a
    /// triangular cutting surface, its corners match the three cutting vertices by position, or
    /// when GeometryHelper.ArePointsInsidePolygon reports its three corners inside the cutting
    /// polygon. Neither test looks at the cutting mode.
    /// </summary>
    private static Boolean IsTriangleValid(SCH_Triangle triangle, SCH_SurfaceCuttingData cuttingData)
    {
        if (cuttingData == null) return true;
        
        List<SCH_SurfacePoint> wholeSurfaceToRemovePoints = cuttingData.cuttingSurface.surfacePoints;
        if (wholeSurfaceToRemovePoints.Count == 3)
        {
            // This is a super case so it has to be dealt differently : We have to confirm that the triangle is covering the entire cutting surface
            Boolean doesEncompassAllCuttingTrianglePoints = true;
            foreach (SCH_SurfacePoint cuttingPoint in wholeSurfaceToRemovePoints)
            {
                if (!triangle.ContainsPointPos(cuttingPoint.position))
                {
                    doesEncompassAllCuttingTrianglePoints = false;
                    break;
                }
            }
            if (doesEncompassAllCuttingTrianglePoints)
            {
                return false;
            }
        }
        
        List<Vector2> trianglePositions = new List<Vector2>{triangle.point1.position, triangle.point2.position, triangle.point3.position};

        if (GeometryHelper.ArePointsInsidePolygon(trianglePositions, cuttingData.cuttingSurface.GetSurfacePointsPositions()))
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Depth-limited search over the points' adjacency lists. A path is complete only when it has
    /// more than one edge and its last edge touches targetPoint by reference; paths reaching
    /// maxDistance edges without that are dropped. With maxDistance 3, from path [A-B] at B toward
    /// A: add B-C (two edges, not touching A), move to C, add C-A (three edges, touching A) and
    /// return [A-B, B-C, C-A].
    /// </summary>
    private static List<SCH_EdgePath> FindEdgesPathToPoint(SCH_SurfacePoint currentPoint, SCH_EdgePath currentPath, SCH_SurfacePoint targetPoint, Int32 maxDistance)
    {   
        // Requiring more than one edge stops the one-edge starting path from counting as closed,
        // since its first edge always touches targetPoint.
        if (currentPath.Count() > 1 && currentPath.Last().HasPoint(targetPoint))
        {
            return new List<SCH_EdgePath>(){currentPath};
        }
        
        if (currentPath.Count() >= maxDistance)
        {
            return new List<SCH_EdgePath>();
        }
        
        List<SCH_EdgePath> edgesPaths = new List<SCH_EdgePath>(); 
        foreach (SCH_SurfaceEdge possibleEdge in currentPoint.trianglesEdges)
        {     
            // Skipping edges already on the path keeps the search from walking back along the edge
            // it arrived on.
            if (currentPath.ContainsEdge(possibleEdge))
                continue;

            // Each branch extends its own clone, so sibling branches never see each other's
            // additions.
            SCH_EdgePath possibleEdgePath = currentPath.Clone();
            possibleEdgePath.edges.Add(possibleEdge);
            
            List<SCH_EdgePath> returnedEdgesPaths = FindEdgesPathToPoint(possibleEdge.GetOtherPoint(currentPoint), possibleEdgePath, targetPoint, maxDistance);
            edgesPaths.AddRange(returnedEdgesPaths);
        }
        
        return edgesPaths;
    }

    /// <summary>
    /// Appends each edge to both endpoints' trianglesEdges, building the adjacency the path search
    /// walks; Delete undoes this edge by edge.
    /// </summary>
    private static void FillPointsEdgesReferences(List<SCH_SurfaceEdge> trianglesEdges)
    {
        foreach (SCH_SurfaceEdge edge in trianglesEdges)
        {
            edge.startSurfacePoint.trianglesEdges.Add(edge);
            edge.endSurfacePoint.trianglesEdges.Add(edge);
        }
    }

    /// <summary>
    /// Greedy region growing: a polygon starts from the first remaining triangle and, pass by pass,
    /// absorbs each remaining triangle sharing a boundary edge with it; when a pass merges nothing,
    /// or no triangles remain, the polygon is closed and the next one starts. Passes are capped at
    /// the input triangle count, and triangles are removed from the caller's list as they are used.
    /// Example: two triangles sharing an edge take one pass and give one four-point polygon.
    /// </summary>
    public static List<SCH_Polygon> MergeTriangles(List<SCH_Triangle> triangles)
    {
        List<SCH_Polygon> enclosedPolygonsList = new List<SCH_Polygon>();
        Int32 iterationCount = 0;
        Int32 maxIterations = triangles.Count;
        SCH_Polygon currentPolygon = null;

        while (triangles.Count > 0 && iterationCount < maxIterations)
        {
            iterationCount++;
            if (iterationCount > maxIterations)
            {
                Log.Warning("Max Iterations reached");
                break;
            }
            
            // A null polygon means the previous one was closed, so the next seed is taken from the
            // front of the list.
            if (currentPolygon == null)
            {
                currentPolygon = new SCH_Polygon(triangles[0]);
                triangles.RemoveAt(0);
            }

            Boolean triangleMerged = false;
            // The index steps back after RemoveAt so the triangle that slid into slot i is still
            // checked; a triangle that fails in one pass can still merge in a later pass once the
            // polygon has grown.
            for (Int32 i = 0; i < triangles.Count; i++)
            {
                SCH_Triangle triangle = triangles[i];
                if (currentPolygon.TryMergeWithTriangle(triangle))
                {
                    triangles.RemoveAt(i);
                    i--;
                    triangleMerged = true;
                }
            }

            if (!triangleMerged || triangles.Count == 0)
            {
                enclosedPolygonsList.Add(currentPolygon);
                currentPolygon = null;
                continue;
            }
        }

        return enclosedPolygonsList;
    }

    /// <summary>
    /// Cuts each target independently against the whole cutter list and concatenates the pieces in
    /// target order.
    /// </summary>
    public static List<ScpSurface> CutSurfaceWith(List<ScpSurface> targetSurfaces, List<ScpSurface> cuttingSurfaces, ESurfaceCuttingMode cuttingMode)
    {
        List<ScpSurface> result = new List<ScpSurface>();
        foreach (ScpSurface targetSurface in targetSurfaces)
        {
            List<ScpSurface> newSurfaces = CutSurfaceWith(targetSurface, cuttingSurfaces, cuttingMode);
            result.AddRange(newSurfaces);
        }
        return result;
    }

    /// <summary>
    /// Applies the cutters one after another, each to every piece left by the previous ones; a null
    /// result from a single cut drops that piece. With no cutters the target is returned alone in a
    /// list. Example: cutter A splits the target into two pieces and cutter B leaves one piece of
    /// each, giving two surfaces.
    /// </summary>
    public static List<ScpSurface> CutSurfaceWith(ScpSurface targetSurface, List<ScpSurface> cuttingSurface, ESurfaceCuttingMode cuttingMode)
    {
        List<ScpSurface> resultSurfaces = new List<ScpSurface>() { targetSurface };
        foreach (ScpSurface cSurface in cuttingSurface)
        {
            List<ScpSurface> newResultSurfaces = new List<ScpSurface>();
            foreach (ScpSurface surface in resultSurfaces)
            {
                List<ScpSurface> cuttingResultSurfaces = CutSurfaceWith(surface, cSurface, cuttingMode);
                if (cuttingResultSurfaces != null)
                    newResultSurfaces.AddRange(cuttingResultSurfaces);
            }
            resultSurfaces = newResultSurfaces;
        }
        return resultSurfaces;
    }

    /// <summary>
    /// Delegates to ScpWeilerAthertonPolygonClipper.ClipSurfaces inside a ScpProfiler measurement
    /// in SUM mode; a null result from the clipper is passed on as null.
    /// </summary>
    public static List<ScpSurface> CutSurfaceWith(ScpSurface targetSurface, ScpSurface cuttingSurface, ESurfaceCuttingMode cuttingMode)
    {
        ScpProfiler.StartMeasurement("clipping surfaces", EMeasurementMode.SUM);
        List<ScpSurface> rawResult = ScpWeilerAthertonPolygonClipper.ClipSurfaces(targetSurface, cuttingSurface, cuttingMode);
        ScpProfiler.EndCurrentMeasurement();

        if (rawResult == null) return null;

        return rawResult;
    }
    
    /// <summary>
    /// Only checks each polygon with GeometryHelper.IsPolygonValid and logs the invalid ones with
    /// their point list; no point is changed.
    /// </summary>
    private static void SimplifyPolygonPoints(List<SCH_Polygon> polygons)
    {
        foreach (SCH_Polygon polygon in polygons)
        {
            if (!GeometryHelper.IsPolygonValid(polygon.Get2DPointsList()))
            {
                String polygonDebuuString = polygon.GetDebugString();
                Log.Warning("Polygon is not valid:\n" + polygonDebuuString);
            }
        }
    }

    /// <summary>
    /// Rebuilds the basis PrepareSurfaceCuttingData used for the target, the first border point as
    /// origin with the target's horizontal and vertical axes, so 2D positions map back into the
    /// frame they came from. The offset is zero, so the surface normal has no effect on the result.
    /// </summary>
    private static ScpSurface ConvertPolygonToSurface(SCH_Polygon polygon, ScpSurface targetSurface)
    {
        ScpMBEntity parentMbEntity = targetSurface.GetSurfaceParentEntity();

        Vector3 worldOrigin = targetSurface.GetBorderPoints()[0].GetWorldPosition();
        Vector3 worldHorizontal = targetSurface.GetSurfaceHorizontalWorldDirection();
        Vector3 worldVertical = targetSurface.GetSurfaceVerticalWorldDirection();
        
        Vector3 surfaceNormal = targetSurface.GetWorldSurfaceNormal();
        Single normalOffset = 0;
        
        return ConvertPolygonToSurface(polygon, parentMbEntity, worldOrigin, worldHorizontal, worldVertical, normalOffset * surfaceNormal); 
    }

    /// <summary>
    /// Creates one world point per polygon point, in polygon order, then a new surface on the
    /// parent entity with the given axes. The offset vector is passed to ConvertToWorldPos both as
    /// its magnitude and as the direction argument.
    /// </summary>
    private static ScpSurface ConvertPolygonToSurface(SCH_Polygon polygon, ScpMBEntity parentMbEntity, Vector3 worldOrigin, Vector3 worldHorizontal, Vector3 worldVertical, Vector3 normalOffset)
    {
        List<ScpWorldPoint> surfacePoints = new List<ScpWorldPoint>();
        foreach (var point in polygon.points)
        {
            ScpWorldPoint worldPoint = ScpWorldPoint.CreateWorld(ConvertToWorldPos(point.position, worldOrigin, worldHorizontal, worldVertical, normalOffset.magnitude, normalOffset), parentMbEntity, parentMbEntity);
            surfacePoints.Add(worldPoint);
        }
        
        return new ScpSurface(surfacePoints, parentMbEntity, worldHorizontal, worldVertical);
    }

    /// <summary>
    /// Returns the 3D base conversion plus normal times normalOffset minus normal times the dot of
    /// origin and normal. With the zero vector that ConvertPolygonToSurface passes, both extra
    /// terms are zero and the base conversion is returned alone.
    /// </summary>
    private static Vector3 ConvertToWorldPos(Vector2 pointIn2D, Vector3 origin, Vector3 horizontalDir, Vector3 verticalDir, Single normalOffset, Vector3 normal)
    {
        return pointIn2D.ConvertIn3DBase(origin, horizontalDir, verticalDir) + normal * normalOffset - normal * Vector3.Dot(origin, normal);
    }

    /// <summary>
    /// Returns VISIBLE when truncateSurfaces is null, or when it is empty and the intersection list
    /// is null or empty. A HIDDEN truncation result is final; otherwise an intersection result of
    /// HIDDEN or CUTTING wins, and only a VISIBLE intersection result falls back to the truncation
    /// state.
    /// </summary>
    public static SCH_SurfaceCuttingState GetCuttingStateOfSurface(ScpSurface baseSurface, List<ScpSurface> truncateSurfaces, List<ScpSurface> intersectionSurfaces)
    {
        if (truncateSurfaces == null || (truncateSurfaces.Count == 0 && (intersectionSurfaces == null || intersectionSurfaces.Count == 0)))
        {
            // There is no surface to cut with, the surface is visible
            return SCH_SurfaceCuttingState.VISIBLE;
        }
        
        SCH_SurfaceCuttingState truncatingState = GetResultCuttingStateFromTruncatingSurfaces(baseSurface, truncateSurfaces);
        if (truncatingState == SCH_SurfaceCuttingState.HIDDEN)
        {
            // The surface is hidden, no need to check for intersections
            return truncatingState;
        }

        SCH_SurfaceCuttingState intersectionState = GetResultCuttingStateFromIntersectionsCuttingSurfaces(baseSurface, intersectionSurfaces);
        if (intersectionState == SCH_SurfaceCuttingState.HIDDEN || intersectionState == SCH_SurfaceCuttingState.CUTTING)
        {
            return intersectionState;
        }

        return truncatingState;
    }

    /// <summary>
    /// Walks the truncating surfaces in list order: HIDDEN when a surface's CONTAINED_IN_SHAPE
    /// sphere fully holds the base's CONTAINS_SHAPE sphere, else CUTTING as soon as the two
    /// CONTAINS_SHAPE spheres intersect. The first decisive surface ends the scan, so once an
    /// earlier surface returns CUTTING a later one that would hide the base is not reached. No
    /// match leaves VISIBLE.
    /// </summary>
    private static SCH_SurfaceCuttingState GetResultCuttingStateFromTruncatingSurfaces(ScpSurface baseSurface, List<ScpSurface> truncatingSurface)
    {
        SphereArea baseSurfaceContainingSphereArea = baseSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINS_SHAPE);

        SCH_SurfaceCuttingState resultState = SCH_SurfaceCuttingState.VISIBLE;
        foreach (ScpSurface cuttingSurface in truncatingSurface)
        {
            SphereArea cuttingSurfaceContainingSphereArea = cuttingSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINS_SHAPE);
            if (cuttingSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINED_IN_SHAPE).IsOtherSphereFullyInside(baseSurfaceContainingSphereArea))
            {
                return SCH_SurfaceCuttingState.HIDDEN;
            }
            if (baseSurfaceContainingSphereArea.IntersectWith(cuttingSurfaceContainingSphereArea))
            {
                return SCH_SurfaceCuttingState.CUTTING;
            }
        }

        return resultState;
    }

    /// <summary>
    /// Every surface in the list must reach the base: the first whose CONTAINS_SHAPE sphere misses
    /// the base's sphere returns HIDDEN at once. A surface whose CONTAINED_IN_SHAPE sphere does not
    /// fully hold the base's sphere sets CUTTING, but the scan continues because a later surface
    /// can still return HIDDEN. An empty list gives VISIBLE.
    /// </summary>
    private static SCH_SurfaceCuttingState GetResultCuttingStateFromIntersectionsCuttingSurfaces(ScpSurface baseSurface, List<ScpSurface> truncatingSurface)
    {
        SphereArea baseSurfaceContainingSphereArea = baseSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINS_SHAPE);

        SCH_SurfaceCuttingState resultState = SCH_SurfaceCuttingState.VISIBLE;
        foreach (ScpSurface cuttingSurface in truncatingSurface)
        {
            SphereArea cuttingSurfaceContainingSphereArea = cuttingSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINS_SHAPE);
            SphereArea cuttingSurfaceContainedInSphereArea = cuttingSurface.GetSphereArea(ESphereAreaContainingMode.CONTAINED_IN_SHAPE);

            if (!baseSurfaceContainingSphereArea.IntersectWith(cuttingSurfaceContainingSphereArea))
            {
                return SCH_SurfaceCuttingState.HIDDEN;
            }

            if (!cuttingSurfaceContainedInSphereArea.IsOtherSphereFullyInside(baseSurfaceContainingSphereArea))
            {
                resultState = SCH_SurfaceCuttingState.CUTTING;
            }
        }

        return resultState;
    }

    #region ENUMS

    /// <summary>
    /// Where a point lies relative to the other polygon; NONE is held only between projection and
    /// classification.
    /// </summary>
    public enum SCH_ERelationToOtherSurface
    {
        NONE,
        INSIDE,
        OUTSIDE,
        INTERSECTION,
    }

    /// <summary>
    /// Which input surface a point came from; crossing points made by
    /// GetIntersectionPointBetweenEdges are always TARGET.
    /// </summary>
    public enum SCH_ESurfaceOrigin
    {
        TARGET,
        CUTTING,
    } 
    
    public enum SCH_SurfaceCuttingState
    {
        HIDDEN,
        VISIBLE,
        CUTTING,
    }

    #endregion
    
    #region HELPER CLASS
    
    /// <summary>
    /// A directed 2D segment between two shared point objects, plus the crossings found strictly
    /// between them.
    /// </summary>
    public class SCH_SurfaceEdge
    {
        public SCH_SurfacePoint startSurfacePoint;
        public SCH_SurfacePoint endSurfacePoint;
        /// <summary>
        /// Interior crossings only, sorted by distance from startSurfacePoint and free of
        /// duplicates within 0.0001; endpoints never enter this list.
        /// </summary>
        public List<SCH_SurfacePoint> intersectionPoints = new List<SCH_SurfacePoint>();

        public String GetDebugString()
        {
            return startSurfacePoint.position + " - " + endSurfacePoint.position;
        }
        
        /// <summary>
        /// A point at either endpoint is not stored; that endpoint is marked INTERSECTION instead.
        /// Otherwise the scan returns on a match within 0.0001 or stops at the first stored point
        /// farther from the start. Example: edge (0,0)-(10,0) holding (3,0) and (8,0) receives
        /// (5,0): 5 is not below 3 but is below 8, so it is inserted at index 1.
        /// </summary>
        public void AddIntersectionPoint(SCH_SurfacePoint intersectionPoint)
        {
            if (startSurfacePoint.position.AlmostEqual(intersectionPoint.position, 0.0001f))
            {
                startSurfacePoint.relationToOtherSurface = SCH_ERelationToOtherSurface.INTERSECTION;
                return;
            }
            if (endSurfacePoint.position.AlmostEqual(intersectionPoint.position, 0.0001f))
            {
                endSurfacePoint.relationToOtherSurface = SCH_ERelationToOtherSurface.INTERSECTION;
                return;
            }

            Int32 insertIndex = 0;
            for (; insertIndex < intersectionPoints.Count; insertIndex++)
            {
                SCH_SurfacePoint point = intersectionPoints[insertIndex];
                if (point.position.AlmostEqual(intersectionPoint.position, 0.0001f))
                {
                    return;
                }
                if (Vector2.Distance(startSurfacePoint.position, intersectionPoint.position) < Vector2.Distance(startSurfacePoint.position, point.position))
                {
                    break;
                }
            }
            
            intersectionPoints.Insert(insertIndex, intersectionPoint);
        }
        
        /// <summary>
        /// Splits the edge at its ordered crossings: k crossings give k+1 new edge objects chained
        /// from start through each crossing to end, sharing point objects with this edge. The new
        /// edges start with empty crossing lists, and each call builds fresh objects.
        /// </summary>
        public List<SCH_SurfaceEdge> GetSubEdges()
        {
            List<SCH_SurfaceEdge> subEdges = new List<SCH_SurfaceEdge>();
            SCH_SurfacePoint lastPoint = startSurfacePoint;
            foreach (SCH_SurfacePoint intersectionPoint in intersectionPoints)
            {
                SCH_SurfaceEdge subEdge = new SCH_SurfaceEdge(lastPoint, intersectionPoint);
                subEdges.Add(subEdge);
                lastPoint = intersectionPoint;
            }

            SCH_SurfaceEdge lastEdge = new SCH_SurfaceEdge(lastPoint, endSurfacePoint);
            subEdges.Add(lastEdge);
            return subEdges;
        }

        /// <summary>
        /// True when both endpoints lie on the other segment within 0.0001, which for straight
        /// segments means this edge lies along and inside the other.
        /// </summary>
        public Boolean IsSubEdgeOf(SCH_SurfaceEdge otherEdge)
        {
            if (GeometryHelper.Is2DPointOnSegment(startSurfacePoint.position, otherEdge.startSurfacePoint.position, otherEdge.endSurfacePoint.position, 0.0001f) &&
                GeometryHelper.Is2DPointOnSegment(endSurfacePoint.position, otherEdge.startSurfacePoint.position, otherEdge.endSurfacePoint.position, 0.0001f))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Matches by reference only; a different object at the same position gives null.
        /// </summary>
        public SCH_SurfacePoint GetOtherPoint(SCH_SurfacePoint point)
        {
            if (point == startSurfacePoint)
                return endSurfacePoint;
            if (point == endSurfacePoint)
                return startSurfacePoint;

            return null;
        }
        
        public Vector2 GetStartPosition()
        {
            return startSurfacePoint.position;
        }
        
        public Vector2 GetEndPosition()
        {
            return endSurfacePoint.position;
        }

        public Vector2 GetMiddlePosition()
        {
            return (startSurfacePoint.position + endSurfacePoint.position) / 2;
        }

        /// <summary>
        /// Direction leaving the given endpoint toward the other one, matched by position; the zero
        /// vector when the point is neither endpoint.
        /// </summary>
        public Vector2 GetDirectionFrom(Vector2 point)
        {
            if (point.AlmostEqual(this.startSurfacePoint.position, 0.0001f))
                return endSurfacePoint.position - startSurfacePoint.position;
            if (point.AlmostEqual(this.endSurfacePoint.position, 0.0001f))
                return startSurfacePoint.position - endSurfacePoint.position;
            
            return Vector2.zero;
        }
        
        public Vector2 GetDirection()
        {
            return endSurfacePoint.position - startSurfacePoint.position;
        }
        
        /// <summary>
        /// Touching edges count as crossing only when they overlap. With the same two endpoints the
        /// result is the inverse of the flag. With one shared endpoint it is true only when both
        /// edges leave that point in the same direction. Otherwise a segment intersection counts
        /// unless it lies on an endpoint of either edge marked INTERSECTION. Example: (0,0)-(2,0)
        /// and (0,0)-(0,2) share (0,0) but leave it in different directions, so they do not
        /// intersect.
        /// </summary>
        public Boolean IntersectsWithEdge(SCH_SurfaceEdge otherEdge, Boolean bAllowEdgeSuperposition)
        {
            Boolean doesEdgeContainsOtherEdgeStartPoint = HasPoint(otherEdge.startSurfacePoint.position);
            Boolean doesEdgeContainsOtherEdgeEndPoint = HasPoint(otherEdge.endSurfacePoint.position);

            if (doesEdgeContainsOtherEdgeEndPoint && doesEdgeContainsOtherEdgeStartPoint)
                return !bAllowEdgeSuperposition;
            
            if (doesEdgeContainsOtherEdgeEndPoint || doesEdgeContainsOtherEdgeStartPoint)
            {
                Vector2 pointInCommon = doesEdgeContainsOtherEdgeEndPoint ? otherEdge.endSurfacePoint.position : otherEdge.startSurfacePoint.position;
                if (GetDirectionFrom(pointInCommon).HasSameDirection(otherEdge.GetDirectionFrom(pointInCommon), 0.0001f))
                    return true;
                return false;
            }
            
            if (!GeometryHelper.IntersectLineSegments2D(this.GetStartPosition(), this.GetEndPosition(),
                    otherEdge.GetStartPosition(), otherEdge.GetEndPosition(), out Vector2 intersection, 0.0001f))
                return false;
            
            // Check if the intersection is on one of the points that are supposed to be on the surface
            if (HasPoint(intersection) && GetPoint(intersection).relationToOtherSurface == SCH_ERelationToOtherSurface.INTERSECTION)
                return false;
            if (otherEdge.HasPoint(intersection) && otherEdge.GetPoint(intersection).relationToOtherSurface == SCH_ERelationToOtherSurface.INTERSECTION)
                return false;
            
            return true;
        }

        /// <summary>
        /// Reference test, used by the path search.
        /// </summary>
        public Boolean HasPoint(SCH_SurfacePoint point)
        {
            return startSurfacePoint == point || endSurfacePoint == point;
        }

        /// <summary>
        /// Position test within 0.0001.
        /// </summary>
        public Boolean HasPoint(Vector2 point)
        {
            return startSurfacePoint.position.AlmostEqual(point, 0.0001f) || endSurfacePoint.position.AlmostEqual(point, 0.0001f);
        }

        /// <summary>
        /// The start point wins when both match; null when neither does.
        /// </summary>
        public SCH_SurfacePoint GetPoint(Vector2 point)
        {
            if (startSurfacePoint.position.AlmostEqual(point, 0.0001f))
                return startSurfacePoint;
            if (endSurfacePoint.position.AlmostEqual(point, 0.0001f))
                return endSurfacePoint;
            return null;
        }

        public SCH_SurfaceEdge(SCH_SurfacePoint startSurfacePoint, SCH_SurfacePoint endSurfacePoint)
        {
            this.startSurfacePoint = startSurfacePoint;
            this.endSurfacePoint = endSurfacePoint;
        }

        /// <summary>
        /// Detaches this edge from both endpoints' adjacency lists; the edge object itself stays
        /// usable.
        /// </summary>
        public void Delete()
        {
            startSurfacePoint.trianglesEdges.Remove(this);
            endSurfacePoint.trianglesEdges.Remove(this);
        }
    }

    /// <summary>
    /// A 2D vertex shared by reference among surface lists, edges, triangles and polygons.
    /// </summary>
    public class SCH_SurfacePoint
    {
        public Vector2 position;
        public SCH_ERelationToOtherSurface relationToOtherSurface;
        public SCH_ESurfaceOrigin surfaceOrigin;
        /// <summary>
        /// Adjacency of accepted triangle edges, filled by FillPointsEdgesReferences and emptied as
        /// BuildTrianglesFromEdges deletes edges.
        /// </summary>
        public List<SCH_SurfaceEdge> trianglesEdges = new List<SCH_SurfaceEdge>();
        
        public SCH_SurfacePoint(Vector2 position, SCH_ERelationToOtherSurface relationToOtherSurface, SCH_ESurfaceOrigin surfaceOrigin)
        {
            this.position = position;
            this.relationToOtherSurface = relationToOtherSurface;
            this.surfaceOrigin = surfaceOrigin;
        }
    }

    /// <summary>
    /// One polygon in the shared 2D frame, points in clockwise order and edges[i] running from
    /// points[i] to points[(i+1) % n].
    /// </summary>
    public class SCH_Surface2D
    {
        public List<SCH_SurfacePoint> surfacePoints;
        public List<SCH_SurfaceEdge> surfaceEdges;
        public SCH_ESurfaceOrigin surfaceOrigin;
        
        public List<Vector2> GetSurfacePointsPositions()
        {
            List<Vector2> positions = new List<Vector2>();
            foreach (SCH_SurfacePoint point in surfacePoints)
            {
                positions.Add(point.position);
            }
            return positions;
        }

        /// <summary>
        /// First point within 0.0001, in list order; null if none.
        /// </summary>
        public SCH_SurfacePoint GetSurfacePoint(Vector2 position)
        {
            foreach (SCH_SurfacePoint point in surfacePoints)
            {
                if (point.position.AlmostEqual(position, 0.0001f))
                {
                    return point;
                }
            }
            return null;
        }

        /// <summary>
        /// Concatenates each edge's interior crossings, edge by edge; polygon vertices marked
        /// INTERSECTION are not included.
        /// </summary>
        public List<SCH_SurfacePoint> GetIntersectionPoints()
        {
            List<SCH_SurfacePoint> intersections = new List<SCH_SurfacePoint>();
            foreach (SCH_SurfaceEdge surfaceEdge in surfaceEdges)
            {
                intersections.AddRange(surfaceEdge.intersectionPoints);
            }
            return intersections;
        }

        public Boolean ContainsPoint(Vector2 point)
        {
            foreach (SCH_SurfacePoint surfacePoint in surfacePoints)
            {
                if (surfacePoint.position.AlmostEqual(point, 0.0001f))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With strictlyInside, a point within 0.0001 of any edge is reported outside; otherwise
        /// the boundary answer is left to GeometryHelper.IsPointInsidePolygon.
        /// </summary>
        public Boolean IsPointInside(Vector2 point, Boolean strictlyInside = false)
        {
            if (strictlyInside)
            {
                // Make sure that no surface edge intersect the point
                foreach (SCH_SurfaceEdge surfaceEdge in surfaceEdges)
                {
                    if (GeometryHelper.Is2DPointOnSegment(point, surfaceEdge.startSurfacePoint.position, surfaceEdge.endSurfacePoint.position, 0.0001f))
                    {
                        return false;
                    }
                }
            }
            
            return GeometryHelper.IsPointInsidePolygon(GetSurfacePointsPositions(), point, 0.0001f);
        }

        public SCH_Surface2D(List<SCH_SurfacePoint> surfacePoints, List<SCH_SurfaceEdge> surfaceEdges, SCH_ESurfaceOrigin surfaceOrigin)
        {
            this.surfacePoints = surfacePoints;
            this.surfaceEdges = surfaceEdges;
            this.surfaceOrigin = surfaceOrigin;
        }
    }

    /// <summary>
    /// Pairs the two projected surfaces built by PrepareSurfaceCuttingData; they share crossing
    /// point objects through their edges.
    /// </summary>
    public class SCH_SurfaceCuttingData
    {
        public SCH_Surface2D targetSurface;
        public SCH_Surface2D cuttingSurface;

        public String GetDebugString()
        {
            String debugString = "Target Surface Points:\n ";
            foreach (SCH_SurfacePoint point in targetSurface.surfacePoints)
            {
                debugString += point.position + " - " + point.relationToOtherSurface + "\n";
            }
            debugString += "Cutting Surface Points:\n ";
            foreach (SCH_SurfacePoint point in cuttingSurface.surfacePoints)
            {
                debugString += point.position + " - " + point.relationToOtherSurface + "\n";
            }

            debugString += "Intersections points:\n ";
            foreach (SCH_SurfacePoint point in GetIntersectionPoints())
            {
                debugString += point.position + "\n";
            }
            
            return debugString;
        }
        
        /// <summary>
        /// Target crossings come first, then cutting ones. Because
        /// SafeAddIntersectionPointBetweenEdges stores one object on both edges, a crossing
        /// interior to both edges appears twice; deduplication keeps the first occurrence by
        /// position within 0.0001, so that crossing is listed once. The deduplication compares each
        /// item with all kept ones.
        /// </summary>
        public List<SCH_SurfacePoint> GetIntersectionPoints(Boolean shouldRemoveDuplicates = false)
        {
            List<SCH_SurfacePoint> intersections = new List<SCH_SurfacePoint>();
            intersections.AddRange(targetSurface.GetIntersectionPoints());
            intersections.AddRange(cuttingSurface.GetIntersectionPoints());
            
            if (shouldRemoveDuplicates)
            {
                List<SCH_SurfacePoint> uniqueIntersections = new List<SCH_SurfacePoint>();
                foreach (SCH_SurfacePoint intersection in intersections)
                {
                    Boolean isDuplicate = false;
                    foreach (SCH_SurfacePoint uniqueIntersection in uniqueIntersections)
                    {
                        if (uniqueIntersection.position.AlmostEqual(intersection.position, 0.0001f))
                        {
                            isDuplicate = true;
                            break;
                        }
                    }
                    if (!isDuplicate)
                    {
                        uniqueIntersections.Add(intersection);
                    }
                }
                return uniqueIntersections;
            }
            
            return intersections;
        }

        public SCH_SurfaceCuttingData(SCH_Surface2D targetSurface, SCH_Surface2D cuttingSurface)
        {
            this.targetSurface = targetSurface;
            this.cuttingSurface = cuttingSurface;
        }
    }

    /// <summary>
    /// Three corner references; their order follows the edge path that built the triangle.
    /// </summary>
    public class SCH_Triangle
    {
        public SCH_SurfacePoint point1;
        public SCH_SurfacePoint point2;
        public SCH_SurfacePoint point3;
        
        public String GetDebugString()
        {
            String debugString = "";
            debugString += point1.position + "\n";
            debugString += point2.position + "\n";
            debugString += point3.position + "\n";
            return debugString;
        }
        
        /// <summary>
        /// Position lookup within 0.0001, point1 checked first; null when no corner matches.
        /// </summary>
        public SCH_SurfacePoint GetEquivalentPoint(Vector2 pos) 
        {
            if (point1.position.AlmostEqual(pos, 0.0001f))
                return point1;
            if (point2.position.AlmostEqual(pos, 0.0001f))
                return point2;
            if (point3.position.AlmostEqual(pos, 0.0001f))
                return point3;
            return null;
        }
        
        /// <summary>
        /// The parameters shadow the point1 and point2 fields, hence the this. prefix inside the
        /// list. Both inputs are mapped to this triangle's own corners by position, and the first
        /// corner distinct from both is returned; null when either input matches no corner.
        /// </summary>
        public SCH_SurfacePoint GetOtherPoint(SCH_SurfacePoint point1, SCH_SurfacePoint point2)
        {
            point1 = GetEquivalentPoint(point1.position);
            point2 = GetEquivalentPoint(point2.position);
            
            List<SCH_SurfacePoint> triangleEdgePoints = new List<SCH_SurfacePoint>(){this.point1, this.point2, point3};
            if (triangleEdgePoints.Contains(point1) && triangleEdgePoints.Contains(point2))
            {
                return triangleEdgePoints.First(p => p != point1 && p != point2);
            }
            
            return null;
        }

        public Boolean ContainsPoint(SCH_SurfacePoint point)
        {
            return this.point1 == point || this.point2 == point || this.point3 == point;
        }
        
        public Boolean ContainsPointPos(Vector2 pos)
        {
            return point1.position.AlmostEqual(pos, 0.0001f) || point2.position.AlmostEqual(pos, 0.0001f) || point3.position.AlmostEqual(pos, 0.0001f);
        }

        public SCH_Triangle(SCH_SurfacePoint point1, SCH_SurfacePoint point2, SCH_SurfacePoint point3)
        {
            this.point1 = point1;
            this.point2 = point2;
            this.point3 = point3;
        }

        /// <summary>
        /// For a closed path A-B, B-C, C-A this gives A, B and the far end of the second edge, C.
        /// Any other length logs a warning and leaves every corner null.
        /// </summary>
        public SCH_Triangle(SCH_EdgePath edgePath)
        {
            if (edgePath.Count() != 3)
            {
                Log.Warning("Edge Path does not have 2 edges");
                return;
            }

            this.point1 = edgePath.edges[0].startSurfacePoint;
            this.point2 = edgePath.edges[0].endSurfacePoint;
            // The second edge was added from the end of the first, so it holds point2 by reference
            // and GetOtherPoint finds the third corner.
            this.point3 = edgePath.edges[1].GetOtherPoint(point2);
        }
    }

    /// <summary>
    /// Ordered edges of a path under construction during the triangle search.
    /// </summary>
    public class SCH_EdgePath
    {
        public List<SCH_SurfaceEdge> edges = new List<SCH_SurfaceEdge>();

        public Boolean ContainsEdge(SCH_SurfaceEdge edge)
        {
            return edges.Contains(edge);
        }
        
        public Int32 Count()
        {
            return edges.Count;
        }
        
        /// <summary>
        /// Throws on an empty path; FindEdgesPathToPoint only calls it once the path has at least
        /// two edges.
        /// </summary>
        public SCH_SurfaceEdge Last()
        {
            return edges[edges.Count - 1];
        }

        /// <summary>
        /// Keeps the given list itself, not a copy.
        /// </summary>
        public SCH_EdgePath(List<SCH_SurfaceEdge> edges)
        {
            this.edges = edges;
        }
        
        /// <summary>
        /// Shallow copy: a new list holding the same edge objects, so one branch can extend its
        /// list without touching another's.
        /// </summary>
        public SCH_EdgePath Clone()
        {
            return new SCH_EdgePath(new List<SCH_SurfaceEdge>(edges));
        }
    }

    /// <summary>
    /// A polygon grown from triangles; points is its boundary in order, closing from the last point
    /// back to the first.
    /// </summary>
    public class SCH_Polygon
    {
        public List<SCH_SurfacePoint> points = new List<SCH_SurfacePoint>();
        
        public List<Vector2> Get2DPointsList()
        {
            List<Vector2> points2d = new List<Vector2>();
            foreach (SCH_SurfacePoint point in points)
            {
                points2d.Add(point.position);
            }
            return points2d;
        }
        
        public String GetDebugString()
        {
            String debugString = "";
            foreach (SCH_SurfacePoint point in points)
            {
                debugString += point.position.x + ", " + point.position.y + "\n";
            }
            return debugString;
        }

        /// <summary>
        /// Scans consecutive point pairs, including the closing last-to-first pair, and returns the
        /// first pair whose positions both match triangle corners; the pair holds this polygon's
        /// own objects, or (null, null) when no edge is shared.
        /// </summary>
        public (SCH_SurfacePoint, SCH_SurfacePoint) GetCommonPointsWith(SCH_Triangle triangle)
        {
            // Get the common edges ids :
            for (Int32 edgesIndex = 0; edgesIndex < points.Count; edgesIndex++)
            {
                SCH_SurfacePoint edgeSurfacePoint1 = points[edgesIndex];
                SCH_SurfacePoint edgeSurfacePoint2 = points[(edgesIndex + 1) % points.Count];
                if (triangle.ContainsPointPos(edgeSurfacePoint1.position) && triangle.ContainsPointPos(edgeSurfacePoint2.position))
                {
                    return (edgeSurfacePoint1, edgeSurfacePoint2);
                }
            }

            return (null, null);
        }

        public SCH_Polygon(SCH_Triangle triangle)
        {
            this.points = new List<SCH_SurfacePoint>(){triangle.point1, triangle.point2, triangle.point3};
        }

        /// <summary>
        /// Inserts the triangle's third corner between the two shared polygon points, widening the
        /// boundary without reordering it. Example: polygon A,B,C and triangle C,A,D share C-A at
        /// index 2, so D is inserted at index 3 and the boundary becomes A,B,C,D.
        /// </summary>
        public Boolean TryMergeWithTriangle(SCH_Triangle newTriangle)
        {
            (SCH_SurfacePoint, SCH_SurfacePoint) commonEdges = GetCommonPointsWith(newTriangle);
            if (commonEdges.Item1 == null || commonEdges.Item2 == null)
            {
                return false;
            }

            SCH_SurfacePoint newPoint = newTriangle.GetOtherPoint(commonEdges.Item1, commonEdges.Item2);
            // Item1 is the lower index of the pair, except for the closing pair where it is the
            // last index; inserting after it places the new point between the two in both cases.
            Int32 insertIndex = GetEdgesPointsIndex(commonEdges.Item1, commonEdges.Item2).Item1;
            points.Insert(insertIndex + 1, newPoint);
            
            return true;
        }

        /// <summary>
        /// Finds the edge joining the two points in either order, comparing references, and returns
        /// the indices of its ends, the second wrapping to 0 for the closing edge; (-1, -1) when
        /// absent.
        /// </summary>
        public (Int32, Int32) GetEdgesPointsIndex(SCH_SurfacePoint point1, SCH_SurfacePoint point2)
        {
            for (Int32 edgesIndex = 0; edgesIndex < points.Count; edgesIndex++)
            {
                SCH_SurfacePoint edgeSurfacePoint1 = points[edgesIndex];
                SCH_SurfacePoint edgeSurfacePoint2 = points[(edgesIndex + 1) % points.Count];
                if (edgeSurfacePoint1 == point1 && edgeSurfacePoint2 == point2)
                {
                    return (edgesIndex, (edgesIndex + 1) % points.Count);
                }
                if (edgeSurfacePoint1 == point2 && edgeSurfacePoint2 == point1)
                {
                    return (edgesIndex, (edgesIndex + 1) % points.Count);
                }
            }
            return (-1, -1);
        }
    }

    #endregion
}
