// Stand-in for Unity's Sprite: a texture and the area of it that the sprite shows, with its pivot; nothing is drawn.
namespace UnityEngine
{
    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;

        private Sprite()
        {
        }

        // The pivot is given relative to the rect (0.5, 0.5 is the centre) and kept in pixels, as Sprite.pivot is.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
        }
    }
}
