/*
 * Hosts three tech-tree panels (damage, defense, leadership) behind a tab bar and sends entry
 * clicks to an upgrade overlay. Reset subscribes the tab, tree and converter-button handlers and
 * the back-button callback, and onObjectReleased removes them again, so the two must stay paired
 * across pooling. Show picks the starting tab, then calls onTabChanged so only the current tree is
 * active and shown. Closing goes through the one-shot ClosedCallback from Config, reached by the
 * click catcher or the back button.
 */
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class ResearchScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public TechtreeTabsUI Tabs;
		public TechtreeUI DamageTree;
		public TechtreeUI DefenseTree;
		public TechtreeUI LeadershipTreee;

		public IScreen UpgradeScreen;
		public TutorialAwareButton ResourceConverterButton;
		public IScreen ResourceConverterScreen;

		public class Config
		{
			public System.Action ClosedCallback;
		}

		/// <summary>
		/// Set by Init from the data passed when the screen is pushed; it stays null if that data
		/// is not a Config, and closing then does nothing.
		/// </summary>
		private Config config;

		private void OnDestroy()
		{
			// Passing null reuses the release path, so handlers are also removed when the object
			// is destroyed outside the pool.
			onObjectReleased(null);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			
			ClickCatcher.onClick.RemoveAllListeners();
			Tabs.TabChanged -= onTabChanged;
			DamageTree.Clicked -= onEntryClicked;
			DefenseTree.Clicked -= onEntryClicked;
			LeadershipTreee.Clicked -= onEntryClicked;

			ResourceConverterButton.Clicked -= onRessourceconverter;

			// Hiding each tree also makes it drop its own entry handlers and overlays.
			DamageTree.onHide();
			DefenseTree.onHide();
			LeadershipTreee.onHide();
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
			
			Tabs.TabChanged += onTabChanged;
			DamageTree.Clicked += onEntryClicked;
			DefenseTree.Clicked += onEntryClicked;
			LeadershipTreee.Clicked += onEntryClicked;
			
			ResourceConverterButton.Clicked += onRessourceconverter;
		}

		private void onRessourceconverter(TutorialAwareButton _obj)
		{
			// The converter is pushed as a full screen, and its close callback just pops it again.
			var c = new ResourceConverterScreen.Config();
			c.ClosedCallback = () =>
			{
				ScreenController.PopScreen();
			};
			ScreenController.PushScreen(ResourceConverterScreen, c);	
		}

		private void refreshUI()
		{
			if (Tabs.CurrentTab == TechtreeTabsUI.SkilltreeTab.Damage)
			{
				DamageTree.RefreshUI();
			}
			else if (Tabs.CurrentTab == TechtreeTabsUI.SkilltreeTab.Defense)
			{
				DefenseTree.RefreshUI();
			}
			else if (Tabs.CurrentTab == TechtreeTabsUI.SkilltreeTab.Leadership)
			{
				LeadershipTreee.RefreshUI();
			}
		}

		private void onEntryClicked(TechtreeEntryConfig _config)
		{
			var c = new TechtreeUpgradeScreen.Config();
			c.TechtreeConfig = _config;
			// _id names an entry to open next. After popping and refreshing, a non-null id that
			// TechtreeManager resolves reopens this overlay for that entry; an unknown or null id
			// only closes.
			c.ClosedCallback = (_id) =>
			{
				ScreenController.PopOverlay();
				// Refreshes only the visible tree, so the change made in the closed overlay shows
				// at once.
				refreshUI();

				if (_id != null)
				{
					var c2 = TechtreeManager.Instance.GetById(_id);
					if (c2 != null)
					{
						onEntryClicked(c2);
					}
				}
			};
			ScreenController.PushOverlay(UpgradeScreen, c);
		}

		private void onTabChanged(TechtreeTabsUI.SkilltreeTab _skilltreeTab)
		{
			// All trees are hidden first, so the one left active is shown again with fresh
			// handlers; exactly one tree ends up active for a known tab.
			DamageTree.onHide();
			DefenseTree.onHide();
			LeadershipTreee.onHide();

			DamageTree.gameObject.SetActive(_skilltreeTab == TechtreeTabsUI.SkilltreeTab.Damage);
			DefenseTree.gameObject.SetActive(_skilltreeTab == TechtreeTabsUI.SkilltreeTab.Defense);
			LeadershipTreee.gameObject.SetActive(_skilltreeTab == TechtreeTabsUI.SkilltreeTab.Leadership);

			if (_skilltreeTab == TechtreeTabsUI.SkilltreeTab.Damage)
			{
				DamageTree.onShow();
			}

			if (_skilltreeTab == TechtreeTabsUI.SkilltreeTab.Defense)
			{
				DefenseTree.onShow();
			}

			if (_skilltreeTab == TechtreeTabsUI.SkilltreeTab.Leadership)
			{
				LeadershipTreee.onShow();
			}
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		public override void Init(object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			ClickCatcher.onClick.AddListener(onClickCatcher);
			System.DateTime curTime = System.DateTime.UtcNow;

			// Tab choice: a completed leadership research wins over a completed defense research.
			// With neither, the damage tab is set only on the first show; otherwise the tab the
			// user left stays.
			if (TechtreeManager.Instance.HasCompletedResearch(TechtreeEntryConfig.ResearchCategory.LeadershipResearch, TransactionDBManager.Instance.Statistics, curTime))
			{
				Tabs.SetTab(TechtreeTabsUI.SkilltreeTab.Leadership);
			}
			else if (TechtreeManager.Instance.HasCompletedResearch(TechtreeEntryConfig.ResearchCategory.DefenseResearch, TransactionDBManager.Instance.Statistics, curTime))
			{
				Tabs.SetTab(TechtreeTabsUI.SkilltreeTab.Defense);
			}
			else if (_firstTime)
			{
				Tabs.SetTab(TechtreeTabsUI.SkilltreeTab.Damage);
			}
			
			Tabs.onHide();
			Tabs.onShow();
			
			refreshUI();
			// onTabChanged is called directly instead of waiting for the TabChanged event, so on
			// every show the active tree matches Tabs.CurrentTab.
			onTabChanged(Tabs.CurrentTab);
		}

		private void onClickCatcher()
		{
			if (config != null && config.ClosedCallback != null)
			{
				// The callback is cleared before it runs, so a second trigger, such as the back
				// button after the click catcher, cannot close twice.
				var action = config.ClosedCallback;
				config.ClosedCallback = null;
				action();
			}
		}

		public override void FadeIn(System.Action _callback)
		{
			_callback();
		}

		public override void FadeOut(System.Action _callback)
		{
			_callback();
		}
		
		public override SerializableData Serialize()
		{
			var result = new SerializableData(1);
			return result;
		}

		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
