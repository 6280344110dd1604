/*
 * Models a flat polygon whose corners are an ordered list of world points. It can be attached to a
 * parent entity, and that entity's transform is the space in which the normal and the two in-plane
 * axes (horizontal and vertical) are stored. Most queries project the border points into a 2D base
 * made from the parent's world position and the two world axes. They then run 2D geometry on it:
 * ray-cast containment, segment cuts, triangulation, bounding rectangles and percentage
 * coordinates. A nullable triangulation cache and the stored normal both come from the border
 * list, so most methods that edit the list clear the cache and usually recompute the normal. The
 * rectangle helpers (reordering, merging, sizing) expect four border points ordered around the
 * outline.
 */
using System;
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;

public class ScpSurface
{
    /// <summary>
    /// Ordered outline: consecutive entries form edges, and the last point joins back to the first.
    /// The constructor keeps the caller's list itself, not a copy.
    /// </summary>
    private List<ScpWorldPoint> borderPoints = new List<ScpWorldPoint>();
    /// <summary>
    /// Held in the parent's local space, or in world space when there is no parent. It stays zero
    /// until UpdateSurfaceNormal runs, and every getter normalizes it when reading.
    /// </summary>
    private Vector3 localSurfaceNormal = Vector3.zero;

    /// <summary>
    /// In-plane axes, stored in the same space as the normal. If one is near zero, the world
    /// getters rebuild the axes from the border points before using them.
    /// </summary>
    private Vector3 surfaceHorizontalLocalDirection = Vector3.right;
    private Vector3 surfaceVerticalLocalDirection = Vector3.up;
    /// <summary>
    /// Optional owner whose transform converts the stored normal and axes to and from world space.
    /// When it is null, the stored values are already world values.
    /// </summary>
    private ScpMBEntity surfaceParentEntity;

    /// <summary>
    /// Triangle index triples into borderPoints. Null means the cache is stale, and
    /// GetCachedTriangulation rebuilds it on demand.
    /// </summary>
    private int[] cachedTriangulation = null;
    /// <summary>
    /// Returns the live list. Edits made through it neither clear the cached triangulation nor
    /// refresh the normal.
    /// </summary>
    public List<ScpWorldPoint> GetBorderPoints() => borderPoints;

    public List<Vector3> GetWorldBorderPointsPosition()
    {
        // The local list shadows the field, which is why the loop reads this.borderPoints.
        List<Vector3> borderPoints = new List<Vector3>();
        foreach (ScpWorldPoint borderPoint in this.borderPoints)
        {
            borderPoints.Add(borderPoint.GetWorldPosition());
        }

        return borderPoints;
    }

    /// <summary>
    /// Each world border position is projected into the caller's 2D base in border order, so index
    /// i in the result matches borderPoints[i].
    /// </summary>
    public List<Vector2> Get2DBorderPointsPosition(Vector3 worldOrigin, Vector3 worldHorizontalDir,
        Vector3 worldVerticalDir)
    {
        List<Vector2> borderPoints = new List<Vector2>();
        foreach (ScpWorldPoint borderPoint in this.borderPoints)
        {
            borderPoints.Add(UnityExtensions.ConvertIn2DBase(borderPoint.GetWorldPosition(), worldOrigin,
                    worldHorizontalDir, worldVerticalDir));
        }

        return borderPoints;
    }

    /// <summary>
    /// Uses local positions, a zero origin and the stored local axes, so the result does not change
    /// when the parent moves. Triangulate relies on this overload.
    /// </summary>
    public List<Vector2> Get2DBorderPointsPosition()
    {
        List<Vector2> borderPoints = new List<Vector2>();
        foreach (ScpWorldPoint borderPoint in this.borderPoints)
        {
            borderPoints.Add(UnityExtensions.ConvertIn2DBase(borderPoint.GetLocalPosition(), Vector3.zero,
                    GetSurfaceHorizontalLocalDirection(), GetSurfaceVerticalLocalDirection()));
        }

        return borderPoints;
    }

    /// <summary>
    /// Points already in the list are ignored, and new points are appended at the end of the
    /// outline. Only the triangulation cache is cleared here; the normal is left as it was.
    /// </summary>
    public void AddBorderPoint(ScpWorldPoint newBorderPoint)
    {
        if (this.borderPoints.Contains(newBorderPoint))
            return;

        this.borderPoints.Add(newBorderPoint);
        ResetCachedTriangulation();
    }

    /// <summary>
    /// A point that is not in the list is ignored. A removal changes both the outline and the
    /// indices, so the cache is cleared and the normal is recomputed.
    /// </summary>
    public void RemoveBorderPoint(ScpWorldPoint borderPoint)
    {
        if (!this.borderPoints.Contains(borderPoint))
            return;

        this.borderPoints.Remove(borderPoint);
        ResetCachedTriangulation();
        UpdateSurfaceNormal();
    }

    /// <summary>
    /// An index outside the list is ignored without throwing, and nothing is recomputed.
    /// </summary>
    public void RemoveBorderPointAt(int index)
    {
        if (index < 0 || index >= borderPoints.Count)
            return;

        this.borderPoints.RemoveAt(index);
        ResetCachedTriangulation();
        UpdateSurfaceNormal();
    }

    /// <summary>
    /// Needs at least two border points. The first pass keeps the two points with the smallest
    /// projection on GetSurfaceHorizontalWorldDirection (held in verticalWorldDir). The second step
    /// returns whichever of those two has the smaller projection on
    /// GetSurfaceVerticalWorldDirection. Example: first-axis projections 0, 0, 5, 5 keep the two
    /// zeros, then the one with the lower second-axis value wins.
    /// </summary>
    public ScpWorldPoint GetRectOriginWP()
    {
        Vector3 verticalWorldDir = GetSurfaceHorizontalWorldDirection();
        Vector3 horizontalWorldDir = GetSurfaceVerticalWorldDirection();

        ScpWorldPoint maxVerticalWP = null;
        ScpWorldPoint maxPreviousVerticalWP = null;
        float maxValue = float.MaxValue;
        float secMaxValue = float.MaxValue;
        foreach (ScpWorldPoint borderWorldPoint in borderPoints)
        {
            float dotV = Vector3.Dot(borderWorldPoint.GetWorldPosition(),
                verticalWorldDir);
            // A new minimum pushes the previous best into second place, so the two slots stay
            // ordered.
            if (dotV < maxValue)
            {
                secMaxValue = maxValue;
                maxPreviousVerticalWP = maxVerticalWP;

                maxValue = dotV;
                maxVerticalWP = borderWorldPoint;
            }
            else if (dotV < secMaxValue)
            {
                secMaxValue = dotV;
                maxPreviousVerticalWP = borderWorldPoint;
            }
        }

        float maxVertValue = Vector3.Dot(maxVerticalWP.GetWorldPosition(), horizontalWorldDir);
        float maxPreviousVertValue = Vector3.Dot(maxPreviousVerticalWP.GetWorldPosition(), horizontalWorldDir);

        // On equal second-axis values, the second-smallest point from the first pass is returned.
        if (maxVertValue < maxPreviousVertValue)
        {
            return maxVerticalWP;
        }
        else
        {
            return maxPreviousVerticalWP;
        }
    }

    /// <summary>
    /// The list passed to SphereArea holds the world positions of the border points in outline
    /// order.
    /// </summary>
    public SphereArea GetSphereArea(ESphereAreaContainingMode containingMode)
    {
        List<Vector3> localPoints = new List<Vector3>();
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            localPoints.Add(borderPoint.GetWorldPosition());
        }

