// Stand-in for UnityEngine.Canvas, RectTransform and RectTransformUtility (uGUI layout side of the Unity engine), not available outside the editor.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class RectTransform : Transform
    {
    }

    public static class RectTransformUtility
    {
        // The screen point is cast onto the rectangle's plane (its local z = 0): along +z from in front of the canvas for an
        // overlay canvas (no camera), else along the camera's ray through that point; the hit is returned in the rectangle's local space.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
            {
                return false;
            }
            Ray ray = cam == null
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
                : cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float distance))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }
    }
}
