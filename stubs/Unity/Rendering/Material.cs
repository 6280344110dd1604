// Stand-in for UnityEngine.Material and UnityEngine.Shader (Unity engine, not available outside the editor): properties kept in dictionaries, saved as JSON.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>
        /// Any name gives a shader here, made on first request and reused after, so Find never
        /// returns null; Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            string key = name ?? "";
            if (!_shaders.TryGetValue(key, out Shader shader) || shader == null)
            {
                shader = new Shader(key);
                _shaders[key] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        // Properties every built-in lit shader declares (Standard and URP Lit), so HasProperty answers as it would there.
        private static readonly HashSet<string> _standardProperties = new HashSet<string>
        {
            "_Color", "_BaseColor", "_MainTex", "_BaseMap", "_BumpMap", "_BumpScale", "_ParallaxMap", "_Parallax",
            "_Metallic", "_MetallicGlossMap", "_Glossiness", "_Smoothness", "_OcclusionMap", "_OcclusionStrength",
            "_EmissionColor", "_EmissionMap", "_Cutoff", "_SpecColor", "_SpecGlossMap", "_DetailAlbedoMap", "_DetailNormalMap"
        };

        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> _textureScales = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> _textureOffsets = new Dictionary<string, Vector2>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            name = "";
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            foreach (var p in source._colors) _colors[p.Key] = p.Value;
            foreach (var p in source._floats) _floats[p.Key] = p.Value;
            foreach (var p in source._textures) _textures[p.Key] = p.Value;
            foreach (var p in source._textureScales) _textureScales[p.Key] = p.Value;
            foreach (var p in source._textureOffsets) _textureOffsets[p.Key] = p.Value;
            _keywords.UnionWith(source._keywords);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        /// <summary>
        /// The answer does not depend on the shader: the fixed list counts for every material, and
        /// any name ever stored through SetColor, SetFloat, SetInt or SetTexture counts too, while
        /// Unity asks the material's shader which properties it declares.
        /// </summary>
        public bool HasProperty(string name)
        {
            string key = Key(name);
            return _standardProperties.Contains(name) || _colors.ContainsKey(key) || _floats.ContainsKey(key) || _textures.ContainsKey(key);
        }

        public void SetColor(string name, Color value) => _colors[Key(name)] = value;

        public Color GetColor(string name)
        {
            string key = Key(name);
            if (_colors.TryGetValue(key, out Color c))
            {
                return c;
            }
            return key == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value) => _floats[Key(name)] = value;

        public float GetFloat(string name) => _floats.TryGetValue(Key(name), out float f) ? f : 0f;

        public void SetInt(string name, int value) => SetFloat(name, value);

        public int GetInt(string name) => (int)GetFloat(name);

        public void SetTexture(string name, Texture value) => _textures[Key(name)] = value;

        public Texture GetTexture(string name) => _textures.TryGetValue(Key(name), out Texture t) ? t : null;

        public void SetTextureScale(string name, Vector2 value) => _textureScales[Key(name)] = value;

        public Vector2 GetTextureScale(string name) => _textureScales.TryGetValue(Key(name), out Vector2 v) ? v : Vector2.one;

        public Vector2 GetTextureOffset(string name) => _textureOffsets.TryGetValue(Key(name), out Vector2 v) ? v : Vector2.zero;

        // The main colour and texture go by two names (built-in "_Color"/"_MainTex", URP "_BaseColor"/"_BaseMap"): one slot each.
        private static string Key(string name)
        {
            switch (name)
            {
                case "_BaseColor": return "_Color";
                case "_BaseMap": return "_MainTex";
                default: return name ?? "";
            }
        }

        //-------------- HOST --------------

        // Reads a material file written by HostSave; textures come back through Resources.Load<Texture2D>.
        public static Material HostLoad(string filePath)
        {
            JObject json = JObject.Parse(File.ReadAllText(filePath));
            Material m = new Material(Shader.Find((string)json["shader"] ?? "Standard"));
            m.name = (string)json["name"] ?? Path.GetFileNameWithoutExtension(filePath);
            if (json["colors"] is JObject colors)
            {
                foreach (var p in colors)
                {
                    float[] c = p.Value.ToObject<float[]>();
                    m._colors[p.Key] = new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
                }
            }
            if (json["floats"] is JObject floats)
            {
                foreach (var p in floats)
                {
                    m._floats[p.Key] = p.Value.ToObject<float>();
                }
            }
            if (json["textures"] is JObject textures)
            {
                foreach (var p in textures)
                {
                    string path = (string)p.Value;
                    m._textures[p.Key] = string.IsNullOrEmpty(path) ? null : Resources.Load<Texture2D>(path);
                }
            }
            ReadVectors(json["textureScales"], m._textureScales);
            ReadVectors(json["textureOffsets"], m._textureOffsets);
            return m;
        }

        public static void HostSave(Material m, string filePath)
        {
            JObject colors = new JObject();
            foreach (var p in m._colors)
            {
                colors[p.Key] = new JArray(p.Value.r, p.Value.g, p.Value.b, p.Value.a);
            }
            JObject floats = new JObject();
            foreach (var p in m._floats)
            {
                floats[p.Key] = p.Value;
            }
            JObject textures = new JObject();
            // A texture with no HostResourcePath, such as one built in code, or a null texture, is
            // left out of the file, so after HostLoad the material has no texture under that name.
            foreach (var p in m._textures)
            {
                string path = (p.Value as Texture2D)?.HostResourcePath;
                if (!string.IsNullOrEmpty(path))
                {
                    textures[p.Key] = path;
                }
            }
            JObject json = new JObject
            {
                ["name"] = m.name,
                ["shader"] = m.shader != null ? m.shader.name : "Standard",
                ["colors"] = colors,
                ["floats"] = floats,
                ["textures"] = textures
            };
            if (m._textureScales.Count > 0) json["textureScales"] = WriteVectors(m._textureScales);
            if (m._textureOffsets.Count > 0) json["textureOffsets"] = WriteVectors(m._textureOffsets);
            string folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(filePath, json.ToString());
        }

        private static void ReadVectors(JToken token, Dictionary<string, Vector2> into)
        {
            if (token is JObject obj)
            {
                foreach (var p in obj)
                {
                    float[] v = p.Value.ToObject<float[]>();
                    into[p.Key] = new Vector2(v[0], v[1]);
                }
            }
        }

        private static JObject WriteVectors(Dictionary<string, Vector2> vectors)
        {
            JObject obj = new JObject();
            foreach (var p in vectors)
            {
                obj[p.Key] = new JArray(p.Value.x, p.Value.y);
            }
            return obj;
        }
    }
}
