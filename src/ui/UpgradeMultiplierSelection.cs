/*
 * Four mutually exclusive buttons select the upgrade multiplier. The selected button is made
 * non-interactable, and MultiplicatorChanged is raised after each change. The factor is static, so
 * every instance shares it and it survives pool reuse. Reset re-subscribes the buttons and may
 * restore Factor1 early in the game; release undoes the subscriptions.
 */
using UnityEngine;

namespace aldetor.ui
{
    public class UpgradeMultiplierSelection : MonoBehaviour, IPoolingAware
    {
        public TutorialAwareButton Button1;
        public TutorialAwareButton Button10;
        public TutorialAwareButton Button100;
        public TutorialAwareButton ButtonMax;

        public enum MultiplierType
        {
            Factor1 = 0, Factor10 = 1, Factor100 = 2, Max = 3
        }

        public event System.Action MultiplicatorChanged;

        /// <summary>
        /// Static, so a choice made in one screen carries over to every later screen.
        /// </summary>
        private static MultiplierType factor = MultiplierType.Factor1;

        public MultiplierType Factor
        {
            get { return factor; }
        }

        /// <summary>
        /// Must stay paired with Reset, which adds these same handlers each time it runs.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            Button1.Clicked -= onButton1;
            Button10.Clicked -= OnButton10;
            Button100.Clicked -= onButton100;
            ButtonMax.Clicked -= OnButtonMax;
        }

        public void Reset()
        {
            // For example, HighestSector 5 forces Factor1 on every reset, while 6 keeps the last
            // chosen factor.
            if (GameProgressManager.Instance.HighestSector <= 5)
            {
                factor = MultiplierType.Factor1;
            }
            Button1.Clicked += onButton1;
            Button10.Clicked += OnButton10;
            Button100.Clicked += onButton100;
            ButtonMax.Clicked += OnButtonMax;

            // Only the selected button is disabled, matching the state the click handlers leave.
            Button1.Button.interactable = (factor != MultiplierType.Factor1);
            Button10.Button.interactable = (factor != MultiplierType.Factor10);
            Button100.Button.interactable = (factor != MultiplierType.Factor100);
            ButtonMax.Button.interactable = (factor != MultiplierType.Max);
        }

        private void notify()
        {
            // The null check avoids invoking the event when no listener is attached.
            if (MultiplicatorChanged != null)
            {
                MultiplicatorChanged();
            }
        }

        private void onButton1(TutorialAwareButton _tutorialAwareButton)
        {
            Button1.Button.interactable = false;
            Button10.Button.interactable = true;
            Button100.Button.interactable = true;
            ButtonMax.Button.interactable = true;
            factor = MultiplierType.Factor1;

            notify();
        }

        private void OnButton10(TutorialAwareButton _tutorialAwareButton)
        {
            Button1.Button.interactable = true;
            Button10.Button.interactable = false;
            Button100.Button.interactable = true;
            ButtonMax.Button.interactable = true;
            factor = MultiplierType.Factor10;

            notify();
        }

        private void onButton100(TutorialAwareButton _tutorialAwareButton)
        {
            Button1.Button.interactable = true;
            Button10.Button.interactable = true;
            Button100.Button.interactable = false;
            ButtonMax.Button.interactable = true;
            factor = MultiplierType.Factor100;

            notify();
        }

        private void OnButtonMax(TutorialAwareButton _tutorialAwareButton)
        {
            Button1.Button.interactable = true;
            Button10.Button.interactable = true;
            Button100.Button.interactable = true;
            ButtonMax.Button.interactable = false;
            factor = MultiplierType.Max;

            notify();
        }

        /// <summary>
        /// Routes through the click handlers with a null button, so buttons, stored factor and the
        /// event update exactly as for a click. Any other value changes nothing.
        /// </summary>
        public void SetFactor(MultiplierType _multiplier)
        {
            if (_multiplier == MultiplierType.Factor100)
            {
                onButton100(null);
            }
            else if (_multiplier == MultiplierType.Factor10)
            {
                OnButton10(null);
            }
            else if (_multiplier == MultiplierType.Factor1)
            {
                onButton1(null);
            }
            else if (_multiplier == MultiplierType.Max)
            {
                OnButtonMax(null);
            }
        }
    }
}
