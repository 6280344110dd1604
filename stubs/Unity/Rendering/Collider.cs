// Stand-in for UnityEngine.Collider, BoxCollider and MeshCollider (Unity engine, not available outside the editor): shapes for the ray tests of Physics.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Nearest hit of this collider alone, whatever its enabled state and layer.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Vector3 direction = ray.direction.normalized;
            if (direction == Vector3.zero || !HostRaycast(ray.origin, direction, maxDistance, out hitInfo))
            {
                hitInfo = default(RaycastHit);
                return false;
            }
            return true;
        }

        // direction is normalised; the hit's distance is along it from origin.
        internal virtual bool HostRaycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            // Any collider type without its own HostRaycast never reports a hit in this stub,
            // whereas Unity ray-tests every collider shape.
            hit = default(RaycastHit);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        private Vector3 _center = Vector3.zero;
        private Vector3 _size = Vector3.one;
        private bool _fitted;

        // Local space of the GameObject. As Unity when added, an unset box fits the mesh beside it.
        public Vector3 center
        {
            get { Fit(); return _center; }
            set { _fitted = true; _center = value; }
        }

        public Vector3 size
        {
            get { Fit(); return _size; }
            set { _fitted = true; _size = value; }
        }

        /// <summary>
        /// This box is computed whether or not the collider is enabled or its object active, while
        /// Unity gives an empty box for a disabled collider or an inactive object.
        /// </summary>
        public override Bounds bounds => PhysicsMath.TransformBounds(transform, center, size);

        internal override bool HostRaycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Transform t = transform;
            // Into the box's local space: an affine map keeps the ray parameter, so t below is the world distance.
            Vector3 o = t.InverseTransformPoint(origin);
            Vector3 d = t.InverseTransformPoint(origin + direction) - o;
            Vector3 c = center;
            Vector3 half = size * 0.5f;
            Vector3 min = c - half;
            Vector3 max = c + half;
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            int nearAxis = -1;
            float nearSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float mn = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float mx = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Mathf.Abs(da) < 1e-12f)
                {
                    if (oa < mn || oa > mx)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (mn - oa) / da;
                float t2 = (mx - oa) / da;
                float sign = -1f;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    sign = 1f;
                }
                if (t1 > tNear)
                {
                    tNear = t1;
                    nearAxis = axis;
                    nearSign = sign;
                }
                if (t2 < tFar)
                {
                    tFar = t2;
                }
                if (tNear > tFar)
                {
                    return false;
                }
            }
            // A ray starting inside the box does not hit it (as Unity).
            if (nearAxis < 0 || tNear < 0f || tNear > maxDistance)
            {
                return false;
            }
            Vector3 localNormal = nearAxis == 0 ? new Vector3(nearSign, 0f, 0f) : nearAxis == 1 ? new Vector3(0f, nearSign, 0f) : new Vector3(0f, 0f, nearSign);
            Vector3 scale = t.lossyScale;
            Vector3 n = t.rotation * new Vector3(SafeDiv(localNormal.x, scale.x), SafeDiv(localNormal.y, scale.y), SafeDiv(localNormal.z, scale.z));
            hit = new RaycastHit(origin + direction * tNear, n.normalized, tNear, this, -1);
            return true;
        }

        private static float SafeDiv(float a, float b) => Mathf.Abs(b) < 1e-12f ? a : a / b;

        /// <summary>
        /// In this stub the fit happens on the first read of center or size, not when the component
        /// is added as in Unity, so a mesh put on the MeshFilter in between is the one fitted.
        /// </summary>
        private void Fit()
        {
            if (_fitted)
            {
                return;
            }
            _fitted = true;
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                _center = filter.sharedMesh.bounds.center;
                _size = filter.sharedMesh.bounds.size;
            }
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh _sharedMesh;
        private bool _assigned;

        // As Unity when added, an unset collider takes the mesh of the MeshFilter beside it.
        public Mesh sharedMesh
        {
            get
            {
                // In this stub the MeshFilter's mesh is picked up on the first read, not when the
                // collider is added as in Unity, so a mesh set on the filter in between is the one
                // used.
                if (!_assigned)
                {
                    _assigned = true;
                    MeshFilter filter = GetComponent<MeshFilter>();
                    _sharedMesh = filter != null ? filter.sharedMesh : null;
                }
                return _sharedMesh;
            }
            set
            {
                _assigned = true;
                _sharedMesh = value;
            }
        }

        public override Bounds bounds
        {
            // As with BoxCollider, these bounds ignore the enabled flag and the object's active
            // state, unlike Unity, which returns an empty box then.
            get
            {
                Mesh mesh = sharedMesh;
                if (mesh == null || mesh.vertexCount == 0)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Transform t = transform;
                Vector3[] v = mesh.HostVertices;
                Vector3 first = t.TransformPoint(v[0]);
                Vector3 min = first;
                Vector3 max = first;
                for (int i = 1; i < v.Length; i++)
                {
                    Vector3 w = t.TransformPoint(v[i]);
                    min = PhysicsMath.Min(min, w);
                    max = PhysicsMath.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        // Möller–Trumbore over the world-space triangles; back faces are not hit (as Unity's default).
        internal override bool HostRaycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Mesh mesh = sharedMesh;
            if (mesh == null || mesh.vertexCount == 0)
            {
                return false;
            }
            Transform t = transform;
            Vector3[] local = mesh.HostVertices;
            Vector3[] world = new Vector3[local.Length];
            for (int i = 0; i < local.Length; i++)
            {
                world[i] = t.TransformPoint(local[i]);
            }
            float best = float.PositiveInfinity;
            int bestTriangle = -1;
            Vector3 bestNormal = Vector3.zero;
            int triangleIndex = 0;
            foreach (int[] sub in mesh.HostSubMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3, triangleIndex++)
                {
                    Vector3 a = world[sub[i]];
                    Vector3 b = world[sub[i + 1]];
                    Vector3 c = world[sub[i + 2]];
                    Vector3 e1 = b - a;
                    Vector3 e2 = c - a;
                    Vector3 faceNormal = Vector3.Cross(e1, e2);
                    if (Vector3.Dot(faceNormal, direction) >= 0f)
                    {
                        continue;
                    }
                    Vector3 p = Vector3.Cross(direction, e2);
                    float det = Vector3.Dot(e1, p);
                    if (Mathf.Abs(det) < 1e-12f)
                    {
                        continue;
                    }
                    float inv = 1f / det;
                    Vector3 s = origin - a;
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f)
                    {
                        continue;
                    }
                    Vector3 q = Vector3.Cross(s, e1);
                    float v = Vector3.Dot(direction, q) * inv;
                    if (v < 0f || u + v > 1f)
                    {
                        continue;
                    }
                    float dist = Vector3.Dot(e2, q) * inv;
                    if (dist >= 0f && dist <= maxDistance && dist < best)
                    {
                        best = dist;
                        bestTriangle = triangleIndex;
                        bestNormal = faceNormal.normalized;
                    }
                }
            }
            if (bestTriangle < 0)
            {
                return false;
            }
            hit = new RaycastHit(origin + direction * best, bestNormal, best, this, bestTriangle);
            return true;
        }
    }

    internal static class PhysicsMath
    {
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));

        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));

        // World axis-aligned box around a local box (its 8 corners through the transform).
        public static Bounds TransformBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 half = size * 0.5f;
            Vector3 min = Vector3.zero;
            Vector3 max = Vector3.zero;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 w = t.TransformPoint(corner);
                min = i == 0 ? w : Min(min, w);
                max = i == 0 ? w : Max(max, w);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
