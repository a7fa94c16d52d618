/*
 * Shows one achievement row: name, description, next rank, reward, progress toward the next rank
 * and a rank icon. SetConfig reads the highest taken rank from the statistics and targets the rank
 * after it. Taking the reward applies a transaction, spawns crystal particles and calls SetConfig
 * again to show the following rank. SetIcon swaps in a pooled icon prefab under IconPos, and Hide
 * returns it to the pool. Show and Hide add and remove the take-button handler, so they are called
 * in pairs.
 */
using aldetor.config;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;
using MyNamespace;

namespace aldetor.ui
{
    public class AchievementEntryUI : MonoBehaviour
    {
        public Text Name;
        public Text Description;

        public RectTransform IconPos;

        public Text Level;

        public LocalizableText ProgressText;

        public GameObject CompletedText;

        public ProgressBar ProgressBar;
        public Text Reward;

        public TutorialAwareButton TakeButton;

        public Prefetchable HudParticle;

        [Header("Icons")]
        public Prefetchable Bronce1;
        public Prefetchable Bronce2;
        public Prefetchable Bronce3;
        public Prefetchable Silver1;
        public Prefetchable Silver2;
        public Prefetchable Silver3;
        public Prefetchable Gold1;
        public Prefetchable Gold2;
        public Prefetchable Gold3;
        public Prefetchable GoldUltimate;

        private AchievementConfig config;
        
        /// <summary>
        /// The pooled icon currently parented under IconPos, or null when no icon is shown.
        /// </summary>
        private GameObject iconObj = null;

        public void Show()
        {
            TakeButton.Clicked += onTakeButton;
        }

        public void Hide()
        {
            TakeButton.Clicked -= onTakeButton;

            // The icon is released to the pool and detached from IconPos, so the row keeps no
            // reference to it.
            if (iconObj != null)
            {
                PooledObjectManager.Instance.ReleaseObject(iconObj);

                iconObj.transform.SetParent(null);
                iconObj = null;
            }
        }

        private void onTakeButton(TutorialAwareButton tutorialAwareButton)
        {
            var achievement = TransactionDBManager.Instance.Statistics.achievements;
            var rankId = achievement.GetTakenRank(config.Id);
            // The reward claimed is for the rank after the taken one; for example, a taken rank of
            // 2 claims rank 3.
            AchievementRank rank = (AchievementRank)(rankId + 1);
            int val = config.GetReward(rank);
            TakeAchievementTransaction newTrans = new TakeAchievementTransaction(config.Id, val, true);
            TransactionDBManager.Instance.ApplyTransaction(newTrans);

            if (HudParticleManager.Instance != null)
            {
                // The particle count is capped at 10, so a reward of 25 spawns 10 particles and a
                // reward of 4 spawns 4.
                int count = Mathf.Min(10, val);
                HudParticleManager.Instance.SpawnParticles(HudParticle, TakeButton.transform.position, count, HudPositionHelper.Type.CrystalUI);
            }
            
            // Update UI
            SetConfig(this.config);
        }

        public void SetConfig(AchievementConfig _config)
        {
            config = _config;
            Name.text = config.Name.LocalizedText;
            Description.text = config.Description.LocalizedText;

            var achievement = TransactionDBManager.Instance.Statistics.achievements;

            var rankId = achievement.GetTakenRank(config.Id);
            // A taken rank of 10 selects the completed layout; any other value shows progress
            // toward the next rank.
            if (rankId != 10)
            {
                AchievementRank rank = (AchievementRank)(rankId + 1);

                Level.text = ((int)rank).ToString();
                Reward.text = config.GetReward(rank).ToString();

                CompletedText.gameObject.SetActive(false);
                // Progress runs from the previous rank's threshold to the next one; for example,
                // min 100, max 500 and cur 300 give 0.5. Clamping keeps values below min or above
                // max within 0 to 1.
                double min = config.GetValue(rank - 1);
                double max = config.GetValue(rank);
                double cur = AchievementManager.Instance.GetValue(config.Type);

                TakeButton.gameObject.SetActive(true);
                // The take button is always visible here but becomes clickable only once the
                // current value reaches the next threshold.
                TakeButton.Button.interactable = (cur >= max);

                ProgressText.SetText(cur.DoubleToFormatedString(), max.DoubleToFormatedString());
                float value = (float) ((cur - min) / (max - min));
                this.ProgressBar.SetProgress(Mathf.Clamp01(value), 0.0f, SplineEasing.Linear, null);
                
                SetIcon(rank);
            }
            else
            {
                ProgressText.gameObject.SetActive(false);
                CompletedText.gameObject.SetActive(true);
                TakeButton.gameObject.SetActive(false);

                Reward.text = string.Empty;
                this.ProgressBar.SetProgress(1.0f, 0.0f, SplineEasing.Linear, null);
                SetIcon(AchievementRank.GoldUltimate);
            }
        }

        public void SetIcon(AchievementRank _rank)
        {
            if (iconObj != null)
            {
                PooledObjectManager.Instance.ReleaseObject(iconObj);

                iconObj.transform.SetParent(null);
                iconObj = null;
            }
            
            // Bronce1 is the fallback, so it covers both the Bronce1 rank and any rank not listed
            // below.
            var prefetchable = Bronce1;
            if (_rank == AchievementRank.Bronce2)
            {
                prefetchable = Bronce2;
            }
            else if (_rank == AchievementRank.Bronce3)
            {
                prefetchable = Bronce3;
            }
            else if (_rank == AchievementRank.Silver1)
            {
                prefetchable = Silver1;
            }
            else if (_rank == AchievementRank.Silver2)
            {
                prefetchable = Silver2;
            }
            else if (_rank == AchievementRank.Silver3)
            {
                prefetchable = Silver3;
            }
            else if (_rank == AchievementRank.Gold1)
            {
                prefetchable = Gold1;
            }
            else if (_rank == AchievementRank.Gold2)
            {
                prefetchable = Gold2;
            }
            else if (_rank == AchievementRank.Gold3)
            {
                prefetchable = Gold3;
            }
            else if (_rank == AchievementRank.GoldUltimate)
            {
                prefetchable = GoldUltimate;
            }

            // The icon component reads the config field, so a config must have been set before
            // SetIcon runs.
            iconObj = PooledObjectManager.Instance.GetObject(prefetchable);
            iconObj.transform.SetParent(null, false);
            iconObj.transform.SetParent(IconPos, false);
            // Position and scale are reset because a pooled icon may arrive with values left from
            // its previous use.
            iconObj.transform.localPosition = Vector3.zero;
            iconObj.transform.localScale = Vector3.one;
            var script = iconObj.GetComponent<AchievementIconUI>();
            script.SetConfig(config);
        }
    }
}
