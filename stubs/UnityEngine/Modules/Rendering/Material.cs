// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader: property stores keyed by Shader.PropertyToID ids (names and ids meet), keywords, no shading.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        public static int PropertyToID(string name) => NameIds.Get(name);
    }

    public class Material : Object
    {
        Dictionary<int, object> properties = new Dictionary<int, object>();
        List<string> keywords = new List<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
            keywords = new List<string>(source.keywords);
        }

        public Shader shader { get; set; }

        T Get<T>(int id) => properties.TryGetValue(id, out object v) && v is T t ? t : default;

        /// <summary>
        /// This is true only after a Set call for that id, whereas Unity's HasProperty is true for
        /// every property the shader declares, whether set or not.
        /// </summary>
        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);

        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => Get<float>(nameID);

        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(int nameID) => Get<Color>(nameID);

        public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);

        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out object v) && v is Color c ? c : default;
        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(int nameID) => properties.TryGetValue(nameID, out object v) ? v as Texture : null;
    }
}
