// Stand-in for Unity's UnityEngine.UI.Text: keeps its string (nothing is drawn).
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        [SerializeField]
        protected string m_Text = string.Empty;

        // Setting null gives the empty string, as in Unity.
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
