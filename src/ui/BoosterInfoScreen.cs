/*
 * Shows how much each of six boost categories currently raises its stat, how many permanent boosts
 * of each kind are owned, and the ascension count, all read from the boost and progress managers
 * when Init runs. The screen is pooled. Reset registers the back-button handler, Init fills the
 * texts and adds the click-catcher listener, and onObjectReleased removes both. Closing works
 * through a one-shot callback held in the Config passed to Init. The click catcher and the back
 * button both close the screen this way.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine.UI;

namespace aldetor.ui {
    public class BoosterInfoScreen: IScreen, IPoolingAware {
        public Text MgValue;
        public Text MgCount;

        public Text MissileValue;
        public Text MisileCount;

        public Text ShieldValue;
        public Text ShieldCount;

        public Text AbilityValue;
        public Text AbilityCount;

        public Text CreditsValue;
        public Text CreditsCount;

        public Text DarkMatterValue;
        public Text DarkMatterCount;

        public Text AscensionCount;

        public Button ClickCatcher;

        /// <summary>
        /// Set from Init's data and cleared by Reset, so a pooled instance never keeps the close
        /// callback of an earlier use.
        /// </summary>
        private Config config;

        /// <summary>
        /// Undoes the registrations made in Reset and Init, so a reused instance does not collect
        /// duplicate click or back-button handlers.
        /// </summary>
        public void onObjectReleased(UnityEngine.GameObject _releasedObject) {
            this.ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Also unregisters here, for an instance that is destroyed without first being released to
        /// the pool.
        /// </summary>
        void OnDestroy() {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Only the back-button handler is registered here; the click-catcher listener is added in
        /// Init.
        /// </summary>
        public void Reset() {
            config = null;     
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);       
        }

        private void onBackButton() {
            onClickCatcher();
        }

        public override void Init(object _data) {
            config = _data as Config;
            
            // The boosted value is handled as a factor: subtracting 1 and scaling by 100 turns
            // 1.25 into 25, shown as "+25%". An unboosted factor of 1 shows "+0%".
            MgValue.text = "+" + GameUtil.DoubleToFormatedString((BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage, true) - 1) * 100, false) + "%";
            MissileValue.text = "+" + GameUtil.DoubleToFormatedString((BoostManager.Instance.GetBoostedValue(BoostQueryType.MissileDamage, true) - 1) * 100, false) + "%";
            ShieldValue.text = "+" + GameUtil.DoubleToFormatedString((BoostManager.Instance.GetBoostedValue(BoostQueryType.Hull, true) - 1) * 100, false) + "%";
            AbilityValue.text = "+" + GameUtil.DoubleToFormatedString((BoostManager.Instance.GetBoostedValue(BoostQueryType.AbilityValue, true) - 1) * 100, false) + "%";
            CreditsValue.text = "+" + GameUtil.DoubleToFormatedString((BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel, true) - 1) * 100, false) + "%";
            DarkMatterValue.text = "+" + GameUtil.DoubleToFormatedString((BoostManager.Instance.GetBoostedValue(BoostQueryType.DarkMatter, true) - 1) * 100, false) + "%";

            // Counts get an "x" prefix, so three owned machine-gun boosts show as "x3" (formatting
            // is left to DoubleToFormatedString).
            MgCount.text = "x" + GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount(BoostType.MachineGunDamageInc, false), false);
            MisileCount.text = "x" + GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount(BoostType.MissileDamageInc, false), false);
            ShieldCount.text = "x" + GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount(BoostType.HullInc, false), false);
            AbilityCount.text = "x" + GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount(BoostType.AbilityValueInc, false), false);
            CreditsCount.text = "x" + GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount(BoostType.CreditsDropInc, false), false);
            DarkMatterCount.text = "x" + GameUtil.DoubleToFormatedString(BoostManager.Instance.GetPermanentBoostCount(BoostType.DarkMatterDropInc, false), false);
            // The ascension count is concatenated directly, without the shared number formatter.
            AscensionCount.text = "x" + GameProgressManager.Instance.Ascensions;

            ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so a second click or back press during
        /// closing does nothing. A null config or callback is ignored.
        /// </summary>
        private void onClickCatcher() {
            if(this.config != null && this.config.CloseCallback != null) {
                var _callback = this.config.CloseCallback;
                this.config.CloseCallback = null;
                _callback();
            }
        }

        public override void Show(bool _firstTime){}

        /// <summary>
        /// No animation: both fades finish at once by calling the callback synchronously.
        /// </summary>
        public override void FadeIn(Action _callback){
            _callback();
        }

        public override void FadeOut(Action _callback){
            _callback();
        }

        /// <summary>
        /// The screen carries no state to save, and Deserialize reads nothing.
        /// </summary>
        public override SerializableData Serialize() {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data) {}

        /// <summary>
        /// Must be passed as Init's data; any other type leaves config null, and the screen then
        /// cannot close itself.
        /// </summary>
        public class Config {
            public Action CloseCallback;
        }
    }
}
