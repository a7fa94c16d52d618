/*
 * Drives the sector HUD: a label with the current sector (or event progress in the eventBosses
 * scene), a fill bar sized from the share of enemies killed, a boss skull, and fight and exit boss
 * buttons. Start and onSectorChanged refresh all of it, and manager events keep the bar and label
 * current. Update decides every frame whether the progress group and the label group are visible.
 * Button clicks are raised again as BossButtonClicked and EscapeButtonClicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class GameProgressUI : MonoBehaviour
	{
		[Header("UI")]
		public RectTransform ProgressGroup;
		public RectTransform SectoreLabelGroup;
		public LocalizableText SectorLabel;
		
		public Vector2 FillSize;
		public RectTransform ProgressBarFill;
		
		public Image Skull;
		public TutorialAwareButton FightBossButton;
		public TutorialAwareButton ExitBossButton;

		public event System.Action BossButtonClicked;
		public event System.Action EscapeButtonClicked;

		/// <summary>
		/// Only read in onSectorChanged and Update, so hiding or showing the bar takes effect by
		/// the next frame at the latest.
		/// </summary>
		private bool invisibleProgressBar = false;

		public void HideProgressBar()
		{
			invisibleProgressBar = true;
		}
		
		public void ShowProgressBar()
		{
			invisibleProgressBar = false;
		}
		
		void Awake ()
		{
		}

		void updateProgressLabel()
		{
            // In the eventBosses scene the label shows progress for the event id stored under
            // GAME_EVENT_ID instead of the sector number.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "eventBosses")
            {
                var eventID = util.InterSceneContext.Instance.Get<string>("GAME_EVENT_ID", string.Empty);

                if (SectorLabel != null)
                    SectorLabel.SetText(transaction.TransactionDBManager.Instance.Statistics.eventProgress.getEventProgress(eventID));

                return;
            }

			int sector = GameProgressManager.Instance.CurrentSector;

			if (SectorLabel != null)
				SectorLabel.SetText(sector);
		}

		void Start ()
		{
			GameProgressManager progressManager = GameProgressManager.Instance;

			// The fight button starts hidden and unhighlighted until ActivateFightBossButton is
			// called.
			FightBossButton.gameObject.SetActive(false);
			FightBossButton.SetHighlight(false, false);
			ProgressGroup.gameObject.SetActive(true);
			
			int sectorStage = progressManager.CurrentSector;
			
			updateProgressLabel();
			updateBar();

			if (Skull != null)
				Skull.gameObject.SetActive(balancing.SectorBalancing.Instance.HasBoss(sectorStage));

			progressManager.SectorProgressChanged += onSectorProgressChanged;
			progressManager.SectorChanged += onSectorChanged;
			
			FightBossButton.Clicked += onFightBossButton;
			
			ExitBossButton.Clicked += onExitBossButton;
		}

		void OnDestroy()
		{
			GameProgressManager progressManager = GameProgressManager.Instance;

			progressManager.SectorProgressChanged -= onSectorProgressChanged;
			progressManager.SectorChanged -= onSectorChanged;
			
			FightBossButton.Clicked -= onFightBossButton;

			ExitBossButton.Clicked -= onExitBossButton;
		}

		private void onExitBossButton(TutorialAwareButton _btn)
		{
			if (EscapeButtonClicked != null)
				EscapeButtonClicked();
		}

		private void onFightBossButton(TutorialAwareButton _btn)
		{
			if (BossButtonClicked != null)
				BossButtonClicked();
		}

		public void ClearBossButtons()
		{
			FightBossButton.gameObject.SetActive(false);
			FightBossButton.SetHighlight(false, false);

			ExitBossButton.gameObject.SetActive(false);
		}

		public void ActivateFightBossButton()
		{
			FightBossButton.gameObject.SetActive(true);
			FightBossButton.SetHighlight(true, true);
			
			ExitBossButton.gameObject.SetActive(false);
		}

		public void ActivateExitBossButton()
		{
			FightBossButton.gameObject.SetActive(false);
			FightBossButton.SetHighlight(false, false);
			
			ExitBossButton.gameObject.SetActive(true);
		}

		void onSectorChanged()
		{
			ProgressGroup.gameObject.SetActive(!invisibleProgressBar);
			
			int sectorStage = GameProgressManager.Instance.CurrentSector;
			
			updateProgressLabel();

			if (Skull != null)
				Skull.gameObject.SetActive(balancing.SectorBalancing.Instance.HasBoss(sectorStage));

			updateBar();
		}

		void onSectorProgressChanged()
		{
			updateBar();
		}

		void updateBar()
		{
			GameProgressManager progressManager = GameProgressManager.Instance;
			
			float barPercent = progressManager.KilledEnemiesInSectorPerCent;
			// The value is used as a fraction of the full width: FillSize.x 200 with 0.25 gives a
			// fill 50 wide, and the height stays FillSize.y.
			ProgressBarFill.sizeDelta = new Vector2(FillSize.x * barPercent, FillSize.y);
		}

		void Update()
		{
			GameProgressManager gpm = GameProgressManager.Instance;

			// The fight button can show only when the sector is complete, no boss fight is
			// running, the sector has a boss and the last boss attempt failed.
			bool showFightButton = gpm.SectorCompleted && !gpm.IsBossFightInProgress && balancing.SectorBalancing.Instance.HasBoss(gpm.CurrentSector) && gpm.LastBossFailed;
			
			bool fightButtonActive = showFightButton || GameProgressManager.Instance.IsBossFightInProgress;
			
			ProgressGroup.gameObject.SetActive(!invisibleProgressBar && !fightButtonActive);
			
			// Tracing the flags, this group hides only while a boss fight is in progress. In that
			// case showFightButton is false and fightButtonActive is true; in every other case the
			// expression is true.
			if (SectoreLabelGroup != null)
				SectoreLabelGroup.gameObject.SetActive(showFightButton || !fightButtonActive);
		}

		public void UpdateUI()
		{
			onSectorChanged();
		}
	}

}
