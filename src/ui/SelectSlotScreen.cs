/*
 * Overlay that shows one ability's details and the three equipped slots, and reports the slot the
 * player picks. Init stores a Config holding the ability and an EndedCalback, and Show fills in
 * the details and slots and then registers the handlers. A slot click passes its id, 0 to 2, while
 * the click catcher or the back button passes -1. The callback is cleared before it runs, so only
 * the first choice reaches it. Releasing the object to the pool unregisters all handlers.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class SelectSlotScreen : IScreen, IPoolingAware
	{
		public class Config
		{
			public PlayerShipAbilityConfig Ability;
			public Action<int> EndedCalback;
		}

		public Image Image;
		public Text Description;
		public LocalizableText CoolDown;
		public Text Stats;
		public Button ClickCatcher;
		public SelectSlotUI Slot1;
		public SelectSlotUI Slot2;
		public SelectSlotUI Slot3;

		private Config config;
        /// <summary>
        /// Guards registerEvents so that repeated Show calls do not subscribe the handlers twice.
        /// </summary>
        private bool registeredToEvents = false;

        #region IPoolingAware overrides
        public void onObjectReleased(GameObject _releasedObject)
        {
            unregisterEvents();


        }

        public void Reset()
        {
        }
        #endregion

        #region IScreen Override

        public override void Init(object _data)
		{
			this.config = _data as Config;
		}

        private void registerEvents()
        {
            if (registeredToEvents == false)
            {
                Slot1.Clicked += onSlotClicked;
                Slot2.Clicked += onSlotClicked;
                Slot3.Clicked += onSlotClicked;
                ClickCatcher.onClick.AddListener(onClickCatcher);

                Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

                registeredToEvents = true;
            }
        }

        private void unregisterEvents()
        {
            Slot1.Clicked -= onSlotClicked;
            Slot2.Clicked -= onSlotClicked;
            Slot3.Clicked -= onSlotClicked;
            // RemoveAllListeners clears every listener on the catcher, not only the one added
            // here.
            ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            registeredToEvents = false;
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        private void onClickCatcher()
        {
            // Dismissal is ignored while the tutorial disallows the click catcher.
            if (TutorialManager.Instance.IsButtonAllowed("CLICK_CATCHER"))
            {
                onSlotClicked(-1);
            }
        }

        private void onSlotClicked(int _id)
		{
			if (config != null && config.EndedCalback != null)
			{
				var callback = config.EndedCalback;
				config.EndedCalback = null;
				callback.Invoke(_id);
			}
		}

        public override void Show(bool _firstTime)
		{
			// Show reads config.Ability, so Init must have been given a Config first.
			Image.sprite = config.Ability.Image;
			Description.text = config.Ability.Description.LocalizedText;
			CoolDown.SetText(config.Ability.GetCooldown().ToString());
			double boostValue = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Abilities);

			double boostedValue = BoostHelper.CalculateBoostedValue(boostValue, BoostQueryType.AbilityValue);

			var fullBoostedValue = config.Ability.GetFinalAbilityValue(boostedValue);
			
			// Unlike the list entry, the stat value here uses the helper's formatting with no
			// one-decimal rounding.
			Stats.text = config.Ability.Stat.LocalizedText.Replace("##1##", fullBoostedValue.DoubleToFormatedString());

			Slot1.SetAbility(AbilityManager.Instance.GetAbilityInSlot(0));
			Slot2.SetAbility(AbilityManager.Instance.GetAbilityInSlot(1));
			Slot3.SetAbility(AbilityManager.Instance.GetAbilityInSlot(2));

			// The ids match the slot indices passed to GetAbilityInSlot, so the id reported back
			// addresses the same slot.
			Slot1.SetId(0);
			Slot2.SetId(1);
			Slot3.SetId(2);

            registerEvents();
		}

		public override void FadeIn(Action _callback)
		{
			_callback.Invoke();
		}

		public override void FadeOut(Action _callback)
		{
			_callback.Invoke();
		}

        public override SerializableData Serialize()
        {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
        #endregion
    }
}
