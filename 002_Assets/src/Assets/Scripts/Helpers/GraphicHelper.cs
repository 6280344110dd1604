/*
 * Debug drawing and mouse-position helpers. The Draw methods turn shapes into Debug.DrawLine
 * segments that stay visible for the given duration. The DrawPolygon overloads funnel 2D points
 * and missing offsets into the List<Vector3> version that draws the edges, which DrawCircle also
 * uses. The mouse helpers convert Input.mousePosition into screen or image fractions with (0, 0)
 * at the bottom left, and GetImagePixelUnderMouse scales the image fraction by the background
 * texture's pixel size.
 */
using System.Collections.Generic;
using ByteCobra.Logging;
using UnityEngine;
using UnityEngine.UIElements;

public static class GraphicHelper
{
        public static void DrawWireCube(Vector3 center, Vector3 halfExtent, Color color, float duration)
    {
        // halfExtent is half the edge length on each axis, so a halfExtent of (1, 1, 1) draws a
        // cube 2 units wide.
        Vector3[] points = new Vector3[8]; // Cube points

        // Define the 8 corners of the cube relative to center
        points[0] = center + new Vector3(-halfExtent.x, -halfExtent.y, -halfExtent.z); // Bottom-left-back
        points[1] = center + new Vector3(halfExtent.x, -halfExtent.y, -halfExtent.z);  // Bottom-right-back
        points[2] = center + new Vector3(halfExtent.x, -halfExtent.y, halfExtent.z);   // Bottom-right-front
        points[3] = center + new Vector3(-halfExtent.x, -halfExtent.y, halfExtent.z);  // Bottom-left-front
        points[4] = center + new Vector3(-halfExtent.x, halfExtent.y, -halfExtent.z);  // Top-left-back
        points[5] = center + new Vector3(halfExtent.x, halfExtent.y, -halfExtent.z);   // Top-right-back
        points[6] = center + new Vector3(halfExtent.x, halfExtent.y, halfExtent.z);    // Top-right-front
        points[7] = center + new Vector3(-halfExtent.x, halfExtent.y, halfExtent.z);   // Top-left-front

        // Draw the 12 lines of the cube
        Debug.DrawLine(points[0], points[1], color, duration); // Bottom back
        Debug.DrawLine(points[1], points[2], color, duration); // Bottom right
        Debug.DrawLine(points[2], points[3], color, duration); // Bottom front
        Debug.DrawLine(points[3], points[0], color, duration); // Bottom left
        
        Debug.DrawLine(points[4], points[5], color, duration); // Top back
        Debug.DrawLine(points[5], points[6], color, duration); // Top right
        Debug.DrawLine(points[6], points[7], color, duration); // Top front
        Debug.DrawLine(points[7], points[4], color, duration); // Top left
        
        Debug.DrawLine(points[0], points[4], color, duration); // Vertical back left
        Debug.DrawLine(points[1], points[5], color, duration); // Vertical back right
        Debug.DrawLine(points[2], points[6], color, duration); // Vertical front right
        Debug.DrawLine(points[3], points[7], color, duration); // Vertical front left
    }

    public static void DrawRectangle(Vector3 worldOrigin, Vector2 size, Vector3 worldHorizontalDirection, Vector3 worldVerticalDirection, Color color, float duration)
    {
        // Normalizing first makes size the edge lengths in world units, no matter how long the
        // given direction vectors are; worldOrigin is the bottom-left corner.
        Vector3 horizontalDirection = worldHorizontalDirection.normalized * size.x;
        Vector3 verticalDirection = worldVerticalDirection.normalized * size.y;
        
        Vector3 bottomLeft = worldOrigin;
        Vector3 topLeft = worldOrigin + verticalDirection;
        Vector3 topRight = worldOrigin + verticalDirection + horizontalDirection;
        Vector3 bottomRight = worldOrigin + horizontalDirection;
        
        Debug.DrawLine(topLeft, topRight, color, duration);
        Debug.DrawLine(topRight, bottomRight, color, duration);
        Debug.DrawLine(bottomRight, bottomLeft, color, duration);
        Debug.DrawLine(bottomLeft, topLeft, color, duration);
    }
    
    public static void DrawPolygon(List<Vector2> points2D, Color color, float duration, bool isClosedPolygon = true)
    {
        DrawPolygon(points2D, color, duration, Vector3.zero, isClosedPolygon);
    }

    public static void DrawPolygon(List<Vector2> points2D, Color color, float duration, Vector3 offset, bool isClosedPolygon = true)
    {
        List<Vector3> points3D = new List<Vector3>();
        foreach (Vector2 point2D in points2D)
        {
            // 2D points are placed in the z = 0 plane before the offset is added.
            points3D.Add(new Vector3(point2D.x, point2D.y, 0));
        }
        DrawPolygon(points3D, color, duration, offset, isClosedPolygon);
    }
    
    public static void DrawPolygon(List<Vector3> points, Color color, float duration, bool isClosedPolygon = true)
    {
        DrawPolygon(points, color, duration, Vector3.zero, isClosedPolygon);
    }
    
    public static void DrawPolygon(List<Vector3> points, Color color, float duration, Vector3 offset, bool isClosedPolygon = true)
    {
        // Draws each edge from a point to the next, so N points give N - 1 segments here.
        for (int i = 0; i < points.Count - 1; i++) 
        {   
            Debug.DrawLine(points[i] + offset, points[i + 1] + offset, color, duration);
        }

        if (!isClosedPolygon)
        {
            Debug.DrawLine(points[points.Count - 1] + offset, points[0] + offset, color, duration);
        }
    }
    
