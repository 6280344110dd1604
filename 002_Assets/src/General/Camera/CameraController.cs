/*
 * Keeps one camera rig for each camera mode, perspective or orthographic, and lets callers fetch,
 * switch and aim these rigs. GetRef looks for the rig of a mode among the CameraController
 * instances found in the scene. When none is found, it builds the missing rigs under a shared
 * parent and then looks again. SwitchToCameraMode enables and tags MainCamera on the matching rig,
 * and disables and untags the others. Each rig caches its child cameras in Awake, so later mode
 * and view settings act on that cached list. FocusOnObject frames a target from the world bounds
 * of its meshes, placing the camera differently for each mode.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Camera rig of one camera mode (perspective or orthographic). The rigs are children of "Cameras",
/// created on demand; the one in use is enabled and tagged MainCamera.
/// </summary>
public class CameraController : MonoBehaviour
{
    private const string CAMERAS_PARENT_NAME = "Cameras";
    private const string PERSPECTIVE_CAMERA_NAME = "PerspectiveCamera";
    private const string ORTHOGRAPHIC_CAMERA_NAME = "OrthographicCamera";
    private const string MAIN_CAMERA_TAG = "MainCamera";
    private const string UNTAGGED_TAG = "Untagged";

    /// <summary>
    /// The negation of this point is the default viewing direction, so the default perspective pose
    /// looks from here toward the origin.
    /// </summary>
    private static readonly Vector3 DEFAULT_PERSPECTIVE_POSITION = new Vector3(10f, 10f, -10f);
    private static readonly Vector3 DEFAULT_ORTHOGRAPHIC_POSITION = new Vector3(0f, 50f, 0f);
    private const float DEFAULT_ORTHOGRAPHIC_SIZE = 10f;
    /// <summary>
    /// Added above the top of the framed bounds so the top-down camera sits clear of the target; in
    /// orthographic projection this height does not change the framed size.
    /// </summary>
    private const float ORTHOGRAPHIC_HEIGHT_ABOVE_TARGET = 50f;
    /// <summary>
    /// Scales the framing radius or orthographic size by 1.2, leaving a 20% border around the
    /// target.
    /// </summary>
    private const float FOCUS_MARGIN = 1.2f;
    /// <summary>
    /// Lower limit on the framing radius and size, so a tiny or flat target still gets a non-zero
    /// distance or size.
    /// </summary>
    private const float MIN_FOCUS_RADIUS = 0.5f;

    [SerializeField] private ECameraMode cameraMode = ECameraMode.PERSPECTIVE;

    /// <summary>
    /// Filled from the child cameras in Awake; every mode, view and in-use setter acts only on the
    /// cameras held here.
    /// </summary>
    private List<Camera> cameras = new List<Camera>();

    //-------------- STATIC METHODS --------------

    public static CameraController GetRef(ECameraMode cameraMode)
    {
        // First lookup; rigs are built only on a miss, and the second lookup then finds the newly
        // added controller.
        CameraController controller = FindController(cameraMode);

        if (controller == null)
        {
            CreateMissingCameraRigs();
            controller = FindController(cameraMode);
        }

        return controller;
    }

    public static void SwitchToCameraMode(ECameraMode cameraMode)
    {
        // Called for its side effect: it makes sure the requested mode has a rig before the loop
        // enables it.
        GetRef(cameraMode);

        foreach (CameraController controller in FindObjectsOfType<CameraController>())
        {
            // Each rig whose mode matches is enabled and tagged MainCamera, and every other rig is
            // disabled and untagged.
            controller.SetIsCameraInUse(controller.GetCameraMode() == cameraMode);
        }
    }

    /// <summary>
    /// Returns the first controller found with that mode, or null if there is none.
    /// </summary>
    private static CameraController FindController(ECameraMode cameraMode)
    {
        foreach (CameraController controller in FindObjectsOfType<CameraController>())
        {
            if (controller.GetCameraMode() == cameraMode)
            {
                return controller;
            }
        }

        return null;
    }

    private static void CreateMissingCameraRigs()
    {
        CameraController[] existingControllers = FindObjectsOfType<CameraController>();
        // New rigs join the parent of an existing rig so they stay siblings, and a fresh Cameras
        // object is made only when no rig exists. If the existing rig sits at the scene root, its
        // parent is null and the new rigs stay at the root as well.
        Transform parent = existingControllers.Length > 0
            ? existingControllers[0].transform.parent
            : new GameObject(CAMERAS_PARENT_NAME).transform;

        // Both modes are checked, so one call fills every gap, not only the mode asked for.
        foreach (ECameraMode mode in new[] { ECameraMode.PERSPECTIVE, ECameraMode.ORTHOGRAPHIC })
        {
            if (FindController(mode) != null)
            {
                continue;
            }

            GameObject rig = new GameObject(mode == ECameraMode.PERSPECTIVE ? PERSPECTIVE_CAMERA_NAME : ORTHOGRAPHIC_CAMERA_NAME);
            if (parent != null)
            {
                rig.transform.SetParent(parent);
            }
            // The Camera is added before the controller so that the controller's Awake, which runs
            // during AddComponent on an active object, finds and caches it.
            rig.AddComponent<Camera>();

            CameraController controller = rig.AddComponent<CameraController>();
            controller.SetCameraMode(mode);
            // Runs after SetCameraMode because ResetView branches on the mode.
            controller.ResetView();
            // the first rig created is the one in use, unless a camera is already
            controller.SetIsCameraInUse(Camera.main == null);
        }
    }

    //-------------- GETTERS/SETTERS --------------

    private ECameraMode GetCameraMode()
    {
        return cameraMode;
    }

    /// <summary>
    /// Also switches the projection of each cached camera, so mode and projection agree.
    /// </summary>
    private void SetCameraMode(ECameraMode newCameraMode)
    {
        cameraMode = newCameraMode;

        foreach (Camera camera in cameras)
        {
            camera.orthographic = cameraMode == ECameraMode.ORTHOGRAPHIC;
        }
    }

    public List<Camera> GetCameras()
    {
        return cameras;
    }

    /// <summary>
    /// The tag is what Camera.main searches for, and disabling the cameras stops the unused rig
    /// from rendering.
    /// </summary>
    private void SetIsCameraInUse(bool isInUse)
    {
        gameObject.tag = isInUse ? MAIN_CAMERA_TAG : UNTAGGED_TAG;

        foreach (Camera camera in cameras)
        {
            camera.enabled = isInUse;
        }
    }

    //-------------- FUNCTIONS --------------

    /// <summary>
    /// Default view: a three-quarter view of the origin in perspective, a top view in orthographic.
    /// </summary>
    private void ResetView()
    {
        if (cameraMode == ECameraMode.ORTHOGRAPHIC)
        {
            transform.position = DEFAULT_ORTHOGRAPHIC_POSITION;
            // A pitch of 90 degrees points forward straight down.
            transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            foreach (Camera camera in cameras)
            {
                camera.orthographicSize = DEFAULT_ORTHOGRAPHIC_SIZE;
            }
            return;
        }

        transform.position = DEFAULT_PERSPECTIVE_POSITION;
        // Direction (-10, -10, 10) toward the origin, which tilts the camera about 35 degrees
        // downward.
        transform.rotation = Quaternion.LookRotation(-DEFAULT_PERSPECTIVE_POSITION);
    }

    /// <summary>
    /// Frames the meshes of the object (and its children): in perspective the camera moves back along its view
    /// direction (its current one when shouldKeepViewDirection, else the default three-quarter one) until the
    /// bounds fit the field of view; in orthographic it looks down on them with a size that holds them. With no mesh yet
    /// (a level just opened: its meshes are made in the next LateUpdate) the camera stays where it is.
    /// </summary>
    public void FocusOnObject(GameObject target, bool shouldKeepViewDirection = false)
    {
        if (target == null)
        {
            return;
        }

        ScpLog.Debug($"Camera {cameraMode} focuses on {target.name}", LogCategories.CONTROLS);

        if (!GetWorldBounds(target, out Vector3 min, out Vector3 max))
        {
            return;
        }
        // Example: bounds from (0,0,0) to (4,2,4) give center (2,1,2), extents (2,1,2), and a
        // radius of 3 × 1.2 = 3.6.
        Vector3 center = (min + max) * 0.5f;
        Vector3 extents = (max - min) * 0.5f;
        float radius = Mathf.Max(extents.magnitude, MIN_FOCUS_RADIUS) * FOCUS_MARGIN;

        if (cameraMode == ECameraMode.ORTHOGRAPHIC)
        {
            // In the example the camera goes to y = 1 + 1 + 50 = 52, which is 50 above the top of
            // the box.
            transform.position = center + Vector3.up * (extents.y + ORTHOGRAPHIC_HEIGHT_ABOVE_TARGET);
            transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            foreach (Camera camera in cameras)
            {
                // Uses the larger horizontal extent. In the example, extents of 2 and 2 give a
                // size of 2.4.
                camera.orthographicSize = Mathf.Max(Mathf.Max(extents.x, extents.z), MIN_FOCUS_RADIUS) * FOCUS_MARGIN;
            }
            return;
        }

        // Keeping the direction preserves the current viewing angle; otherwise the default
        // three-quarter direction is used.
        Vector3 viewDirection = shouldKeepViewDirection ? transform.forward : (-DEFAULT_PERSPECTIVE_POSITION).normalized;
        // Falls back to 60 degrees when no camera is cached; Unity's fieldOfView is vertical and
        // given in degrees.
        float halfFieldOfView = (cameras.Count > 0 ? cameras[0].fieldOfView : 60f) * 0.5f * Mathf.Deg2Rad;
        // The distance at which a sphere of this radius just fits the view cone. In the example,
        // 3.6 / sin(30°) = 7.2.
        float distance = radius / Mathf.Sin(halfFieldOfView);

        transform.position = center - viewDirection * distance;
        transform.rotation = Quaternion.LookRotation(viewDirection);
    }

    /// <summary>
    /// Builds a world-space axis-aligned box around every non-empty mesh on the target and its
    /// children by transforming the eight corners of each mesh's local bounds. Returns false when
    /// no mesh contributed.
    /// </summary>
    private static bool GetWorldBounds(GameObject target, out Vector3 min, out Vector3 max)
    {
        // Starts inverted so the first corner sets both ends.
        min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        bool hasMesh = false;

        foreach (MeshFilter meshFilter in target.GetComponentsInChildren<MeshFilter>())
        {
            Mesh mesh = meshFilter.sharedMesh;
            if (mesh == null || mesh.vertexCount == 0)
            {
                continue;
            }

            Bounds localBounds = mesh.bounds;
            // Bits 0, 1 and 2 of i choose the minus or plus extent on x, y and z. For example, i =
            // 5 (binary 101) gives (+x, -y, +z).
            for (int i = 0; i < 8; i++)
            {
                Vector3 localCorner = localBounds.center + new Vector3(
                    (i & 1) == 0 ? -localBounds.extents.x : localBounds.extents.x,
                    (i & 2) == 0 ? -localBounds.extents.y : localBounds.extents.y,
                    (i & 4) == 0 ? -localBounds.extents.z : localBounds.extents.z);
                // Transforming every corner keeps rotated or scaled meshes enclosed, though the
                // box can be looser than the mesh itself.
                Vector3 worldCorner = meshFilter.transform.TransformPoint(localCorner);

                min = new Vector3(Mathf.Min(min.x, worldCorner.x), Mathf.Min(min.y, worldCorner.y), Mathf.Min(min.z, worldCorner.z));
                max = new Vector3(Mathf.Max(max.x, worldCorner.x), Mathf.Max(max.y, worldCorner.y), Mathf.Max(max.z, worldCorner.z));
            }
            hasMesh = true;
        }

        return hasMesh;
    }

    //-------------- UNITY METHODS --------------

    private void Awake()
    {
        // Caches this rig's cameras, then reapplies the serialized mode so their projection
        // matches it.
        cameras = new List<Camera>(GetComponentsInChildren<Camera>());
        SetCameraMode(cameraMode);
    }
}
