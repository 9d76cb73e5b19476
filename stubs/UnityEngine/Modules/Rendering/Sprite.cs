// Stand-in for UnityEngine.Sprite, U2D.SpriteAtlas and TextAsset: plain asset data.
namespace UnityEngine
{
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed class Sprite : Object
    {
        Vector2 normalizedPivot;

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => new Vector2(normalizedPivot.x * rect.width, normalizedPivot.y * rect.height);

        /// <summary>Local bounds in world units: the rect's size over pixelsPerUnit, centred around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((0.5f - normalizedPivot.x) * size.x, (0.5f - normalizedPivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight) =>
            new Sprite { texture = texture, rect = rect, normalizedPivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Sprite[] sprites;

        /// <summary>An atlas of the given sprites (the host or a test builds it, as the editor would).</summary>
        public SpriteAtlas(params Sprite[] sprites) { this.sprites = sprites ?? new Sprite[0]; }

        public int spriteCount => sprites.Length;

        public int GetSprites(Sprite[] result)
        {
            int n = System.Math.Min(result.Length, sprites.Length);
            for (int i = 0; i < n; i++) result[i] = sprites[i];
            return n;
        }
    }
}