    public static void DrawCircle(Vector3 worldCenter, Vector3 circleWorldNormal, float radius, Color color, float duration, int segments = 32)
    {
        // Two perpendicular in-plane axes come from crossing the normal with (1, 1, 1) and then
        // with that result. A normal parallel to (1, 1, 1) gives a zero cross product, which
        // normalizes to zero, so every point lands on the center.
        Vector3 arbitraryAxis = Vector3.Cross(circleWorldNormal, Vector3.one).normalized;
        Vector3 crossVector = Vector3.Cross(circleWorldNormal, arbitraryAxis).normalized;
        
        // Draw the normal
        Debug.DrawLine(worldCenter, worldCenter + circleWorldNormal * radius, Color.green, duration);
        // Draw the cross vector
        Debug.DrawLine(worldCenter, worldCenter + arbitraryAxis * radius, Color.red, duration);
        Debug.DrawLine(worldCenter, worldCenter + crossVector * radius, Color.red, duration);
        // Draw the circle
        Vector3[] points = new Vector3[segments];
        for (int i = 0; i < segments; i++)
        {
            // Angles are evenly spaced: with 32 segments each step is 2π/32, about 0.196 radians.
            // Point i lies radius away along the cosine and sine of i steps, in the plane spanned
            // by the two axes.
            float radians = 2 * Mathf.PI * i / segments;
            Vector2 direction = new Vector2(Mathf.Cos(radians) * radius, Mathf.Sin(radians) * radius);
            
            Vector3 p = worldCenter + arbitraryAxis * direction.x + crossVector * direction.y;
            points[i] = p;
        }
        
        DrawPolygon(new List<Vector3>(points), color, duration, Vector3.zero, false);
    
    }

    public static void DrawLineOnScreen(Vector2 screenPositionFrom, Vector2 screenPositionTo, Color color,
        float duration)
    {
        Camera cam = Camera.main;
        // Screen points are placed at 1.1 times the near clip distance, so the line lies just
        // beyond the near plane rather than on it.
        Vector3 worldPosFrom = cam.ScreenToWorldPoint(new Vector3(screenPositionFrom.x, screenPositionFrom.y, cam.nearClipPlane * 1.1f));
        Vector3 worldPosTo = cam.ScreenToWorldPoint(new Vector3(screenPositionTo.x, screenPositionTo.y, cam.nearClipPlane * 1.1f));
        
        Debug.DrawLine(worldPosFrom, worldPosTo, color, duration);
    }

    public static Vector2 GetMouseScreenPositionPercentage()
    {
        Vector2 mousePosition = Input.mousePosition;
        // bottom left is 0, 0
        // top right is 1, 1
        mousePosition.x /= Screen.width;
        // At 1920 by 1080, a mouse at (960, 270) gives (0.5, 0.25).
        mousePosition.y /= Screen.height;
        return mousePosition;
    }
    
    public static Vector2 GetMousePositionPercentageOnImage(UIDocument uiDocument, VisualElement image, out bool isCursorOutsideOfImage)
    {
        float height = Screen.height;

        Vector2 mousePosition = Input.mousePosition;
        // Input.mousePosition has its origin at the bottom left, while UI Toolkit panel
        // coordinates start at the top left, so y is flipped before
        // RuntimePanelUtils.ScreenToPanel.
        mousePosition.y = height - mousePosition.y;
        
        Vector2 mousePositionOnCanvas = RuntimePanelUtils.ScreenToPanel(uiDocument.rootVisualElement.panel, mousePosition);
        
        Vector2 mousePositionOnImage = image.WorldToLocal(mousePositionOnCanvas);
        
        float imageWidth = image.layout.width;
        float imageHeight = image.layout.height;

        // Flipped back so the image fraction uses the same bottom-left origin as
        // GetMouseScreenPositionPercentage.
        mousePositionOnImage.y = imageHeight - mousePositionOnImage.y;
        mousePositionOnImage = new Vector2(mousePositionOnImage.x / imageWidth, mousePositionOnImage.y / imageHeight);

        // check if cursor is outside of image
        isCursorOutsideOfImage = mousePositionOnImage.x < 0 || mousePositionOnImage.x > 1 || mousePositionOnImage.y < 0 || mousePositionOnImage.y > 1;
        mousePositionOnImage = mousePositionOnImage.Clamp(0, 1);
        
        return mousePositionOnImage;
    }
    
    public static Vector2Int GetImagePixelUnderMouse(UIDocument uiDocument, VisualElement image, out bool isCursorOutsideOfImage)
    {
        // Pixel sizes come from the element's background image texture, not its layout size.
        Texture2D imageTexture = image.style.backgroundImage.value.texture;
        Vector2 mousePosition = GetMousePositionPercentageOnImage(uiDocument, image, out isCursorOutsideOfImage);
        
        // Truncating fraction times size gives the pixel index, e.g. 0.25 on a 512-pixel-wide
        // texture is column 128.
        int x = (int)(mousePosition.x * imageTexture.width);
        int y = (int)(mousePosition.y * imageTexture.height);

        Log.Debug($"Mouse position on image: {x}, {y}");
        
        return new Vector2Int(x, y);
    }
}
