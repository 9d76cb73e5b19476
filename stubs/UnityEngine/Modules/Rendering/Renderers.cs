// Stand-in for UnityEngine's Renderer, MeshRenderer, SpriteRenderer, Light and ParticleSystem: plain state, no picture.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material current;
        bool instanced;
        Dictionary<int, object> block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here the flag follows enabled and active state only, whereas Unity's isVisible is true
        /// only while some camera actually renders the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        /// <summary>The renderer's own material: the shared one is copied on first use, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!instanced && current != null) current = new Material(current) { name = current.name + " (Instance)" };
                instanced = true;
                return current;
            }
            set { current = value; instanced = true; }
        }

        public Material sharedMaterial
        {
            get => current;
            set { current = value; instanced = false; }
        }

        /// <summary>A unit box at the transform, scaled by the world scale.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        public void SetPropertyBlock(MaterialPropertyBlock properties) =>
            block = properties == null ? null : new Dictionary<int, object>(properties.properties);

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.properties.Clear();
            if (block != null) foreach (var pair in block) dest.properties[pair.Key] = pair.Value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = sprite.bounds;
                return new Bounds(transform.TransformPoint(local.center), Vector3.Scale(local.size, transform.lossyScale));
            }
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
