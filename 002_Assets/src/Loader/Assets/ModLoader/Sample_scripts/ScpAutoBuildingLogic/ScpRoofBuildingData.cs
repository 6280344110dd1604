/*
 * Holds the parts of a generated roof: bottom border segments, either a single apex point or a set
 * of ridge segments, linking segments, and the roof surfaces with a list of rotations. The
 * constructor chosen decides the top: the segment form sets roofTopPoint to null, the point form
 * leaves roofTopSegments empty. GetTopPoints checks the point first. The query methods work on
 * segment endpoints: they collect distinct top or bottom points, find the bottom segments that
 * touch a point, and match a bottom segment to the surface that has it as an edge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScpRoofBuildingData
{
    public ScpWorldPoint roofTopPoint;
    public List<Scp3DSegment> bottomBorderSegments = new List<Scp3DSegment>();
    public List<Scp3DSegment> roofTopSegments = new List<Scp3DSegment>();
    public List<Scp3DSegment> linkingSegments = new List<Scp3DSegment>();

    public List<ScpSurface> roofSurfaces = new List<ScpSurface>();
    public List<float> roofSurfaceRotations = new List<float>();

    public ScpRoofBuildingData(List<Scp3DSegment> bottomBorderSegments, List<Scp3DSegment> roofTopSegments, List<Scp3DSegment> linkingSegments, List<ScpSurface> roofSurfaces, List<float> roofSurfaceRotations)
    {
        this.bottomBorderSegments = bottomBorderSegments;
        this.roofTopSegments = roofTopSegments;
        // Null here makes GetTopPoints fall back to collecting endpoints from roofTopSegments.
        roofTopPoint = null;
        this.linkingSegments = linkingSegments;
        this.roofSurfaces = roofSurfaces;
        this.roofSurfaceRotations = roofSurfaceRotations;
    }

    public ScpRoofBuildingData(List<Scp3DSegment> bottomBorderSegments, ScpWorldPoint roofTopPoint, List<Scp3DSegment> linkingSegments, List<ScpSurface> roofSurfaces, List<float> roofSurfaceRotations)
    {
        this.bottomBorderSegments = bottomBorderSegments;
        // An empty list rather than null lets GetDebugString loop over it without failing.
        roofTopSegments = new List<Scp3DSegment>();
        this.roofTopPoint = roofTopPoint;
        this.linkingSegments = linkingSegments;
        this.roofSurfaces = roofSurfaces;
        this.roofSurfaceRotations = roofSurfaceRotations;
    }

    public List<ScpWorldPoint> GetTopPoints()
    {
        //if roofTopPoint is not null, then just return that as a list
        if (roofTopPoint != null)
        {
            // An apex roof has exactly one top point, so no segment scan is needed.
            return new List<ScpWorldPoint> { roofTopPoint };
        }

        //get all the points from the roof top segments
        List<ScpWorldPoint> topPoints = new List<ScpWorldPoint>();
        // Ridge segments share endpoints, so the Contains checks remove duplicates: segments A-B
        // and B-C give A, B, C in first-seen order. An empty segment list gives an empty result.
        foreach (Scp3DSegment segment in roofTopSegments)
        {
            if (!topPoints.Contains(segment.GetPointA()))
            {
                topPoints.Add(segment.GetPointA());
            }
            if (!topPoints.Contains(segment.GetPointB()))
            {
                topPoints.Add(segment.GetPointB());
            }
        }
        return topPoints;
    }

    public List<ScpWorldPoint> GetBottomPoints()
    {
        //get all the points from the bottom border segments
        List<ScpWorldPoint> bottomPoints = new List<ScpWorldPoint>();
        // Same dedupe as GetTopPoints. For a closed border of four segments, the eight endpoints
        // reduce to four corners.
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            if (!bottomPoints.Contains(segment.GetPointA()))
            {
                bottomPoints.Add(segment.GetPointA());
            }
            if (!bottomPoints.Contains(segment.GetPointB()))
            {
                bottomPoints.Add(segment.GetPointB());
            }
        }
        return bottomPoints;
    }

    public List<Scp3DSegment> GetBottomSegmentsFromBottomPoint(ScpWorldPoint bottomPoint)
    {
        List<Scp3DSegment> bottomSegments = new List<Scp3DSegment>();
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            // Matches the point at either end, so every segment touching it is returned. If no
            // segment has it as an endpoint, the list is empty.
            if (segment.GetPointA() == bottomPoint || segment.GetPointB() == bottomPoint)
            {
                bottomSegments.Add(segment);
            }
        }
        return bottomSegments;
    }

    public ScpSurface GetRoofSurfaceFromBottomSegment(Scp3DSegment bottomSegment)
    {
        //find the roof surface by matching the segment's points with the surface's border points
        ScpWorldPoint pointA = bottomSegment.GetPointA();
        ScpWorldPoint pointB = bottomSegment.GetPointB();
        foreach (ScpSurface surface in roofSurfaces)
        {
            List<ScpWorldPoint> borderPoints = surface.GetBorderPoints();
            // The modulo closes the border loop: with four border points, i = 3 pairs point 3 with
            // point 0. The first surface with a match is returned, and null if none has this edge.
            for (int i = 0; i < borderPoints.Count; i++)
            {
                //the segment's two points must be consecutive border points of the surface, in either order
                if (borderPoints[i] == pointA && borderPoints[(i + 1) % borderPoints.Count] == pointB)
                {
                    return surface;
                }
                else if (borderPoints[i] == pointB && borderPoints[(i + 1) % borderPoints.Count] == pointA)
                {
                    return surface;
                }
            }
        }
        return null;
    }

    public string GetDebugString()
    {
        // Output covers the segments and surfaces only; roofTopPoint and the rotations are not
        // printed.
        string debugString = "";
        debugString += "Bottom Border Segments: \n";
        foreach (Scp3DSegment segment in bottomBorderSegments)
        {
            debugString += segment.GetDebugString() + "\n";
        }
        debugString += "Roof Top Segments: \n";
        foreach (Scp3DSegment segment in roofTopSegments)
        {
            debugString += segment.GetDebugString() + "\n";
        }
        debugString += "Linking Segments: \n";
        foreach (Scp3DSegment segment in linkingSegments)
        {
            debugString += segment.GetDebugString() + "\n";
        }
        debugString += "Roof Surfaces: \n";
        foreach (ScpSurface surface in roofSurfaces)
        {
            debugString += surface.GetDebugString() + "\n";
        }
        return debugString;
    }
}
