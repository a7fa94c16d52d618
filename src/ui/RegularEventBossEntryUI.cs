/*
 * Draws one row of the event boss list. SetData fills in the 1-based number, name, XP with the
 * event's XP item icon, and the boss sprite. It also sets a health bar from stored damage against
 * sector health. SetState switches the groups for completed, current or uncompleted bosses.
 * SetState reads the event config stored by SetData, so SetData must run first;
 * RegularEventBossScreen calls them in that order.
 */
using aldetor.balancing;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class RegularEventBossEntryUI : MonoBehaviour {

        public enum State {
            Completed,
            Current,
            Uncompleted
        }
        
        public Text Name;
        public Text XP;
        public Image XPIcon;
        public LocalizableText EntryNr;
        public ProgressBar HealthBar;
        public GameObject ActiveMarker;
        public Image BossImage;
        public Image BossDefeatedImage;
        public GameObject DefeatedGroup;
        public GameObject ActiveGroup;
        public GameObject EPGroup;
        public GameObject DoubleEPMarker;

        private EventConfig eventConfig;

        // Use this for initialization
        void Start() {
        }

        public void SetData(int _idx, EventBossEntry _entry, EventConfig _eventConfig) {
            eventConfig = _eventConfig;
            var xpItemConfig = ItemManager.Instance.GetConfigByType(_eventConfig.XPItem);
            XPIcon.sprite = xpItemConfig.Image;
            Name.text = _entry.Name.LocalizedText;
            EntryNr.SetText(_idx + 1);
            XP.text = _entry.XP.ToString();
            //Lazy load the entry.
            AssetCache.Instance.EnsureSync(_entry.BossImage);
            var sprte = AssetCache.Instance.GetObject<Sprite>(_entry.BossImage);
            BossImage.sprite = sprte;
            BossDefeatedImage.sprite = sprte;
            //HP bar.
            var currDamage = (float) TransactionDBManager.Instance.Statistics.eventProgress.GetBossDamage(_eventConfig.Id);
            var maxHealth = (float) SectorBalancing.Instance.GetBossHealth(_entry.Sector);
            // Example: health 1000 and damage 250 give 0.75. Damage above health goes negative,
            // and the clamp below turns it into 0.
            float percentage = (maxHealth - currDamage) / maxHealth;

            percentage = Mathf.Clamp01(percentage);

            HealthBar.SetProgress(percentage, 0, util.SplineEasing.Linear);
        }

        /// <summary>
        /// Sets how this entry should look.
        /// </summary>
        public void SetState(State _state) {
            ActiveMarker.SetActive(_state == State.Current);
            ActiveGroup.SetActive(_state == State.Current || _state == State.Uncompleted);
            EPGroup.SetActive(_state == State.Current || _state == State.Uncompleted);
            DefeatedGroup.SetActive(_state == State.Completed);
            HealthBar.gameObject.SetActive(_state == State.Current);
            // The double-EP marker appears only on the current row, and only when the event names
            // a doubler item other than None and the wallet holds at least one.
            DoubleEPMarker.SetActive(eventConfig.EPDoubler != WalletManager.ConsumableItemType.None && 
                                     WalletManager.Instance.GetItemCount(eventConfig.EPDoubler) > 0 && _state == State.Current);
        }
    }
}
