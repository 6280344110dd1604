/*
 * Places a design in the scene, either at one origin-anchor point or stretched along a main
 * segment between two points. The mode follows from which of the two is set, and the segment wins
 * if both are. Setters store a value and, once the entity is initialized, refresh the gizmo and UI
 * and flag a pending update. LateUpdate then calls UpdateSpawner, so any number of changes in one
 * frame lead to one update. SetProperties fills fields without side effects, and Initialize must
 * run after it to place the object and build link ports for the current mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ScpDesignSpawner : ScpMBEntity
{
    /// <summary>
    /// These are port names used in CreateEntityLinkPorts. GetEntityLinksPort lets the gizmo find a
    /// port again from a point.
    /// </summary>
    public const string MAIN_SEGMENT_PORT = "design_spawner_main_segment_port";
    public const string MAIN_SEGMENT_POINT_A_PORT = "design_spawner_main_segment_point_a_port";
    public const string MAIN_SEGMENT_POINT_B_PORT = "design_spawner_main_segment_point_b_port";
    public const string ORIGIN_ANCHOR_PORT = "design_spawner_origin_anchor_port";
    /// <summary>
    /// Point A and point B ports share this group name. The whole-segment port and the anchor port
    /// have no group.
    /// </summary>
    public const string MAIN_SEGMENT_POINTS_GROUP = "design_spawner_main_segment_points_group";

    /// <summary>
    /// Read back only while there is no main segment. In segment mode, GetDesiredLocalSize derives
    /// the size from the segment's endpoints.
    /// </summary>
    protected Vector3 desiredLocalSize = Vector3.one;
    protected Quaternion desiredLocalRotation = Quaternion.identity;
    protected int generationSeed = -1;

    /// <summary>
    /// Dirty flag set by PlanUpdateSpawner. It is cleared by UpdateSpawner, which LateUpdate calls
    /// while the flag is set.
    /// </summary>
    protected bool shouldUpdateSpawner = false;

    protected Scp3DSegment mainSegment;
    protected ScpWorldPoint originAnchor;

    /// <summary>
    /// The spawned design object. Subclasses create it in SpawnDesignInstance; DeleteDesignInstance
    /// destroys it; Select and Unselect outline it.
    /// </summary>
    protected GameObject designInstanceGO;

    /// <summary>
    /// Raised by ChangeSpawnerType after the new placement, ports and gizmo are in place.
    /// </summary>
    public Action onSpawnerTypeChanged;

    /// <summary>
    /// The anchor position takes priority, and the segment midpoint is the fallback. At least one
    /// of the two must be set.
    /// </summary>
    public Vector3 GetSpawnPointWorldCenter()
    {
        if (originAnchor != null)
        {
            return originAnchor.GetWorldPosition();
        }
        return mainSegment.GetMiddleWorldPos();
    }

    /// <summary>
    /// In segment mode the world vector A→B is turned into parent-local space.
    /// InverseTransformVector undoes scale and rotation but not translation. Example: A=(0,0,0),
    /// B=(2,1,4) under an unrotated parent scaled by 2 gives (1,0.5,2). Components are negative
    /// where B lies below A on an axis.
    /// </summary>
    public Vector3 GetDesiredLocalSize()
    {
        if (mainSegment != null)
        {
            Vector3 worldSize = (mainSegment.GetPointBWorldPosition() - mainSegment.GetPointAWorldPosition());

            // The parent entity's transform is preferred, then the scene parent. With neither, the
            // stored size is returned even in segment mode.
            Transform parentTransform = (GetParentEntity() as ScpMBEntity)?.transform;
            if (parentTransform == null)
            {
                parentTransform = transform.parent;
            }
            if(parentTransform == null)
            {
                return desiredLocalSize;
            }

            return parentTransform.InverseTransformVector(
                worldSize);
        }
        return desiredLocalSize;
    }

    public void SetDesiredLocalSize(Vector3 newLocalSize)
    {
        desiredLocalSize = newLocalSize;

        // Before initialization only the value is stored. This lets the factory and SetProperties
        // set up an entity without touching gizmos or scheduling work.
        if (!HasBeenInitialized())
        {
            return;
        }

        GetGizmo()?.UpdateGizmos();

        PlanUpdateSpawner();
        RefreshUI();
    }

    public Quaternion GetLocalDesiredRotation()
    {
        return desiredLocalRotation;
    }

    public void SetDesiredLocalRotation(Quaternion newLocalRotation)
    {
        desiredLocalRotation = newLocalRotation;

        if (!HasBeenInitialized())
        {
            return;
        }

        GetGizmo()?.UpdateGizmos();

        PlanUpdateSpawner();
        RefreshUI();
    }

    /// <summary>
    /// Offset of the origin from the spawn centre in this object's local space. The base class has
    /// none; subclasses may return one.
    /// </summary>
    public virtual Vector3 GetOriginRelativeCoords()
    {
        return Vector3.zero;
    }

    public Vector3 GetWorldOriginRelativeCoords()
    {
        // TransformVector applies this object's rotation and scale to the offset but not its
        // position.
        return transform.TransformVector(GetOriginRelativeCoords());
    }

    public int GetGenerationSeed()
    {
        return generationSeed;
    }

    /// <summary>
    /// Unlike the size and rotation setters, this one refreshes neither the gizmo nor the UI. It
    /// only schedules an update.
    /// </summary>
    public virtual void SetGenerationSeed(int newSeed)
    {
        generationSeed = newSeed;

        if (!HasBeenInitialized())
        {
            return;
        }

        PlanUpdateSpawner();
    }

    /// <summary>
    /// The type is not stored but read from which placement object exists.
    /// </summary>
    public EDesignSpawnerType GetSpawnerType()
    {
        if (mainSegment != null)
        {
            return EDesignSpawnerType.MAIN_SEGMENT;
        }
        return EDesignSpawnerType.ORIGIN_ANCHOR;
    }

    public void SetSpawnerType(EDesignSpawnerType newSpawnerType)
    {
        if (newSpawnerType == GetSpawnerType())
        {
            return;
        }
        // ChangeSpawnerType always switches to the other mode. Any requested value that differs
        // from the current type therefore causes a switch.
        ChangeSpawnerType();
    }

    public void ChangeSpawnerType()
    {
        // Ports point at the current segment or anchor, so they are removed before either one is
        // replaced.
        DeleteEntityLinkPorts();
        if (mainSegment != null)
        {
            // We need to convert to a origin anchor
            Vector3 anchorWorldPos = GetSpawnPointWorldCenter() - GetWorldOriginRelativeCoords();
            // GetDesiredLocalSize() is evaluated as an argument, before CreateOriginAnchor deletes
            // the segment. The anchor therefore keeps the size the segment gave.
            CreateOriginAnchor(anchorWorldPos, GetDesiredLocalSize());
        }
        else
        {
            // We need to convert to a main segment
            Vector3 spawnerWorldPoint = GetSpawnPointWorldCenter() + GetWorldOriginRelativeCoords();

            // The stored local size is scaled into world space and split evenly around the centre.
            // Example: centre (0,0,0), size (2,2,2), unscaled parent gives A=(-1,-1,-1) and
            // B=(1,1,1).
            Vector3 actualSize = transform.parent != null ? transform.parent.TransformVector(desiredLocalSize) : desiredLocalSize;

            Vector3 pointAWorldPos = spawnerWorldPoint - actualSize / 2;
            Vector3 pointBWorldPos = spawnerWorldPoint + actualSize / 2;
            CreateMainSegment(pointAWorldPos, pointBWorldPos);
        }
        // Ports are rebuilt for the new mode, and the gizmo is re-initialized so it creates the
        // matching segment or anchor sub-gizmo.
        CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        if (GetGizmo())
        {
            GetGizmo().Initialize();
        }

        onSpawnerTypeChanged?.Invoke();

        PlanUpdateSpawner();
        RefreshUI();
    }

    public Scp3DSegment GetMainSegment()
    {
        return mainSegment;
    }

    /// <summary>
    /// Passing the same reference does nothing. The old segment is not deleted and the link ports
    /// are not rebuilt here.
    /// </summary>
    public void SetMainSegment(Scp3DSegment newMainSegment)
    {
        if (newMainSegment == mainSegment)
        {
            return;
        }

        mainSegment = newMainSegment;

        if (!HasBeenInitialized())
        {
            return;
        }

        PlanUpdateSpawner();
    }

    public ScpWorldPoint GetOriginAnchor()
    {
        return originAnchor;
    }

    /// <summary>
    /// As with SetMainSegment, the previous anchor is left untouched and the ports are not
    /// recreated.
    /// </summary>
    public void SetOriginAnchor(ScpWorldPoint newOriginAnchor)
    {
        if (newOriginAnchor == originAnchor)
        {
            return;
        }

        originAnchor = newOriginAnchor;

        if (!HasBeenInitialized())
        {
            return;
        }

        PlanUpdateSpawner();
    }

    public GameObject GetDesignInstanceGO()
    {
        return designInstanceGO;
    }

    public virtual void ChangeDesign(int designID)
    {
    }

    public virtual void SpawnDesignInstance()
    {
    }

    /// <summary>
    /// The field is cleared right after Destroy, so repeated calls do nothing.
    /// </summary>
    public virtual void DeleteDesignInstance()
    {
        if (designInstanceGO == null)
        {
            return;
        }

        Destroy(designInstanceGO);
        designInstanceGO = null;
    }

    public override void SetIsPreview(bool isPreview)
    {
        base.SetIsPreview(isPreview);
        // Previews have their colliders disabled; non-preview spawners have them enabled.
        gameObject.EnableColliders(!isPreview, true);
    }

    /// <summary>
    /// LateUpdate runs after every Update of the frame. Changes made during Update are therefore
    /// applied in one pass.
    /// </summary>
    public void LateUpdate()
    {
        if (shouldUpdateSpawner)
        {
            UpdateSpawner();
        }
    }

    /// <summary>
    /// Assigns fields directly instead of through the setters. Nothing is scheduled or redrawn
    /// before Initialize runs.
    /// </summary>
    public void SetProperties(ScpMBEntity parentEntity,
        ScpWorldPoint originAnchor,
        Scp3DSegment mainSegment,
        Vector3 designItemSize,
        Quaternion designItemRotation,
        int generationSeed,
        bool isPreview,
        bool shouldRegisterEntity)
    {
        desiredLocalSize = designItemSize;
        desiredLocalRotation = designItemRotation;
        this.originAnchor = originAnchor;
        this.mainSegment = mainSegment;
        this.generationSeed = generationSeed;
        SetIsPreview(isPreview);
        SetShouldRegisterEntity(shouldRegisterEntity);
        SetProperties(parentEntity, "", null);
    }

    public override void Initialize()
    {
        // Center position should be the middle of the segment (or the origin anchor position)
        Vector3 designSpawnerWorldCenter = GetSpawnPointWorldCenter();

        Quaternion rotation = GetLocalDesiredRotation();

        // The object sits at the anchor or the segment midpoint, and the desired rotation is
        // applied locally.
        SetWorldPosition(designSpawnerWorldCenter);
        SetLocalRotation(rotation);

        // Re-parents whichever placement object exists under this spawner. The null check inside
        // skips the missing one.
        SetupMainSegment();

        SetupOriginAnchor();

        CreateEntityLinkPorts(ScpLevelManager.GetCurrentBuildingFloor());
        PlanUpdateSpawner();
        base.Initialize();
    }

    /// <summary>
    /// The design instance, segment and anchor are removed before the base deletion.
    /// </summary>
    public override void Delete()
    {
        DeleteDesignInstance();
        mainSegment?.Delete();
        originAnchor?.Delete();
        base.Delete();
    }

    public virtual void PlanUpdateSpawner()
    {
        shouldUpdateSpawner = true;
    }

    /// <summary>
    /// Overrides must call this base version. Otherwise the flag stays set and LateUpdate runs the
    /// update every frame.
    /// </summary>
    public virtual void UpdateSpawner()
    {
        shouldUpdateSpawner = false;
    }

    public ScpDesignSpawnerGizmo InitializeGizmo(
        ScpTool toolOwner,
        EGizmoMode gizmoMode,
        ScpDesignSpawnerVisualParams designSpawnerVisualParams,
        List<ScpPositionConstraint> mainSegmentPositionConstraints,
        ScpSnappingSettings handleSnappingSettings)
    {
        // The current gizmo is reused when it is already a design-spawner gizmo. The gizmo is
        // parented to this object's parent, not to the spawner itself.
        ScpDesignSpawnerGizmo designSpawnerGizmo = ScpDesignSpawnerGizmo.Create(
            GetGizmo() as ScpDesignSpawnerGizmo,
            toolOwner,
            transform.parent,
            this,
            gizmoMode,
            designSpawnerVisualParams,
            mainSegmentPositionConstraints,
            handleSnappingSettings);
        SetGizmo(designSpawnerGizmo);
        return designSpawnerGizmo;
    }

    public void CreateOriginAnchor(Vector3 anchorWorldPos, Vector3 newDesiredLocalSize)
    {
        // Deleting the segment first puts the spawner in anchor mode, so the stored size set below
        // is the one GetDesiredLocalSize returns.
        DeleteMainSegment();
        // Unlike CreateMainSegment, this uses no null-conditional. It expects a parent transform.
        ScpMBEntity parentEntity = transform.parent.GetComponent<ScpMBEntity>();
        originAnchor = ScpWorldPoint.CreateWorld(anchorWorldPos,
            parentEntity,
            this,
            -1);
        SetDesiredLocalSize(newDesiredLocalSize);
        SetupOriginAnchor();
    }

    public void SetupOriginAnchor()
    {
        if (originAnchor == null)
        {
            return;
        }
        originAnchor.SetParentEntity(this);
    }

    public void DeleteOriginAnchor()
    {
        if (originAnchor == null)
        {
            return;
        }
        originAnchor.Delete();
        originAnchor = null;
    }

    public void CreateMainSegment(Vector3 from, Vector3 to)
    {
        // Removing the anchor first leaves the segment as the only placement. The current
        // mainSegment, which is null after a switch from anchor mode, is passed to Create as the
        // object to reuse.
        DeleteOriginAnchor();
        ScpMBEntity parentEntity = transform.parent?.GetComponent<ScpMBEntity>();
        ScpWorldPoint pointA = ScpWorldPoint.CreateWorld(from,
            parentEntity,
            this,
            -1);
        ScpWorldPoint pointB = ScpWorldPoint.CreateWorld(to,
            parentEntity,
            this,
            -1);
        mainSegment = Scp3DSegment.Create(mainSegment, pointA, pointB, this);
        SetupMainSegment();
    }

    public void SetupMainSegment()
    {
        if (mainSegment == null)
        {
            return;
        }
        mainSegment.SetParentEntity(this);
    }

    public void DeleteMainSegment()
    {
        if (mainSegment == null)
        {
            return;
        }
        mainSegment.Delete();
        mainSegment = null;
    }

    public void Select()
    {
        OutlineHelper.GetRef()?.BoxOutlineObject(designInstanceGO, true);
    }

    public void Unselect()
    {
        OutlineHelper.GetRef()?.BoxOutlineObject(designInstanceGO, false);
    }

    /// <summary>
    /// The lambdas and method groups read GetMainSegment and GetOriginAnchor when the port asks. A
    /// port therefore sees whatever object is current, rather than the one present when the port
    /// was built.
    /// </summary>
    public override void CreateEntityLinkPorts(ScpBuildingFloor buildingFloor)
    {
        DeleteEntityLinkPorts();
        if (mainSegment != null)
        {
            ScpEntityLinkPort mainSegmentPort = new ScpPositionLinkPort(MAIN_SEGMENT_PORT,
                this,
                GetMainSegment,
                new ScpSegmentSnapHandler(GetMainSegment),
                buildingFloor);

            ScpEntityLinkPort mainSegmentPointAPort = new ScpPositionLinkPort(MAIN_SEGMENT_POINT_A_PORT,
                this,
                () => {
                    // The port getter tolerates a missing segment. The snap-handler getter below
                    // dereferences it directly.
                    return GetMainSegment()?.GetPointA();
                },
                new ScpWorldPointSnapHandler(() =>
                {
                    return GetMainSegment().GetPointA();
                }),
                buildingFloor,
                MAIN_SEGMENT_POINTS_GROUP);

            ScpEntityLinkPort mainSegmentPointBPort = new ScpPositionLinkPort(MAIN_SEGMENT_POINT_B_PORT,
                this,
                () => {
                    return GetMainSegment()?.GetPointB();
                },
                new ScpWorldPointSnapHandler(() =>
                {
                    return GetMainSegment().GetPointB();
                }),
                buildingFloor,
                MAIN_SEGMENT_POINTS_GROUP);

            // In segment mode this adds three ports: the whole segment plus each endpoint. Anchor
            // mode adds one.
            entityLinksPorts.Add(mainSegmentPort);
            entityLinksPorts.Add(mainSegmentPointAPort);
            entityLinksPorts.Add(mainSegmentPointBPort);
        }
        if (originAnchor != null)
        {
            ScpEntityLinkPort originAnchorPort = new ScpPositionLinkPort(ORIGIN_ANCHOR_PORT,
                this,
                GetOriginAnchor,
                new ScpWorldPointSnapHandler(GetOriginAnchor),
                buildingFloor);

            entityLinksPorts.Add(originAnchorPort);
        }
        base.CreateEntityLinkPorts(buildingFloor);
    }

    /// <summary>
    /// The segment and anchor are reported as children this spawner depends on, in addition to the
    /// base list.
    /// </summary>
    public override List<IScpEntity> GetChildrenEntitiesFromWhichThisDepends()
    {
        List<IScpEntity> dependencies = base.GetChildrenEntitiesFromWhichThisDepends();

        if(mainSegment != null)
        {
            dependencies.Add(mainSegment);
        }
        if(originAnchor != null)
        {
            dependencies.Add(originAnchor);
        }

        return dependencies;
    }

    public override void OnStartModification(IScpEntity sourceEntity)
    {
        base.OnStartModification(sourceEntity);
    }

    public override void OnEndModification(IScpEntity sourceEntity)
    {
        base.OnEndModification(sourceEntity);
        // When a modification ends, a rebuild is scheduled and the design instance is made active
        // again if it exists.
        PlanUpdateSpawner();
        if (designInstanceGO != null)
        {
            designInstanceGO.SetActive(true);
        }
    }

    public override void OnUpdateModification(IScpEntity sourceEntity)
    {
        base.OnUpdateModification(sourceEntity);
        PlanUpdateSpawner();
    }

    public override void OnInstantModification(IScpEntity sourceEntity)
    {
        base.OnInstantModification(sourceEntity);
        PlanUpdateSpawner();
    }
}
