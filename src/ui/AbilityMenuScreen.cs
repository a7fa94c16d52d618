/*
 * Runs the ability menu: a scrolling list with one pooled entry per configured ability, plus the
 * equipped slots. Show releases any previous entries, refreshes the slots and builds fresh
 * entries. Clicking an entry pushes a slot-selection overlay whose callback writes the assignment
 * and refreshes the slots. Reset and onObjectReleased pair up to add and remove the close and
 * back-button listeners, and Update keeps each slot's cooldown overlay current every frame.
 * Closing invokes the CloseCallback from the Config passed to Init at most once.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class AbilityMenuScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public ScrollRect ScrollRect;
		public Transform ScrollContent;
		public Prefetchable AbilityEntry;

		public AbilitySelectionUI[] Selection = new AbilitySelectionUI[AbilityManager.SLOT_COUNT];

		public IScreen SelectSlotScreen;

        public class Config
        {
            public Action CloseCallback;
        }


        private List<AbilityInfoUI> items = new List<AbilityInfoUI>();
		private ValueEasing scrollEasing;

		private void Awake()
		{
		}

		private Config config;

		public override void Init(object _data)
		{
			this.config = _data as Config;
		}

		#region IScreen override

		public override void Show(bool _firstTime)
		{
			// Entries from an earlier Show go back to the pool first, so showing the menu again
			// does not stack duplicate entries.
			cleatItems();

			updateSlots();

			var config = PlayerShipConfigManager.Instance.AllAbilities;
			for (int i = 0; i < config.Count; i++)
			{
				GameObject abilityEntry = PooledObjectManager.Instance.GetObject(AbilityEntry);
				// Detaching and then reattaching with worldPositionStays false puts the pooled
				// entry under ScrollContent with its local transform values kept.
				abilityEntry.transform.SetParent(null, false);
				abilityEntry.transform.SetParent(ScrollContent, false);

				var script = abilityEntry.GetComponent<AbilityInfoUI>();
				script.SetAbility(config[i]);
				script.Clicked += onEntryClicked;
				items.Add(script);
			}
		}

		private void updateSlots()
		{
			if (Selection != null)
			{
				for (int i = 0; i < Selection.Length; i++)
				{
					var ability = AbilityManager.Instance.GetAbilityInSlot(i);
					if(Selection[i] != null)
					{
						Selection[i].SetAbility(ability);
						Selection[i].SetSlot(i);

						Selection[i].Clicked += onSelectionClicked;

						Selection[i].SetCooldown(!AbilityManager.Instance.IsAssignable(ability));
					}
				}
			}
		}

		private void onEntryClicked(PlayerShipAbilityConfig _playerShipAbilityConfig)
		{
			SelectSlotScreen.Config data = new SelectSlotScreen.Config();
			data.Ability = _playerShipAbilityConfig;
			// A negative id means the overlay was dismissed, and only the overlay is popped.
			// Otherwise the chosen slot gets the ability and any other slot holding the same Id is
			// emptied, so the ability sits in one slot; for example, moving it from slot 0 to slot
			// 2 clears slot 0.
			data.EndedCalback = (int _id) =>
			{
				ScreenController.PopOverlay(null);

				if (_id >= 0)
				{
					for (int j = 0; j < AbilityManager.SLOT_COUNT; j++)
					{
						if (j == _id)
						{
							AbilityManager.Instance.AssignAbility(_id, _playerShipAbilityConfig, true);
						}
						else
						{
							var ability = AbilityManager.Instance.GetAbilityInSlot(j);
							if (ability != null && ability.Id == _playerShipAbilityConfig.Id)
							{
								AbilityManager.Instance.AssignAbility(j, null, true);
							}
						}
					}

					updateSlots();

					if(Selection != null && Selection[_id])
					{
						Selection[_id].SelectedHighlight.SetHighlight(true);
					}
				}
			};
			ScreenController.PushOverlay(SelectSlotScreen, data);
		}

		#endregion

		private void cleatItems()
		{
			for (int i = 0; i < items.Count; i++)
			{
				items[i].Clicked -= onEntryClicked;
				PooledObjectManager.Instance.ReleaseObject(items[i].gameObject);
			}
			items.Clear();
		}

		#region IPoolingAware overrides
		public void onObjectReleased(GameObject _releasedObject)
		{
			cleatItems();
			ClickCatcher.onClick.RemoveAllListeners();

			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

			if (Selection != null)
			{
				for (int i = 0; i < Selection.Length; i++)
				{
					if(Selection[i] != null)
					{
						Selection[i].Clicked -= onSelectionClicked;
					}
				}
			}
		}
		#endregion

		private void OnDestroy()
		{
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

		#region IPoolingAware overrides
		public void Reset()
		{
			ClickCatcher.onClick.AddListener(onCloseButton);

			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		#endregion

		private void onBackButton()
		{
			onCloseButton();
		}

		private void onCloseButton()
		{
			if(TutorialManager.Instance.IsButtonAllowed("ClickCatcher"))
			{
				if (config != null && config.CloseCallback != null)
				{
					var callback = config.CloseCallback;
					// The callback is cleared before it is invoked, so a close from the click
					// catcher or the back button fires it at most once.
					config.CloseCallback = null;
					callback.Invoke();
				}
			}
		}

        private void scrollToAbility(string _id)
        {
        }

		private void onSelectionClicked(int _i)
		{
            var ability = Selection[_i].Ability;
            if (ability)
            {
                scrollToAbility(ability.Id);
            }
		}

		private void Update()
		{
			if (scrollEasing != null)
			{
				// While an easing is active it drives the vertical scroll position, and it is
				// dropped once it reaches its end.
				scrollEasing.Increase(Time.deltaTime);
				ScrollRect.verticalNormalizedPosition = scrollEasing.Current;
				if (scrollEasing.EndReached)
				{
					scrollEasing = null;
				}
			}

			if(Selection != null)
			{
				for (int i = 0; i < Selection.Length; i++)
				{
					if(Selection[i] != null)
					{
						Selection[i].SetCooldown(!AbilityManager.Instance.IsAssignable(Selection[i].Ability));
					}
				}
			}
		}

		#region IScreen override

		public override void FadeIn(Action _callback)
		{
			if (SettingsManager.PauseGameInMenu)
			{
				// With pausing enabled, the time factor eases toward 0 with a 0.3 duration; the
				// callback is invoked at once rather than after the fade.
				TimeManager.Instance.FadeTimeFactor(0.0f, 0.3f, SplineEasing.CubicOut);
			}

			_callback.Invoke();
		}

		public override void FadeOut(Action _callback)
		{
			// The time factor is restored to 1 whatever the pause setting is, which undoes the
			// fade from FadeIn.
			_callback.Invoke();

			TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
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
