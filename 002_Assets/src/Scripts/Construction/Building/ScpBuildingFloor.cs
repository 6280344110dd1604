/*
 * Holds the construction entities that make up one building floor (walls, surface openings, floor
 * objects, stairs, roofs, free columns and props instances) in seven typed lists, together with
 * the floor's height. Entities arrive in two ways. In bulk, Create or SetProperties assigns the
 * lists, and Initialize then reparents the entities and builds their link ports. One at a time,
 * RegisterEntity does the same per entity, raises onEntityAdded and routes the entity's deletion
 * back to UnregisterEntity. Surface openings are listed and given ports, but the floor never
 * reparents, deletes or reports them as modification dependants. The same lists feed key info
 * serialization, room detection from closed wall loops, and the IExportable members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteCobra.Logging;
using UnityEngine;

public class ScpBuildingFloor : ScpMBEntity, IExportable
{
    /// <summary>
    /// Each list may be null until a setter assigns it or the first Register call for its type
    /// creates it; setters and SetProperties store the caller's list reference itself.
    /// </summary>
    private List<ScpWall> _walls;
    private List<ScpSurfaceOpening> _surfaceOpenings;
    private List<ScpFloorObject> _floorObjects;
    private List<ScpStair> _stairs;
    private List<ScpRoof> _roofs;
    private List<ScpFreeColumn> _freeColumns;
    private List<ScpPropsInstance> _propsInstances;

    /// <summary>
    /// Vertical level of the floor; Initialize derives the display name from it and
    /// GetOtherBuildingFloorAtOffset adds offsets to it.
    /// </summary>
    private float floorHeight;
    
    /// <summary>
    /// Raised by each Register method after a new entity has been listed; Initialize subscribes
    /// ScpLevelManager.OnEntityAddedInBuildingFloor and Delete removes that subscription.
    /// </summary>
    public Action<IScpEntity> onEntityAdded;
    
    /// <summary>
    /// Builds a new list on each call, in a fixed order: walls, surface openings, floor objects,
    /// stairs, roofs, free columns, props instances. Null lists are skipped, so a floor with
    /// nothing assigned yields an empty list. Because the result is a separate list, callers can
    /// delete or unregister entities while iterating it.
    /// </summary>
    public List<IScpEntity> GetAllSubEntities()
    {
        List<IScpEntity> entities = new List<IScpEntity>();
        if (_walls != null)
        {
            entities.AddRange(_walls);
        }
        if (_surfaceOpenings != null)
        {
            entities.AddRange(_surfaceOpenings);
        }
        if (_floorObjects != null)
        {
            entities.AddRange(_floorObjects);
        }
        if (_stairs != null)
        {
            entities.AddRange(_stairs);
        }
        if (_roofs != null)
        {
            entities.AddRange(_roofs);
        }
        if (_freeColumns != null)
        {
            entities.AddRange(_freeColumns);
        }
        if (_propsInstances != null)
        {
            entities.AddRange(_propsInstances);
        }
        return entities;
    }

    /// <summary>
    /// Filters GetAllSubEntities with an is-T test, so subclasses and implementers of T are
    /// included and the order of GetAllSubEntities is kept.
    /// </summary>
    public List<T> GetSubEntitiesOfType<T>() where T : IScpEntity
    {
        List<T> entities = new List<T>();
        List<IScpEntity> allSubEntities = GetAllSubEntities();
        foreach (IScpEntity entity in allSubEntities)
        {
            if (entity is T)
            {
                T tEntity = (T) entity;
                entities.Add(tEntity);
            }
        }
        return entities;
    }

    // WALLS
    #region Walls
    public List<ScpWall> GetWalls()
    {
        // Returns the live list, not a copy, and may return null; changes the caller makes to it
        // alter the floor directly.
        return _walls;
    }

    /// <summary>
    /// Returns null instead of throwing when the list is unset or the index is outside 0..Count-1;
    /// for example, index 3 on a list of three walls gives null.
    /// </summary>
    public ScpWall GetWall(int index)
    {
        if (_walls == null || index < 0 || index >= _walls.Count)
        {
            return null;
        }
        return _walls[index];
    }

    /// <summary>
    /// Only replaces the list reference; unlike RegisterWall, nothing is reparented, no ports are
    /// created and onEntityAdded is not raised.
    /// </summary>
    public void SetWalls(List<ScpWall> newWalls)
    {
        _walls = newWalls;
    }
    /// <summary>
    /// Expects _walls to be assigned, since the loop has no null check; produces one base segment
    /// per wall, in list order.
    /// </summary>
    public List<Scp3DSegment> GetWallBaseSegments()
    {
        List<Scp3DSegment> wallBaseSegments = new List<Scp3DSegment>();
        foreach (ScpWall wall in _walls)
        {
            wallBaseSegments.Add(wall.GetWallBaseSegment());
        }
        return wallBaseSegments;
    }

    /// <summary>
    /// Adds both endpoints of every wall, so an endpoint shared by joined walls appears once per
    /// wall: three walls forming a triangle give six points, each corner twice.
    /// </summary>
    public List<ScpWorldPoint> GetWallBasePoints()
    {
        List<ScpWorldPoint> wallBasePoints = new List<ScpWorldPoint>();
        foreach (ScpWall wall in _walls)
        {
            wallBasePoints.Add(wall.GetWallBaseSegment().GetPointA());
            wallBasePoints.Add(wall.GetWallBaseSegment().GetPointB());
        }
        return wallBasePoints;
    }
        
    /// <summary>
    /// Measures from pos to the nearest point on each wall's base segment via
    /// GeometryHelper.NearestPointOnFiniteLine and keeps the smallest distance. The strict
    /// comparison keeps the earlier wall on ties, and an empty list returns null.
    /// </summary>
    public ScpWall FindClosestWallToPos(Vector3 pos)
    {
        ScpWall closestWall = null;
        float closestDistance = float.MaxValue;
        foreach (ScpWall wall in _walls)
        {
            Vector3 wallStart = wall.GetWallBaseSegment().GetPointA().GetWorldPosition();
            Vector3 wallEnd = wall.GetWallBaseSegment().GetPointB().GetWorldPosition();
            
            Vector3 projPoint = GeometryHelper.NearestPointOnFiniteLine(wallStart, wallEnd, pos);
            
            float distance = Vector3.Distance(projPoint, pos);
            if (distance < closestDistance)
            {
                closestWall = wall;
                closestDistance = distance;
            }
        }
        return closestWall;
    }
    #endregion
    
    // SURFACE OPENINGS
    #region Surface Openings
    public List<ScpSurfaceOpening> GetSurfaceOpenings()
    {
        return _surfaceOpenings;
    }

    public ScpSurfaceOpening GetSurfaceOpening(int index)
    {
        // Same bounds rule as GetWall: an unset list or out-of-range index yields null.
        if (_surfaceOpenings == null || index < 0 || index >= _surfaceOpenings.Count)
        {
            return null;
        }
        return _surfaceOpenings[index];
    }
    public void SetSurfaceOpenings(List<ScpSurfaceOpening> newSurfaceOpenings)
    {
        // Stores the reference without creating ports or raising onEntityAdded.
        _surfaceOpenings = newSurfaceOpenings;
    }
    #endregion

    // FLOOR OBJECTS
    #region Floor Objects
    public List<ScpFloorObject> GetFloorObjects()
    {
        return _floorObjects;
    }

    public ScpFloorObject GetFloorObject(int index)
    {
        if (_floorObjects == null || index < 0 || index >= _floorObjects.Count)
        {
            return null;
        }
        return _floorObjects[index];
    }

    public void SetFloorObjects(List<ScpFloorObject> newFloorObjects)
    {
        _floorObjects = newFloorObjects;
    }
    #endregion
    
    // STAIRS
    #region Stairs
    public List<ScpStair> GetStairs()
    {
        return _stairs;
    }

    public ScpStair GetStair(int index)
    {
        if (_stairs == null || index < 0 || index >= _stairs.Count)
        {
            return null;
        }
        return _stairs[index];
    }
    
    public void SetStairs(List<ScpStair> newStairs)
    {
        _stairs = newStairs;
    }
    #endregion
    
    // ROOFS
    #region Roofs
    public List<ScpRoof> GetRoofs()
    {
        return _roofs;
    }

    public ScpRoof GetRoof(int index)
    {
        if (_roofs == null || index < 0 || index >= _roofs.Count)
        {
            return null;
        }
        return _roofs[index];
    }
    
    public void SetRoofs(List<ScpRoof> newRoofs)
    {
        _roofs = newRoofs;
    }
    #endregion
    
    // FREE COLUMNS
    #region Free Columns
    public List<ScpFreeColumn> GetFreeColumns()
    {
        return _freeColumns;
    }
    
    public ScpFreeColumn GetFreeColumn(int index)
    {
        if (_freeColumns == null || index < 0 || index >= _freeColumns.Count)
        {
            return null;
        }
        return _freeColumns[index];
    }
    
    public void SetFreeColumns(List<ScpFreeColumn> newFreeColumns)
    {
        _freeColumns = newFreeColumns;
    }
    #endregion
    
    // PROPS INSTANCES
    #region Props Instances
    public List<ScpPropsInstance> GetPropsInstances()
    {
        return _propsInstances;
    }
    
    public ScpPropsInstance GetPropsInstance(int index)
    {
        if (_propsInstances == null || index < 0 || index >= _propsInstances.Count)
        {
            return null;
        }
        return _propsInstances[index];
    }
    
    public void SetPropsInstances(List<ScpPropsInstance> newPropsInstances)
    {
        _propsInstances = newPropsInstances;
    }
    #endregion

    // FLOOR HEIGHT
    #region Floor Height

    public float GetFloorHeight()
    {
        return floorHeight;
    }
    
    public void SetFloorHeight(float newFloorHeight)
    {
        floorHeight = newFloorHeight;
    }
    #endregion

    // BUILDING FLOOR AT SPECIFIC HEIGHT
    #region Building Floor At Specific Height
    public ScpBuildingFloor GetOtherBuildingFloorAtOffset(float offset)
    {
        // Looks the floor up by absolute height: a floor at 2.5 asked for offset 2.5 queries
        // ScpLevelManager at 5.0, and offset -2.5 queries at 0.
        return ScpLevelManager.GetBuildingFloorAtHeight(offset + GetFloorHeight());
    }
    #endregion
    
    #region Visibility
    /// <summary>
    /// Returns early when visibility is unchanged; otherwise it updates the base state and toggles
    /// the whole GameObject, which in Unity also deactivates its child objects.
    /// </summary>
    public override void SetIsVisible(bool newVisibility)
    {
        if (newVisibility == IsVisible())
        {
            return;
        }
        base.SetIsVisible(newVisibility);
        gameObject.SetActive(newVisibility);
    }
    #endregion

    public override string GetHierarchyIconClassName()
    {
        return "none";
    }

    /// <summary>
    /// Starts a floor with an empty list for every entity type, no existing entity to reuse, and
    /// Create's default entity ID of -1.
    /// </summary>
    public static ScpBuildingFloor CreateEmpty(ScpLevel parentLevel, string entityName = "",
        float floorHeight = 0)
    {
        return Create(null, parentLevel, new List<ScpWall>(),
            new List<ScpSurfaceOpening>(), new List<ScpFloorObject>(),
            new List<ScpStair>(), new List<ScpRoof>(), new List<ScpFreeColumn>(), new List<ScpPropsInstance>(), floorHeight, entityName);
    }
    
    public static ScpBuildingFloor Create(ScpBuildingFloor existingBuildingFloor, IScpEntity parentEntity,
        List<ScpWall> newWalls, List<ScpSurfaceOpening> newSurfaceOpenings, List<ScpFloorObject> newFloorObjects,
        List<ScpStair> stairs, List<ScpRoof> roofs, List<ScpFreeColumn> freeColumns, List<ScpPropsInstance> propsInstances, float floorHeight, string entityName = "",
        int entityID = -1)
    {
        // Packs every argument into ScpBuildingFloorFactoryParams and lets ScpBuildingFloorFactory
        // produce the floor; existingBuildingFloor is passed through as the factory's existing
        // entity.
        ScpBuildingFloorFactory factory = new ScpBuildingFloorFactory(new ScpBuildingFloorFactoryParams()
        {
            existingEntity = existingBuildingFloor,
            entityID = entityID,
            parentEntity = parentEntity,
            entityName = entityName,
            walls = newWalls,
            surfaceOpenings = newSurfaceOpenings,
            floorObjects = newFloorObjects,
            stairs = stairs,
            roofs = roofs,
            freeColumns = freeColumns,
            propsInstances = propsInstances,
            floorHeight = floorHeight
        });
        return factory.CreateEntity();
    }

    public void SetProperties(IScpEntity parentEntity, List<ScpWall> newWalls,
        List<ScpSurfaceOpening> newSurfaceOpenings, List<ScpFloorObject> newFloorObjects, List<ScpStair> newStairs, List<ScpRoof> newRoofs, List<ScpFreeColumn> freeColumns, List<ScpPropsInstance> propsInstances, float newFloorHeight, string newEntityName = "")
    {
        // The base overload runs first, then all lists and the height are assigned directly; no
        // parenting, port creation or onEntityAdded events happen here, as those come from
        // Initialize or the Register methods.
        SetProperties(parentEntity, newEntityName, null);
        this._walls = newWalls;
        this._surfaceOpenings = newSurfaceOpenings;
        this._floorObjects = newFloorObjects;
        this.floorHeight = newFloorHeight;
        this._stairs = newStairs;
        this._roofs = newRoofs;
        this._freeColumns = freeColumns;
        this._propsInstances = propsInstances;
    }

    /// <summary>
    /// Order matters: the name is computed from floorHeight as already set, sub-entities are
    /// reparented before their link ports are created, and the level manager handler is subscribed
    /// last.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        
        // Truncates height divided by 2.5, so 5.0 gives "Floor 2" and 6.2 gives 2.48, also "Floor
        // 2".
        SetEntityName($"Floor {(int)(floorHeight / 2.5f)}");
        
        UpdateAllParents();
        CreateAllEntityPorts();
        
        onEntityAdded += ScpLevelManager.OnEntityAddedInBuildingFloor;
    }

    /// <summary>
    /// Surface openings keep whatever parent they already have; every other listed entity is
    /// parented to this floor.
    /// </summary>
    private void UpdateAllParents()
    {
        List<IScpEntity> allSubEntities = GetAllSubEntities();
        foreach (IScpEntity subEntity in allSubEntities)
        {
            if (subEntity is ScpSurfaceOpening)
            {
                continue;
            }
            subEntity.SetParentEntity(this);
        }
    }

    private void CreateAllEntityPorts()
    {
        // Surface openings are included here, so every sub-entity gets its link ports created
        // against this floor.
        List<IScpEntity> allSubEntities = GetAllSubEntities();
        foreach (IScpEntity subEntity in allSubEntities)
        {
            subEntity.CreateEntityLinkPorts(this);
        }
    }

    /// <summary>
    /// Deletes every sub-entity except surface openings before the floor itself. The loop walks the
    /// separate list from GetAllSubEntities, so if a deletion leads to UnregisterEntity removing
    /// entries from the floor's lists, the iteration is unaffected.
    /// </summary>
    public override void Delete()
    {
        List<IScpEntity> allSubEntities = GetAllSubEntities();
        foreach (IScpEntity subEntity in allSubEntities)
        {
            if (subEntity is ScpSurfaceOpening)
            {
                continue;
            }
            subEntity.Delete();
        }
        // Removed before base.Delete so the level manager handler is no longer attached to this
        // floor's event.
        onEntityAdded -= ScpLevelManager.OnEntityAddedInBuildingFloor;
        base.Delete();
    }

    // ENTITIES REGISTER AND UNREGISTER
    #region Entities Register And Unregister
    public void RegisterEntity(IScpEntity entity)
    {
        // Dispatches on the runtime type in a fixed order, so an entity matching several checks
        // goes to the first; an entity of none of these types is not listed.
        if (entity is ScpWall wall)
        {
            RegisterWall(wall);
        }
        else if (entity is ScpSurfaceOpening surfaceOpening)
        {
            RegisterSurfaceOpening(surfaceOpening);
        }
        else if (entity is ScpFloorObject floorObject)
        {
            RegisterFloorObject(floorObject);
        }
        else if (entity is ScpStair stair)
        {
            RegisterStair(stair);
        }
        else if (entity is ScpRoof roof)
        {
            RegisterRoof(roof);
        }
        else if (entity is ScpFreeColumn freeColumn)
        {
            RegisterFreeColumn(freeColumn);
        }
        else if (entity is ScpPropsInstance propsInstance)
        {
            RegisterPropsInstance(propsInstance);
        }
        
        // Hooks the entity's deletion to UnregisterEntity. This runs on every call, even when the
        // typed Register method returned early for a duplicate, so an entity registered twice is
        // subscribed twice; the extra unregister has no effect because each Unregister method
        // checks Contains first.
        if (entity is ScpEntity sceEntity)
        {
            sceEntity.onEntityDeleted += UnregisterEntity;
        }
        else if (entity is ScpMBEntity mbEntity)
        {
            mbEntity.onEntityDeleted += UnregisterEntity;
        }
    }
    
    /// <summary>
    /// Creates the list on first use and ignores a wall already present, as judged by
    /// List.Contains. A new wall is parented, given ports, listed and only then announced, so
    /// onEntityAdded handlers already find it in _walls.
    /// </summary>
    public void RegisterWall(ScpWall wall)
    {
        if (_walls == null)
        {
            _walls = new List<ScpWall>();
        }
        if (_walls.Contains(wall))
        {
            return;
        }
        wall.SetParentEntity(this);
        wall.CreateEntityLinkPorts(this);
        _walls.Add(wall);
        onEntityAdded?.Invoke(wall);
    }

    /// <summary>
    /// Unlike the other Register methods, the opening is not reparented; it only gets ports against
    /// this floor before being listed and announced.
    /// </summary>
    public void RegisterSurfaceOpening(ScpSurfaceOpening surfaceOpening)
    {
        if (_surfaceOpenings == null)
        {
            _surfaceOpenings = new List<ScpSurfaceOpening>();
        }
        if (_surfaceOpenings.Contains(surfaceOpening))
        {
            return;
        }
        surfaceOpening.CreateEntityLinkPorts(this);
        _surfaceOpenings.Add(surfaceOpening);
        onEntityAdded?.Invoke(surfaceOpening);
    }

    /// <summary>
    /// Follows the same sequence as RegisterWall: lazy list, duplicate check, parent, ports, add,
    /// then onEntityAdded.
    /// </summary>
    public void RegisterFloorObject(ScpFloorObject floorObject)
    {
        if (_floorObjects == null)
        {
            _floorObjects = new List<ScpFloorObject>();
        }
        if (_floorObjects.Contains(floorObject))
        {
            return;
        }
        floorObject.SetParentEntity(this);
        floorObject.CreateEntityLinkPorts(this);
        _floorObjects.Add(floorObject);
        
        onEntityAdded?.Invoke(floorObject);
    }

    public void RegisterStair(ScpStair stair)
    {
        if (_stairs == null)
        {
            _stairs = new List<ScpStair>();
        }
        if (_stairs.Contains(stair))
        {
            return;
        }
        stair.SetParentEntity(this);
        stair.CreateEntityLinkPorts(this);
        _stairs.Add(stair);
        onEntityAdded?.Invoke(stair);
    }

    public void RegisterRoof(ScpRoof roof)
    {
        if (_roofs == null)
        {
            _roofs = new List<ScpRoof>();
        }
        if (_roofs.Contains(roof))
        {
            return;
        }
        roof.SetParentEntity(this);
        roof.CreateEntityLinkPorts(this);
        _roofs.Add(roof);
        onEntityAdded?.Invoke(roof);
    }

    public void RegisterFreeColumn(ScpFreeColumn freeColumn)
    {
        if (_freeColumns == null)
        {
            _freeColumns = new List<ScpFreeColumn>();
        }
        if (_freeColumns.Contains(freeColumn))
        {
            return;
        }
        freeColumn.SetParentEntity(this);
        freeColumn.CreateEntityLinkPorts(this);
        _freeColumns.Add(freeColumn);
        onEntityAdded?.Invoke(freeColumn);
    }

    public void RegisterPropsInstance(ScpPropsInstance propsInstance)
    {
        if (_propsInstances == null)
        {
            _propsInstances = new List<ScpPropsInstance>();
        }
        if (_propsInstances.Contains(propsInstance))
        {
            return;
        }
        propsInstance.SetParentEntity(this);
        propsInstance.CreateEntityLinkPorts(this);
        _propsInstances.Add(propsInstance);
        onEntityAdded?.Invoke(propsInstance);
    }
    /// <summary>
    /// Mirrors RegisterEntity's type dispatch and is the handler attached to each registered
    /// entity's onEntityDeleted.
    /// </summary>
    public void UnregisterEntity(IScpEntity entity)
    {
        if (entity is ScpWall wall)
        {
            UnregisterWall(wall);
        }
        else if (entity is ScpSurfaceOpening surfaceOpening)
        {
            UnregisterSurfaceOpening(surfaceOpening);
        }
        else if (entity is ScpFloorObject floorObject)
        {
            UnregisterFloorObject(floorObject);
        }
        else if (entity is ScpStair stair)
        {
            UnregisterStair(stair);
        }
        else if (entity is ScpRoof roof)
        {
            UnregisterRoof(roof);
        }
        else if (entity is ScpFreeColumn freeColumn)
        {
            UnregisterFreeColumn(freeColumn);
        }
        else if (entity is ScpPropsInstance propsInstance)
        {
            UnregisterPropsInstance(propsInstance);
        }
    }
    
    /// <summary>
    /// An unset list or an absent wall makes this a no-op. Only the list entry is removed; the
    /// wall's parent, ports and onEntityDeleted subscription stay as they are.
    /// </summary>
    public void UnregisterWall(ScpWall wall)
    {
        if (_walls == null)
        {
            return;
        }
        if (!_walls.Contains(wall))
        {
            return;
        }
        _walls.Remove(wall);
    }

    public void UnregisterSurfaceOpening(ScpSurfaceOpening surfaceOpening)
    {
        if (_surfaceOpenings == null)
        {
            return;
        }
        if (!_surfaceOpenings.Contains(surfaceOpening))
        {
            return;
        }
        _surfaceOpenings.Remove(surfaceOpening);
    }

    public void UnregisterFloorObject(ScpFloorObject floorObject)
    {
        if (_floorObjects == null)
        {
            return;
        }
        if (!_floorObjects.Contains(floorObject))
        {
            return;
        }
        _floorObjects.Remove(floorObject);
    }

    public void UnregisterStair(ScpStair stair)
    {
        if (_stairs == null)
        {
            return;
        }
        if (!_stairs.Contains(stair))
        {
            return;
        }
        _stairs.Remove(stair);
    }

    public void UnregisterRoof(ScpRoof roof)
    {
        if (_roofs == null)
        {
            return;
        }
        if (!_roofs.Contains(roof))
        {
            return;
        }
        _roofs.Remove(roof);
    }

    public void UnregisterFreeColumn(ScpFreeColumn freeColumn)
    {
        if (_freeColumns == null)
        {
            return;
        }
        if (!_freeColumns.Contains(freeColumn))
        {
            return;
        }
        _freeColumns.Remove(freeColumn);
    }

    public void UnregisterPropsInstance(ScpPropsInstance propsInstance)
    {
        if (_propsInstances == null)
        {
            return;
        }
        if (!_propsInstances.Contains(propsInstance))
        {
            return;
        }
        _propsInstances.Remove(propsInstance);
    }
    #endregion

    public override string GetDefaultEntityName()
    {
        // For example, entity ID 7 gives "Building Floor 7"; Initialize separately sets a
        // height-based name through SetEntityName.
        return "Building Floor " + GetEntityID();
    }

    public override ScpEntityKeyInfos GetKeyInfos()
    {
        // Snapshots every sub-entity list into key info arrays, together with the floor ID, height
        // and parent ID. All seven lists must be non-null, because the helper loops do not check.
        ScpWallKeyInfos[] wallKeyInfos = GetWallsKeyInfos();
        ScpSurfaceOpeningKeyInfos[] surfaceOpeningKeyInfos = GetSurfaceOpeningsKeyInfos();
        ScpFloorObjectKeyInfos[] floorObjectKeyInfos = GetFloorObjectsKeyInfos();
        ScpStairKeyInfos[] stairKeyInfos = GetStairsKeyInfos();
        ScpRoofKeyInfos[] roofKeyInfos = GetRoofsKeyInfos();
        ScpFreeColumnKeyInfos[] freeColumnKeyInfos = GetFreeColumnsKeyInfos();
        ScpPropsInstanceKeyInfos[] propsInstanceKeyInfos = GetPropsInstancesKeyInfos();

        return ScpBuildingFloorKeyInfos.Create(GetEntityID(), wallKeyInfos, surfaceOpeningKeyInfos,
            floorObjectKeyInfos, stairKeyInfos, roofKeyInfos, freeColumnKeyInfos, propsInstanceKeyInfos, floorHeight, GetParentEntityID());
    }

    public ScpWallKeyInfos[] GetWallsKeyInfos()
    {
        // Keeps list order; the as cast yields a null element if a wall's GetKeyInfos returns some
        // other key info type.
        List<ScpWallKeyInfos> wallKeyInfos = new List<ScpWallKeyInfos>();
        foreach (ScpWall wall in _walls)
        {
            wallKeyInfos.Add(wall.GetKeyInfos() as ScpWallKeyInfos);
        }
        return wallKeyInfos.ToArray();
    }

    public ScpSurfaceOpeningKeyInfos[] GetSurfaceOpeningsKeyInfos()
    {
        // Surface openings are serialized with the floor even though the floor neither parents nor
        // deletes them.
        List<ScpSurfaceOpeningKeyInfos> surfaceOpeningKeyInfos = new List<ScpSurfaceOpeningKeyInfos>();
        foreach (ScpSurfaceOpening surfaceOpening in _surfaceOpenings)
        {
            surfaceOpeningKeyInfos.Add(surfaceOpening.GetKeyInfos() as ScpSurfaceOpeningKeyInfos);
        }
        return surfaceOpeningKeyInfos.ToArray();
    }
    
    public ScpFloorObjectKeyInfos[] GetFloorObjectsKeyInfos()
    {
        List<ScpFloorObjectKeyInfos> floorObjectKeyInfos = new List<ScpFloorObjectKeyInfos>();
        foreach (ScpFloorObject floorObject in _floorObjects)
        {
            floorObjectKeyInfos.Add(floorObject.GetKeyInfos() as ScpFloorObjectKeyInfos);
        }
        return floorObjectKeyInfos.ToArray();
    }

    public ScpStairKeyInfos[] GetStairsKeyInfos()
    {
        List<ScpStairKeyInfos> stairKeyInfos = new List<ScpStairKeyInfos>();
        foreach (ScpStair stair in _stairs)
        {
            stairKeyInfos.Add(stair.GetKeyInfos() as ScpStairKeyInfos);
        }
        return stairKeyInfos.ToArray();
    }

    public ScpRoofKeyInfos[] GetRoofsKeyInfos()
    {
        List<ScpRoofKeyInfos> roofKeyInfos = new List<ScpRoofKeyInfos>();
        foreach (ScpRoof roof in _roofs)
        {
            roofKeyInfos.Add(roof.GetKeyInfos() as ScpRoofKeyInfos);
        }
        return roofKeyInfos.ToArray();
    }

    public ScpFreeColumnKeyInfos[] GetFreeColumnsKeyInfos()
    {
        List<ScpFreeColumnKeyInfos> freeColumnKeyInfos = new List<ScpFreeColumnKeyInfos>();
        foreach (ScpFreeColumn freeColumn in _freeColumns)
        {
            freeColumnKeyInfos.Add(freeColumn.GetKeyInfos() as ScpFreeColumnKeyInfos);
        }
        return freeColumnKeyInfos.ToArray();
    }

    public ScpPropsInstanceKeyInfos[] GetPropsInstancesKeyInfos()
    {
        List<ScpPropsInstanceKeyInfos> propsInstanceKeyInfos = new List<ScpPropsInstanceKeyInfos>();
        foreach (ScpPropsInstance propsInstance in _propsInstances)
        {
            propsInstanceKeyInfos.Add(propsInstance.GetKeyInfos() as ScpPropsInstanceKeyInfos);
        }
        return propsInstanceKeyInfos.ToArray();
    }

    public override List<IScpEntity> GetModificationDependantEntities()
    {
        // Adds every sub-entity except surface openings to the base list, matching the set that
        // Delete removes.
        List<IScpEntity> entities = base.GetModificationDependantEntities();
        List<IScpEntity> subEntities = GetAllSubEntities();
        foreach (IScpEntity subEntity in subEntities)
        {
            if (subEntity is ScpSurfaceOpening)
            {
                continue;
            }
            entities.Add(subEntity);
        }
        return entities;
    }
    
    // WALL ROOMS REGISTER
    #region Wall Rooms Register
    public List<ScpRoom> ComputeRooms()
    {
        // Tries a closed loop starting from each wall and keeps only distinct rooms. Each call
        // creates new ScpRoom instances through ScpRoom.Create and returns them without storing
        // them on the floor; _walls must be assigned.
        List<ScpRoom> existingRooms = new List<ScpRoom>();
        foreach (ScpWall wall in _walls)
        {
            TryCreatingRoomFromWall(wall, ref existingRooms);
        }
        return existingRooms;
    }

    private void TryCreatingRoomFromWall(ScpWall wallFrom, ref List<ScpRoom> existingRooms)
    {
        // Finds a closed wall loop through wallFrom, maps its points back to walls, and drops
        // loops with fewer than three walls; a null result means no loop was found.
        List<ScpPathFinderHelper.ScpPathPoint> pathPointFromWalls =
            ScpPathFinderHelper.FindClosedLoopFromWalls(_walls, wallFrom);
        if (pathPointFromWalls == null)
        {
            return;
        }
        List<ScpWorldPoint> pathWorldPointFromPath = 
            pathPointFromWalls.ConvertAll(p => p.worldPoint);
        List<ScpWall> wallsFromPath = FindWallsCorrespondingToPath(pathWorldPointFromPath);
        // Point pairs with no wall covering both ends add nothing, so the wall count can be lower
        // than the point count.
        if (wallsFromPath.Count < 3)
        {
            return;
        }
        // Two rooms count as the same when they have equally many border walls and every wall of
        // the new loop is among the existing room's walls, in any order. That way, the same loop
        // found again from each of its walls yields one room.
        bool roomAlreadyExists = false;
        foreach (ScpRoom room in existingRooms)
        {
            if (room.GetBorderWalls().Count == wallsFromPath.Count)
            {
                bool sameWalls = true;
                foreach (ScpWall wall in wallsFromPath)
                {
                    if (!room.GetBorderWalls().Contains(wall))
                    {
                        sameWalls = false;
                        break;
                    }
                }
                if (sameWalls)
                {
                    roomAlreadyExists = true;
                    break;
                }
            }
        }
        if (roomAlreadyExists)
        {
            return;
        }
        // The room gets the loop's points as its border, the matched walls, an empty floor object
        // list and null as the last argument.
        ScpRoom newRoom = ScpRoom.Create(null, this, pathWorldPointFromPath,
            wallsFromPath, new List<ScpFloorObject>(), null);
        existingRooms.Add(newRoom);
    }

    private List<ScpWall> FindWallsCorrespondingToPath(List<ScpWorldPoint> pathPoints)
    {
        List<ScpWall> wallsFromPath = new List<ScpWall>();
        // Pairs each point with the next and wraps around, so four points give the pairs 0-1, 1-2,
        // 2-3 and 3-0. For each pair, the first wall whose base segment contains both points is
        // taken, so one wall can appear more than once if it spans several consecutive pairs.
        for (int i = 0; i < pathPoints.Count; i++)
        {
            ScpWorldPoint pointA = pathPoints[i];
            ScpWorldPoint pointB = pathPoints[(i + 1) % pathPoints.Count];
            foreach (ScpWall wall in _walls)
            {
                Scp3DSegment wallBaseSegment = wall.GetWallBaseSegment();
                Vector3 wallBaseSegmentPointA = wallBaseSegment.GetPointA().GetWorldPosition();
                Vector3 wallBaseSegmentPointB = wallBaseSegment.GetPointB().GetWorldPosition();
                if (GeometryHelper.Is3DPointOnSegment(
                        pointA.GetWorldPosition(), wallBaseSegmentPointA, wallBaseSegmentPointB) &&
                    GeometryHelper.Is3DPointOnSegment(
                        pointB.GetWorldPosition(), wallBaseSegmentPointA, wallBaseSegmentPointB))
                {
                    wallsFromPath.Add(wall);
                    break;
                }
            }
        }
        return wallsFromPath;
    }
    
    #endregion

    
    public static List<ScpWorldPoint> ComputeBorderPointsFromRooms(List<ScpRoom> rooms)
    {
        // Merges the rooms' outlines into one border lying 2.5 above the first room's first center
        // border point. Returns null for no rooms or for shapes that cannot all be merged, and
        // throws after 100 merge passes.
        if (rooms == null || rooms.Count == 0)
        {
            return null;
        }

        // Worked example: a first border point at (1, 0, 2) gives origin (1, 2.5, 2). A point at
        // (3, 0, 2) becomes 2D (2, 0) and maps back to (3, 2.5, 2). Every output point takes the
        // origin's height, since y is dropped in 2D.
        Vector3 roofBottomPointOrigin = rooms[0].GetBorderPoints(ScpRoom.ERoomBorderType.CENTER)[0].GetWorldPosition() +
                                        Vector3.up * 2.5f;

        List<List<Vector2>> polyPath =
            ConvertRoomsInto2DPolygons(rooms, roofBottomPointOrigin);

        if (polyPath == null || polyPath.Count == 0)
        {
            return null;
        }

        // Greedy merge: the first polygon is the seed, and each pass merges the first remaining
        // polygon that GeometryHelper.TryMergingPolygons accepts (null means no merge). The scan
        // then restarts because the list has shrunk. A pass without a merge ends the loop.
        List<Vector2> finalPath = polyPath[0];
        polyPath.RemoveAt(0);

        int interationCount = 0;

        bool mergeHappened = true;
        while (polyPath.Count > 0 && mergeHappened && interationCount < 100)
        {
            mergeHappened = false;
            interationCount++;
            // Merge process
            for (int i1 = 0; i1 < polyPath.Count; i1++)
            {
                List<Vector2> polyPart = polyPath[i1];
                List<Vector2> mergedPath =
                    GeometryHelper.TryMergingPolygons(finalPath, polyPart);
                if (mergedPath == null)
                {
                    continue;
                }
                finalPath = mergedPath;
                polyPath.RemoveAt(i1);
                mergeHappened = true;
                break;
            }
        }

        // Throws whenever the loop ran 100 passes.
        if (interationCount >= 100)
        {
            throw new Exception("The bottom border creation has reached the maximum number of iterations");
        }

        // Polygons still left could not be merged with the result, so the method logs a warning
        // and returns null.
        if (polyPath.Count > 0)
        {
            Log.Warning("The merge failed their are som uncontinuous shapes");
            return null;
        }

        List<ScpWorldPoint> finalPathWorldPoints = new List<ScpWorldPoint>();
        foreach (Vector2 finalPathPoint in finalPath)
        {
            // Reverses the projection: 2D (x, y) becomes (x, 0, y) plus the origin.
            ScpWorldPoint worldPoint =
                ScpWorldPoint.CreateWorld(new Vector3(finalPathPoint.x, 0, finalPathPoint.y) + roofBottomPointOrigin);
            finalPathWorldPoints.Add(worldPoint);
        }
        return finalPathWorldPoints;
    }

    private static List<List<ScpEntityLinkPort>> ConvertRoomBorderPointsIntoLinkPorts(List<ScpRoom> rooms)
    {
        List<List<ScpEntityLinkPort>> linkPorts = new List<List<ScpEntityLinkPort>>();
        foreach (ScpRoom room in rooms)
        {
            linkPorts.Add(ConvertRoomBorderPointsIntoLinkPorts(room));
        }
        return linkPorts;
    }
    
    /// <summary>
    /// Matches each center border point to an endpoint of the room's border walls within 0.0001,
    /// trying point A before point B and walls in list order, and takes that endpoint's link port
    /// by name. A point with no match throws, so every border point must coincide with one of those
    /// wall endpoints.
    /// </summary>
    private static List<ScpEntityLinkPort> ConvertRoomBorderPointsIntoLinkPorts(ScpRoom room)
    {
        List<ScpWorldPoint> roomBorder = room.GetBorderPoints(ScpRoom.ERoomBorderType.CENTER);
        List<ScpWall> roomBorderWalls = room.GetBorderWalls();
        List<ScpEntityLinkPort> linkPorts = new List<ScpEntityLinkPort>();
        foreach (ScpWorldPoint point in roomBorder)
        {
            Vector3 pointPos = point.GetWorldPosition();
            bool isMatch = false;
            foreach (ScpWall wall in roomBorderWalls)
            {
                Vector3 wallBaseSegmentPointAPos = wall.GetWallBaseSegment().GetPointA().GetWorldPosition();
                Vector3 wallBaseSegmentPointBPos = wall.GetWallBaseSegment().GetPointB().GetWorldPosition();
                if (wallBaseSegmentPointAPos.AlmostEqual(pointPos, 0.0001f))
                {
                    
                    linkPorts.Add(wall.GetEntityLinksPort("wall_base_segment_point_a"));
                    isMatch = true;
                    break;
                }
                else if (wallBaseSegmentPointBPos.AlmostEqual(pointPos, 0.0001f))
                {
                    linkPorts.Add(wall.GetEntityLinksPort("wall_base_segment_point_b"));
                    isMatch = true;
                    break;
                }
            }
            if (!isMatch)
            {
                throw new Exception("all the room border points does not match the border walls");
            }
        }
        return linkPorts;
    }

    private static List<List<Vector2>> ConvertRoomsInto2DPolygons(List<ScpRoom> rooms,
        Vector3 roofBottomPointOrigin)
    {
        // Expresses each room's center border relative to the origin and keeps (x, z) as 2D
        // coordinates, one polygon per room in input order.
        List<List<Vector2>> roomPolyPath = new List<List<Vector2>>();
        
        foreach (ScpRoom room in rooms)
        {
            List<ScpWorldPoint> roomBorder = room.GetBorderPoints(ScpRoom.ERoomBorderType.CENTER);
            List<Vector2> roomPoly = new List<Vector2>();

            foreach (ScpWorldPoint point in roomBorder)
            {
                Vector3 pointPos = point.GetWorldPosition() - roofBottomPointOrigin;
                Vector2 pointPos2D = new Vector2(pointPos.x, pointPos.z);
                roomPoly.Add(pointPos2D);
            }
            roomPolyPath.Add(roomPoly);
        }
        return roomPolyPath;
    }
    
    public List<IExportable> GetChildren()
    {
        // Returns only the sub-entities that implement IExportable, in GetAllSubEntities order.
        List<IExportable> children = new List<IExportable>();
        foreach (IScpEntity subEntity in GetAllSubEntities())
        {
            if (subEntity is IExportable exportable)
            {
                children.Add(exportable);
            }
        }
        return children;
    }
    
    public string GetName()
    {
        return GetEntityName();
    }
    
    public void BeforeExport()
    {
        
    }
    
    public void AfterExport()
    {
        
    }
    
    public Transform GetTransform()
    {
        return transform;
    }
    
    public Vector3 GetWorldPosition()
    {
        // Averages the children's world positions and falls back to the floor's transform position
        // when there are none; children at (0, 0, 0) and (4, 0, 2) give (2, 0, 1).
        List<IExportable> children = GetChildren();
        if (children == null || children.Count == 0)
        {
            return transform.position;
        }
        Vector3 position = Vector3.zero;
        foreach (IExportable child in children)
        {
            position += child.GetWorldPosition();
        }
        position /= children.Count;
        return position;
    }
    
    public Quaternion GetWorldRotation()
    {
        return transform.rotation;
    }
    
    public Vector3 GetWorldScale()
    {
        // Returns Unity's localScale, which equals the world scale only when no parent transform
        // is scaled.
        return transform.localScale;
    }

    public void ResetOrigin()
    {
        
    }
}
