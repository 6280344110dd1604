/*
 * Models a straight segment between two ScpWorldPoint endpoints, built on ScpEntity. Geometry
 * (length, midpoint, direction, positions along it) is computed on demand from the points' current
 * world positions, and each point's onPositionChanged is relayed as onSegmentChanged. When
 * hasControlOverPoints is true, the segment reparents both points to itself, deletes them with
 * itself and reports them as children it depends on, so their modification trees feed this
 * segment's node. Instances come from Create, which goes through Scp3DSegmentFactory, and
 * GetKeyInfos produces the data the factory params rebuild from.
 */
using ByteCobra.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Scp3DSegment : ScpEntity
{
    /// <summary>
    /// Ownership flag. It decides whether the points are reparented to this segment, deleted in
    /// Delete and listed by GetChildrenEntitiesFromWhichThisDepends.
    /// </summary>
    bool hasControlOverPoints = false;

    protected ScpWorldPoint pointA;
    protected ScpWorldPoint pointB;

    /// <summary>
    /// Raised through OnPointPositionChanged whenever either point reports a position change, once
    /// BindListeners has subscribed to both points.
    /// </summary>
    public Action onSegmentChanged;

    #region Getters/Setters
    public bool HasControlOverPoints()
    {
        return hasControlOverPoints;
    }

    /// <summary>
    /// Turning the flag on dereferences both points, so both must already be set. Turning it off
    /// only clears the flag and leaves the points' current parent as it is.
    /// </summary>
    public void SetHasControlOverPoints(bool newHasControlOverPoints)
    {
        hasControlOverPoints = newHasControlOverPoints;
        if(hasControlOverPoints)
        {
            pointA.SetParentEntity(this);
            pointB.SetParentEntity(this);
        }
    }

    public ScpWorldPoint GetPointA()
    {
        return pointA;
    }

    /// <summary>
    /// Before Initialize, the point is only stored; Initialize later binds listeners. After it,
    /// listeners are removed from both current points while pointA still refers to the old point,
    /// so the handler does not stay on it. They are then rebound to both points, including the new
    /// one.
    /// </summary>
    public void SetPointA(ScpWorldPoint newPoint, bool shouldDeleteOldPoint = true)
    {
        if (!HasBeenInitialized())
        {
            pointA = newPoint;
            return;
        }

        if (shouldDeleteOldPoint)
        {
            UnbindListeners();
            pointA.Delete();
        }
        else
        {
            UnbindListeners();
        }

        pointA = newPoint;
        if(hasControlOverPoints)
        {
            pointA.SetParentEntity(this);
        }
        BindListeners();
    }

    public Vector3 GetPointAWorldPosition()
    {
        return pointA.GetWorldPosition();
    }

    public ScpWorldPoint GetPointB()
    {
        return pointB;
    }

    /// <summary>
    /// Mirror of SetPointA for the B end, with the same unbind, replace, reparent and rebind order.
    /// </summary>
    public void SetPointB(ScpWorldPoint newPoint, bool shouldDeleteOldPoint = true)
    {
        if (!HasBeenInitialized())
        {
            pointB = newPoint;
            return;
        }

        if (shouldDeleteOldPoint)
        {
            UnbindListeners();
            pointB.Delete();
        }
        else
        {
            UnbindListeners();
        }

        pointB = newPoint;
        if(hasControlOverPoints)
        {
            pointB.SetParentEntity(this);
        }
        BindListeners();
    }

    /// <summary>
    /// Compares by reference. For example, passing pointA returns pointB. It returns null when wp
    /// is neither endpoint, and pointB when both endpoints are the same object.
    /// </summary>
    public ScpWorldPoint GetOtherWP(ScpWorldPoint wp)
    {
        if (wp == pointA)
        {
            return pointB;
        }
        if (wp == pointB)
        {
            return pointA;
        }
        return null;
    }

    public bool HasPoint(ScpWorldPoint wp)
    {
        return wp == pointA || wp == pointB;
    }

    public Vector3 GetPointBWorldPosition()
    {
        return pointB.GetWorldPosition();
    }
    #endregion


    #region Segment utilities

    /// <summary>
    /// Returns the length of the segment.
    /// </summary>
    /// <returns></returns>
    public float GetLength()
    {
        // Euclidean distance between the endpoints. For example, A at (0,0,0) and B at (3,4,0)
        // give 5.
        return (pointB.GetWorldPosition() - pointA.GetWorldPosition()).magnitude;
    }

    public Vector3 GetMiddlePos()
    {
        return (pointA.GetWorldPosition() + pointB.GetWorldPosition()) / 2;
    }

    /// <summary>
    /// Get the direction of the segment.
    /// </summary>
    public Vector3 GetWorldDirection()
    {
        // Unit vector from A toward B. Unity's normalized returns Vector3.zero for a zero-length
        // segment.
        return (pointB.GetWorldPosition() - pointA.GetWorldPosition()).normalized;
    }

    public Vector3 GetLocalDirection()
    {
        return (pointB.GetLocalPosition() - pointA.GetLocalPosition()).normalized;
    }

    public Vector3 GetMiddleWorldPos()
    {
        return (pointA.GetWorldPosition() + pointB.GetWorldPosition()) / 2;
    }

    /// <summary>
    /// Walks from A toward B in world units and does not clamp. With A at (0,0,0) and B at
    /// (10,0,0), a distance of 4 gives (4,0,0) and 12 gives (12,0,0), past B. A zero-length segment
    /// returns A for any distance.
    /// </summary>
    public Vector3 GetWorldPosAlongSegment(float distanceAlongSegment)
    {
        return pointA.GetWorldPosition() + GetWorldDirection() * distanceAlongSegment;
    }

    /// <summary>
    /// True for the same two endpoints in either order.
    /// </summary>
    public bool IsBetween(ScpWorldPoint point1, ScpWorldPoint point2)
    {
        return (point1 == pointA && point2 == pointB) || (point1 == pointB && point2 == pointA);
    }
    #endregion


    #region IScpEntity implementation
    /// <summary>
    /// The segment's world position is its midpoint.
    /// </summary>
    public override Vector3 GetWorldPosition()
    {
        return GetMiddleWorldPos();
    }

    /// <summary>
    /// The base call may swap an empty name for the default, so the points are named from the final
    /// name. For example, "" on entity 5 yields "Segment5", and the points get "Segment5_PointA"
    /// and "Segment5_PointB".
    /// </summary>
    public override void SetEntityName(string newEntityName)
    {
        base.SetEntityName(newEntityName);

        pointA?.SetEntityName(GetEntityName() + "_PointA");
        pointB?.SetEntityName(GetEntityName() + "_PointB");
    }

    /// <summary>
    /// get the children entities of this entity that this entity depends on, special method for serialization
    /// </summary>
    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> res = base.GetChildrenEntitiesFromWhichThisDepends();
        // A segment that does not own its points depends on no children here and returns the base
        // list unchanged.
        if (!hasControlOverPoints)
        {
            return res;
        }

        // Add all world points depend
        if (pointA != null)
        {
            res.Add(pointA);
        }
        if (pointB != null)
        {
            res.Add(pointB);
        }
        return res;
    }

    public override EToolName GetToolName()
    {
        return EToolName.COMPOSITE_SEGMENT;
    }

    #endregion

    #region Factory

    public static Scp3DSegment CreateEmpty(IScpEntity segmentParentEntity,ScpMBEntity worldPointTransformOriginEntity)
    {
        return CreateEmpty(segmentParentEntity, worldPointTransformOriginEntity, Vector3.zero, Vector3.zero);
    }

    public static Scp3DSegment CreateEmpty(IScpEntity segmentParentEntity, ScpMBEntity worldPointTransformOriginEntity, Vector3 from, Vector3 to)
    {
        // Both points start with the segment's parent as their parent. Create is called with
        // control true, so the factory's SetHasControlOverPoints reparents them to the new
        // segment, which is also flagged for registration.
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(from, worldPointTransformOriginEntity, segmentParentEntity);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(to, worldPointTransformOriginEntity, segmentParentEntity);
        return Create(null, pointA, pointB, segmentParentEntity, true, -1, true);
    }

    /// <summary>
    /// Creates and initializes a new root segment or a segment different from each of its children types.
    /// Segment won't be available to undo/redo operations.
    /// </summary>
    /// <param name="newPointA"></param>
    /// <param name="newPointB"></param>
    /// <param name="shouldRegisterEntity"></param>
    /// <param name="newEntityID"></param>
    /// <returns></returns>
    public static Scp3DSegment Create(Scp3DSegment existingSegment, ScpWorldPoint newPointA, ScpWorldPoint newPointB, IScpEntity parentEntity = null, bool hasControlOverPoints = true, int newEntityID = -1, bool shouldRegisterEntity = false)
    {
        // Points are wrapped in ScpOptionalWorldPoint. The factory's validation rejects the params
        // if either point is null.
        ScpEntityFactoryParams<Scp3DSegment, Scp3DSegmentKeyInfos> creationParams = new Scp3DSegmentFactoryParams()
        {
            existingEntity = existingSegment,
            entityID = newEntityID,
            shouldRegisterEntity = shouldRegisterEntity,
            parentEntity = parentEntity,
            hasControlOverPoints = hasControlOverPoints,
            pointA = new ScpOptionalWorldPoint(newPointA),
            pointB = new ScpOptionalWorldPoint(newPointB),
        };

        return new Scp3DSegmentFactory(creationParams as Scp3DSegmentFactoryParams).CreateEntity();
    }

    /// <summary>
    /// Clones this segment. Returned segment's entity id will be -1 and you may need to re-assign a correct one.
    /// </summary>
    /// <returns></returns>
    public Scp3DSegment Clone()
    {
        // Both points are cloned, so the copy never shares endpoints with this segment. It keeps
        // the parent, ownership flag and registration flag.
        return Create(
            null,
            pointA.Clone(), 
            pointB.Clone(),
            GetParentEntity(),
            hasControlOverPoints,
            -1,
            GetShouldRegisterEntity());
    }

    /// <summary>
    /// Stores the points and flag directly, without reparenting or binding listeners. The base
    /// overload then goes through the virtual SetEntityName, which also renames the points.
    /// </summary>
    public void SetProperties(ScpWorldPoint newPointA, ScpWorldPoint newPointB, IScpEntity newParentEntity, bool newHasControlOverPoints, string newEntityName = "")
    {
        pointA = newPointA;
        pointB = newPointB;
        hasControlOverPoints = newHasControlOverPoints;
        SetProperties(newParentEntity, newEntityName);
    }
    #endregion

    #region Initialization
    public override void Initialize()
    {
        // The base Initialize calls BindListeners, which subscribes to both points, so both must
        // be set before this call.
        base.Initialize();
        if(hasControlOverPoints)
        {
            pointA.SetParentEntity(this);
            pointA.SetParentEntity(this);

            pointB.SetParentEntity(this);
            pointB.SetParentEntity(this);
        }
    }

    public override void BindListeners()
    {
        base.BindListeners();
        // Subscribing with += means a second BindListeners without an UnbindListeners in between
        // attaches the handler twice, and onSegmentChanged then fires twice per move.
        pointA.onPositionChanged += OnPointPositionChanged;
        pointB.onPositionChanged += OnPointPositionChanged;
    }

    public override void UnbindListeners()
    {
        base.UnbindListeners();
        pointA.onPositionChanged -= OnPointPositionChanged;
        pointB.onPositionChanged -= OnPointPositionChanged;
    }

    public override void Delete()
    {
        // Owned points are deleted before base.Delete, which raises onEntityDeleted, resets the
        // entity (unbinding from the points), and deletes the gizmo.
        if(hasControlOverPoints)
        {
            pointA.Delete();
            pointB.Delete();
        }
        base.Delete();
    }
    #endregion

    #region Edition
    public bool SplitOnPoint(Vector3 splitPoint, ref Scp3DSegment newSegment1, ref Scp3DSegment newSegment2)
    {
        return false;
    }


    /// <summary>
    /// Moves all points of this segment by a translation.
    /// </summary>
    /// <param name="worldTranslation">Translation of points</param>
    public void Move(Vector3 worldTranslation)
    {
        pointA.Move(worldTranslation);
        pointB.Move(worldTranslation);
    }

    /// <summary>
    /// isWorldPosition selects world or local coordinates for the new position. EditPointB follows
    /// the same rule.
    /// </summary>
    public void EditPointA(Vector3 newPosition, bool isWorldPosition = true)
    {
        if (isWorldPosition)
        {
            pointA.SetWorldPosition(newPosition);
        }
        else
        {
            pointA.SetLocalPosition(newPosition);
        }
    }

    public void EditPointB(Vector3 newPosition, bool isWorldPosition = true)
    {
        if (isWorldPosition)
        {
            pointB.SetWorldPosition(newPosition);
        }
        else
        {
            pointB.SetLocalPosition(newPosition);
        }
    }

    public void OnPointPositionChanged()
    {
        onSegmentChanged?.Invoke();
    }
    #endregion

    #region Visualization
    /// <summary>
    /// The outline targets the gizmo's third child (index 2). It returns silently without a gizmo
    /// or with fewer than three children, and does nothing if OutlineHelper has no instance.
    /// </summary>
    public void Select()
    {
        if (GetGizmo() == null)
        {
            return;
        }

        if (GetGizmo().transform.childCount < 3)
        {
            return;
        }

        Transform lineTransform = GetGizmo().transform.GetChild(2);
        if (lineTransform != null)
        {
            OutlineHelper.GetRef()?.BoxOutlineObject(lineTransform.gameObject, true);
        }
    }

    /// <summary>
    /// Same lookup as Select, passing false to remove the outline.
    /// </summary>
    public void Unselect()
    {
        if (GetGizmo() == null)
        {
            return;
        }

        if (GetGizmo().transform.childCount < 3)
        {
            return;
        }

        Transform lineTransform = GetGizmo().transform.GetChild(2);
        if (lineTransform != null)
        {
            OutlineHelper.GetRef()?.BoxOutlineObject(lineTransform.gameObject, false);
        }
    }
    #endregion

    #region Save/Load
    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // An as-cast yields null if a point returns key infos of another type. The factory params
        // constructor reads these point entries back by entity ID.
        ScpWorldPointKeyInfos pointAKeyInfos = pointA.GetKeyInfos() as ScpWorldPointKeyInfos;
        ScpWorldPointKeyInfos pointBKeyInfos = pointB.GetKeyInfos() as ScpWorldPointKeyInfos;

        return Scp3DSegmentKeyInfos.Create(GetEntityID(), pointAKeyInfos, pointBKeyInfos, hasControlOverPoints);
    }

    #endregion

    #region Description
    public override string GetDefaultEntityName()
    {
        return "Segment" + GetEntityID();
    }

    public override string GetDescription()
    {
        // Produces, for example, "SG[7] (descA - descB)" from each point's own description.
        return "SG[" + GetEntityID() + "] (" + pointA.GetDescription() + " - " + pointB.GetDescription() + ")";
    }
    #endregion

    #region Debug
    /// <summary>
    /// Generates the gizmo for this segment.
    /// </summary>
    /// <param name="parentTransform"></param>
    /// <param name="isSegmentMovable"></param>
    /// <param name="segmentVisualParams"></param>
    /// <returns></returns>
    public virtual Scp3DSegmentGizmo InitializeGizmo(Transform parentTransform, ScpTool tool, EGizmoMode gizmoMode, bool isSegmentMovable, ScpSegmentVisualParams segmentVisualParams, List<ScpPositionConstraint> handlePositionConstraints = null, ScpSnappingSettings handleSnappingSettings = null, string entityName="")
    {
        // The current gizmo is passed so Create can reuse it; it is null if there is none or it is
        // not a Scp3DSegmentGizmo. SetGizmo then subscribes to the gizmo's deletion to clear the
        // reference, adding a new handler on each call.
        Scp3DSegmentGizmo newGizmo = Scp3DSegmentGizmo.Create(
            GetGizmo() as Scp3DSegmentGizmo,
            tool,
            parentTransform,
            this,
            gizmoMode,
            isSegmentMovable,
            segmentVisualParams,
            handlePositionConstraints,
            handleSnappingSettings,
            entityName
            );

        SetGizmo(newGizmo);
        return newGizmo;
    }

    public string GetDebugString()
    {
        return pointA.GetDebugString() + "\n" + pointB.GetDebugString() + "\n========";
    }

    public void DebugSegment(float duration, Color color)
    {
        // Draws in the Scene view for the given number of seconds through Debug.DrawLine.
        Debug.DrawLine(pointA.GetWorldPosition(), pointB.GetWorldPosition(), color, duration);
    }

    #endregion
}
