// Stand-in for UnityEngine.Sprite (Unity engine, not available outside the editor): a rectangle of a texture.
namespace UnityEngine
{
    /// <summary>
    /// Only stores what it is given: unlike Unity's sprites, it has no bounds, vertices or
    /// triangles.
    /// </summary>
    public sealed class Sprite : Object
    {
        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            name = "";
            this.texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }
    }
}
