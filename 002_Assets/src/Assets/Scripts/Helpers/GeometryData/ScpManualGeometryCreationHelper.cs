/*
 * Runs an editor panel for building a triangle mesh by hand over a texture item's height map. Open
 * downscales the height map to 100 by 100 pixels and shows a working copy in a UI Toolkit image.
 * Each frame, Update maps the mouse to a pixel, highlights it and sends clicks to the active
 * phase: in point placing, clicks add or remove vertices, starting from the four corners; in
 * polygon creation, clicks on saved vertices trace polygons that are triangulated and painted.
 * Validate exports the points as UVs, red-channel heights and triangle indices into a new
 * ScpTextureGeometryData, which stores those arrays and can draw them as debug lines. Setup must
 * run before Open.
 */
using System.Collections.Generic;

using ByteCobra.Logging;

using UnityEngine;
using UnityEngine.UIElements;

public class ScpManualGeometryCreationHelper : MonoBehaviour
{
    /// <summary>
    /// Assigned again by Setup; FindUIReferences resolves every UI element from this document's
    /// root.
    /// </summary>
    [SerializeField]
    private UIDocument uiDocument;

    /// <summary>
    /// Container whose display style shows or hides the whole editor; Open and Close toggle it.
    /// </summary>
    private VisualElement rootElement;
    /// <summary>
    /// Image whose background texture is the painted working texture; mouse-to-pixel mapping and
    /// highlight drawing both read it.
    /// </summary>
    private VisualElement targetImageUI;
    private Label textureItemLabel;
    private Label textureItemIDLabel;
    private Label phaseLabel;
    private Label savedElementsLabel;
    private Button ValidateButton;
    private Button ResetButton;
    private Button BackButton;
    private IntegerField loadFromTextureItemIDField;
    private Button loadButton;
    private Button CloseButton;

    /// <summary>
    /// Gates Update, so no input or highlighting runs while the panel is closed.
    /// </summary>
    private bool isOpen = false;

    /// <summary>
    /// Element names looked up with Q in FindUIReferences; they must match the names in the UI
    /// document for the queries to find anything.
    /// </summary>
    private const string ROOT_ELEMENT_NAME = "ManualGeometryEditor_Root";
    private const string TARGET_IMAGE_NAME = "Target_Image";
    private const string TEXTURE_ITEM_LABEL_NAME = "TextureItem_Label";
    private const string TEXTURE_ITEM_ID_LABEL_NAME = "TextureItemID_Label";
    private const string PHASE_LABEL_NAME = "Phase_Label";
    private const string SAVED_ELEMENTS_LABEL_NAME = "SavedElements_Label";
    private const string VALIDATE_BUTTON_NAME = "Validate_Button";
    private const string RESET_BUTTON_NAME = "Reset_Button";
    private const string BACK_BUTTON_NAME = "Back_Button";
    private const string LOAD_FROM_TEXTURE_ITEM_ID_FIELD_NAME = "LoadFromTextureItemID_IntField";
    private const string LOAD_BUTTON_NAME = "Load_Button";
    private const string CLOSE_BUTTON_NAME = "Close_Button";

    public bool IsOpen()
    {
        return isOpen;
    }

    /// <summary>
    /// Selects which input handler Update runs and which label text the save and reset helpers
    /// write; Close sets it to NONE.
    /// </summary>
    private EManualGeometryCreationPhase currentPhase;
    private Vector2Int aimedPixel = -Vector2Int.one; // Pixel coordinates
    private Vector2Int lastAimedPixel = -Vector2Int.one; // Last pixel coordinates
    /// <summary>
    /// True color of the pixel under the highlight, written back on the next frame; TryAddPoint
    /// sets it to red so the restore leaves a point marker, and TryRemovePoint sets it to the
    /// point's initial color so the restore erases the marker.
    /// </summary>
    private Color lastAimedPixelColor; // Last color of the pixel
    /// <summary>
    /// Vertex list of the polygon being clicked out in the polygon phase; null when no polygon is
    /// in progress.
    /// </summary>
    private ManualGeometrySavedPolygon currentPolygon = null;
    /// <summary>
    /// Vertices in insertion order; ExportGeometryData uses this order as the vertex index order of
    /// the exported mesh.
    /// </summary>
    private List<ManualGeometrySavedPoint> savedPoints = new List<ManualGeometrySavedPoint>();
    /// <summary>
    /// Triangles of exactly three pixel coordinates, from SavePolygon or from loading; a triangle's
    /// list index picks its paint color.
    /// </summary>
    private List<ManualGeometrySavedPolygon> savedPolygons = new List<ManualGeometrySavedPolygon>();
    /// <summary>
    /// Twenty random colors from Open; polygon i is painted with color i modulo the count, so
    /// colors repeat after twenty triangles.
    /// </summary>
    private List<Color> polygonColorSequence = null;

