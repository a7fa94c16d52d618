/*
 * One node in a tech tree: it shows its lock state, level and icon, and lays a researching or
 * completed marker on top while a research timer for this entry exists. RefreshUI redraws
 * everything on demand, while Update calls updateOverlays every frame so the marker switches as
 * soon as the timer runs out. onShow subscribes the click handler and refreshes, and onHide
 * unsubscribes and returns the pooled overlay. Clicks are passed on as Clicked with this entry's
 * Config.
 */
using System;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class TechtreeEntryUI : MonoBehaviour
	{
		public TechtreeEntryConfig Config;
		[Header("Image")]
		public Image Image;
		public Image LockImage;

		[Header("FX")]
		public GameObject Shine;
		public Prefetchable ResearchingUI;
		public Prefetchable CompletedUI;
		
		[Header("Button")]
		public TutorialAwareButton Button;
		
		[Header("Text")]
		public Text LevelLabel;
		public GameObject UpgradeIndicator;
		
		[Header("Cheat")]
		public GameObject CheatGroup;
		public TutorialAwareButton CheatPlusButton;
		public TutorialAwareButton CheatMinusButton;

		public event Action<TechtreeEntryConfig> Clicked;
		
		/// <summary>
		/// Pooled overlay now attached, matching researchState; it is released before any
		/// replacement is fetched.
		/// </summary>
		GameObject researchingOverlay;

		enum OverlayStates
		{
			None, Researching, Complete
		}
		
		OverlayStates researchState;
		
		public void RefreshUI()
		{
			if (!Config.IsUnlocked(TransactionDBManager.Instance.ShipData))
			{
				LockImage.gameObject.SetActive(true);
			}
			else
			{
				LockImage.gameObject.SetActive(false); 
			}

			// A maxed level shows "Max", otherwise "Lvl: " and the number, e.g. "Lvl: 3".
			var lvl = Config.GetLevel(TransactionDBManager.Instance.ShipData);
			if (Config.IsMaxedLevel(lvl))
			{
				LevelLabel.text = "Max";
			}
			else
			{
				LevelLabel.text = "Lvl: " + lvl; 
			}

			// Level 0 shows the grey icon and any higher level the normal one; either is loaded
			// synchronously into AssetCache before it is read.
			if (lvl > 0)
			{
				AssetCache.Instance.EnsureSync(Config.Image);
				Image.sprite = AssetCache.Instance.GetObject<Sprite>(Config.Image);
			}
			else
			{
				AssetCache.Instance.EnsureSync(Config.GreyImage);
				Image.sprite = AssetCache.Instance.GetObject<Sprite>(Config.GreyImage);
			}

			updateOverlays();
		}

		void updateOverlays()
		{
			// Timers are keyed by category name, so a category holds one timer; the marker appears
			// only when that timer's id is this entry's Id.
			var key = Config.Category.ToString();
			if (TransactionDBManager.Instance.Statistics.timers.HasEntry(key) && TransactionDBManager.Instance.Statistics.timers.GetId(key) == Config.Id)
			{
				var curTime = DateTime.UtcNow;
				TimeSpan timeleft = TransactionDBManager.Instance.Statistics.timers.GetTimeLeft(key, curTime);
					
				// Overlays change only on a state transition, so the per-frame call does not fetch
				// a new pooled object every frame.
				if (timeleft.TotalSeconds <= 0 && researchState != OverlayStates.Complete)
				{
					if (researchingOverlay != null)
					{
						PooledObjectManager.Instance.ReleaseObject(researchingOverlay);
					}

					researchingOverlay = PooledObjectManager.Instance.GetObject(CompletedUI);
					researchingOverlay.transform.SetParent(null, false);
					researchingOverlay.transform.SetParent(this.transform, false);
					researchingOverlay.transform.localPosition = Vector3.zero;
					researchState = OverlayStates.Complete;
				}
				else if (timeleft.TotalSeconds > 0 && researchState != OverlayStates.Researching)
				{
					if (researchingOverlay != null)
					{
						PooledObjectManager.Instance.ReleaseObject(researchingOverlay);
					}

					researchingOverlay = PooledObjectManager.Instance.GetObject(ResearchingUI);
					researchingOverlay.transform.SetParent(null, false);
					researchingOverlay.transform.SetParent(this.transform, false);
					researchingOverlay.transform.localPosition = Vector3.zero;
					researchState = OverlayStates.Researching;

					// The researching overlay receives this entry's config if it carries a timer
					// component.
					var researchTimer = researchingOverlay.GetComponent<TechtreeResearchTimerUI>();
					if (researchTimer != null)
					{
						researchTimer.SetConfig(Config);
					}
				}
			}
			else
			{
				// No timer for this entry: any overlay is dropped and the state goes back to None.
				if (researchingOverlay != null)
				{
					PooledObjectManager.Instance.ReleaseObject(researchingOverlay);
					researchingOverlay = null;
				}

				researchState = OverlayStates.None;
			}

			var curLevel = Config.GetLevel(TransactionDBManager.Instance.ShipData);
			// The upgrade hint shows only when no research marker is up, the level is not maxed,
			// and CanUpgrade passes for the current ship data and inventory.
			UpgradeIndicator.SetActive(researchState == OverlayStates.None &&
			    !Config.IsMaxedLevel(curLevel) && Config.CanUpgrade(TransactionDBManager.Instance.ShipData, TransactionDBManager.Instance.Inventory));
		}

		public void onShow()
		{
			CheatGroup.SetActive(false);
			Button.Clicked += onButtonClicked;
			RefreshUI();
		}

		public void onHide()
		{
			Button.Clicked -= onButtonClicked;
			if (researchingOverlay != null)
			{
				PooledObjectManager.Instance.ReleaseObject(researchingOverlay);
				researchingOverlay = null;
			}

			// Resetting to None makes the next updateOverlays fetch a fresh overlay rather than
			// assume one is still attached.
			researchState = OverlayStates.None;
		}

		private void onCheatMinusButton(TutorialAwareButton _tutorialAwareButton)
		{
		}

		private void onCheatPlusButton(TutorialAwareButton _tutorialAwareButton)
		{
		}

		private void onButtonClicked(TutorialAwareButton _tutorialAwareButton)
		{
			if (Clicked != null)
			{
				Clicked(Config);
			}
		}

		void Update()
		{
			updateOverlays();
		}
	}
}
