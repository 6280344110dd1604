// Stand-in for UnityEngine.Physics and UnityEngine.RaycastHit (Unity engine, not available outside the editor): exact ray tests against the live colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        private Collider _collider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider, int triangleIndex)
        {
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            _collider = collider;
            this.triangleIndex = triangleIndex;
        }

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; }
        public Collider collider => _collider;
        public Transform transform => _collider != null ? _collider.transform : null;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out RaycastHit _, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(origin, direction, out RaycastHit _, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, maxDistance, layerMask).ToArray();
        }

        // Every enabled collider on an active GameObject whose layer is in the mask; nearest hit first.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero)
            {
                return hits;
            }
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider == null || !collider.enabled)
                {
                    continue;
                }
                GameObject go = collider.gameObject;
                if (go == null || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                if (collider.HostRaycast(origin, dir, maxDistance, out RaycastHit hit))
                {
                    hits.Add(hit);
                }
            }
            // Sorting puts the nearest hit first for Raycast and gives RaycastAll its results in
            // distance order, where Unity leaves the order of RaycastAll results undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
    }
}
