/*
 * Handles one draggable corner marker placed over a texture image in the UI. A click on an
 * unselected corner only reports it through the select callback, while clicks on a selected corner
 * toggle dragging; during a drag, Update moves the corner to the mouse each frame, optionally
 * snapped to a grid over the image supplied by the parent TextureImporterDisplayer. Corners are
 * siblings that form a closed loop in sibling order, and each one owns an edge object stretched
 * toward the next sibling, so EnableEdges toggles both edges that touch this corner.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextureCorner : MonoBehaviour
{
    public delegate void TextureCornerCallback(TextureCorner textureCorner);
    //Variables
    private TextureImporterDisplayer textureImporterDisplayer;

    [SerializeField] GameObject textureIteEdgePrefab;
    /// <summary>
    /// Created on the first UpdateTextureItemEdges call and parented to this corner; until then
    /// EnableEdge does nothing.
    /// </summary>
    GameObject edgeInstance;

    /// <summary>
    /// Scale captured in Awake, or at the first UpdateDisplay if still zero; while dragging, the
    /// corner shrinks to this times sizeFactor, a tenth by default.
    /// </summary>
    Vector3 initialSize;
    [SerializeField] float sizeFactor = 0.1f;

    bool isSelected=false;
    /// <summary>
    /// When false, OnClicked ignores every click.
    /// </summary>
    bool canBeSelected = true;
    bool isBeingDragged = false;
    //callbacks

    TextureCornerCallback onSelectCallback;
    TextureCornerCallback onBeginDragCallback;
    TextureCornerCallback onEndDragCallback;

    //setters and getters

    public bool IsSelected()
    {
        return isSelected;
    }
    public void SetSelected(bool newSelected)
    {
        // Does not refresh the colour; call UpdateDisplay afterwards.
        isSelected = newSelected;
    }
    
    public bool GetCanBeSelected()
    {
        return canBeSelected;
    }
    public void SetCanBeSelected(bool newCanBeSelected)
    {
        canBeSelected = newCanBeSelected;
    }

    public bool IsBeingDragged()
    {
        return isBeingDragged;
    }
    public void SetBeingDragged(bool newBeingDragged)
    {
        isBeingDragged = newBeingDragged;
    }

    public void SetOnSelectCallBack(TextureCornerCallback newTextureCornerCallback)
    {
        onSelectCallback = newTextureCornerCallback;
    }
    public void SetOnBeginDragCallBack(TextureCornerCallback newTextureCornerCallback)
    {
        onBeginDragCallback = newTextureCornerCallback;

    }
    public void SetOnEndDragCallBack(TextureCornerCallback newTextureCornerCallback)
    {
        onEndDragCallback = newTextureCornerCallback;
    }

    void Awake()
    {
        textureImporterDisplayer = GetComponentInParent<TextureImporterDisplayer>();
        if(initialSize == Vector3.zero)
        {
            initialSize = transform.localScale;
        }
    }
    // Update is called once per frame
    void Update()
    {
        if (isBeingDragged)
        {
            UpdatePos();
        }
    }
    public void UpdatePos()
    {
        Canvas canvas = GetComponentInParent<Canvas>();  // Assurez-vous que le script est placé sur un élément de l'interface utilisateur dans un Canvas.
        Vector2 localMousePosition;

        // Convertir les coordonnées de la souris en coordonnées locales de l'interface utilisateur.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            Input.mousePosition,
            canvas.worldCamera,
            out localMousePosition);
        // Converted back to world space because transform.position and the image corners used for
        // snapping are world positions.
        localMousePosition = canvas.transform.TransformPoint(localMousePosition);
        localMousePosition = ApplySnapping(localMousePosition);


        // Placez l'élément à la position de la souris sur l'interface.
        transform.position = localMousePosition;
    }
    Vector2 ApplySnapping(Vector2 pos)
    {
        // Without a displayer or with snapping off, the corner follows the mouse exactly.
        if(textureImporterDisplayer == null || !textureImporterDisplayer.IsTextureCornerSnappingToggled())
        {
            return pos;
        }

        float subdivisions = textureImporterDisplayer.GetTextureCornerSnappingSubdivisions();
        textureImporterDisplayer.GetTextureImageComp();

        

        Vector2 bottomLeft = textureImporterDisplayer.GetImageBottomLeftCorner().transform.position;
        Vector2 imageSize = textureImporterDisplayer.GetImageTopRightCorner().transform.position- textureImporterDisplayer.GetImageBottomLeftCorner().transform.position;

        Vector2 minSubdivisionLenColl;
        minSubdivisionLenColl.x = imageSize.x / subdivisions;
        minSubdivisionLenColl.y = imageSize.y / subdivisions;

        // Snaps relative to the image's bottom-left corner: with bottom-left (100,50), size
        // (400,200) and 4 subdivisions, cells are 100 by 50, so a mouse at (237,121) becomes
        // (137,71), rounds to (100,50) and ends at (200,100).
        pos -= bottomLeft;
        pos.x = Mathf.Round(pos.x / minSubdivisionLenColl.x) * minSubdivisionLenColl.x;
        pos.y = Mathf.Round(pos.y / minSubdivisionLenColl.y) * minSubdivisionLenColl.y;

        // Clamping keeps the snapped corner on the image even when the mouse is outside it.
        pos.x = Mathf.Clamp(pos.x, 0, imageSize.x);
        pos.y = Mathf.Clamp(pos.y, 0, imageSize.y);

        pos += bottomLeft;

        return pos;
    }
    public void OnClicked()
    {
        if (!GetCanBeSelected())
        {
            return;
        }
        // Clicks alternate between starting and ending a drag, and each callback fires after the
        // state change, so its handler sees the new state.
        if (isSelected)
        {
            if (isBeingDragged)
            {
                SetBeingDragged(false);
                onEndDragCallback?.Invoke(this);
            }
            else
            {
                SetBeingDragged(true);
                onBeginDragCallback?.Invoke(this);
            }
        }
        else
        {
            // isSelected is left unchanged here; the handler decides whether to select.
            onSelectCallback?.Invoke(this);
        }
        UpdateDisplay();
    }
    public void UpdateDisplay()
    {
        if (initialSize == Vector3.zero)
        {
            initialSize = transform.localScale;
        }
        if(isBeingDragged)
        {
            transform.localScale = initialSize*sizeFactor;
        }
        else
        {   
            transform.localScale = initialSize;
        }
        // Blue marks a selected corner, red any other.
        GetComponent<Image>().color = isSelected ? Color.blue : Color.red;
    }

    GameObject GetNextTextureItemCorner()
    {
        
        Transform parentTransform = transform.parent;

        // Wraps around, so with four siblings the corner at index 3 links to index 0.
        int nextIndex = (transform.GetSiblingIndex() + 1) % parentTransform.childCount;
        return parentTransform.GetChild(nextIndex).gameObject;

    }
    GameObject GetPreviousTextureItemCorner()
    {
        
        Transform parentTransform = transform.parent;


        // The first sibling's previous corner is the last one, closing the loop.
        int nextIndex = transform.GetSiblingIndex() - 1;
        if (nextIndex < 0)
        {
            nextIndex = parentTransform.childCount - 1;
        }
        return parentTransform.GetChild(nextIndex).gameObject;

    }
    public void EnableEdges(bool bEnable)
    {
        EnableEdge(bEnable);

        GameObject prevCorner = GetPreviousTextureItemCorner();
        if(prevCorner == null ) { return; }
        prevCorner.GetComponent<TextureCorner>().EnableEdge(bEnable);
    }
    public void EnableEdge(bool bEnable)
    {
        
        if(edgeInstance != null)
        {
            edgeInstance.SetActive(bEnable);
        }
    }
    public void UpdateTextureItemEdges()
    {
        GameObject nextCorner = GetNextTextureItemCorner();
        if(edgeInstance == null)
        {
            edgeInstance = Instantiate(textureIteEdgePrefab, transform);
        }
        // Reactivates a reused edge in case EnableEdge hid it.
        edgeInstance.SetActive(true);
        // Calculer la position au milieu entre les deux points
        Vector3 midpoint = (nextCorner.transform.position + transform.position) / 2f;

        // Positionner l'objet enfant.
        edgeInstance.transform.position = midpoint;

        // Faire en sorte que l'objet enfant regarde l'autre point.
        edgeInstance.transform.rotation = Quaternion.LookRotation(Vector3.forward, nextCorner.transform.position - transform.position);

        // Ajuster la taille de l'objet enfant en fonction de la distance entre les points.
        float distance = Vector3.Distance(nextCorner.transform.position, transform.position);
        // X and Z keep the prefab's scale, and the Y scale is set to the world distance between
        // the corners; because the edge is a child of this corner, the corner's own scale also
        // multiplies it.
        edgeInstance.transform.localScale = new Vector3(edgeInstance.transform.localScale.x, distance, edgeInstance.transform.localScale.z);
    }
}
