/*
 * Runs the hangar tab bar with Cockpit, Jet and Wing buttons, each with its own new badge.
 * Selecting a tab stores it, disables that tab's button, enables the others and raises
 * SelectionChanged. Awake selects Wing before anything can subscribe, so that first selection
 * raises no event and listeners must read SelectedType themselves.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ShipPartTypeSelectionUI : MonoBehaviour
	{
        /// <summary>
        /// Only Cockpit, Jet and Wing have buttons here, so the other values are never selected by
        /// this component.
        /// </summary>
        public enum HangarMenuType
        {
            Cockpit,
            Jet,
            Wing,
            Trail,
            MG,
            Missile,
            Color
        }

        [Header("Buttons")]
        public TutorialAwareButton CockpitButton;
        public GameObject CockpitNewBadge;

        public TutorialAwareButton JetButton;
        public GameObject JetNewBadge;

        public TutorialAwareButton WingButton;
        public GameObject WingNewBadge;

        private HangarMenuType selectedType;
        public HangarMenuType SelectedType
        {
            get
            {
                return selectedType;
            }
        }

        public event Action<HangarMenuType> SelectionChanged;

        private void Awake()
        {
			select(HangarMenuType.Wing);
        }

		private void Start()
        {
            CockpitButton.Clicked += onCockpitButton;
            JetButton.Clicked += onJetButton;
            WingButton.Clicked += onWingButton;
        }

		private void OnDestroy()
        {
			CockpitButton.Clicked -= onCockpitButton;
			JetButton.Clicked -= onJetButton;
			WingButton.Clicked -= onWingButton;
        }

        private void select(HangarMenuType _type)
        {
            selectedType = _type;

			// Disabling the active tab's button keeps the same tab from being chosen again and
			// rebuilding its list.
			CockpitButton.Button.interactable = _type != HangarMenuType.Cockpit;
            JetButton.Button.interactable = _type != HangarMenuType.Jet;
            WingButton.Button.interactable = _type != HangarMenuType.Wing;

            if (SelectionChanged != null)
            {
                SelectionChanged(_type);
            }
        }

        /// <summary>
        /// Types that have no badge object are ignored.
        /// </summary>
        public void SetNewBadge(HangarMenuType _type, bool _val)
        {
            if (_type == HangarMenuType.Cockpit) CockpitNewBadge.SetActive(_val);
            if (_type == HangarMenuType.Jet) JetNewBadge.SetActive(_val);
            if (_type == HangarMenuType.Wing) WingNewBadge.SetActive(_val);
        }

        private void onWingButton(TutorialAwareButton obj)
        {
            select(HangarMenuType.Wing);
        }

        private void onJetButton(TutorialAwareButton obj)
        {
            select(HangarMenuType.Jet);
        }

        private void onCockpitButton(TutorialAwareButton obj)
        {
            select(HangarMenuType.Cockpit);
        }
	}
}
