/*
 * Shows a set of sub UIs in one screen and closes through a callback from its config. Reset
 * subscribes the back button, the close button and each sub UI's Closed event, and shows each sub
 * UI. onObjectReleased, which OnDestroy also calls, undoes each of these and hides the sub UIs.
 * Every close path ends in oncloseButton.
 */
using aldetor.config;
using aldetor.tracking;
using aldetor.ui;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class BigPromoScreen : aldetor.ui.IScreen, IPoolingAware
	{
		[Header("UI")]
		public TutorialAwareButton Closebutton = null;

		public List<MenuSubUI> SubUIs = new List<MenuSubUI>();

		TeamScreen.Config config = null;

		void OnDestroy()
		{
			this.onObjectReleased(null);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

			Closebutton.Clicked -= oncloseButton;

			for (int i = 0; i < SubUIs.Count; i++)
			{
				SubUIs[i].Closed -= onClosed;

				SubUIs[i].onHide();
			}
		}
		
		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(this.onBackButton);

			Closebutton.Clicked += oncloseButton;

			for (int i = 0; i < SubUIs.Count; i++)
			{
				SubUIs[i].Closed += onClosed;

				SubUIs[i].onShow();
			}
		}

		void onClosed()
		{
			onBackButton();
		}

		void onBackButton()
		{
			oncloseButton(null);
		}

		/// <summary>
		/// The callback is cleared before it runs, so it fires at most once per config even when
		/// the back button, the close button and a sub UI all close.
		/// </summary>
		void oncloseButton(TutorialAwareButton _tutorialAwareButton)
		{
			if (config != null && config.CloseCallback != null)
			{
				Action callback = config.CloseCallback;
				config.CloseCallback = null;

				callback();
			}
		}
		
		/// <summary>
		/// Data that is not a TeamScreen.Config leaves config null, which makes every close path do
		/// nothing.
		/// </summary>
		public override void Init(object _data)
		{
			config = _data as TeamScreen.Config;
		}

		public override void Show(bool _firstTime)
		{
		}
		
		public override void FadeIn(Action _callback)
		{
			_callback();
		}
		
		public override void FadeOut(Action _callback)
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