    private ScpTextureItem textureItem = null;
    /// <summary>
    /// Downscaled height map, read for heights at export and as the source for each reset; markers
    /// are painted on currentTexture instead.
    /// </summary>
    private Texture2D originalTexture = null;
    private Texture2D currentTexture = null;

    /// <summary>
    /// Order matters: the aimed pixel is computed first, then highlighted, then the click handlers
    /// read the same aimed pixel and the color stored under it.
    /// </summary>
    protected void Update()
    {
        if (!isOpen)
            return;

        UpdateAimedPixelCoords();
        UpdateAimedPointOnTargetImage();

        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
        {
            UpdatePointPlacingInputs();
            return;
        }

        if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
        {
            UpdatePolygonsCreationInputs();
            return;
        }
    }

    /// <summary>
    /// Left click adds a point and right click removes one; only one action runs per frame, and the
    /// left click wins if both buttons go down together.
    /// </summary>
    protected void UpdatePointPlacingInputs()
    {
        if (Input.GetMouseButtonDown(0))
        {
            TryAddPoint();
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            TryRemovePoint();
            return;
        }
    }

    /// <summary>
    /// Stores -Vector2Int.one when GraphicHelper reports the mouse off the image; the other
    /// handlers test for that value before acting.
    /// </summary>
    private void UpdateAimedPixelCoords()
    {
        aimedPixel = GraphicHelper.GetImagePixelUnderMouse(uiDocument, targetImageUI, out bool isPixelinvalid);
        if (isPixelinvalid)
        {
            aimedPixel = -Vector2Int.one; // -Vector2Int.one marks an invalid aimed pixel.
            return;
        }

        aimedPixel = ApplySnapping(aimedPixel);
    }

    /// <summary>
    /// Returns the nearest saved point when it lies strictly within 4 pixels, so clicks land
    /// exactly on an existing vertex. For example, with a saved point at (10,10), aiming at (12,13)
    /// is 3.61 away and snaps, while aiming at (13,13) is 4.24 away and does not. With no saved
    /// points, the input is returned unchanged.
    /// </summary>
    private Vector2Int ApplySnapping(Vector2Int aimedPixel)
    {
        float snappingDistance = 4f; // Snapping distance in pixels
        ManualGeometrySavedPoint closestPoint = null;
        float closestDistance = float.MaxValue;
        foreach (var savedPoint in savedPoints)
        {
            float distance = Vector2Int.Distance(savedPoint.pixelCoord, aimedPixel);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestPoint = savedPoint;
            }
        }

        if (closestPoint != null && closestDistance < snappingDistance)
        {
            Log.Info("Snapped to " + closestPoint.pixelCoord + " from " + aimedPixel + " with distance " + closestDistance + " and snapping distance " + snappingDistance);
            return closestPoint.pixelCoord;
        }