        return new SphereArea(localPoints, containingMode);
    }

    public Plane GetSurfacePlane()
    {
        // With fewer than three points, a horizontal plane through the world origin is returned.
        if (borderPoints.Count < 3)
            return new Plane(Vector3.up, Vector3.zero);

        Vector3 surfacePoint = borderPoints[0].GetWorldPosition();
        return new Plane(GetWorldSurfaceNormal(), surfacePoint);
    }

    /// <summary>
    /// Border point 0 is the reference for projections in GetMinMaxBorderPointAlongWorldDirection
    /// and in the percentage conversions. With fewer than three points, the world origin is
    /// returned.
    /// </summary>
    public Vector3 GetWorldOrigin()
    {
        if (borderPoints.Count < 3)
            return Vector3.zero;

        return borderPoints[0].GetWorldPosition();
    }

    public Vector3 GetClosestPointOnSurface(Vector3 worldPoint)
    {
        // With fewer than three points, the result is the world origin rather than a projection.
        // Otherwise it uses the plane through border point 0, with that same point as origin.
        if (borderPoints.Count < 3)
            return Vector3.zero;

        Vector3 origin = GetWorldOrigin();
        Plane surfacePlane = GetSurfacePlane();
        return GeometryHelper.GetClosestPointOnPlane(worldPoint, surfacePlane, origin);
    }

    public ScpMBEntity GetSurfaceParentEntity()
    {
        return surfaceParentEntity;
    }

    public Transform GetSurfaceParentTransform()
    {
        // The null-conditional access lets a surface without a parent return null instead of
        // throwing.
        return surfaceParentEntity?.transform;
    }

    public Vector3 GetParentWorldPosition()
    {
        // Without a parent, every 2D base built from this position is anchored at the world
        // origin.
        return surfaceParentEntity?.transform.position ?? Vector3.zero;
    }

    public Vector3 GetWorldSurfaceNormal()
    {
        var surfaceParentTransform = GetSurfaceParentTransform();
        if (surfaceParentTransform == null)
            return localSurfaceNormal.normalized;

        // TransformDirection applies only the parent's rotation, so its scale does not stretch the
        // normal.
        return surfaceParentTransform.TransformDirection(localSurfaceNormal.normalized);
    }

    public Vector3 GetLocalSurfaceNormal()
    {
        return localSurfaceNormal.normalized;
    }

    public Vector3 GetSurfaceHorizontalLocalDirection()
    {
        return surfaceHorizontalLocalDirection.normalized;
    }

    public Vector3 GetSurfaceHorizontalWorldDirection()
    {
        // A near-zero stored axis is first rebuilt from the border points, which needs at least
        // two of them.
        if (UnityExtensions.AlmostEqual(surfaceHorizontalLocalDirection, Vector3.zero))
        {
            UpdateSurfaceLocalDirections();
        }

        if (GetSurfaceParentTransform() == null)
            return surfaceHorizontalLocalDirection.normalized;

        return GetSurfaceParentTransform().TransformDirection(surfaceHorizontalLocalDirection.normalized);
    }

    public Vector3 GetSurfaceVerticalLocalDirection()
    {
        return surfaceVerticalLocalDirection.normalized;
    }

    public Vector3 GetSurfaceVerticalWorldDirection()
    {
        // Triggers the same lazy rebuild as the horizontal getter, but only when the vertical axis
        // is near zero.
        if (UnityExtensions.AlmostEqual(surfaceVerticalLocalDirection, Vector3.zero))
        {
            UpdateSurfaceLocalDirections();
        }

        if (GetSurfaceParentTransform() == null)
            return surfaceVerticalLocalDirection.normalized;

        return GetSurfaceParentTransform().TransformDirection(surfaceVerticalLocalDirection.normalized);
    }

    public void SetWorldSurfaceHorizontalDirection(Vector3 newSurfaceHorizontalWorldDirection)
    {
        // The input is normalized before being converted into parent space; without a parent it is
        // stored as a world direction. The other axis and the normal are left untouched.
        Transform surfaceParentTransform = GetSurfaceParentTransform();
        if (surfaceParentTransform == null)
        {
            this.surfaceHorizontalLocalDirection = newSurfaceHorizontalWorldDirection.normalized;
            return;
        }

        this.surfaceHorizontalLocalDirection =
            surfaceParentTransform.InverseTransformDirection(newSurfaceHorizontalWorldDirection.normalized);
    }

    public void SetWorldSurfaceVerticalDirection(Vector3 newSurfaceVerticalDirection)
    {
        Transform surfaceParentTransform = GetSurfaceParentTransform();
        if (surfaceParentTransform == null)
        {
            this.surfaceVerticalLocalDirection = newSurfaceVerticalDirection.normalized;
            return;
        }

        this.surfaceVerticalLocalDirection =
            surfaceParentTransform.InverseTransformDirection(newSurfaceVerticalDirection.normalized);
    }

    public void UpdateSurfaceLocalDirections()
    {
        Vector3 surfaceNormal = GetLocalSurfaceNormal();
        // The horizontal axis is rebuilt only when it is near zero, from local point 0 toward
        // point 1. The vertical axis is always recomputed as normal × horizontal. Example: normal
        // (0,1,0) and horizontal (1,0,0) give vertical (0,0,-1).
        if (UnityExtensions.AlmostEqual(GetSurfaceHorizontalLocalDirection(), Vector3.zero))
        {
            surfaceHorizontalLocalDirection =
                (borderPoints[1].GetLocalPosition() - borderPoints[0].GetLocalPosition()).normalized;
        }

        surfaceVerticalLocalDirection = Vector3.Cross(surfaceNormal, surfaceHorizontalLocalDirection).normalized;
    }

    public void ResetSurfaceLocalDirectionsToBorderPoints()
    {
        // Unlike UpdateSurfaceLocalDirections, this always discards the current axes. It refreshes
        // the normal first so the cross product reflects the current outline. With fewer than two
        // points nothing changes.
        if (borderPoints.Count < 2)
            return;

        UpdateSurfaceNormal();
        surfaceHorizontalLocalDirection =
            (borderPoints[1].GetLocalPosition() - borderPoints[0].GetLocalPosition()).normalized;

        surfaceVerticalLocalDirection = Vector3.Cross(GetLocalSurfaceNormal(), surfaceHorizontalLocalDirection)
            .normalized;
    }

    public int[] GetCachedTriangulation()
    {
        // Lazy: the first call after any reset pays for a full triangulation.
        if (cachedTriangulation == null)
        {
            UpdateCachedTriangulation();
        }

        return cachedTriangulation;
    }

    public void UpdateCachedTriangulation()
    {
        // Triangulates the local 2D projection, so every index refers to a position in
        // borderPoints.
        cachedTriangulation = Triangulate().ToArray();
    }

    public void ResetCachedTriangulation()
    {
        cachedTriangulation = null;
    }

    /// <summary>
    /// Builds world axes from the first border edge, the plane normal and a rotation in degrees,
    /// then passes them to the constructor as world directions.
    /// </summary>
    public static ScpSurface Create(List<ScpWorldPoint> borderPoints, ScpMBEntity surfaceParentEntity, Plane surfacePlane, float surfaceRotation)
    {
        (Vector3 surfaceHorizontalDirection, Vector3 surfaceVerticalDirection) =
            ScpSurface.GetSurfaceHVAxisFrom(borderPoints, surfacePlane, surfaceRotation);
        return new ScpSurface(borderPoints, surfaceParentEntity, surfaceHorizontalDirection,
            surfaceVerticalDirection);
    }

    public ScpSurface(List<ScpWorldPoint> borderPoints, ScpMBEntity surfaceParentEntity, Vector3 surfaceHorizontalDirection, Vector3 surfaceVerticalDirection,
        bool areDirectionsWorld = true)
    {
        // The parent is stored before the directions so the setters can convert world axes into
        // its space. With areDirectionsWorld false, the values are stored as given and normalized
        // only when read. The normal is computed last, from the points.
        this.borderPoints = borderPoints;
        this.surfaceParentEntity = surfaceParentEntity;
        if (areDirectionsWorld)
        {
            SetWorldSurfaceHorizontalDirection(surfaceHorizontalDirection);
            SetWorldSurfaceVerticalDirection(surfaceVerticalDirection);
        }
        else
        {
            this.surfaceHorizontalLocalDirection = surfaceHorizontalDirection;
            this.surfaceVerticalLocalDirection = surfaceVerticalDirection;
        }

        UpdateSurfaceNormal();
    }

    public ScpSurface Clone()
    {
        // Each border point is cloned with Clone(false), while the parent entity is shared. The
        // axes go to world space and back through the same parent, so the clone keeps the same
        // orientation.
        List<ScpWorldPoint> clonedBorderPoints = new List<ScpWorldPoint>();
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            clonedBorderPoints.Add(borderPoint.Clone(false));
        }

        return new ScpSurface(clonedBorderPoints, this.surfaceParentEntity,
            GetSurfaceHorizontalWorldDirection(), GetSurfaceVerticalWorldDirection());
    }

    public void Delete()
    {
        // Deletes the border point objects themselves and empties the list. Because the
        // constructor stores the caller's list, any other holder of that list sees it emptied too.
        // The fields then return to their initial defaults.
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            borderPoint.Delete();
        }

        borderPoints.Clear();

        this.surfaceParentEntity = null;
        this.localSurfaceNormal = Vector3.zero;
        this.surfaceHorizontalLocalDirection = Vector3.right;
        this.surfaceVerticalLocalDirection = Vector3.up;
        cachedTriangulation = null;
    }

    public static List<ScpWorldPoint> ReorderRectBorderPoints(List<ScpWorldPoint> borderPoints,
        Vector3 verticalWorldDir, Vector3 horizontalWorldDir)
    {
        // Builds a four-point outline from a copy of the input, in this order: the lowest vertical
        // point (ties toward lower horizontal); the next lowest (ties toward higher horizontal);
        // the highest with higher horizontal; the highest with lower horizontal. Each pick is
        // removed before the next search, so no point is chosen twice, and points beyond four are
        // dropped.
        List<ScpWorldPoint> reorderedPoints = new List<ScpWorldPoint>();

        List<ScpWorldPoint> localBPCopy = new List<ScpWorldPoint>(borderPoints);

        ScpWorldPoint minVertWP =
            FindMinMaxWorldPointAlongDirs(localBPCopy, verticalWorldDir, false, horizontalWorldDir, false);
        reorderedPoints.Add(minVertWP);
        localBPCopy.Remove(minVertWP);

        ScpWorldPoint minVertMaxHorizWP =
            FindMinMaxWorldPointAlongDirs(localBPCopy, verticalWorldDir, false, horizontalWorldDir, true);
        reorderedPoints.Add(minVertMaxHorizWP);
        localBPCopy.Remove(minVertMaxHorizWP);

        ScpWorldPoint maxVertMaxHorizWP =
            FindMinMaxWorldPointAlongDirs(localBPCopy, verticalWorldDir, true, horizontalWorldDir, true);
        reorderedPoints.Add(maxVertMaxHorizWP);
        localBPCopy.Remove(maxVertMaxHorizWP);

        ScpWorldPoint maxVertMinHorizWP =
            FindMinMaxWorldPointAlongDirs(localBPCopy, verticalWorldDir, true, horizontalWorldDir, false);
        reorderedPoints.Add(maxVertMinHorizWP);
        localBPCopy.Remove(maxVertMinHorizWP);

        return reorderedPoints;
    }

    public static ScpWorldPoint FindMinMaxWorldPointAlongDirs(List<ScpWorldPoint> points, Vector3 verticalWorldDir,
        bool bMaxVertical, Vector3 horizontalWorldDir, bool bMaxHorizontal)
    {
        // Scans once, starting with the first point. Vertical projections equal within AlmostEqual
        // count as a tie and are settled by the horizontal projection; >= and <= let a later tied
        // point win. Example: verticals 0, 0, 3 with bMaxVertical false and bMaxHorizontal true
        // pick the tied point with the larger horizontal value. An empty list returns null.
        ScpWorldPoint maxWorldPoint = null;
        foreach (ScpWorldPoint wp in points)
        {
            if (maxWorldPoint == null)
            {
                maxWorldPoint = wp;
                continue;
            }

            var dotVertX = Vector3.Dot(wp.GetWorldPosition(), verticalWorldDir);
            var dotHorizX = Vector3.Dot(wp.GetWorldPosition(), horizontalWorldDir);
            var dotVertMax = Vector3.Dot(maxWorldPoint.GetWorldPosition(), verticalWorldDir);
            var dotHorizMax = Vector3.Dot(maxWorldPoint.GetWorldPosition(), horizontalWorldDir);
            if (bMaxVertical)
            {
                if (UnityExtensions.AlmostEqual(dotVertX, dotVertMax))
                {
                    if (bMaxHorizontal)
                    {
                        if (dotHorizX >= dotHorizMax)
                        {
                            maxWorldPoint = wp;
                        }
                    }
                    else
                    {
                        if (dotHorizX <= dotHorizMax)
                        {
                            maxWorldPoint = wp;
                        }
                    }
                }
                else
                {
                    if (dotVertX > dotVertMax)
                    {
                        maxWorldPoint = wp;
                    }
                }
            }
            else
            {
                if (UnityExtensions.AlmostEqual(dotVertX, dotVertMax))
                {
                    if (bMaxHorizontal)
                    {
                        if (dotHorizX >= dotHorizMax)
                        {
                            maxWorldPoint = wp;
                        }
                    }
                    else
                    {
                        if (dotHorizX <= dotHorizMax)
                        {
                            maxWorldPoint = wp;
                        }
                    }
                }
                else
                {
                    if (dotVertX < dotVertMax)
                    {
                        maxWorldPoint = wp;
                    }
                }
            }
        }

        return maxWorldPoint;
    }

    public static (Vector3, Vector3) GetSurfaceHVAxisFrom(List<ScpWorldPoint> borderPoints, Plane surfacePlane, float surfaceRotation)
    {
        // Needs two border points. Horizontal is edge 0→1 and vertical is plane normal ×
        // horizontal; both are then turned by surfaceRotation degrees around the normal. Example:
        // normal (0,1,0), edge (1,0,0) and rotation 90 give horizontal (0,0,-1) and vertical
        // (-1,0,0).
        Vector3 surfaceHorizontalDirection = borderPoints[1].GetWorldPosition() - borderPoints[0].GetWorldPosition();
        Vector3 surfaceVerticalDirection = Vector3.Cross(surfacePlane.normal, surfaceHorizontalDirection);
        surfaceHorizontalDirection =
            Quaternion.AngleAxis(surfaceRotation, surfacePlane.normal) *
            surfaceHorizontalDirection;
        surfaceVerticalDirection =
            Quaternion.AngleAxis(surfaceRotation, surfacePlane.normal) *
            surfaceVerticalDirection;
        return (surfaceHorizontalDirection.normalized, surfaceVerticalDirection.normalized);
    }

    public void SwapMainDirections()
    {
        // Swaps only the two axes; the normal and the border order are unchanged.
        Vector3 tempDir = this.surfaceHorizontalLocalDirection;
        this.surfaceHorizontalLocalDirection = this.surfaceVerticalLocalDirection;
        this.surfaceVerticalLocalDirection = tempDir;
    }

    public ScpSurface Move(Vector3 worldTranslation)
    {
        // A pure translation keeps the normal and the axes valid, so only the triangulation cache
        // is cleared. Returns this so calls can be chained.
        foreach (var ssws in borderPoints)
        {
            ssws.SetWorldPosition(ssws.GetWorldPosition() + worldTranslation);
        }

        ResetCachedTriangulation();
        return this;
    }

    public ScpSurface MergeInto(ScpSurface otherSurface, bool shouldDoItInPlace)
    {
        // With shouldDoItInPlace false, the work happens on a clone and this surface is left
        // intact. Either way, the result gets a fresh normal and an empty cache.
        ScpSurface thisSurface = shouldDoItInPlace ? this : Clone();

        List<ScpWorldPoint> newBorderPoints = MergeBorderPoints(thisSurface, otherSurface);

        thisSurface.borderPoints = newBorderPoints;
        thisSurface.UpdateSurfaceNormal();
        thisSurface.ResetCachedTriangulation();

        return thisSurface;
    }

    private List<ScpWorldPoint> MergeBorderPoints(ScpSurface surface1, ScpSurface surface2)
    {
        // Only merges of two four-point outlines are handled; any other count logs an error and
        // returns null.
        if (surface1.GetBorderPoints().Count == 4 && surface2.GetBorderPoints().Count == 4)
        {
            return MergeRectangleBorderPoints(surface1, surface2);
        }

        Log.Error("merge of non rectangle surfaces not implemented yet");
        return null;
    }

    private List<ScpWorldPoint> MergeRectangleBorderPoints(ScpSurface surface1, ScpSurface surface2)
    {
        // Each rectangle drops the two corners nearest the other rectangle's vertex average, which
        // are the corners of the shared edge. The four remaining outer corners are reordered along
        // surface1's axes. Example: unit squares at x 0..1 and 1..2 each lose their corners at
        // x=1, leaving the corners of a 2×1 rectangle.
        Vector3 origin1 = surface1.GetWorldSurfaceCenter();
        Vector3 origin2 = surface2.GetWorldSurfaceCenter();

        List<ScpWorldPoint> commonWorldPoints1 =
            GetClosestWorldPoints(surface1.GetBorderPoints(), origin2, 2);
        List<ScpWorldPoint> commonWorldPoints2 =
            GetClosestWorldPoints(surface2.GetBorderPoints(), origin1, 2);

        var newBorderPoints = new List<ScpWorldPoint>();
        newBorderPoints.AddRange(surface1.GetBorderPoints());
        newBorderPoints.AddRange(surface2.GetBorderPoints());

        // List.Remove deletes only the first matching entry and ignores a point that is not
        // present.
        newBorderPoints.Remove(commonWorldPoints1[0]);
        newBorderPoints.Remove(commonWorldPoints1[1]);
        newBorderPoints.Remove(commonWorldPoints2[0]);
        newBorderPoints.Remove(commonWorldPoints2[1]);

        return ReorderRectBorderPoints(newBorderPoints, surface1.GetSurfaceVerticalWorldDirection(),
            surface1.GetSurfaceHorizontalWorldDirection());
    }

    public void MakeBorderPointsAntiClockwise(int faceDirection)
    {
        // Projects each edge into the parent-anchored 2D base and sums (x1−x2)(y1+y2), which is
        // twice the signed area and positive for a counterclockwise outline. faceDirection can
        // flip the sign, and a negative total reverses the list. Example: (0,0),(1,0),(1,1),(0,1)
        // sums to 2, so with faceDirection 1 the order stays.
        float sum = 0;
        for (int i = 1; i <= borderPoints.Count; i++)
        {
            Vector3 worldPos1 = borderPoints[i - 1].GetWorldPosition();
            // The modulo wraps the last edge back to point 0.
            Vector3 worldPos2 = borderPoints[i % borderPoints.Count].GetWorldPosition();

            Vector2 local2DPos1 = worldPos1.ConvertIn2DBase(GetParentWorldPosition(),
                GetSurfaceHorizontalWorldDirection(), GetSurfaceVerticalWorldDirection());
            Vector2 local2DPos2 = worldPos2.ConvertIn2DBase(GetParentWorldPosition(),
                GetSurfaceHorizontalWorldDirection(), GetSurfaceVerticalWorldDirection());

            float value = (local2DPos1.x - local2DPos2.x) * (local2DPos1.y + local2DPos2.y);
            sum += value;
        }

        sum *= faceDirection;
        if (sum < 0)
        {
            borderPoints.Reverse();
        }
    }

    public void ReverseBorderPoints()
    {
        // Reverses the winding but keeps the same first point. Example: [A,B,C,D] becomes
        // [D,C,B,A], then A moves back to the front to give [A,D,C,B]. The normal is then
        // recomputed from the new order.
        this.borderPoints.Reverse();
        ScpWorldPoint firstWP = borderPoints[borderPoints.Count - 1];
        borderPoints.RemoveAt(borderPoints.Count - 1);
        borderPoints.Insert(0, firstWP);
        
        ResetCachedTriangulation();
        UpdateSurfaceNormal();
    }

    private List<ScpWorldPoint> GetClosestWorldPoints(List<ScpWorldPoint> worldPoints, Vector3 position,
        int nbOfClosest)
    {
        // The list is copied first so the caller's list keeps its length. The nearest point is
        // picked nbOfClosest times, and each pick is removed before the next search. If there are
        // fewer points than requested, null entries are appended.
        worldPoints = new List<ScpWorldPoint>(worldPoints);
        List<ScpWorldPoint> outClosestWorldPoints = new List<ScpWorldPoint>();
        for (int i = 0; i < nbOfClosest; i++)
        {
            ScpWorldPoint closestWorldPoint = null;
            float closestDist = float.MaxValue;
            foreach (ScpWorldPoint worldPoint in worldPoints)
            {
                float dist = Vector3.Distance(worldPoint.GetWorldPosition(), position);
                if (dist < closestDist)
                {
                    closestDist = dist;
                    closestWorldPoint = worldPoint;
                }
            }

            outClosestWorldPoints.Add(closestWorldPoint);
            worldPoints.Remove(closestWorldPoint);
        }

        return outClosestWorldPoints;
    }

    public EPointState IsPointInsideOrOnSurface(Vector3 worldPos)
    {
        // The default ray runs along the surface's +horizontal axis in the 2D base.
        Vector2 checkingDir = Vector2.right;
        return IsPointInsideOrOnSurface(worldPos, checkingDir);
    }

    public EPointState IsPointInsideOrOnSurface(Vector3 worldPos, Vector2 checkingDir)
    {
        // Puts the query point into the same parent-anchored base that the private overload uses
        // for the border points.
        var parentWorldPos = GetParentWorldPosition();
        var horizontalDir = GetSurfaceHorizontalWorldDirection();
        var verticalDir = GetSurfaceVerticalWorldDirection();
        Vector2 worldPointIn2D =
            UnityExtensions.ConvertIn2DBase(worldPos, parentWorldPos, horizontalDir,
                verticalDir);
        return IsPointInsideOrOnSurface(worldPointIn2D, checkingDir);
    }

    private EPointState IsPointInsideOrOnSurface(Vector2 worldPointIn2D, Vector2 checkingDir)
    {
        // Ray casting: a segment from the point to a far point along checkingDir is tested against
        // every edge, and the parity of the crossing count decides INSIDE or OUTSIDE. A match with
        // a vertex returns BORDERPOINT, and a point lying on an edge returns INTERSECTION, as soon
        // as either is found.
        var parentWorldPos = GetParentWorldPosition();
        var horizontalDir = GetSurfaceHorizontalWorldDirection();
        var verticalDir = GetSurfaceVerticalWorldDirection();

        Vector2 surfaceSize = GetRectSurfaceSize();
        // The ray length is at least 100 and at least ten times the longer rectangle side.
        // GetRectSurfaceSize is zero for non-rectangles, so those use 100. Example: a 30×12
        // rectangle gives a length of 300.
        Vector2 outsidePoint = worldPointIn2D + checkingDir *
            Mathf.Max(
                100,
                Mathf.Max(surfaceSize.x, surfaceSize.y) * 10);

        // Starts from the last point, so the closing edge is the first one checked.
        Vector3 firstWorldPos = borderPoints[borderPoints.Count - 1].GetWorldPosition();
        int crossedEdges = 0;
        foreach (ScpWorldPoint worldPoint in borderPoints)
        {
            Vector3 otherWorldPos = worldPoint.GetWorldPosition();

            Vector2 firstBorderPointIn2D =
                UnityExtensions.ConvertIn2DBase(firstWorldPos, parentWorldPos, horizontalDir, verticalDir);
            Vector2 otherBorderPointIn2D =
                UnityExtensions.ConvertIn2DBase(otherWorldPos, parentWorldPos, horizontalDir, verticalDir);

            Vector2 intersection2D = Vector2.zero;

            if (UnityExtensions.AlmostEqual(worldPointIn2D, firstBorderPointIn2D) ||
                UnityExtensions.AlmostEqual(worldPointIn2D, otherBorderPointIn2D))
                return EPointState.BORDERPOINT;

            if (GeometryHelper.Is2DPointOnSegment(worldPointIn2D, firstBorderPointIn2D, otherBorderPointIn2D))
                return EPointState.INTERSECTION;

            bool b1 = GeometryHelper.Is2DPointOnSegment(firstBorderPointIn2D, worldPointIn2D, outsidePoint);
            bool b2 = GeometryHelper.Is2DPointOnSegment(otherBorderPointIn2D, worldPointIn2D, outsidePoint);
            // A ray passing through a vertex would give an unreliable crossing count. The test
            // therefore restarts with the direction turned 10° counterclockwise, using cos·d +
            // sin·perp(d) where perp turns d by 90°.
            if (b1 || b2)
            {
                var newCheckingDir = checkingDir * Mathf.Cos(Mathf.Deg2Rad * 10) +
                                     new Vector2(-checkingDir.y, checkingDir.x) * Mathf.Sin(Mathf.Deg2Rad * 10);
                return IsPointInsideOrOnSurface(worldPointIn2D, newCheckingDir.normalized);
            }

            if (GeometryHelper.IntersectLineSegments2D(worldPointIn2D, outsidePoint, firstBorderPointIn2D,
                    otherBorderPointIn2D, out intersection2D))
            {
                crossedEdges++;
            }

            firstWorldPos = otherWorldPos;
        }

        // An odd number of crossings means the point is inside.
        if (crossedEdges % 2 == 1)
            return EPointState.INSIDE;

        return EPointState.OUTSIDE;
    }

    #region Point and surface queries

    public bool IsPointInsideSurface(Vector3 worldPos)
    {
        // Only INSIDE counts, so a point on a vertex or an edge returns false.
        return IsPointInsideOrOnSurface(worldPos) == EPointState.INSIDE;
    }

    public bool IsPointInsideSurface(Vector2 worldPointIn2D)
    {
        // The argument must already be in the parent-anchored 2D base. The ray direction
        // Vector2.one is not normalized, which only places the far point √2 times farther.
        return IsPointInsideOrOnSurface(worldPointIn2D, Vector2.one) == EPointState.INSIDE;
    }

    public List<Vector3> GetEdgeCutPointsWithSurface(Vector3 start, Vector3 end, ScpSurface surfaceToCut,
        bool shouldLookForCutPointsInsideSurface)
    {
        //All in transform reference
        var parentWorldPos = GetParentWorldPosition();
        var horizontalDir = GetSurfaceHorizontalWorldDirection();
        var verticalDir = GetSurfaceVerticalWorldDirection();
        Vector2 line2D_1 = UnityExtensions.ConvertIn2DBase(start, parentWorldPos, horizontalDir, verticalDir);
        Vector2 line2D_2 = UnityExtensions.ConvertIn2DBase(end, parentWorldPos, horizontalDir, verticalDir);

        List<Vector3> cutPoints = new List<Vector3>();

        // The closing edge from the last point to the first is processed first.
        ScpWorldPoint firstPoint = borderPoints[borderPoints.Count - 1];
        Vector2 firstPoint2D = UnityExtensions.ConvertIn2DBase(firstPoint.GetWorldPosition(), parentWorldPos,
            horizontalDir, verticalDir);

        for (int i = 0; i < borderPoints.Count; i++)
        {
            ScpWorldPoint secondPoint = borderPoints[i];
            Vector2 secondPoint2D = UnityExtensions.ConvertIn2DBase(secondPoint.GetWorldPosition(), parentWorldPos,
                horizontalDir, verticalDir);

            Vector2 cutPoint2D = Vector2.zero;
            if (GeometryHelper.IntersectLineSegments2D(line2D_1, line2D_2, firstPoint2D, secondPoint2D,
                    out cutPoint2D))
            {
                Vector3 cutPoint3D = UnityExtensions.ConvertIn3DBase(cutPoint2D, parentWorldPos, horizontalDir,
                    verticalDir);
                cutPoints.Add(cutPoint3D);

                if (shouldLookForCutPointsInsideSurface)
                {
                    List<Vector3> cutPointsInSurface;
                    cutPointsInSurface = GetCutPointsInsideSurfaceFromEdge(surfaceToCut, firstPoint, secondPoint);

                    cutPoints.AddRange(cutPointsInSurface);
                }
            }

            firstPoint = secondPoint;
            firstPoint2D = secondPoint2D;
        }

        return cutPoints;
    }

    public List<Vector3> GetCutPointsInsideSurfaceFromEdge(ScpSurface surfaceToCut, ScpWorldPoint edgeStart,
        ScpWorldPoint edgeEnd)
    {
        // The edge end lying strictly inside surfaceToCut (start checked first) seeds the output;
        // if neither end does, an empty list is returned. From there it walks surfaceToCut's
        // outline with GetCommonPointEdgeOtherPoint, always stepping away from the previous point.
        // Each neighbour is appended while it is strictly inside, and the walk stops at an outside
        // point or when no neighbour is found.
        List<Vector3> outPoints = new List<Vector3>();

        ScpWorldPoint pIn = null;
        ScpWorldPoint pOut = null;

        //Start by checking which points inside surface
        if (surfaceToCut.IsPointInsideSurface(edgeStart.GetWorldPosition()))
        {
            outPoints.Add(edgeStart.GetWorldPosition());
            pIn = edgeStart;
            pOut = edgeEnd;
        }
        else if (surfaceToCut.IsPointInsideSurface(edgeEnd.GetWorldPosition()))
        {
            outPoints.Add(edgeEnd.GetWorldPosition());
            pIn = edgeEnd;
            pOut = edgeStart;
        }

        if (pIn == null || pOut == null)
            return outPoints;

        //Get associated surface point 
        ScpWorldPoint newPoint = surfaceToCut.GetCommonPointEdgeOtherPoint(pIn, pOut);

        while (newPoint != null)
        {
            if (surfaceToCut.IsPointInsideSurface(newPoint.GetWorldPosition()) == false)
                break;

            pOut = pIn;
            pIn = newPoint;

            outPoints.Add(newPoint.GetWorldPosition());

            newPoint = surfaceToCut.GetCommonPointEdgeOtherPoint(pIn, pOut);
        }

        return outPoints;
    }

    public bool IsOtherSurfaceEntirelyOutside(ScpSurface otherSurface)
    {
        // Both outlines are projected into this surface's parent-anchored base, so otherSurface's
        // own axes and parent are not used.
        var horizontalDir = GetSurfaceHorizontalWorldDirection();
        var verticalDir = GetSurfaceVerticalWorldDirection();
        var origin = GetParentWorldPosition();
        List<Vector2> thisSurfacePointsIn2D = Get2DBorderPointsPosition(origin, horizontalDir, verticalDir);
        List<Vector2> otherSurfacePointsIn2D =
            otherSurface.Get2DBorderPointsPosition(origin, horizontalDir, verticalDir);

        //If one point of the other surface is in this surface, colliding we are !
        if (ScpPolygonClipper.ArePolygonIntersecting(thisSurfacePointsIn2D, otherSurfacePointsIn2D))
        {
            return false;
        }

        return true;
    }

    public bool IsOtherSurfaceEntirelyInside(ScpSurface otherSurface)
    {
        // Every world point of the other surface must fall inside at least one triangle of this
        // surface's cached triangulation. The first miss returns false, and an other surface with
        // no points returns true. The triangle indices fit the world list built here because both
        // follow borderPoints order.
        int[] triangles = GetCachedTriangulation();
        var borderPoints = GetWorldBorderPointsPosition();
        var otherSurfaceBorderPoints = otherSurface.GetWorldBorderPointsPosition();
        var horizontalDir = GetSurfaceHorizontalWorldDirection();
        var verticalDir = GetSurfaceVerticalWorldDirection();

        for (int i = 0; i < otherSurfaceBorderPoints.Count; i++)
        {
            Vector3 point = otherSurfaceBorderPoints[i];
            bool isPointInside = false;

            for (int t = 0; t < triangles.Length; t += 3)
            {
                Vector3[] triangle = new Vector3[3];
                triangle[0] = borderPoints[triangles[t]];
                triangle[1] = borderPoints[triangles[t + 1]];
                triangle[2] = borderPoints[triangles[t + 2]];

                if (GeometryHelper.IsPointInsideTriangle(point, triangle, horizontalDir, verticalDir))
                {
                    isPointInside = true;
                    break;
                }
            }

            if (!isPointInside)
            {
                return false;
            }
        }

        return true;
    }

    private (float, float) GetMinMaxBorderPointAlongWorldDirection(Vector3 worldDirection)
    {
        // Projections are measured from border point 0, so the result is an extent along the given
        // axis relative to that point. An empty outline returns (MaxValue, MinValue).
        float minVariable = float.MaxValue;
        float maxVariable = float.MinValue;

        //Set the source to the point where the surface is drawn
        Vector3 worldOrigine = GetWorldOrigin();

        //Loop thought border 3d point, get the closest and furthest along the vertical direction
        foreach (ScpWorldPoint worldBorderPoint in this.borderPoints)
        {
            Vector3 worldBorderPoint3D = worldBorderPoint.GetWorldPosition();
            float dotVariableWorldDir =
                Vector3.Dot(worldBorderPoint3D - worldOrigine, worldDirection);
            if (dotVariableWorldDir < minVariable)
            {
                minVariable = dotVariableWorldDir;
            }

            if (dotVariableWorldDir > maxVariable)
            {
                maxVariable = dotVariableWorldDir;
            }
        }

        return (minVariable, maxVariable);
    }

    /// <summary>
    /// Only work with rectangle surfaces for now
    /// </summary>
    /// <param name="worldPosition"></param>
    /// <returns></returns>
    public Vector2 GetPointSurfaceDirectionsPercentages(Vector3 worldPosition)
    {
        // Maps a world point to its fraction of the outline's extent on each axis. Example: a
        // horizontal extent from 0 to 4 and a point projecting to 1 give x = 0.25. Values below 0
        // or above 1 lie outside the extent, and a zero extent gives an infinite or NaN component.
        var (minHorizontalValue, maxHorizontalValue) =
            GetMinMaxBorderPointAlongWorldDirection(GetSurfaceHorizontalWorldDirection());
        var (minVerticalValue, maxVerticalValue) =
            GetMinMaxBorderPointAlongWorldDirection(GetSurfaceVerticalWorldDirection());

        Vector3 worldOrigine = GetWorldOrigin();

        float pointHorizontalPercentage = Vector3.Dot(worldPosition - worldOrigine,
            GetSurfaceHorizontalWorldDirection());
        float pointVerticalPercentage = Vector3.Dot(worldPosition - worldOrigine,
            GetSurfaceVerticalWorldDirection());
        
        var xPercentage =(pointHorizontalPercentage - minHorizontalValue) /
                         (maxHorizontalValue - minHorizontalValue);
        var yPercentage = (pointVerticalPercentage - minVerticalValue) /
                          (maxVerticalValue - minVerticalValue);
        return new Vector2(xPercentage, yPercentage);
    }

    /// <summary>
    /// Only work with rectangle surfaces for now
    /// </summary>
    public Vector3 GetSurfaceWorldPositionFromPercentages(Vector2 percentages)
    {
        // Inverse of GetPointSurfaceDirectionsPercentages: (0,0) maps to the minimum of both
        // extents and (1,1) to the maximum, measured from border point 0 along the world axes.
        // Example: extents 0..4 and 0..2 with (0.5,0.5) give origin + 2·horizontal + 1·vertical.
        var (minHorizontalValue, maxHorizontalValue) =
            GetMinMaxBorderPointAlongWorldDirection(GetSurfaceHorizontalWorldDirection());
        var (minVerticalValue, maxVerticalValue) =
            GetMinMaxBorderPointAlongWorldDirection(GetSurfaceVerticalWorldDirection());

        Vector3 worldOrigine = GetWorldOrigin();

        //Get the quotient of the variable to get the coefficient to use in the other direction
        float horizPointCoeff = minHorizontalValue + percentages.x * (maxHorizontalValue - minHorizontalValue);
        float vertPointCoeff = minVerticalValue + percentages.y * (maxVerticalValue - minVerticalValue);
        return
            worldOrigine +
            horizPointCoeff * GetSurfaceHorizontalWorldDirection() +
            vertPointCoeff * GetSurfaceVerticalWorldDirection();
    }

    #endregion

    public Vector3 GetWorldSurfaceCenter()
    {
        // Plain vertex average, not an area centroid. An empty outline divides by zero and gives
        // NaN components.
        Vector3 center = Vector3.zero;
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            center += borderPoint.GetWorldPosition();
        }

        center /= borderPoints.Count;
        return center;
    }

    /// <summary>
    /// Get the smallest rect that can contain this rect
    /// </summary>
    public ScpSurface GetRectOuterSurface(bool debug = false)
    {
        // Builds the rectangle aligned with this surface's axes that bounds every border point,
        // anchored at point 0. The result is a new surface with four newly created world points
        // and the same parent. Each profiler Start has a matching End, and the outer measurement
        // closes last.
        ScpProfiler.StartMeasurement("GetRectOuterSurface", EMeasurementMode.SUM);
        var surfacePoint = borderPoints[0].GetWorldPosition();

        //Get min max point for horizontal and vertical
        ScpProfiler.StartMeasurement("Get min max in rect surface", EMeasurementMode.SUM);
        // maxVerticalValue and maxHorizontalValue collect the smallest projections, while
        // minVerticalValue and minHorizontalValue collect the largest.
        float maxVerticalValue = float.MaxValue;
        float minVerticalValue = float.MinValue;
        Vector3 maxVerticalDirection = GetSurfaceVerticalWorldDirection();
        float maxHorizontalValue = float.MaxValue;
        float minHorizontalValue = float.MinValue;
        Vector3 maxHorizontalDirection = GetSurfaceHorizontalWorldDirection();
        foreach (ScpWorldPoint borderWold in borderPoints)
        {
            var localWorld = borderWold.GetWorldPosition() - surfacePoint;
            float dotH = Vector3.Dot(localWorld, maxHorizontalDirection);
            float dotV = Vector3.Dot(localWorld, maxVerticalDirection);
            maxVerticalValue = Mathf.Min(maxVerticalValue, dotV);
            maxHorizontalValue = Mathf.Min(maxHorizontalValue, dotH);
            minHorizontalValue = Mathf.Max(minHorizontalValue, dotH);
            minVerticalValue = Mathf.Max(minVerticalValue, dotV);
        }
        ScpProfiler.EndCurrentMeasurement();
        
        ScpProfiler.StartMeasurement("Create world points", EMeasurementMode.SUM);
        // Example: horizontal extent 0..3 and vertical 0..2 from point 0 give corners, in the
        // order added to the list, at (h,v) = (0,0), (0,2), (3,2), (3,0) relative to point 0.
        var newWorldPos1 = surfacePoint + maxVerticalValue * maxVerticalDirection +
                           maxHorizontalValue * maxHorizontalDirection;
        var newWorldPos2 = surfacePoint + maxVerticalValue * maxVerticalDirection +
                           minHorizontalValue * maxHorizontalDirection;
        var newWorldPos3 = surfacePoint + minVerticalValue * maxVerticalDirection +
                           minHorizontalValue * maxHorizontalDirection;
        var newWorldPos4 = surfacePoint + minVerticalValue * maxVerticalDirection +
                           maxHorizontalValue * maxHorizontalDirection;
        List<ScpWorldPoint> outterRectBorderPoints = new List<ScpWorldPoint>();
        // The new points share point 0's transform origin entity and this surface's parent.
        ScpMBEntity transformOriginEntity = borderPoints[0].GetTransformOriginMBEntity();
        IScpEntity parentEntity = GetSurfaceParentEntity();
        outterRectBorderPoints.Add(ScpWorldPoint.CreateWorld(newWorldPos1, transformOriginEntity, parentEntity, -1, false));
        outterRectBorderPoints.Add(ScpWorldPoint.CreateWorld(newWorldPos4, transformOriginEntity, parentEntity, -1, false));
        outterRectBorderPoints.Add(ScpWorldPoint.CreateWorld(newWorldPos3, transformOriginEntity, parentEntity, -1, false));
        outterRectBorderPoints.Add(ScpWorldPoint.CreateWorld(newWorldPos2, transformOriginEntity, parentEntity, -1, false));
        ScpProfiler.EndCurrentMeasurement();

        if (debug)
        {
            Debug.DrawLine(outterRectBorderPoints[0].GetWorldPosition(),
                outterRectBorderPoints[1].GetWorldPosition(), Color.magenta, 5);
            Debug.DrawLine(outterRectBorderPoints[1].GetWorldPosition(),
                outterRectBorderPoints[2].GetWorldPosition(), Color.magenta, 5);
            Debug.DrawLine(outterRectBorderPoints[2].GetWorldPosition(),
                outterRectBorderPoints[3].GetWorldPosition(), Color.magenta, 5);
            Debug.DrawLine(outterRectBorderPoints[3].GetWorldPosition(),
                outterRectBorderPoints[0].GetWorldPosition(), Color.magenta, 5);
        }

        ScpProfiler.StartMeasurement("Create outter surface", EMeasurementMode.SUM);
        var newSurface = new ScpSurface(outterRectBorderPoints, GetSurfaceParentEntity(),
            maxHorizontalDirection, maxVerticalDirection);
        ScpProfiler.EndCurrentMeasurement();
            
        if (debug)
        {
            newSurface.DebugBorders(5, Color.black);
        }

        // If the new outline's normal opposes this surface's normal, it is reversed.
        // ReverseBorderPoints keeps the first corner, so index 0 is still the corner at the
        // smallest projections after the flip.
        if (Vector3.Dot(newSurface.GetWorldSurfaceNormal(), GetWorldSurfaceNormal()) < 0)
        {
            ScpProfiler.StartMeasurement("reverse border points", EMeasurementMode.SUM);
            newSurface.ReverseBorderPoints();
            ScpProfiler.EndCurrentMeasurement();
        }

        if (debug)
        {
            newSurface.DebugBorders(5, Color.black);
        }

        ScpProfiler.EndCurrentMeasurement();
        return newSurface;
    }

    /// <summary>
    /// Return the size in local space of the surface if its a rect (4 border points)
    /// </summary>
    /// <returns></returns>
    public Vector2 GetRectSurfaceSize()
    {
        // Takes the sides p0→p1 and p1→p2 and projects their sum, the diagonal p0→p2, on each
        // local axis, so the four points must run around the rectangle. Example: p0 (0,0), p1
        // (4,0), p2 (4,2) in axis terms give a size of (4,2).
        if (borderPoints.Count != 4)
        {
            return Vector2.zero;
        }

        var width = borderPoints[1].GetLocalPosition() - borderPoints[0].GetLocalPosition();
        var height = borderPoints[2].GetLocalPosition() - borderPoints[1].GetLocalPosition();
        var horizontalOffset1 = Vector3.Dot(width, GetSurfaceHorizontalLocalDirection());
        var horizontalDist = Mathf.Abs(
            Vector3.Dot(height, GetSurfaceHorizontalLocalDirection()) +
            horizontalOffset1);
        var verticalOffset1 = Vector3.Dot(width, GetSurfaceVerticalLocalDirection());
        var verticalDist = Mathf.Abs(
            Vector3.Dot(height, GetSurfaceVerticalLocalDirection()) +
            verticalOffset1);

        return new Vector2(Mathf.Abs(horizontalDist), Mathf.Abs(verticalDist));
    }

    public float GetRectArea()
    {
        // Goes through GetRectOuterSurface, which allocates four new world points on every call.
        // For a non-rectangular outline, this returns the area of its bounding rectangle.
        var surfaceSize = GetRectOuterSurface().GetRectSurfaceSize();
        return surfaceSize.x * surfaceSize.y;
    }

    public void RotateVertices(int rotationAmount)
    {
        // Each 90 units, with any remainder counted as a full step, shifts the list one place
        // right, moving the last point to the front. Example: 90 turns [A,B,C,D] into [D,A,B,C],
        // 180 and 100 both shift twice, and zero or a negative value does nothing.
        if (borderPoints.Count == 0)
            return;

        while (rotationAmount > 0)
        {
            var lastVertex = borderPoints[borderPoints.Count - 1];
            for (int i = borderPoints.Count - 1; i > 0; i--)
            {
                borderPoints[i] = borderPoints[i - 1];
            }

            borderPoints[0] = lastVertex;
            rotationAmount -= 90;
        }

        ResetCachedTriangulation();
    }

    public ScpWorldPoint GetCommonPointEdgeOtherPoint(ScpWorldPoint commonPoint, ScpWorldPoint otherPoint)
    {
        // Returns the neighbour of commonPoint in this outline that is not otherPoint, comparing
        // points with ==. Edges are checked as (previous, current) pairs, starting with (last,
        // first). Example: [A,B,C,D] with commonPoint B and otherPoint A returns C. Returns null
        // when commonPoint is not in the outline.
        ScpWorldPoint firstBorderPoint = borderPoints[borderPoints.Count - 1];
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            if (commonPoint == borderPoint && otherPoint != firstBorderPoint)
                return firstBorderPoint;

            //Get the edge
            if (commonPoint == firstBorderPoint && otherPoint != borderPoint)
                return borderPoint;

            firstBorderPoint = borderPoint;
        }

        return null;
    }

    public void UpdateSurfaceNormal()
    {
        //Update surface normal
        Vector3 worldSurfaceNormal = GeometryHelper.GetBorderPointsNormal(borderPoints);
        // The normal is computed in world space from the points, then moved into parent space so
        // it is stored the same way as the axes.
        localSurfaceNormal = GetSurfaceParentTransform() == null
            ? worldSurfaceNormal
            : GetSurfaceParentTransform().InverseTransformDirection(worldSurfaceNormal);
    }

    public void DebugNormal(float duration, Color color)
    {
        // Draws the world normal from the vertex average, lasting duration seconds.
        var verticalDir = GetWorldSurfaceNormal();
        Debug.DrawRay(GetWorldSurfaceCenter(), verticalDir, color, duration);
    }

    public List<int> Triangulate()
    {
        // Index order follows borderPoints, which GetCachedTriangulation, DebugTriangulation and
        // IsOtherSurfaceEntirelyInside all depend on.
        return GeometryHelper.Triangulate(Get2DBorderPointsPosition());
    }

    public TileMeshBuilder.MeshData ComputeMeshDataFromSurface()
    {
        // Vertices are world positions, and the 2D coordinates are local x and z, independent of
        // the surface axes. Every UV is (1,1), and the triangles come freshly from Triangulate,
        // not from the cache.
        var vertices = new List<Vector3>();
        var vertices2D = new List<Vector2>();
        var uvs = new List<Vector2>();

        foreach (var surfaceWorldPoint in borderPoints)
        {
            vertices.Add(surfaceWorldPoint.GetWorldPosition());
            vertices2D.Add(new Vector2(surfaceWorldPoint.GetLocalPosition().x,
                surfaceWorldPoint.GetLocalPosition().z));
            uvs.Add(new Vector2(1f, 1f));
        }

        var tris = Triangulate();

        return new TileMeshBuilder.MeshData(vertices, vertices2D, uvs, tris, null);
    }

    //Debug part
    public void DebugTriangulation(List<int> triangles, float duration, Color color)
    {
        // Steps through the list three at a time, skipping a trailing partial triple and any
        // triangle that has an index outside the outline.
        for (int i = 0; i + 2 < triangles.Count; i += 3)
        {
            int triVertIndex0 = triangles[i];
            int triVertIndex1 = triangles[i + 1];
            int triVertIndex2 = triangles[i + 2];
            if (
                triVertIndex0 >= 0 && triVertIndex0 < borderPoints.Count &&
                triVertIndex1 >= 0 && triVertIndex1 < borderPoints.Count &&
                triVertIndex2 >= 0 && triVertIndex2 < borderPoints.Count
            )
            {
                Vector3 vertex0 = borderPoints[triangles[i]].GetWorldPosition();
                Vector3 vertex1 = borderPoints[triangles[i + 1]].GetWorldPosition();
                Vector3 vertex2 = borderPoints[triangles[i + 2]].GetWorldPosition();
                Debug.DrawLine(vertex0, vertex1, color, duration);
                Debug.DrawLine(vertex1, vertex2, color, duration);
                Debug.DrawLine(vertex2, vertex0, color, duration);
            }
        }
    }

    public string GetDebugString()
    {
        // Writes one world position per line and repeats the first point at the end to close the
        // loop, so at least one point is required.
        string outputStr = "";
        foreach (ScpWorldPoint borderPoint in borderPoints)
        {
            outputStr += borderPoint.GetWorldPosition().x + ", " + borderPoint.GetWorldPosition().y + ", " +
                         borderPoint.GetWorldPosition().z + "\n";
        }

        outputStr += borderPoints[0].GetWorldPosition().x + ", " + borderPoints[0].GetWorldPosition().y + ", " +
                     borderPoints[0].GetWorldPosition().z + "\n";
        return outputStr;
    }

    public void DebugBorders(float duration, Color color)
    {
        DebugBorders(duration, color, Vector3.zero);
    }

    public void DebugBorders(float duration, Color color, Vector3 offset)
    {
        // Starts with the closing edge from the last point back to the first, so every edge is
        // drawn once.
        ScpWorldPoint firstWorldPoint = borderPoints[borderPoints.Count - 1];
        for (int i = 0; i < borderPoints.Count; i++)
        {
            Vector3 firstWorldPos = firstWorldPoint.GetWorldPosition() + offset;
            Vector3 otherWorldPos = borderPoints[i].GetWorldPosition() + offset;
            Debug.DrawLine(firstWorldPos, otherWorldPos, color, duration);
            firstWorldPoint = borderPoints[i];
        }
    }

    public void DebugBordersOrder(float duration)
    {
        DebugBordersOrder(duration, Vector3.zero);
    }
    
    public void DebugBordersOrder(float duration, Vector3 offset)
    {
        Color firstBorder = Color.green;
        Color middleBorders = Color.yellow;
        Color lastBorder = Color.red;
        // Edge i joins point i to point i+1, wrapping at the end. The first edge is green, the
        // closing edge red and the rest yellow, which makes the winding direction visible.
        for (int i = 0; i < borderPoints.Count; i++)
        {
            ScpWorldPoint firstWorldPoint = borderPoints[i];
            ScpWorldPoint otherWorldPoint = borderPoints[(i + 1) % borderPoints.Count];
            Vector3 firstWorldPos = firstWorldPoint.GetWorldPosition() + offset;
            Vector3 otherWorldPos = otherWorldPoint.GetWorldPosition() + offset;
            Color linesColor = i == 0 ? firstBorder : (i == borderPoints.Count-1 ? lastBorder : middleBorders);
            Debug.DrawLine(firstWorldPos, otherWorldPos, linesColor, duration);
        }
    }
}
