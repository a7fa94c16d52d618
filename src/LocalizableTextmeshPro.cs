using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Copies the localized text into the TextMeshPro component each time the object is enabled. It
    /// does not react to language changes while it stays enabled.
    /// </summary>
    [RequireComponent(typeof(TMPro.TextMeshProUGUI))]
    public class LocalizableTextmeshPro : MonoBehaviour
    {
        TMPro.TextMeshProUGUI textComp;

        /// <summary>
        /// Determines if the loca data will be got from PreDefinedLocaManager
        /// </summary>
        public bool isPreDefined = false;
        /// <summary>
        /// Determines the key that is used for PreDefinedLocaManager key
        /// </summary>
        public string PreDefinedId;
        /// <summary>
        /// The text what it will be displayed in the game
        /// </summary>
        public aldetor.config.LocalizableTextProperty Text;

        void Awake()
        {
            textComp = GetComponent<TMPro.TextMeshProUGUI>();
        }

        void Start()
        {
            updateText();
        }

        /// <summary>
        /// On first activation OnEnable runs before Start, so the text is set twice; on later
        /// activations it is set only here.
        /// </summary>
        void OnEnable()
        {
            updateText();
        }

        private void updateText()
        {
            if (textComp != null)
            {
                if (isPreDefined == true)
                {
                    textComp.text = PreDefinedLocaManager.Instance.GetText(this.PreDefinedId);
                }
                else
                {
                    textComp.text = Text.LocalizedText;
                }
            }
        }
    }
}
