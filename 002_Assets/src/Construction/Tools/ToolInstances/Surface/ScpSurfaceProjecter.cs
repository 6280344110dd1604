/*
 * Projects the border points of one surface onto the plane of another. Each point travels along
 * the line from its position in a source surface toward its matching point in a target surface
 * until it meets that plane. The first overload makes the target by translating a clone of the
 * source, the second performs the projection, and LaunchTests draws both cases on three sample
 * quads.
 */
using UnityEngine;
using System.Collections.Generic;

public static class ScpSurfaceProjecter
{
    /// <summary>
    /// Clones fromSurface and moves every cloned point by direction * distance; for example,
    /// direction (1, 1, 1) and distance 2 move each point by (2, 2, 2). Without projectOn, the
    /// moved clone is the result.
    /// </summary>
    public static ScpSurface GetProjectedSurfaceOn(ScpSurface fromSurface, Vector3 direction, float distance,
        ScpSurface projectOn = null, bool bDebug = false)
    {
        ScpProfiler.StartMeasurement("Clone and move surface");
        ScpSurface toSurface = fromSurface.Clone();

        foreach (ScpWorldPoint p in toSurface.GetBorderPoints())
        {
            p.Move(direction * distance);
        }
        ScpProfiler.EndCurrentMeasurement();

        if (projectOn == null)
            return toSurface;
        else
            return GetProjectedSurfaceOn(fromSurface, toSurface, projectOn, bDebug);
    }

    /// <summary>
    /// Point i of fromSurface pairs with point i of toSurface, so the border counts must match, and
    /// projectOn needs at least one border point to anchor its plane. The inputs are left
    /// unchanged; results are written into a clone of toSurface.
    /// </summary>
    public static ScpSurface GetProjectedSurfaceOn(ScpSurface fromSurface, ScpSurface toSurface, ScpSurface projectOn, bool bDebug = false)
    {
        if (projectOn == null)
            return toSurface;

        if (fromSurface.GetBorderPoints().Count != toSurface.GetBorderPoints().Count)
            throw new System.Exception("The surfaces from and to must have the same number of border points");

        if (bDebug)
        {
            fromSurface.DebugBorders(10f, Color.blue);
            toSurface.DebugBorders(10f, Color.green);
            projectOn.DebugBorders(10f, Color.red);
        }

        ScpProfiler.StartMeasurement("get project data");
        ScpSurface outSurface = toSurface.Clone();

        Vector3 someProjectedOnPoint = projectOn.GetBorderPoints()[0].GetWorldPosition();
        Plane surfacePlane = new Plane(projectOn.GetWorldSurfaceNormal(), someProjectedOnPoint);

        List<ScpWorldPoint> fromPoints = fromSurface.GetBorderPoints();
        List<ScpWorldPoint> toPoints = toSurface.GetBorderPoints();
        ScpProfiler.EndCurrentMeasurement();

        if (bDebug)
            surfacePlane.DebugPlane(someProjectedOnPoint, Vector2.one, Color.white, 10f);

        ScpProfiler.StartMeasurement("project points");
        for (int i = 0; i < fromPoints.Count; i++)
        {
            Vector3 fromPos = fromPoints[i].GetWorldPosition();
            Vector3 toPos = toPoints[i].GetWorldPosition();
            // The ray points from fromPos toward toPos, so the hit may lie before or beyond toPos;
            // for example, from (0, 0, 0) toward (0, 2, 0), a plane at y = 1 gives (0, 1, 0).
            Ray r = new Ray(fromPos, toPos - fromPos);

            Vector3 p;
            // Unity's Plane.Raycast returns false when the ray is parallel to the plane or the
            // plane lies behind fromPos; the point then keeps toPos.
            if (surfacePlane.Raycast(r, out float intersectT))
            {
                p = r.GetPoint(intersectT);
            }
            else
            {
                p = toPos;
            }

            if (bDebug)
                Debug.DrawLine(r.GetPoint(0f), p, Color.yellow, 10f);

            outSurface.GetBorderPoints()[i].SetWorldPosition(p);
        }
        ScpProfiler.EndCurrentMeasurement();

        if (bDebug)
            outSurface.DebugBorders(10f, Color.yellow);

        return outSurface;
    }

    /// <summary>
    /// Builds three quads: s1 flat at height 0, s2 rising from 1 to 1.5, and s3 larger and flat at
    /// height 2. It draws each one, then draws s1 translated by (2, 2, 2) in yellow and s1
    /// projected toward s3 onto the plane of s2 in magenta.
    /// </summary>
    static public void LaunchTests(Transform transform)
    {
        ScpWorldPoint p1 = new ScpWorldPoint(new Vector3(0f, 0f, 0f));
        ScpWorldPoint p2 = new ScpWorldPoint(new Vector3(0f, 0f, 1f));
        ScpWorldPoint p3 = new ScpWorldPoint(new Vector3(1f, 0f, 1f));
        ScpWorldPoint p4 = new ScpWorldPoint(new Vector3(1f, 0f, 0f));
        ScpSurface s1 = new ScpSurface(new List<ScpWorldPoint>{p1,p2,p3,p4}, null,
            new Vector3(1f,0f,0f), new Vector3(0f,0f,1f));
        s1.DebugBorders(50, Color.green);


        ScpWorldPoint p5 = new ScpWorldPoint(new Vector3(0f, 1f, 0f));
        ScpWorldPoint p6 = new ScpWorldPoint(new Vector3(0f, 1.5f, 1f));
        ScpWorldPoint p7 = new ScpWorldPoint(new Vector3(1f, 1.5f, 1f));
        ScpWorldPoint p8 = new ScpWorldPoint(new Vector3(1f, 1f, 0f));
        ScpSurface s2 = new ScpSurface(new List<ScpWorldPoint>{p5,p6,p7,p8}, null,
            new Vector3(1f, .5f, 0f), new Vector3(0f, 0f, 1f));
        s2.DebugBorders(50, Color.blue);


        ScpWorldPoint p9 = new ScpWorldPoint(new Vector3(0f, 2f, 0f));
        ScpWorldPoint p10 = new ScpWorldPoint(new Vector3(0f, 2f, 4f));
        ScpWorldPoint p11 = new ScpWorldPoint(new Vector3(2f, 2f, 4f));
        ScpWorldPoint p12 = new ScpWorldPoint(new Vector3(2f, 2f, 0f));
        ScpSurface s3 = new ScpSurface(new List<ScpWorldPoint>{p9,p10,p11,p12}, null,
            new Vector3(1f, 0f, 0f), new Vector3(0f, 0f, 1f));
        s3.DebugBorders(50, Color.red);

        GetProjectedSurfaceOn(s1, new Vector3(1f, 1f, 1f), 2f).DebugBorders(50, Color.yellow);

        GetProjectedSurfaceOn(s1, s3, s2).DebugBorders(50, Color.magenta);
    }

}
