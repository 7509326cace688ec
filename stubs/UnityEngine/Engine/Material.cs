// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: shader property values kept by id (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        // a stable id per property name, as Unity gives
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        /// <summary>
        /// Globals are kept but nothing here reads them back, while Unity offers
        /// Shader.GetGlobalFloat and shaders use them.
        /// </summary>
        public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { SetGlobalVector(PropertyToID(name), value); }
    }

    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

        internal readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();

        private readonly Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
            keywords.UnionWith(source.keywords);
            foreach (var t in source.tags) tags[t.Key] = t.Value;
        }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }

        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        /// <summary>
        /// True only once a value was set here; Unity asks the shader, so declared properties count
        /// before any set.
        /// </summary>
        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetColor(int nameID, Color value) { properties[nameID] = value; }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out object v) && v is Color c ? c : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) { properties[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetTexture(int nameID, Texture value) { properties[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(int nameID) => properties.TryGetValue(nameID, out object v) ? v as Texture : null;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void SetVector(int nameID, Vector4 value) { properties[nameID] = value; }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

        public void SetOverrideTag(string tag, string val) { tags[tag] = val; }
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) { properties[nameID] = value; }
        public void SetColor(int nameID, Color value) { properties[nameID] = value; }
    }
}
