// Stand-in for Unity's Renderer and MeshRenderer: hold the material (shared, or this renderer's own copy) and the enabled flag; nothing is drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_SharedMaterial;

        // The copy that reading .material made for this renderer (not copied by Instantiate, as in Unity).
        private Material ownMaterial;

        private MaterialPropertyBlock propertyBlock;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }

        // As in Unity, the first read gives this renderer its own copy of the shared material, and later
        // reads give that copy. A renderer without a material gets a blank one (missing art).
        public Material material
        {
            get
            {
                if (m_SharedMaterial == null)
                {
                    ownMaterial = new Material((Shader)null);
                    ownMaterial.name = "Default-Material (Instance)";
                    m_SharedMaterial = ownMaterial;
                }
                else if (!ReferenceEquals(m_SharedMaterial, ownMaterial))
                {
                    ownMaterial = new Material(m_SharedMaterial);
                    ownMaterial.name = m_SharedMaterial.name + " (Instance)";
                    m_SharedMaterial = ownMaterial;
                }
                return m_SharedMaterial;
            }
            set
            {
                m_SharedMaterial = value;
                ownMaterial = value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlock = properties;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
