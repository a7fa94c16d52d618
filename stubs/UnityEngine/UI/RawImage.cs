// Stand-in for Unity's UnityEngine.UI.RawImage: keeps the texture it shows (a RenderTexture in the game; nothing is drawn).
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        [SerializeField]
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
