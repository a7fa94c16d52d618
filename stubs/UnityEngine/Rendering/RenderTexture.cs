// Stand-in for Unity's RenderTexture and RenderTextureFormat: a texture a camera would render into, held as its size, depth and format.
namespace UnityEngine
{
    // Unity's numbering, for the formats the code names.
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        RGB565 = 4,
        Default = 7,
    }

    public class RenderTexture : Texture
    {
        [SerializeField] private int m_Depth;
        [SerializeField] private RenderTextureFormat m_Format = RenderTextureFormat.Default;

        private RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            m_Depth = depth;
            m_Format = format;
        }

        public int depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public RenderTextureFormat format
        {
            get { return m_Format; }
            set { m_Format = value; }
        }

        // Always succeeds: there is no GPU memory to run out of.
        public bool Create()
        {
            return true;
        }
    }
}
