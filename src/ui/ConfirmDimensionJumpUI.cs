/*
 * Shows the stats and bonus change for a dimension jump and reports the player's choice once
 * through Config.EndedCallback as a DDRiveResult. Reset clears the old config and adds the
 * click-catcher and back-button handlers. Init fills the stat labels and hooks up the jump button,
 * which is enabled only once the current sector reaches the configured unlock sector. Dismissing
 * reports NoJump, and only when the tutorial allows the "ClickCatcher" button. The jump button
 * reports FreeJump. onObjectReleased removes every handler that Reset and Init added.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ConfirmDimensionJumpUI: IScreen, IPoolingAware {
        public Button ClickCatcher;

        [Header("Stats")]
        public Text CollectedDarkMatter;
        public Text BossCount;
        public LocalizableText DarkMatterAmount;
        public LocalizableText MissileStormAmount;
        public LocalizableText CurrentSector;
        public LocalizableText CurrentBonus;
        public LocalizableText NextSector;
        public LocalizableText NextBonus;

        [Header("Free Jump")]
        public TutorialAwareButton JumpButton;
        public LocalizableText JumpUnlockText;

        private Config config;

        /// <summary>
        /// The value handed to EndedCallback, naming which way the dialog ended.
        /// </summary>
        public enum DDRiveResult{
            NoJump,
            FreeJump,
            PremiumJump
        }

        public void onObjectReleased(UnityEngine.GameObject _releasedObject) {
            this.ClickCatcher.onClick.RemoveAllListeners();
            this.JumpButton.Clicked -= onJumpButton;
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        private void OnDestroy() {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Unlike the sibling dialogs, the click-catcher listener is added here in Reset, paired
        /// with its removal on release.
        /// </summary>
        public void Reset() {
            this.config = null;
            ClickCatcher.onClick.AddListener(onClickCatcher);
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        private void onBackButton() {
            onClickCatcher();
        }

        public override void Init(object _data) {
            this.config = _data as Config;

            // With data that is not a Config, the stat labels are left unchanged, but the jump
            // button is still wired and gated below.
            if (this.config != null) {
                CollectedDarkMatter.text = GameUtil.DoubleToFormatedString(this.config.CollectedDarkMatter);
                BossCount.text = GameUtil.DoubleToFormatedString(this.config.BossCount);
                DarkMatterAmount.SetText(GameUtil.DoubleToFormatedString(this.config.DarkMatterAmount));
                MissileStormAmount.SetText(GameUtil.DoubleToFormatedString(this.config.MissileStormAmount));
                CurrentSector.SetText(this.config.CurrentSector);
                // Bonuses are factors and are written with the factor formatter, not the plain
                // number formatter.
                CurrentBonus.SetText(GameUtil.DoubleFactorToFormatedstring(this.config.CurrentBonus));
                NextSector.SetText(this.config.NextSector);
                NextBonus.SetText(GameUtil.DoubleFactorToFormatedstring(this.config.NextBonus));
            }

            // Subscribed on every Init and unsubscribed on release, so Init should run once per
            // pooled use.
            JumpButton.Clicked += onJumpButton;
            // With an unlock sector of 10, the button stays disabled in sector 9 and becomes
            // clickable from sector 10.
            JumpButton.Button.interactable = GameProgressManager.Instance.CurrentSector >= GlobalConfig.Instance.DDrive.UnlockSector;
            JumpUnlockText.SetText(GlobalConfig.Instance.DDrive.UnlockSector);
        }

        private void onPremiumJumpButton(TutorialAwareButton _btn) {
            if (WalletManager.Instance.Crystals >= this.config.PremiumCost) {
                callEndedCallback(DDRiveResult.PremiumJump);
            }else { 
                ShopHelper.Instance.ShowNotEnoughCrystalls(this.config.PremiumCost - WalletManager.Instance.Crystals);
            }
        }

        public override void Show(bool _firstTime) {}

        private void onJumpButton(TutorialAwareButton _btn) {
            callEndedCallback(DDRiveResult.FreeJump);
        }

        /// <summary>
        /// The tutorial check also covers the back button, since onBackButton routes here, so
        /// during a tutorial that blocks "ClickCatcher" the dialog cannot be dismissed.
        /// </summary>
        private void onClickCatcher() {
            if (TutorialManager.Instance.IsButtonAllowed("ClickCatcher")){
                callEndedCallback(DDRiveResult.NoJump);
            }            
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so a free jump followed by a dismissal
        /// reports only FreeJump.
        /// </summary>
        private void callEndedCallback(DDRiveResult _val) {
            if (this.config != null && this.config.EndedCallback != null) {
                var _callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                _callback(_val);
            }
        }

        public override void FadeIn(Action _callback){
            _callback();
        }

        public override void FadeOut(Action _callback){
            _callback();
        }

        public override SerializableData Serialize() {
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data) { }

        public class Config {
            public Action<DDRiveResult> EndedCallback;

            public double CollectedDarkMatter;
            public int BossCount;
            public int PremiumSector;
            public double PremiumCost;

            public double DarkMatterAmount;
            public double MissileStormAmount;
            public double CreditAmount;
            public int CurrentSector;
            public double CurrentBonus;
            public int NextSector;
            public double NextBonus;
        }
    }
}