        return aimedPixel;
    }



    /// <summary>
    /// If a polygon is in progress, a right click trims it; only with no polygon in progress does a
    /// right click try to delete a saved triangle.
    /// </summary>
    protected void UpdatePolygonsCreationInputs()
    {
        if (Input.GetMouseButtonDown(0))
        {
            TryAddPointToPolygon();
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            if (currentPolygon != null)
            {
                TryRemovePointFromPolygon();
                return;
            }

            TryDeletePolygon();
            return;
        }
    }

    /// <summary>
    /// Must run before Open or Close, because both use the UI fields resolved here; each call
    /// subscribes the button handlers again.
    /// </summary>
    public void Setup(UIDocument newUIDocument)
    {
        uiDocument = newUIDocument;

        FindUIReferences();
    }

    /// <summary>
    /// Queries use rootElement, so every element must sit under the element named
    /// ROOT_ELEMENT_NAME.
    /// </summary>
    private void FindUIReferences()
    {
        rootElement = uiDocument.rootVisualElement.Q<VisualElement>(ROOT_ELEMENT_NAME);
        targetImageUI = rootElement.Q<VisualElement>(TARGET_IMAGE_NAME);
        textureItemLabel = rootElement.Q<Label>(TEXTURE_ITEM_LABEL_NAME);
        textureItemIDLabel = rootElement.Q<Label>(TEXTURE_ITEM_ID_LABEL_NAME);
        phaseLabel = rootElement.Q<Label>(PHASE_LABEL_NAME);
        savedElementsLabel = rootElement.Q<Label>(SAVED_ELEMENTS_LABEL_NAME);
        ValidateButton = rootElement.Q<Button>(VALIDATE_BUTTON_NAME);
        ResetButton = rootElement.Q<Button>(RESET_BUTTON_NAME);
        BackButton = rootElement.Q<Button>(BACK_BUTTON_NAME);
        loadFromTextureItemIDField = rootElement.Q<IntegerField>(LOAD_FROM_TEXTURE_ITEM_ID_FIELD_NAME);
        loadButton = rootElement.Q<Button>(LOAD_BUTTON_NAME);
        CloseButton = rootElement.Q<Button>(CLOSE_BUTTON_NAME);

        BindActions();
    }

    private void BindActions()
    {
        ValidateButton.clickable.clicked += OnValidateClicked;
        ResetButton.clickable.clicked += OnResetClicked;
        BackButton.clickable.clicked += OnBackClicked;
        CloseButton.clickable.clicked += Close;
        loadButton.clickable.clicked += OnLoadClicked;
    }

    /// <summary>
    /// A null item just closes the panel. Otherwise the height map is downscaled to 100 by 100 and
    /// set to point filtering and clamping, so each pixel shows as an unblended block. The working
    /// texture is reset before the point, aim and polygon state, so the last-aimed restore never
    /// writes an old pixel into the new texture. Saved geometry for the item is loaded straight
    /// into the polygon phase when it exists; otherwise editing starts in point placing with the
    /// four corners.
    /// </summary>
    public void Open(ScpTextureItem newTextureItem)
    {
        if (newTextureItem == null)
        {
            Close();
            return;
        }

        isOpen = true;
        rootElement.style.display = DisplayStyle.Flex;
        textureItem = newTextureItem;

        Texture2D subTexture = textureItem.GetSubTexture(ETextureType.EHeightMap);

        Texture2D downscaledtTexture = Texturer.DownscaleTexture(subTexture, Vector2Int.one * 100);
        originalTexture = downscaledtTexture;

        originalTexture.wrapMode = TextureWrapMode.Clamp;
        originalTexture.filterMode = FilterMode.Point;

        targetImageUI.style.backgroundImage = new StyleBackground(downscaledtTexture);
        polygonColorSequence = UnityExtensions.GetRandomColorSequence(20);

        ResetCurrentTextureToOriginal();

        ResetSavedPoints();
        ResetLastAimedPixel();
        ResetSavedPolygons();



        textureItemLabel.text = newTextureItem.GetName();
        textureItemIDLabel.text = "ID: " + newTextureItem.GetID().ToString();

        if (!TryLoadGeometryData(textureItem.GetID()))
        {
            InitPointPlacing();
        }

    }

    /// <summary>
    /// The four corners are always saved first, so every mesh built from scratch spans the full
    /// texture.
    /// </summary>
    private void InitPointPlacing()
    {
        currentPhase = EManualGeometryCreationPhase.POINT_PLACING;
        phaseLabel.text = "Point Placing";
        SaveTextureCorners();
    }

    /// <summary>
    /// Converts stored UVs back to pixels by multiplying by the texture size, rounding, and
    /// clamping to the last pixel. With a width of 100, a UV of 1.0 gives 100, clamped to 99, and a
    /// UV of 0.5 gives 50. This reverses the edge shift in ExportGeometryData. Each stored triangle
    /// becomes one three-point polygon. Points are painted after polygons, so red vertex markers
    /// stay visible on top of the fills. Returns false and changes nothing when no data is found.
    /// </summary>
    private bool TryLoadGeometryData(int textureItemID)
    {
        ScpTextureGeometryData geometryData = ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().FindGeometryDataFromTextureItemID(textureItemID, 2);
        if (geometryData == null)
            return false;

        float textureWidth = originalTexture.width;
        float textureHeight = originalTexture.height;

        foreach (Vector2 vertexUV in geometryData.GetVerticesUVs())
        {
            Vector2 pixelCoords = new Vector2(vertexUV.x * textureWidth, vertexUV.y * textureHeight);
            Vector2Int pixelCoordsInt = new Vector2Int(Mathf.Min(Mathf.RoundToInt(pixelCoords.x), originalTexture.width - 1), Mathf.Min(Mathf.RoundToInt(pixelCoords.y), originalTexture.height - 1));
            Color color = originalTexture.GetPixel(pixelCoordsInt.x, pixelCoordsInt.y);
            SavePoint(pixelCoordsInt, color);
        }

        for (int i = 0; i < geometryData.GetTriangles().Length; i += 3)
        {
            List<Vector2Int> polygonPixelCoords = new List<Vector2Int>();
            for (int j = 0; j < 3; j++)
            {
                Vector2 vertexUV = geometryData.GetVerticesUVs()[geometryData.GetTriangles()[i + j]];
                Vector2 pixelCoords = new Vector2(vertexUV.x * textureWidth, vertexUV.y * textureHeight);
                Vector2Int pixelCoordsInt = new Vector2Int(Mathf.Min(Mathf.RoundToInt(pixelCoords.x), originalTexture.width - 1), Mathf.Min(Mathf.RoundToInt(pixelCoords.y), originalTexture.height - 1));
                polygonPixelCoords.Add(pixelCoordsInt);
            }
            // Create a polygon from the triangle's pixel coordinates
            savedPolygons.Add(new ManualGeometrySavedPolygon(polygonPixelCoords));
        }

        ApplySavedPolygonsOnTexture();
        ApplySavedPointsOnTexture();


        currentPhase = EManualGeometryCreationPhase.POLYGONS_CREATION;
        phaseLabel.text = "Polygons Creation";

        return true;
    }

    /// <summary>
    /// Clearing the last aimed pixel stops the next frame from writing a stale color into a texture
    /// that has just been replaced.
    /// </summary>
    private void ResetLastAimedPixel()
    {
        lastAimedPixel = -Vector2Int.one;
        lastAimedPixelColor = Color.red;
    }

    /// <summary>
    /// Assigns the copy as the image background, so all later painting and highlighting goes to it;
    /// does nothing before Open has set originalTexture.
    /// </summary>
    private void ResetCurrentTextureToOriginal()
    {
        if (originalTexture != null)
        {
            currentTexture = originalTexture.Copy();
            currentTexture.filterMode = originalTexture.filterMode; // Keep the filter mode
            currentTexture.wrapMode = originalTexture.wrapMode; // Keep the wrap mode
            targetImageUI.style.backgroundImage = new StyleBackground(currentTexture);
        }
    }

    /// <summary>
    /// The label is only rewritten when the current phase shows point counts.
    /// </summary>
    private void ResetSavedPoints()
    {
        // Reset the saved points
        savedPoints.Clear();

        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
        {
            // Update the saved points label
            savedElementsLabel.text = "Saved Points: 0";
        }
    }

    /// <summary>
    /// Redraws every saved point in red; callers run it after a texture reset or polygon painting
    /// so the vertex markers stay on top.
    /// </summary>
    private void ApplySavedPointsOnTexture()
    {
        // Apply the saved points on the texture
        if (currentTexture == null)
            return;


        foreach (var savedPoint in savedPoints)
        {
            currentTexture.SetPixel(savedPoint.pixelCoord.x, savedPoint.pixelCoord.y, Color.red);
        }

        currentTexture.Apply();
    }

    /// <summary>
    /// Colors are chosen by list index, the same rule SavePolygon uses, so a repaint matches the
    /// original colors until a deletion shifts later indices.
    /// </summary>
    private void ApplySavedPolygonsOnTexture()
    {
        if (currentTexture == null)
            return;


        for (int i = 0; i < savedPolygons.Count; i++)
        {
            var savedPolygon = savedPolygons[i];
            Color color = polygonColorSequence[i % polygonColorSequence.Count];
            Texturer.PaintPolygonOnTexture(currentTexture, savedPolygon.pixelCoords.ToArray(), color);
        }

        currentTexture.Apply();
    }

    /// <summary>
    /// Also drops any polygon in progress.
    /// </summary>
    private void ResetSavedPolygons()
    {
        // Reset the saved polygons
        savedPolygons.Clear();
        currentPolygon = null;

        if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
        {
            // Update the saved polygons label
            savedElementsLabel.text = "Saved Polygons: 0";
        }
    }

    /// <summary>
    /// Hard-coded for the 100 by 100 texture made in Open; each corner is stored with its color
    /// from the image background before being marked red.
    /// </summary>
    private void SaveTextureCorners()
    {
        // Texture corners (0, 0), (0, 1), (1, 1), and (1, 0)
        Vector2Int[] corners = new Vector2Int[]
        {
            new Vector2Int(0, 0),
            new Vector2Int(0, 99),
            new Vector2Int(99, 99),
            new Vector2Int(99, 0)
        };

        Texture2D targetTexture = targetImageUI.style.backgroundImage.value.texture;
        foreach (var corner in corners)
        {
            Color color = targetTexture.GetPixel(corner.x, corner.y);
            SavePoint(corner, color);
            targetTexture.SetPixel(corner.x, corner.y, Color.red);
        }
    }

    /// <summary>
    /// Drops the working texture reference and sets the phase to NONE; the image background keeps
    /// the last texture it was given.
    /// </summary>
    public void Close()
    {
        isOpen = false;
        currentPhase = EManualGeometryCreationPhase.NONE;
        rootElement.style.display = DisplayStyle.None;
        currentTexture = null;
    }

    /// <summary>
    /// Writes the stored color back to the previous highlight before storing the color under the
    /// new one. The highlight is green in point placing; in the polygon phase it is blue over a
    /// saved point and cyan elsewhere.
    /// </summary>
    public void UpdateAimedPointOnTargetImage()
    {
        Texture2D targetTexture = targetImageUI.style.backgroundImage.value.texture;

        // Reset the last pixel color first before
        if (lastAimedPixel != -Vector2Int.one)
        {
            // Restore the last pixel color
            targetTexture.SetPixel(lastAimedPixel.x, lastAimedPixel.y, lastAimedPixelColor);
            targetTexture.Apply();
        }

        if (aimedPixel == -Vector2Int.one)
        {
            return;
        }

        lastAimedPixel = aimedPixel;
        lastAimedPixelColor = targetTexture.GetPixel(aimedPixel.x, aimedPixel.y);
        Color color = Color.green;
        if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
        {
            color = GetSavedPointFromPixel(aimedPixel) != null ? Color.blue : Color.cyan;
        }
        targetTexture.SetPixel(aimedPixel.x, aimedPixel.y, color);
        targetTexture.Apply();

    }

    /// <summary>
    /// In point placing, this moves to polygon creation and repaints only the points. In polygon
    /// creation, it exports and closes; a polygon still in progress is not included in the export.
    /// </summary>
    private void OnValidateClicked()
    {
        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
        {
            currentPhase = EManualGeometryCreationPhase.POLYGONS_CREATION;

            phaseLabel.text = "Polygons Creation";
            savedElementsLabel.text = "Saved Polygons: 0";
            ResetCurrentTextureToOriginal();
            ApplySavedPointsOnTexture();


        }
        else if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
        {
            ExportGeometryData();
            Close();
        }
    }

    /// <summary>
    /// Resets only the current phase's data: in point placing, the corners are added back, and in
    /// the polygon phase, the saved points are kept and repainted.
    /// </summary>
    private void OnResetClicked()
    {
        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
        {
            ResetSavedPoints();
            ResetCurrentTextureToOriginal();
            SaveTextureCorners();
        }
        else if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
        {
            ResetSavedPolygons();
            ResetCurrentTextureToOriginal();
            ApplySavedPointsOnTexture();
        }
    }

    /// <summary>
    /// Going back from the polygon phase discards all polygons, so every polygon vertex always
    /// refers to a current saved point when points can be edited again.
    /// </summary>
    private void OnBackClicked()
    {


        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
        {
            Close();
        }
        else if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
        {
            currentPhase = EManualGeometryCreationPhase.POINT_PLACING;
            phaseLabel.text = "Point Placing";
            savedElementsLabel.text = "Saved Points: " + savedPoints.Count.ToString();
            ResetSavedPolygons();
            ResetCurrentTextureToOriginal();
            ApplySavedPointsOnTexture();
        }
    }

    /// <summary>
    /// Does nothing unless both the texture item and its geometry data exist. The loaded geometry
    /// is mapped onto the texture already open, and textureItem is not changed, so a later export
    /// is recorded against the open item.
    /// </summary>
    private void OnLoadClicked()
    {
        int textureItemID = loadFromTextureItemIDField.value;
        if (ScpLibManager.GetTextureLib().GetTextureItemByID(textureItemID) == null)
        {
            return;
        }

        if (ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().FindGeometryDataFromTextureItemID(textureItemID, 2) == null)
        {
            return;
        }

        ResetCurrentTextureToOriginal();
        ResetSavedPoints();
        ResetLastAimedPixel();
        ResetSavedPolygons();

        TryLoadGeometryData(textureItemID);
    }

    /// <summary>
    /// Ignores clicks on an existing point, so savedPoints never holds the same pixel twice through
    /// this path.
    /// </summary>
    private void TryAddPoint()
    {
        if (aimedPixel == -Vector2Int.one)
            return;

        if (GetSavedPointFromPixel(aimedPixel) != null)
            return;

        SavePoint(aimedPixel, lastAimedPixelColor);
        lastAimedPixelColor = Color.red;
    }

    /// <summary>
    /// Removing a point does not touch polygons; in point placing, no polygons exist because
    /// entering it through Back clears them.
    /// </summary>
    private void TryRemovePoint()
    {
        if (aimedPixel == -Vector2Int.one)
            return;
        ManualGeometrySavedPoint savedPoint = GetSavedPointFromPixel(aimedPixel);
        if (savedPoint == null)
            return;

        RemovePoint(aimedPixel);
        lastAimedPixelColor = savedPoint.initialColor;
    }

    /// <summary>
    /// Linear search by exact pixel match; returns the first match, or null.
    /// </summary>
    public ManualGeometrySavedPoint GetSavedPointFromPixel(Vector2Int pointToCheck)
    {
        foreach (var savedPoint in savedPoints)
        {
            if (savedPoint.pixelCoord == pointToCheck)
            {
                return savedPoint;
            }
        }

        return null;
    }

    /// <summary>
    /// Updates the count label only in point placing, so points added while loading do not change
    /// it.
    /// </summary>
    private void SavePoint(Vector2Int newPoint, Color newColor)
    {
        savedPoints.Add(new ManualGeometrySavedPoint(newPoint, newColor));
        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
            savedElementsLabel.text = "Saved Points: " + savedPoints.Count.ToString();
    }

    private void RemovePoint(Vector2Int pointToRemove)
    {
        ManualGeometrySavedPoint savedPoint = GetSavedPointFromPixel(pointToRemove);

        if (savedPoint != null)
        {
            savedPoints.Remove(savedPoint);
        }

        if (currentPhase == EManualGeometryCreationPhase.POINT_PLACING)
            savedElementsLabel.text = "Saved Points: " + savedPoints.Count.ToString();
    }

    /// <summary>
    /// Only saved points can become polygon vertices. Clicking the first vertex again closes and
    /// saves the polygon; clicking any other vertex already in it does nothing. The first vertex is
    /// painted magenta and later ones yellow.
    /// </summary>
    private void TryAddPointToPolygon()
    {
        if (aimedPixel == -Vector2Int.one)
            return;
        if (GetSavedPointFromPixel(aimedPixel) == null)
            return;
        if (currentPolygon == null)
            currentPolygon = new ManualGeometrySavedPolygon(new List<Vector2Int>());

        if (currentPolygon.pixelCoords.Count > 0 && currentPolygon.pixelCoords[0] == aimedPixel)
        {
            SavePolygon();
            return;
        }
        if (currentPolygon.pixelCoords.Contains(aimedPixel))
            return;

        currentPolygon.pixelCoords.Add(aimedPixel);

        Color color = currentPolygon.pixelCoords.Count <= 1 ? Color.magenta : Color.yellow;
        currentTexture.SetPixel(aimedPixel.x, aimedPixel.y, color);

        // Apply the changes to the texture
        currentTexture.Apply();
        // Forget the last aimed pixel so its new color is kept
        lastAimedPixel = -Vector2Int.one;
    }

    /// <summary>
    /// Removes the clicked vertex and every vertex after it, repainting each red. For example, with
    /// [A, B, C, D], clicking B removes D, then C, then B, leaving [A]; clicking A empties the list
    /// and ends the polygon.
    /// </summary>
    private void TryRemovePointFromPolygon()
    {
        if (aimedPixel == -Vector2Int.one)
            return;
        if (GetSavedPointFromPixel(aimedPixel) == null)
            return;
        if (currentPolygon == null)
            return;
        if (!currentPolygon.pixelCoords.Contains(aimedPixel))
            return;


        int index = currentPolygon.pixelCoords.IndexOf(aimedPixel);
        while (currentPolygon.pixelCoords.Count > index)
        {
            Vector2Int pixelCoord = currentPolygon.pixelCoords[currentPolygon.pixelCoords.Count - 1];
            currentPolygon.pixelCoords.Remove(pixelCoord);

            // Reset the pixel to the saved point color
            currentTexture.SetPixel(pixelCoord.x, pixelCoord.y, Color.red);
        }
        if (currentPolygon.pixelCoords.Count == 0)
            currentPolygon = null;

        // Apply the changes to the texture
        currentTexture.Apply();
        // Forget the last aimed pixel so its new color is kept
        lastAimedPixel = -Vector2Int.one;
    }

    /// <summary>
    /// Only works with no polygon in progress and with the cursor on a saved point; deletes the
    /// first saved triangle that GeometryHelper.IsPointInsidePolygon reports as containing that
    /// point, using a 0.0001 tolerance.
    /// </summary>
    private void TryDeletePolygon()
    {
        if (aimedPixel == -Vector2Int.one)
            return;
        if (GetSavedPointFromPixel(aimedPixel) == null)
            return;
        if (currentPolygon != null)
            return;

        ManualGeometrySavedPolygon polygonToDelete = null;
        foreach (var polygon in savedPolygons)
        {
            if (GeometryHelper.IsPointInsidePolygon(polygon.pixelCoords, aimedPixel, 0.0001f))
            {
                polygonToDelete = polygon;
                break;
            }
        }

        if (polygonToDelete == null)
            return;

        DeletePolygon(polygonToDelete);
    }

    /// <summary>
    /// GeometryHelper.Triangulate returns indices into the polygon's vertex list in groups of
    /// three. Each group becomes a separate saved triangle, reversed when needed so that
    /// IsPolygonClockwise holds for it. Each triangle is painted as it is added, using the color
    /// its index in savedPolygons selects.
    /// </summary>
    private void SavePolygon()
    {
        if (currentPolygon == null)
            return;

        // Triangulate the polygon
        List<int> trianglesAsIndexes = GeometryHelper.Triangulate(currentPolygon.pixelCoords);

        for (int i = 0; i < trianglesAsIndexes.Count; i += 3)
        {
            List<Vector2Int> trianglePixelCoords = new List<Vector2Int>();
            for (int j = 0; j < 3; j++)
            {
                trianglePixelCoords.Add(currentPolygon.pixelCoords[trianglesAsIndexes[i + j]]);
            }

            // Make sure the triangles are clockwise

            if (!GeometryHelper.IsPolygonClockwise(trianglePixelCoords))
            {
                trianglePixelCoords.Reverse();
            }

            ManualGeometrySavedPolygon triangle = new ManualGeometrySavedPolygon(trianglePixelCoords);
            Color color = polygonColorSequence[savedPolygons.Count % polygonColorSequence.Count];
            Texturer.PaintPolygonOnTexture(currentTexture, triangle.pixelCoords.ToArray(), color);
            savedPolygons.Add(triangle);
        }
        ApplySavedPointsOnTexture();
        currentPolygon = null; // Reset the polygon
        if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
            savedElementsLabel.text = "Saved Polygons: " + savedPolygons.Count.ToString();
    }

    /// <summary>
    /// Repaints from scratch because painted fills cannot be undone in place; the remaining
    /// triangles may change color because their indices shift.
    /// </summary>
    private void DeletePolygon(ManualGeometrySavedPolygon polygonToDelete)
    {
        if (polygonToDelete == null)
            return;

        savedPolygons.Remove(polygonToDelete);

        ResetCurrentTextureToOriginal();
        ApplySavedPolygonsOnTexture();
        ApplySavedPointsOnTexture();

        if (currentPhase == EManualGeometryCreationPhase.POLYGONS_CREATION)
            savedElementsLabel.text = "Saved Polygons: " + savedPolygons.Count.ToString();
    }

    /// <summary>
    /// UVs divide pixel coordinates by the texture size, but a pixel in the last column or row is
    /// pushed one step further so the edge reaches exactly 1. With a width of 100, x = 99 gives
    /// 100/100 = 1.0, while x = 50 gives 0.5. Triangle indices are each vertex's position in
    /// savedPoints, found with IndexOf. Heights are the red channel of originalTexture at each
    /// vertex pixel. The new element gets ID -1, the item name plus "_Manual", no categories and an
    /// empty description.
    /// </summary>
    private void ExportGeometryData()
    {
        int textureWidth = currentTexture.width;
        int textureHeight = currentTexture.height;

        List<Vector2Int> pixelVertices = new List<Vector2Int>();
        List<Vector2> uvVertices = new List<Vector2>();
        List<int> triangles = new List<int>();
        List<float> verticesHeights = new List<float>();

        foreach (ManualGeometrySavedPoint savedPoint in savedPoints)
        {
            int x = savedPoint.pixelCoord.x;
            int y = savedPoint.pixelCoord.y;

            if (x == textureWidth - 1)
                x++;
            if (y == textureHeight - 1)
                y++;

            Vector2 uv = new Vector2((float)x / textureWidth, (float)y / textureHeight);
            uvVertices.Add(uv);
            pixelVertices.Add(savedPoint.pixelCoord);
        }

        // Every saved polygon holds exactly three coordinates, from SavePolygon or loading, so
        // exactly three indices are read.
        foreach (ManualGeometrySavedPolygon savedPolygon in savedPolygons)
        {
            for (int i = 0; i < 3; i++)
            {
                int index = pixelVertices.IndexOf(savedPolygon.pixelCoords[i]);
                triangles.Add(index);
            }
        }

        foreach (Vector2Int pixelVertex in pixelVertices)
        {
            float rHeight = originalTexture.GetPixel(pixelVertex.x, pixelVertex.y).r;
            verticesHeights.Add(rHeight);
        }

        int geometryDataParamsID = ScpGeometryDataParams.GetBasicGeometryDataParamsID();

        ScpTextureGeometryData newGeometryData = new ScpTextureGeometryData(-1, textureItem.GetName() + "_Manual", textureItem.GetID(),
            uvVertices.ToArray(), verticesHeights.ToArray(), triangles.ToArray(), geometryDataParamsID, (new List<int>()), "");

        // Draws the new triangles as debug lines for 5 seconds before the data is added to the
        // library.
        newGeometryData.DebugTriangulation(5f);
        ScpLibManager.GetLibOfType<ScpTextureGeometryDataLib>().AddLibElement(newGeometryData);
    }
}

