// Stand-in for UnityEngine.Renderer and UnityEngine.MeshRenderer (Unity engine, not available outside the editor): materials kept, nothing drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _sharedMaterials = new Material[0];
        private readonly HashSet<Material> _instances = new HashSet<Material>();
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        /// <summary>
        /// There is no camera test here: this is true whenever the renderer is enabled and its
        /// GameObject is active in the hierarchy, where Unity needs some camera to see it.
        /// </summary>
        public bool isVisible => _enabled && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null;
            set
            {
                if (_sharedMaterials.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_sharedMaterials.Clone();
            set => _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // As Unity: reading makes an instance of the shared material that only this renderer uses.
        public Material material
        {
            get
            {
                if (_sharedMaterials.Length == 0 || _sharedMaterials[0] == null)
                {
                    return null;
                }
                _sharedMaterials[0] = Instanced(_sharedMaterials[0]);
                return _sharedMaterials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _sharedMaterials.Length; i++)
                {
                    if (_sharedMaterials[i] != null)
                    {
                        _sharedMaterials[i] = Instanced(_sharedMaterials[i]);
                    }
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set => sharedMaterials = value;
        }

        // World axis-aligned box around the mesh of the MeshFilter beside this renderer.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return PhysicsMath.TransformBounds(transform, mesh.bounds.center, mesh.bounds.size);
            }
        }

        private Material Instanced(Material m)
        {
            if (_instances.Contains(m))
            {
                return m;
            }
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            _instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
