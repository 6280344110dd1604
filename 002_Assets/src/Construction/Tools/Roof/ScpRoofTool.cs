/*
 * Drives interactive roof creation on the current building floor in two stages. First, each room
 * of the floor is shown as a colored clickable surface raised 2.5 units. Clicks toggle rooms, and
 * the outline of the selected rooms becomes the bottom border; its preview surface and segment
 * gizmos are rebuilt on every toggle. Confirming the border either ends creation at once (AUTO)
 * or, in MANUAL mode, lets clicks place pairs of points on a plane 2.5 units above the floor to
 * draw top segments, which are previewed every frame. Ending creation builds a ScpRoof from both
 * segment lists, links its bottom points to the matching wall top ports, selects it and notifies
 * the undo/redo manager.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.UIElements;
using ByteCobra.Logging;

public class ScpRoofTool : ScpTool
{
    /// <summary>
    /// Null until SetProperties assigns it. It supplies every material, color sequence and gizmo
    /// visual parameter that the previews use.
    /// </summary>
    private ScpRoofToolParams _roofToolParams;

    /// <summary>
    /// Overhang given to every bottom segment when the roof params are built; this class sets no
    /// per-segment value.
    /// </summary>
    public const float DEFAULT_ROOF_EXCEEDING_DISTANCE = 0.5f;
    /// <summary>
    /// Library ID read by GetRoofPreviewPreset.
    /// </summary>
    public const int PREVIEW_ROOF_PRESET_ID = 4;
    public const int DEFAULT_ROOF_PRESET_ID = 1;

    /// <summary>
    /// Read only when the roof is built in GetRoofCreationParams, so changing it during creation
    /// affects the roof about to be completed.
    /// </summary>
    private int _currentRoofPresetId = DEFAULT_ROOF_PRESET_ID;
    /// <summary>
    /// _possibleRooms and _possibleRoomsSelectableVisuals are index-aligned: visual i is the
    /// clickable surface of room i. UpdateBottomBorderPreview relies on this when it hides selected
    /// rooms.
    /// </summary>
    private List<ScpRoom> _possibleRooms = new List<ScpRoom>();
    private List<GameObject> _possibleRoomsSelectableVisuals = new List<GameObject>();
    /// <summary>
    /// Rooms toggled by clicks; their union forms the bottom border.
    /// </summary>
    private List<ScpRoom> _selectedRooms = new List<ScpRoom>();

    /// <summary>
    /// Remaining corner points of the bottom border, in order.
    /// _roofPreviewBottomPointsSnappingPorts holds, at the same index, the wall port each point is
    /// linked to when the roof is completed.
    /// </summary>
    private List<ScpWorldPoint> _roofPreviewBottomBorderPoints = new List<ScpWorldPoint>();
    private List<ScpEntityLinkPort> _roofPreviewBottomPointsSnappingPorts = new List<ScpEntityLinkPort>();
    /// <summary>
    /// Closed loop of segments between consecutive bottom border points, rebuilt whenever the
    /// border changes.
    /// </summary>
    private List<Scp3DSegment> _roofPreviewBottomSegments = new List<Scp3DSegment>();
    /// <summary>
    /// Validated top segments; they share an endpoint wherever clicked points coincide.
    /// </summary>
    private List<Scp3DSegment> _roofTopSegmentsPreview = new List<Scp3DSegment>();

    private bool _isShiftPressed = false;
    private bool _isCtrlPressed = false;

    /// <summary>
    /// False while rooms are being picked. It becomes true once Enter confirms the border, after
    /// which clicks and per-frame updates work on the top segments.
    /// </summary>
    private bool _hasCreatedBottomBorder = false;
    private GameObject _bottomSurfaceMeshObject;
    /// <summary>
    /// _roofTopSegmentPreview joins _roofTopFirstPoint to _roofTopPointPreview, the point following
    /// the mouse. All three are recreated whenever the preview point is null.
    /// </summary>
    private Scp3DSegment _roofTopSegmentPreview;
    private ScpWorldPoint _roofTopPointPreview;
    private ScpWorldPoint _roofTopFirstPoint;
    /// <summary>
    /// Set by the first top click so the first point stops following the mouse; the next click
    /// turns the preview into a validated segment.
    /// </summary>
    private bool _hasPlacedFirstTopPoint;
    
    /// <summary>
    /// AUTO ends creation as soon as the bottom border is confirmed, with no top segments. MANUAL
    /// waits for drawn top segments and a second Enter.
    /// </summary>
    private ERoofCreationMode _roofCreationMode = ERoofCreationMode.AUTO;
    public enum ERoofCreationMode
    {
        AUTO,
        MANUAL
    }

    public override ScpToolParams GetToolParams()
    {
        return _roofToolParams;
    }

    public int GetCurrentRoofPresetId()
    {
        return _currentRoofPresetId;
    }

    public void SetCurrentRoofPresetId(int currentRoofPresetId)
    {
        _currentRoofPresetId = currentRoofPresetId;
    }
    
    public ERoofCreationMode GetRoofCreationMode()
    {
        return _roofCreationMode;
    }
    
    public void SetRoofCreationMode(ERoofCreationMode roofCreationMode)
    {
        _roofCreationMode = roofCreationMode;
    }

    /// <summary>
    /// Static, so it can be read without a tool instance; the cast yields null if the element is
    /// not a ScpRoofPreset.
    /// </summary>
    public static ScpRoofPreset GetRoofPreviewPreset()
    {
        return ScpLibManager.GetLibOfType<ScpRoofPresetLib>().GetLibElementByID(PREVIEW_ROOF_PRESET_ID) as ScpRoofPreset;
    }

    public override List<ELibraryAssetType> GetLibraryAssetTypes()
    {
        List<ELibraryAssetType> res = new List<ELibraryAssetType>();
        res.Add(ELibraryAssetType.ROOF_PRESET);
        return res;
    }

    /// <summary>
    /// Runs the base update first, then refreshes the top point preview, which does nothing outside
    /// the top-drawing stage.
    /// </summary>
    protected override void ScpUpdate()
    {
        base.ScpUpdate();

        UpdateRoofCreationPreview();
    }

    public override void SetProperties(ScpToolParams toolParams, EToolName toolName)
    {
        base.SetProperties(toolParams, toolName);

        _roofToolParams = toolParams as ScpRoofToolParams;
        // A params object of the wrong type stops the tool at once, since every preview reads its
        // visual settings from these params.
        if (_roofToolParams == null)
        {
            Log.Error("The tool params should be of type ScpRoofToolParams");
            StopTool();
            return;
        }
    }

    /// <summary>
    /// Selection bindings use the TOOL contexts. Creation steps, cancel, delete and the modifier
    /// flags bind to the CREATION context, where Enter advances the current stage and left click
    /// places a point or toggles a room.
    /// </summary>
    public override void InitializeTool()
    {
        base.InitializeTool();

        // Inputs
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL, () => TrySelectMBEntityUnderMouse<ScpRoof>(true), false, true); // Select
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.TOOL_MULTI_SELECTION, () => TrySelectMBEntityUnderMouse<ScpRoof>(false), false, true); // Multiselect
        
        SubscribeToInput(EInputAction.LEFT_CLICK, EInputPressStep.PRESS_START, EInputContext.CREATION, OnRoofCreationActionInput, false, true);
        SubscribeToInput(EInputAction.ENTER, EInputPressStep.PRESS_START, EInputContext.CREATION, ValidateCreationStep);
        
        SubscribeToInput(EInputAction.CANCEL, EInputPressStep.PRESS_START, EInputContext.CREATION, CancelEntityCreation);
        SubscribeToInput(EInputAction.ESCAPE, EInputPressStep.PRESS_START, EInputContext.TOOL, UnselectAllEntitiesOfType<ScpRoof>);
        SubscribeToInput(EInputAction.DELETE, EInputPressStep.PRESS_START, EInputContext.CREATION, TryDeleteSelectedEntities<ScpRoof>);

        // These flags track whether Shift and Ctrl are held, but only while the CREATION context
        // receives input.
        SubscribeToInput(EInputAction.SHIFT, EInputPressStep.PRESS_START, EInputContext.CREATION, () => _isShiftPressed = true);
        SubscribeToInput(EInputAction.SHIFT, EInputPressStep.PRESS_END, EInputContext.CREATION, () => _isShiftPressed = false);

        SubscribeToInput(EInputAction.CTRL, EInputPressStep.PRESS_START, EInputContext.CREATION, () => _isCtrlPressed = true);
        SubscribeToInput(EInputAction.CTRL, EInputPressStep.PRESS_END, EInputContext.CREATION, () => _isCtrlPressed = false);
        
        ScpGizmosManager.GetRef().SetupManager();
    }

    public override void StopTool()
    {
        base.StopTool();

        // Clears this tool's selectable gizmo handles before unselecting roofs.
        ScpGizmosManager.GetRef().ClearSelectableHandles(this);
        UnselectAllEntitiesOfType<ScpRoof>();
    }

    public override void InitializeGizmoOfEntity(IScpEntity entity, EGizmoMode gizmoMode)
    {
        ScpRoof roof = entity as ScpRoof;
        if (roof == null) return;
        roof.InitializeGizmo(this ,_roofToolParams.roofVisualParams, gizmoMode);
    }

    /// <summary>
    /// Returns false when nothing is being created. Otherwise it restores the perspective camera
    /// and deletes the border segments, the room surfaces, the merged surface and all top preview
    /// points and segments before the base cancel runs.
    /// </summary>
    public override bool CancelEntityCreation()
    {
        if (!IsCreatingEntity()) return false;
        
        CameraController.SwitchToCameraMode(ECameraMode.PERSPECTIVE);
        if (_bottomSurfaceMeshObject != null)
        {
            _bottomSurfaceMeshObject.SetActive(false);
        }

        DeleteBottomBorderSegments();
        DeleteBottomBorderVisuals();
        DeleteTopPreviewSegments();
        
        base.CancelEntityCreation();

        return true;
    }

    /// <summary>
    /// Refuses to start twice. It clears the roof selection and the border flag, then shows the
    /// room surfaces and switches to an orthographic camera for picking rooms from above.
    /// </summary>
    public override bool StartCreatingEntity()
    {
        if (IsCreatingEntity()) return false;
        
        UnselectAllEntitiesOfType<ScpRoof>();

        _hasCreatedBottomBorder = false;
        
        base.StartCreatingEntity();
        
        StartBottomBorderCreation();
        
        CameraController.SwitchToCameraMode(ECameraMode.ORTHOGRAPHIC);
        CameraController.GetRef(ECameraMode.ORTHOGRAPHIC).FocusOnObject(_bottomSurfaceMeshObject);

        return true;
    }

    // Called when the user clicks on a level action input to place a new point
    private bool OnRoofCreationActionInput()
    {
        if (!IsCreatingEntity()) return false;
        
        if (!_hasCreatedBottomBorder)
        {
            OnBottomBorderCreationActionInput();
        } else if (_hasPlacedFirstTopPoint)
        {
            ValidateTopSegmentCreation();
        }
        else
        {
            CreateNewTopPoint();
        }
        
        return true;
    }
    
    private void UpdateRoofCreationPreview()
    {
        if (!IsCreatingEntity()) return;
        
        if (_hasCreatedBottomBorder)
        {
            UpdateTopPointPreview();
        }
    }

    /// <summary>
    /// The first Enter confirms the border. In AUTO mode the same press also finishes the roof,
    /// while in MANUAL mode a later Enter finishes it.
    /// </summary>
    private bool ValidateCreationStep()
    {
        if (!IsCreatingEntity()) return false;
        
        if (_hasCreatedBottomBorder)
        {
            ValidateRoofTopCreation();
        }
        else
        {
            ValidateBottomBorderCreation();

            if (_roofCreationMode == ERoofCreationMode.AUTO)
            {
                AutoCreateTopPoints();
            }
        }
        
        return true;
    }

    /// <summary>
    /// Order matters here. Gizmos and loose preview points are removed first, then
    /// CompleteRoofCreation consumes the bottom and top segment lists and the port list, and only
    /// afterwards are the lists replaced and the border visuals destroyed.
    /// </summary>
    public override bool EndCreatingEntity()
    {   
        base.EndCreatingEntity();
        
        foreach(Scp3DSegment segment in _roofPreviewBottomSegments) segment.GetGizmo()?.Delete();
        foreach(Scp3DSegment segment in _roofTopSegmentsPreview)
        {
            segment.GetPointA().GetGizmo()?.Delete();
            segment.GetPointB().GetGizmo()?.Delete();
            segment.GetGizmo()?.Delete();
        }
        _roofTopPointPreview?.Delete();
        _roofTopFirstPoint?.Delete();
        _roofTopSegmentPreview?.Delete();
        _roofTopSegmentPreview = null;

        CompleteRoofCreation();

        // Hide the bottom border surface
        if (_bottomSurfaceMeshObject != null)
        {
            _bottomSurfaceMeshObject.SetActive(false);
        }
        
        // Fresh lists are assigned instead of clearing the old ones, so the collections handed to
        // the roof stay intact; the DeleteBottomBorderSegments call below only empties the new
        // list.
        _roofPreviewBottomSegments = new List<Scp3DSegment>();
        _roofPreviewBottomBorderPoints = new List<ScpWorldPoint>();
        _roofTopSegmentsPreview = new List<Scp3DSegment>();
        _roofTopPointPreview = null;
        _roofTopFirstPoint = null;
        
        DeleteBottomBorderSegments();
        DeleteBottomBorderVisuals();

        // Reports the finished creation to the undo/redo manager.
        ScpUndoRedoManager.ActionDone(false);
        return true;
    }

    /// <summary>
    /// Loads the current preset, flattens all top segment endpoints to one height and removes the
    /// segment gizmos before packing everything into ScpRoofCreationParams.
    /// </summary>
    private ScpRoofCreationParams GetRoofCreationParams(List<Scp3DSegment> roofBottomSegments, List<Scp3DSegment> roofTopSegments)
    {
        // Get the roof preset
        ScpRoofPreset roofPreset = ScpLibManager.GetLibOfType<ScpRoofPresetLib>().GetLibElementByID(_currentRoofPresetId) as ScpRoofPreset;
        
        // Update the segments points
        if (roofTopSegments.Count > 0)
        {
            // The height comes from point A of the first segment, which lies on the preview plane
            // at floor height + 2.5. For example, floor height 0 puts points at 2.5 and the top at
            // 5.0. With no top segments this step is skipped.
            float wallTop = 2.5f + roofTopSegments[0].GetPointAWorldPosition().y;
            foreach (Scp3DSegment segment in roofTopSegments)
            {
                Vector3 pointA = segment.GetPointA().GetWorldPosition();
                Vector3 pointB = segment.GetPointB().GetWorldPosition();
                pointA.y = wallTop;
                pointB.y = wallTop;
                segment.GetPointA().SetWorldPosition(pointA);
                segment.GetPointB().SetWorldPosition(pointB);
                segment.GetGizmo()?.Delete();
            }
        }

        foreach (Scp3DSegment segment in roofBottomSegments)
        {
            segment.GetGizmo()?.Delete();
        }

        // Use the default wall exceeding distance for each segment
        List<float> wallExceedingDistances = new List<float>();
        // One entry per bottom segment; a four-sided border gives [0.5, 0.5, 0.5, 0.5].
        for (int i = 0; i < roofBottomSegments.Count; i++)
        {
            wallExceedingDistances.Add(DEFAULT_ROOF_EXCEEDING_DISTANCE);
        }

        // Build the params structure
        ScpRoofCreationParams roofCreationParams = new ScpRoofCreationParams(
            0,
            roofBottomSegments,
            roofTopSegments,
            roofPreset,
            wallExceedingDistances);

        return roofCreationParams;
    }

    /// <summary>
    /// Creates the roof on the current floor, then joins each bottom border point's port on the
    /// roof to the wall port stored at the same index, so the two lists must stay aligned.
    /// </summary>
    public void CompleteRoofCreation()
    {
        ScpRoofCreationParams roofCreationParams = GetRoofCreationParams(_roofPreviewBottomSegments, _roofTopSegmentsPreview);
        ScpRoof roof = ScpRoof.Create(null, ScpLevelManager.GetCurrentBuildingFloor(), roofCreationParams);
        
        // Create the snapping for the roof
        for (int i = 0; i < _roofPreviewBottomPointsSnappingPorts.Count; i++)
        {
            ScpEntityLinkPort pointPort = roof.GetEntityLinksPort(_roofPreviewBottomBorderPoints[i]);
            ScpEntityLinkPort snappingPointPort = _roofPreviewBottomPointsSnappingPorts[i];

            ScpPortLinkerManager.TryLinkingPorts(new []{pointPort, snappingPointPort});
        }
        
        // Select the roof
        CameraController.SwitchToCameraMode(ECameraMode.PERSPECTIVE);
        CameraController.GetRef(ECameraMode.PERSPECTIVE).FocusOnObject(roof.gameObject);
        RegisterEntity(roof);
        SelectEntity(roof, false);
    }

    // BOTTOM BORDER ---------------
    
    private void StartBottomBorderCreation()
    {
        _hasCreatedBottomBorder = false;
        _selectedRooms = new List<ScpRoom>();
        
        ScpBuildingFloor buildingFloor = ScpLevelManager.GetCurrentBuildingFloor();
        if (buildingFloor == null) return;
        _possibleRooms = buildingFloor.ComputeRooms();
        
        // Get the selectable border points
        List<Color> availableColors = new List<Color>(_roofToolParams.roomColorSequence);
        // Shuffling a copy leaves the params' sequence untouched. Colors repeat by index: 3 colors
        // over 5 rooms give 0, 1, 2, 0, 1.
        availableColors.Shuffle();
        // Clearing the old surfaces first keeps the visuals list aligned with _possibleRooms.
        DeleteBottomBorderVisuals();
        for (int i = 0; i < _possibleRooms.Count; i++)
        {
            ScpRoom room = _possibleRooms[i];
            List<ScpWorldPoint> borderPoints = room.GetBorderPoints(ScpRoom.ERoomBorderType.CENTER);
            List<ScpWorldPoint> bottomBorderPoints = new List<ScpWorldPoint>();
            foreach (ScpWorldPoint borderPoint in borderPoints)
            {
                Vector3 floorOrigin = borderPoint.GetWorldPosition();
                floorOrigin.y += 2.5f;
                bottomBorderPoints.Add(ScpWorldPoint.CreateWorld(floorOrigin));
            }

            GameObject bottomSurfaceMesh = CreateBottomSurfacePreview(bottomBorderPoints, room);
            _possibleRoomsSelectableVisuals.Add(bottomSurfaceMesh);
            Color color = availableColors[i % availableColors.Count];
            bottomSurfaceMesh.GetComponent<MeshRenderer>().material.color = color;
        }
    }

    /// <summary>
    /// Builds one passive segment gizmo per border edge, wrapping the last point back to the first;
    /// 4 points give edges 0-1, 1-2, 2-3 and 3-0.
    /// </summary>
    private void InitializeBottomBorderPreviewGizmos()
    {
        // Remove previous one if created
        DeleteBottomBorderSegments();

        _roofPreviewBottomSegments = new List<Scp3DSegment>();
        for (int i = 0; i < _roofPreviewBottomBorderPoints.Count; i++)
        {
            ScpWorldPoint currentPoint = _roofPreviewBottomBorderPoints[i];
            ScpWorldPoint nextPoint = _roofPreviewBottomBorderPoints[(i+1) % _roofPreviewBottomBorderPoints.Count];
            Scp3DSegment segmentPreview = Scp3DSegment.Create(null, currentPoint, nextPoint);
            _roofPreviewBottomSegments.Add(segmentPreview);
            segmentPreview.InitializeGizmo(null, this, EGizmoMode.PASSIVE, false, _roofToolParams.roofBottomSegmentPreviewVisualParams, new List<ScpPositionConstraint>());
        }
    }

    /// <summary>
    /// Builds a flat mesh from the outline, with a collider for mouse picking and a
    /// ScpTempRoomVisual that points at the room (null for the merged border surface).
    /// </summary>
    private GameObject CreateBottomSurfacePreview(List<ScpWorldPoint> bottomBorderPoints, ScpRoom room)
    {
        GameObject meshObject = new GameObject("RoofBottomSurfacePreview");

        meshObject.AddComponent<MeshFilter>();
        meshObject.AddComponent<MeshRenderer>();
        meshObject.AddComponent<ScpTempRoomVisual>().room = room;
        MeshCollider meshCollider = meshObject.AddComponent<MeshCollider>();
        
        bool clockwise = GeometryHelper.IsWPPolygonClockwise(bottomBorderPoints, Vector3.up);

        // Create the mesh of the surface
        Vector3[] vertices = new Vector3[bottomBorderPoints.Count];
        List<Vector2> vertices2D = new List<Vector2>();
        Vector2[] uv = new Vector2[bottomBorderPoints.Count];
        for (int i = 0; i < vertices.Length; i++)
        {
            // Vertices are written in clockwise order whatever the input winding, so triangulation
            // always sees one orientation; a counter-clockwise square is read at indices 3, 2, 1,
            // 0.
            int index = clockwise ? i : vertices.Length - i - 1;
            Vector3 vertex = bottomBorderPoints[index].GetWorldPosition();
            vertices[i] = vertex;
            uv[i] = new Vector2(0, 0);
            vertices2D.Add(new Vector2(vertices[i].x, vertices[i].z));
        }
        // Triangulation works on the XZ projection, while the 3D vertices keep their height.
        List<int> triangles = GeometryHelper.Triangulate(vertices2D);
        
        var mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        
        meshObject.GetComponent<MeshFilter>().sharedMesh = mesh;
        meshObject.GetComponent<MeshRenderer>().material = _roofToolParams.roofPreviewSurfaceMaterial;
        // Giving the collider this mesh is what lets the raycast in
        // OnBottomBorderCreationActionInput hit the surface.
        meshCollider.sharedMesh = mesh;
        
        return meshObject;
    }

    /// <summary>
    /// Toggles the room under the mouse in or out of the selection, then rebuilds the border. If
    /// the rebuild fails, the toggle is undone and the previous border is rebuilt.
    /// </summary>
    private void OnBottomBorderCreationActionInput()
    {
        if (!IsCreatingEntity()) return;
        
        // The layer mask hits every layer except layer 6.
        ScpTempRoomVisual tempRoomVisual = RayCastingHelper.GetComponentUnderMouse<ScpTempRoomVisual>(~(1 << 6));
        if (tempRoomVisual == null) return;

        ScpRoom room = tempRoomVisual.room;
        if(room == null) return;
        
        // Add the room to the selection
        bool alreadySelected = _selectedRooms.Contains(room);
        if (alreadySelected)
        {
            _selectedRooms.Remove(room);
        }
        else
        {
            _selectedRooms.Add(room);
        }
      
        // Update the bottom border preview
        bool borderValid = UpdateBottomBorderPreview();
        
        // If the border is invalid remove the action
        if (!borderValid)
        {
            // Reverting restores the previous selection, and the second update rebuilds its
            // preview.
            if (alreadySelected)
            {
                _selectedRooms.Add(room);
            }
            else
            {
                _selectedRooms.Remove(room);
            }
            
            UpdateBottomBorderPreview();
        }
    }
    
    /// <summary>
    /// Returns false and leaves the previous preview in place when the selected rooms yield no
    /// border points.
    /// </summary>
    private bool UpdateBottomBorderPreview()
    {
        // Get the bottom border 
        List<ScpWorldPoint> newBottomBorderPoints = ScpBuildingFloor.ComputeBorderPointsFromRooms(_selectedRooms);
        
        if (newBottomBorderPoints == null || newBottomBorderPoints.Count == 0)
        {
            Log.Warning("The bottom border is invalid");
            return false;
        }
        
        // Remove the useless mid points located in straight lines
        GeometryHelper.RemoveAlignedMidWorldPoints(newBottomBorderPoints);
        
        // Apply the new border points
        _roofPreviewBottomBorderPoints = newBottomBorderPoints;
        
        // Get the wall snapping port that corresponds to the bottom border points
        _roofPreviewBottomPointsSnappingPorts = ComputeLinkPortsCorrespondingToBottomBorderPoints(newBottomBorderPoints, _selectedRooms);
        
        // Update the bottom border preview gizmos
        InitializeBottomBorderPreviewGizmos();

        // Update the bottom surface
        if (_bottomSurfaceMeshObject != null) GameObject.Destroy(_bottomSurfaceMeshObject);
        // The merged surface gets a null room, so clicking it changes no selection.
        _bottomSurfaceMeshObject = CreateBottomSurfacePreview(_roofPreviewBottomBorderPoints, null);

        // Hide the non selected rooms
        for (int i = 0; i < _possibleRooms.Count; i++)
        {
            ScpRoom room = _possibleRooms[i];
            bool selected = _selectedRooms.Contains(room);
            _possibleRoomsSelectableVisuals[i].SetActive(!selected);
        }

        return true;
    }

    /// <summary>
    /// For each border point, searches the selected rooms' border walls for a top center segment
    /// endpoint within 0.0001 and takes that endpoint's port, so the result is index-aligned with
    /// the points. A point that matches no wall throws, and the exception propagates out of
    /// UpdateBottomBorderPreview.
    /// </summary>
    private List<ScpEntityLinkPort> ComputeLinkPortsCorrespondingToBottomBorderPoints(List<ScpWorldPoint> bottomBorderPoints, List<ScpRoom> rooms)
    {
        List<ScpWall> roomBorderWalls = new List<ScpWall>();
        foreach (ScpRoom room in rooms)
        {
            roomBorderWalls.AddRange(room.GetBorderWalls());
        }
        
        List<ScpEntityLinkPort> resultPorts = new List<ScpEntityLinkPort>();
        foreach (ScpWorldPoint worldPoint in bottomBorderPoints)
        {
            Vector3 posBorderBottom = worldPoint.GetWorldPosition();

            bool foundCorrespondingWall = false;
            foreach (ScpWall roomBorderWall in roomBorderWalls)
            {
                Vector3 posA = roomBorderWall.GetTopCenterSegment().GetPointA().GetWorldPosition();
                Vector3 posB = roomBorderWall.GetTopCenterSegment().GetPointB().GetWorldPosition();

                // Point A is tested before point B and the first matching wall wins, so a corner
                // shared by two walls takes the port of the first wall in room order.
                if (posA.AlmostEqual(posBorderBottom, 0.0001f))
                {
                    resultPorts.Add(roomBorderWall.GetEntityLinksPort("wall_top_center_segment_point_a"));
                    foundCorrespondingWall = true;
                    break;
                }
                
                if (posB.AlmostEqual(posBorderBottom, 0.0001f))
                {
                    resultPorts.Add(roomBorderWall.GetEntityLinksPort("wall_top_center_segment_point_b"));
                    foundCorrespondingWall = true;
                    break;
                }
                
            }
            
            if (!foundCorrespondingWall)
            {
                throw new Exception("Wome of the border point does not have any point matching in the walls");
            }
        }

        return resultPorts;
    }

    /// <summary>
    /// Matches a wall whose base segment has the given endpoints in either direction, comparing
    /// only horizontal positions because all heights are zeroed.
    /// </summary>
    private ScpWall FindCorrespondingWall(Vector3 pointA, Vector3 pointB, List<ScpWall> possibleWalls)
    {
        // Get the corresponding wall
        pointA.y = 0;
        pointB.y = 0;
        foreach (ScpWall wall in possibleWalls)
        {
            Vector3 wallPointA = wall.GetWallBaseSegment().GetPointA().GetWorldPosition();
            wallPointA.y = 0;
            Vector3 wallPointB = wall.GetWallBaseSegment().GetPointB().GetWorldPosition();
            wallPointB.y = 0;

            if (wallPointA.AlmostEqual(pointA, 0.0001f) &&
                wallPointB.AlmostEqual(pointB, 0.0001f))
            {
                return wall;
            }
            if (wallPointA.AlmostEqual(pointB, 0.0001f) &&
                wallPointB.AlmostEqual(pointA, 0.0001f))
            {
                return wall;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Locks the border and hides the room surfaces without destroying them; the merged surface
    /// stays visible.
    /// </summary>
    private void ValidateBottomBorderCreation()
    {
        _hasCreatedBottomBorder = true;
        
        // Hide the visuals meshes
        foreach (GameObject selectableRoom in _possibleRoomsSelectableVisuals)
        {
            selectableRoom.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys the per-room surfaces and the merged surface, then empties the visuals list so the
    /// next room pass starts aligned.
    /// </summary>
    private void DeleteBottomBorderVisuals()
    {
        // Destroy the visuals meshes
        foreach (GameObject selectableRoom in _possibleRoomsSelectableVisuals)
        {
            GameObject.Destroy(selectableRoom);
        }
        _possibleRoomsSelectableVisuals.Clear();

        if (_bottomSurfaceMeshObject != null) GameObject.Destroy(_bottomSurfaceMeshObject);
        _bottomSurfaceMeshObject = null;
    }

    /// <summary>
    /// Deletes the border segments and empties the list; a null list is ignored.
    /// </summary>
    private void DeleteBottomBorderSegments()
    {
        if (_roofPreviewBottomSegments == null) return;
        foreach (Scp3DSegment segment in _roofPreviewBottomSegments)
        {
            segment.Delete();
        }
        _roofPreviewBottomSegments.Clear();
    }

    // TOP PREVIEW 
    private void CreateNewTopPoint()
    {
        _hasPlacedFirstTopPoint = true;
    }
    
    /// <summary>
    /// Replaces the segment that follows the mouse with a permanent one. Each endpoint within
    /// 0.0001 of an existing top endpoint is swapped for that point, so connected segments share
    /// one point. Nulling both references makes the next update start a new preview.
    /// </summary>
    private void ValidateTopSegmentCreation()
    {
        _roofTopSegmentPreview.Delete();
        _roofTopSegmentPreview = null;
        
        // Find an equivalent point that may already exist in the segments, in order to create a seamless border
        ScpWorldPoint equivalentFirstPoint = FindEquivalentPointInTopSegments(_roofTopFirstPoint.GetWorldPosition());
        if (equivalentFirstPoint != null)
        {
            _roofTopFirstPoint.Delete();
            _roofTopFirstPoint = equivalentFirstPoint;
        }
        ScpWorldPoint equivalentSecondPoint = FindEquivalentPointInTopSegments(_roofTopPointPreview.GetWorldPosition());
        if (equivalentSecondPoint != null)
        {
            _roofTopPointPreview.Delete();
            _roofTopPointPreview = equivalentSecondPoint;
        }

        // Create the segment
        Scp3DSegment topSegment = Scp3DSegment.Create(null, _roofTopFirstPoint, _roofTopPointPreview, null);
        _roofTopSegmentsPreview.Add(topSegment);
        topSegment.InitializeGizmo(null, this, EGizmoMode.PASSIVE, false, _roofToolParams.roofTopSegmentPreviewVisualParams, new List<ScpPositionConstraint>());
        
        _roofTopFirstPoint = null;
        _roofTopPointPreview = null;
    }

    /// <summary>
    /// Returns the first endpoint within 0.0001 of the position, checking point A before B, or null
    /// if none matches.
    /// </summary>
    private ScpWorldPoint FindEquivalentPointInTopSegments(Vector3 pointPosition)
    {
        foreach (Scp3DSegment segment in _roofTopSegmentsPreview)
        {
            if (segment.GetPointAWorldPosition().AlmostEqual(pointPosition, 0.0001f))
            {
                return segment.GetPointA();
            }
            if (segment.GetPointBWorldPosition().AlmostEqual(pointPosition, 0.0001f))
            {
                return segment.GetPointB();
            }
        }
        return null;
    }

    /// <summary>
    /// Both points start at the origin and are positioned by the rest of UpdateTopPointPreview.
    /// Clearing _hasPlacedFirstTopPoint makes the first point follow the mouse again.
    /// </summary>
    private void CreateNewTopSegmentPreview()
    {
        _hasPlacedFirstTopPoint = false;
        
        _roofTopPointPreview = ScpWorldPoint.CreateWorld(Vector3.zero);
        _roofTopFirstPoint = ScpWorldPoint.CreateWorld(Vector3.zero);
        _roofTopSegmentPreview = Scp3DSegment.Create(null, _roofTopFirstPoint, _roofTopPointPreview, null);
        _roofTopPointPreview.InitializeGizmo(this, _roofToolParams.roofTopSegmentPreviewVisualParams.pointAVisualParams, EGizmoMode.PASSIVE, new List<ScpPositionConstraint>());
        _roofTopFirstPoint.InitializeGizmo(this, _roofToolParams.roofTopSegmentPreviewVisualParams.pointBVisualParams, EGizmoMode.PASSIVE, new List<ScpPositionConstraint>());
        _roofTopSegmentPreview.InitializeGizmo(null, this, EGizmoMode.PASSIVE, false, _roofToolParams.roofTopSegmentPreviewVisualParams, new List<ScpPositionConstraint>());
    }
    
    /// <summary>
    /// In AUTO mode this finishes the roof directly, so the roof is built with an empty top segment
    /// list.
    /// </summary>
    private void AutoCreateTopPoints()
    {
        ValidateRoofTopCreation();
    }

    /// <summary>
    /// Projects the mouse onto the horizontal plane at floor height + 2.5 and moves the preview
    /// point there, moving the first point too until it is pinned. A position outside the bottom
    /// border outline leaves the preview where it was, and a ray that misses the plane updates
    /// nothing.
    /// </summary>
    private void UpdateTopPointPreview()
    {
        if (_roofTopPointPreview == null)
        {
            CreateNewTopSegmentPreview();
        }
        
        float floorHeight = ScpLevelManager.GetCurrentBuildingFloor().GetFloorHeight();
        Plane horizontalPlane = new Plane(Vector3.up, new Vector3(0, floorHeight + 2.5f, 0)); 
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (horizontalPlane.Raycast(ray, out float distance))
        {
            // snap the point if there is any
            Vector3 point = ray.GetPoint(distance);
            ScpSnappingSettings snappingSettings = GetRoofPreviewSnappingSettings();
            if (snappingSettings != null)
            {
                // Snapping runs only when settings are returned.
                snappingSettings.ApplySnapping(null, ref point, out _);
            }

            // Verify that it is located inside the shape
            List<Vector2> bottomBorderPerimeter = new List<Vector2>();
            foreach (ScpWorldPoint bottomBorderPoint in _roofPreviewBottomBorderPoints)
            {
                bottomBorderPerimeter.Add(new Vector2(bottomBorderPoint.GetWorldPosition().x, bottomBorderPoint.GetWorldPosition().z));
            }
            Vector2 pointPosition2D = new Vector2(point.x, point.z);
            if (!GeometryHelper.IsPointInsidePolygon(bottomBorderPerimeter, pointPosition2D, 0.0001f, true))
            {
                return;
            }
            
            // Update the preview
            _roofTopPointPreview.SetWorldPosition(point);
            _roofTopPointPreview.GetGizmo().UpdateGizmos();
            
            if (!_hasPlacedFirstTopPoint)
            {
                _roofTopFirstPoint.SetWorldPosition(point);
                _roofTopFirstPoint.GetGizmo().UpdateGizmos();
            }
            
            _roofTopSegmentPreview.GetGizmo().UpdateGizmos();
        }
    }
    
    /// <summary>
    /// Finishing the top stage ends the whole creation.
    /// </summary>
    private void ValidateRoofTopCreation()
    {
        EndCreatingEntity();
    }
    
    /// <summary>
    /// Endpoints are deleted before their segments; then the in-progress preview point, first point
    /// and segment are deleted.
    /// </summary>
    private void DeleteTopPreviewSegments()
    {
        if (_roofTopSegmentsPreview == null) return;

        foreach (Scp3DSegment segmentPreview in _roofTopSegmentsPreview)
        {
            segmentPreview.GetPointA()?.Delete();
            segmentPreview.GetPointB()?.Delete();
        }
        foreach (Scp3DSegment segmentPreview in _roofTopSegmentsPreview)
        {
            segmentPreview.Delete();
        }

        _roofTopSegmentsPreview.Clear();
        
        _roofTopPointPreview?.Delete();
        _roofTopPointPreview = null;
        
        _roofTopFirstPoint?.Delete();
        _roofTopFirstPoint = null;
        
        _roofTopSegmentPreview?.Delete();
        _roofTopSegmentPreview = null;
    }

    private List<ScpPositionConstraint> GetRoofPreviewPositionConstraint()
    {
        return new List<ScpPositionConstraint>();
    }

    private ScpSnappingSettings GetRoofPreviewSnappingSettings()
    {
        return null;
    }

    /// <summary>
    /// Collects both endpoints of each top segment in order, so a point shared by two segments
    /// appears once per segment.
    /// </summary>
    private List<ScpWorldPoint> GetTopPointsPreview()
    {
        List<ScpWorldPoint> points = new List<ScpWorldPoint>();
        
        // Add the actual points preview
        foreach (Scp3DSegment segment in _roofTopSegmentsPreview)
        {
            points.Add(segment.GetPointA());
            points.Add(segment.GetPointB());
        }

        return points;
    }
}