/// <summary>
/// Serializable library element holding a mesh over a texture item: UVs and heights are parallel
/// arrays with one entry per vertex, and triangles holds vertex indices in groups of three.
/// </summary>
[System.Serializable]
public class ScpTextureGeometryData : ScpLibElement
{
    /// <summary>
    /// The fields marked SerializeField are saved; the texture fields and errorString below are
    /// private without that attribute, so Unity does not serialize them.
    /// </summary>
    [SerializeField]
    private int textureItemID;
    [SerializeField]
    private Vector2[] verticesUVs;
    [SerializeField]
    private float[] verticesHeights;
    [SerializeField]
    private int[] triangles;
    [SerializeField]
    private int geometryDataParamsID;

    // Generated on demand Variables
    private Texture2D normalMapTexture;
    /// <summary>
    /// Held only in memory and set through the setters below.
    /// </summary>
    private Texture2D heightMapTexture;
    private Texture2D zoneMapTexture;
    private Texture2D simplifiedZoneMapTexture;
    private Texture2D heightSlicesTexture;
    private Texture2D geometryMapTexture;

    private string errorString = "";

    #region Getters and Setters

    public int GetTextureItemID()
    {
        return textureItemID;
    }

    public void SetTextureItemID(int textureItemID)
    {
        this.textureItemID = textureItemID;
    }

