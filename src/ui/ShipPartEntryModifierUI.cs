/*
 * Fills one modifier slot of a part row: a filled star shown when its tier is unlocked, its
 * description text, and a tutorial id passed on to its TutorialAwareUI.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ShipPartEntryModifierUI : MonoBehaviour
    {
        public GameObject FilledStar;
        public Text Text;

        public TutorialAwareUI TutorialUI;

        public void SetUnlocked(bool _val)
        {
            FilledStar.SetActive(_val);
		}

        public void SetText(string _text)
        {
            Text.text = _text;
        }

        public void SetTutorialId(string _id)
        {
            TutorialUI.SetTutorialId(_id);
        }
    }
}
