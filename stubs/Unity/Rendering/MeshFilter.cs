// Stand-in for UnityEngine.MeshFilter (Unity engine, not available outside the editor).
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        private bool _ownsMesh;

        public Mesh sharedMesh
        {
            get => _sharedMesh;
            set
            {
                _sharedMesh = value;
                _ownsMesh = false;
            }
        }

        // As Unity: the first read makes an instance of the shared mesh that only this filter uses.
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null)
                {
                    _sharedMesh = new Mesh();
                    _ownsMesh = true;
                }
                else if (!_ownsMesh)
                {
                    Mesh copy = _sharedMesh.HostCopy();
                    copy.name = _sharedMesh.name + " Instance";
                    _sharedMesh = copy;
                    _ownsMesh = true;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _ownsMesh = true;
            }
        }
    }
}
