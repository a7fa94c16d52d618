/*
 * Draws one HUD button in an active or greyed look, with an optional badge and extra objects shown
 * only while active. SetState redraws only on its first call or when the value changes. SetBadge
 * always redraws, and both share the same updateUI pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class TopHudButton : MonoBehaviour
    {
        [Header("Deafult Images")]
        public Sprite DefaultButtonImage;
        public Sprite DefaultIconImage;

        [Header("Grey Images")]
        public Sprite GreyButtonImage;
        public Sprite GreyIconImage;

        [Header("UI")]
        public TutorialAwareButton Button;
        public Image ButtonImage;
        public Image IconImage;
        public GameObject BadgeUI;
        public List<GameObject> ExtraUI = new List<GameObject>();

        private bool state;
        private bool badge;
        /// <summary>
        /// Stays false until the first SetState, which forces that first call to draw whatever
        /// value it gets.
        /// </summary>
        private bool initialized;

        public bool IsActive { get { return state; } }

        public void SetState(bool _val)
        {
            if (!initialized || state != _val)
            {
                state = _val;
                initialized = true;
                updateUI();
            }
        }

        public void SetBadge(bool _val)
        {
            badge = _val;
            updateUI();
        }

        private void updateUI()
        {
            if (state)
            {
                ButtonImage.sprite = DefaultButtonImage;
                IconImage.sprite = DefaultIconImage;
            }
            else
            {
                ButtonImage.sprite = GreyButtonImage;
                IconImage.sprite = GreyIconImage;
            }

            // The badge object is optional, so buttons without one skip this step.
            if (BadgeUI != null)
            {
                BadgeUI.SetActive(badge);
            }

            // Every extra object follows the active state. For example, SetState(false) hides all
            // of them.
            for (int i = 0; i < ExtraUI.Count; ++i)
            {
                ExtraUI[i].SetActive(state);
            }
        }

    }
}
