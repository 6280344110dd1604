// Stand-in for UnityEngine.Resources (Unity engine, not available outside the editor): loads the files of Assets/Resources by extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UIElements;

namespace UnityEngine
{
    /// <summary>
    /// Builds a Resources asset from the file under Assets/Resources whose name is the path plus
    /// one of a fixed list of extensions, caching it per file. Unity instead reads its own imported
    /// asset data, in which any importable file type can be found.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Unity also gives a TextAsset for other text types, such as .xml, .html, .yaml and .md,
        /// but this stub finds none of those files.
        /// </summary>
        private static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv" };
        /// <summary>
        /// Unity also imports other image formats as textures, such as .tga, .psd, .bmp and .gif,
        /// but this stub finds none of them.
        /// </summary>
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] allExtensions = { ".prefab", ".json", ".txt", ".bytes", ".csv", ".png", ".jpg", ".jpeg", ".uxml", ".mat" };
        private static readonly Dictionary<string, (Object asset, DateTime stamp)> cache = new Dictionary<string, (Object, DateTime)>(StringComparer.OrdinalIgnoreCase);

        private static string Root => Path.Combine(Application.dataPath, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null)
            {
                return null;
            }
            path = Normalize(path);
            foreach (string extension in ExtensionsFor(systemTypeInstance))
            {
                string file = Resolve(path + extension);
                if (file != null && File.Exists(file))
                {
                    Object loaded = LoadFile(path, file, extension, systemTypeInstance);
                    if (loaded != null && systemTypeInstance.IsInstanceOfType(loaded))
                    {
                        return loaded;
                    }
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            string folder = Resolve(Normalize(path));
            if (folder == null || !Directory.Exists(folder))
            {
                return result.ToArray();
            }
            List<string> files = new List<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.Ordinal);
            string[] extensions = ExtensionsFor(typeof(T));
            foreach (string file in files)
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (Array.IndexOf(extensions, extension) < 0)
                {
                    continue;
                }
                string relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                string assetPath = relative.Substring(0, relative.Length - extension.Length);
                if (LoadFile(assetPath, file, extension, typeof(T)) is T asset)
                {
                    result.Add(asset);
                }
            }
            return result.ToArray();
        }

        internal static void Clear()
        {
            foreach ((Object asset, DateTime stamp) in cache.Values)
            {
                if (asset is GameObject go)
                {
                    go.isDestroyed = true;
                }
            }
            cache.Clear();
        }

        // The asset that AssetDatabase.CreateAsset wrote to the file: the instance a later load returns, as in the Editor.
        internal static void HostAdd(Object asset, string file)
        {
            cache["asset|" + file] = (asset, File.GetLastWriteTimeUtc(file));
        }

        //-------------- FILES --------------

        private static string[] ExtensionsFor(Type type)
        {
            if (type == typeof(TextAsset))
            {
                return textExtensions;
            }
            if (typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite))
            {
                return imageExtensions;
            }
            if (type == typeof(Material))
            {
                return new[] { ".mat" };
            }
            if (type == typeof(VisualTreeAsset))
            {
                return new[] { ".uxml" };
            }
            if (type == typeof(GameObject))
            {
                return new[] { ".prefab" };
            }
            return allExtensions;
        }

        // Cached per file; a file changed on disk is read again, as the Editor re-imports it.
        private static Object LoadFile(string assetPath, string file, string extension, Type type)
        {
            bool sprite = type == typeof(Sprite);
            string key = (sprite ? "sprite|" : "asset|") + file;
            DateTime stamp = File.GetLastWriteTimeUtc(file);
            if (cache.TryGetValue(key, out (Object asset, DateTime stamp) cached) && cached.asset != null && cached.stamp == stamp)
            {
                return cached.asset;
            }
            string assetName = Path.GetFileNameWithoutExtension(file);
            Object loaded;
            switch (extension.ToLowerInvariant())
            {
                case ".json":
                case ".txt":
                case ".bytes":
                case ".csv":
                    loaded = new TextAsset(File.ReadAllBytes(file));
                    break;
                case ".png":
                case ".jpg":
                case ".jpeg":
                    Texture2D texture = sprite ? (Texture2D)LoadFile(assetPath, file, extension, typeof(Texture2D)) : LoadTexture(file);
                    texture.HostResourcePath = assetPath;
                    // Any image here loads as a Sprite that covers the whole texture with a
                    // centred pivot. In Unity, Load<Sprite> gives a sprite only for a texture
                    // imported as Sprite, with the rect and pivot from its import settings, and
                    // gives null otherwise.
                    loaded = sprite ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
                    break;
                case ".uxml":
                    loaded = VisualTreeAsset.LoadFromFile(file);
                    break;
                case ".mat":
                    loaded = Material.HostLoad(file);
                    break;
                case ".prefab":
                    return Placeholder(assetPath, File.ReadAllText(file));
                default:
                    return null;
            }
            if (loaded != null)
            {
                loaded.name = assetName;
                cache[key] = (loaded, stamp);
            }
            return loaded;
        }

        private static Texture2D LoadTexture(string file)
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(file));
            return texture;
        }

        // A prefab file shipped in Resources stands as a blank GameObject asset: outside the scene, the same one for the same path.
        // Of its Unity YAML the layer is read ("m_Layer: 6"); one with a "BoxCollider:" (a handle's visual) gets a unit box collider,
        // one listing only its "GameObject:" stays blank, any other (a design item's art) stands as a unit box standing on the origin,
        // with a mesh, a material and a collider. A prefab with no file loads as null, as in Unity.
        private static GameObject Placeholder(string assetPath, string shippedPrefab)
        {
            string key = "prefab|" + assetPath;
            if (cache.TryGetValue(key, out (Object asset, DateTime stamp) cached) && cached.asset != null)
            {
                return (GameObject)cached.asset;
            }
            int slash = assetPath.LastIndexOf('/');
            GameObject go = new GameObject(slash < 0 ? assetPath : assetPath.Substring(slash + 1), true);
            Match layer = Regex.Match(shippedPrefab, "m_Layer: (\\d+)");
            go.layer = layer.Success ? int.Parse(layer.Groups[1].Value) : 0;
            if (shippedPrefab.Contains("BoxCollider:"))
            {
                go.AddComponent<BoxCollider>();
            }
            else if (!shippedPrefab.Contains("GameObject:") || Regex.Matches(shippedPrefab, "--- !u!").Count > 1)
            {
                GameObject box = new GameObject("Box", true);
                box.layer = go.layer;
                box.transform.SetParent(go.transform);
                Mesh mesh = new Mesh();
                List<Vector3> corners = new List<Vector3>();
                for (int corner = 0; corner < 8; corner++)
                {
                    corners.Add(new Vector3((corner & 1) - 0.5f, (corner >> 1) & 1, ((corner >> 2) & 1) - 0.5f));
                }
                mesh.vertices = corners.ToArray();
                mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
                mesh.uv = corners.Select(corner => new Vector2(corner.x + 0.5f, corner.z + 0.5f)).ToArray();
                mesh.RecalculateNormals();
                box.AddComponent<MeshFilter>().sharedMesh = mesh;
                box.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
                box.AddComponent<BoxCollider>();
            }
            cache[key] = (go, default);
            return go;
        }

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim().Trim('/');
        }

        // The file or folder under Resources for a relative path, matching names without case as Unity does.
        private static string Resolve(string relativePath)
        {
            string current = Root;
            if (relativePath.Length == 0)
            {
                return Directory.Exists(current) ? current : null;
            }
            foreach (string part in relativePath.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                string exact = Path.Combine(current, part);
                if (File.Exists(exact) || Directory.Exists(exact))
                {
                    current = exact;
                    continue;
                }
                if (!Directory.Exists(current))
                {
                    return null;
                }
                string match = null;
                foreach (string entry in Directory.EnumerateFileSystemEntries(current))
                {
                    if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
                    {
                        match = entry;
                        break;
                    }
                }
                if (match == null)
                {
                    return null;
                }
                current = match;
            }
            return current;
        }
    }
}