    /// <summary>
    /// Returns the stored array itself, so a caller changing its contents changes this element.
    /// </summary>
    public Vector2[] GetVerticesUVs()
    {
        return verticesUVs;
    }

    /// <summary>
    /// Stores the reference passed in without checking that its length matches verticesHeights.
    /// </summary>
    public void SetVerticesUVs(Vector2[] vertices)
    {
        this.verticesUVs = vertices;
    }

    public float[] GetVerticesHeights()
    {
        return verticesHeights;
    }

    public void SetVerticesHeights(float[] verticesHeights)
    {
        this.verticesHeights = verticesHeights;
    }

    public int[] GetTriangles()
    {
        return triangles;
    }

    public void SetTriangles(int[] triangles)
    {
        this.triangles = triangles;
    }

    public int GetGeometryDataParamsID()
    {
        return geometryDataParamsID;
    }

    public void SetGeometryDataParamsID(int geometryDataParamsID)
    {
        this.geometryDataParamsID = geometryDataParamsID;
    }

    public Texture2D GetNormalMapTexture()
    {
        return normalMapTexture;
    }

    public void SetNormalMapTexture(Texture2D normalMapTexture)
    {
        this.normalMapTexture = normalMapTexture;
    }

    public Texture2D GetHeightMapTexture()
    {
        return heightMapTexture;
    }

