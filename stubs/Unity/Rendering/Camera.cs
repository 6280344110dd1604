// Stand-in for UnityEngine.Camera (Unity engine, not available outside the editor): real projection maths, nothing rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float _aspect = float.NaN;

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }

        // Screen width / height unless set.
        public float aspect
        {
            get => float.IsNaN(_aspect) ? (float)Screen.width / Screen.height : _aspect;
            set => _aspect = value;
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The first enabled, active camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera != null && camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public void Render()
        {
        }

        //-------------- PROJECTION --------------
        // Camera local space: +z along transform.forward. Screen pixels: origin bottom-left.

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector2 ndc = ScreenToNdc(pos);
            Transform t = transform;
            if (orthographic)
            {
                Vector3 local = new Vector3(ndc.x * HalfWidth(), ndc.y * HalfHeight(), nearClipPlane);
                return new Ray(t.position + t.rotation * local, t.rotation * Vector3.forward);
            }
            Vector3 dir = new Vector3(ndc.x * HalfWidth(), ndc.y * HalfHeight(), 1f);
            return new Ray(t.position + t.rotation * (dir * nearClipPlane), (t.rotation * dir).normalized);
        }

        // z of the result: distance in world units in front of the camera plane.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float scale = orthographic ? 1f : local.z;
            float x = local.x / (HalfWidth() * scale);
            float y = local.y / (HalfHeight() * scale);
            return new Vector3((x + 1f) * 0.5f * pixelWidth, (y + 1f) * 0.5f * pixelHeight, local.z);
        }

        // z of the input: distance in world units in front of the camera plane.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 ndc = ScreenToNdc(position);
            float scale = orthographic ? 1f : position.z;
            Vector3 local = new Vector3(ndc.x * HalfWidth() * scale, ndc.y * HalfHeight() * scale, position.z);
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        private Vector2 ScreenToNdc(Vector3 pos)
        {
            return new Vector2(pos.x / pixelWidth * 2f - 1f, pos.y / pixelHeight * 2f - 1f);
        }

        // Half the view's height (and width) at depth 1 in perspective, the fixed half size when orthographic.
        private float HalfHeight()
        {
            return orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        private float HalfWidth()
        {
            return HalfHeight() * aspect;
        }
    }
}
