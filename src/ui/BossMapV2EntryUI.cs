/*
 * Represents one entry on the boss map. It stores its index and state and, while shown, forwards
 * button clicks as the Clicked event carrying that index. SetState switches the highlight and
 * chooses between the active and defeated boss images, skipping any image that is not assigned.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using aldetor.transaction;
using aldetor.util;

namespace aldetor.ui
{
    public class BossMapV2EntryUI : MonoBehaviour
    {
        public enum States
        {
            Completed,
            Current,
            Uncompleted,
        }
        
        public TutorialAwareButton Button;
        public GameObject Highlight;
        public GameObject BossActiveImg;
        public GameObject BossDefeatedImg;

        private int idx;
        
        private States state;
        public States State { get { return state; } }

        /// <summary>
        /// Raised with the index last given to SetIdx.
        /// </summary>
        public event Action<int> Clicked;

        /// <summary>
        /// Each call adds one more handler, so it must be paired with onHide.
        /// </summary>
        public void onShow()
        {
            Button.Clicked += onButton;
        }

        public void onHide()
        {
            Button.Clicked -= onButton;
        }

        public void SetIdx(int _idx)
        {
            idx = _idx;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton)
        {
            if (Clicked != null)
            {
                Clicked(idx);
            }
        }

        /// <summary>
        /// The highlight appears only for Current and the defeated image only for Completed. The
        /// active image shows otherwise, including Uncompleted.
        /// </summary>
        public void SetState(States _state)
        {
            state = _state;
            
            if (Highlight != null)
            {
                Highlight.SetActive(state == States.Current);
            }

            bool isCompleted = (state == States.Completed);

            if (BossActiveImg != null)
            {
                BossActiveImg.SetActive(!isCompleted);
            }

            if (BossDefeatedImg != null)
            {
                BossDefeatedImg.SetActive(isCompleted);
            }
        }
    }
}