    public void SetHeightMapTexture(Texture2D heightMapTexture)
    {
        this.heightMapTexture = heightMapTexture;
    }

    public Texture2D GetZoneMapTexture()
    {
        return zoneMapTexture;
    }

    public void SetZoneMapTexture(Texture2D zoneMapTexture)
    {
        this.zoneMapTexture = zoneMapTexture;
    }

    public Texture2D GetSimplifiedZoneMapTexture()
    {
        return simplifiedZoneMapTexture;
    }

    public void SetSimplifiedZoneMapTexture(Texture2D simplifiedZoneMapTexture)
    {
        this.simplifiedZoneMapTexture = simplifiedZoneMapTexture;
    }

    public Texture2D GetHeightSlicesTexture()
    {
        return heightSlicesTexture;
    }

    public void SetHeightSlicesTexture(Texture2D heightSlicesTexture)
    {
        this.heightSlicesTexture = heightSlicesTexture;
    }

    public Texture2D GetGeometryMapTexture()
    {
        return geometryMapTexture;
    }

    public void SetGeometryMapTexture(Texture2D geometryMapTexture)
    {
        this.geometryMapTexture = geometryMapTexture;
    }

    public string GetErrorString()
    {
        return errorString;
    }

    public void SetErrorString(string errorString)
    {
        this.errorString = errorString;
    }

    #endregion

    #region Constructors

    /// <summary>
    /// The base constructor takes description before categoryIDs, the reverse of this constructor's
    /// parameter order; errorString starts empty.
    /// </summary>
    public ScpTextureGeometryData(int elementID, string elementName, int textureItemID, Vector2[] verticesUVs,
    float[] verticesHeights, int[] triangles, int geometryDataParamsID, List<int> categoryIDs, string description)
        : base(elementID, elementName, description, categoryIDs)
    {
        this.textureItemID = textureItemID;
        this.verticesUVs = verticesUVs;
        this.verticesHeights = verticesHeights;
        this.triangles = triangles;
        this.geometryDataParamsID = geometryDataParamsID;
        this.errorString = "";
    }

    #endregion

    /// <summary>
    /// Lists the texture item ID, then each UV, then each triangle index, with vertices and
    /// triangles on separate lines.
    /// </summary>
    public string GetDebugString()
    {
        string debugString = "TextureItemID: " + textureItemID + "\n";
        debugString += "Vertices: ";
        foreach (var vertex in verticesUVs)
        {
            debugString += vertex + " ";
        }

        debugString += "\nTriangles: ";
        foreach (var triangle in triangles)
        {
            debugString += triangle + " ";
        }

        return debugString;
    }

    /// <summary>
    /// Draws each triangle's three edges in UV coordinates, with one random color per triangle
    /// picked by i / 3, visible for the given number of seconds.
    /// </summary>
    public void DebugTriangulation(float duration)
    {
        List<Color> colors = UnityExtensions.GetRandomColorSequence(triangles.Length / 3);

        for (int i = 0; i < triangles.Length; i += 3)
        {

            Vector2 point1 = verticesUVs[triangles[i]];
            Vector2 point2 = verticesUVs[triangles[i + 1]];
            Vector2 point3 = verticesUVs[triangles[i + 2]];

            Debug.DrawLine(point1, point2, colors[i / 3], duration);
            Debug.DrawLine(point2, point3, colors[i / 3], duration);
            Debug.DrawLine(point3, point1, colors[i / 3], duration);
        }
    }
}
