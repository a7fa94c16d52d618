/*
 * Displays one permanent-boost offer in the dark-matter shop and forwards clicks, with the offer
 * and its slot, through the Clicked event. SetConfig fills the labels from the boost definition
 * and sets the tutorial id. The button stays interactable only while the wallet holds at least the
 * cost, which is rechecked whenever dark matter rises or falls. FadeIn and FadeOut play clips, and
 * Update fires the stored callback once the Animation component stops playing.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    /// <summary>
    /// Guarantees that Awake's GetComponent&lt;Animation&gt; finds a component.
    /// </summary>
    [RequireComponent(typeof(Animation))]
    public class DarkMatterShopEntryUI: MonoBehaviour {
        public Image Image;
        public Text NameLabel;
        public Text ValueLabel;
        public Text CostLabel;
        public TutorialAwareButton Button;

        public AnimationClip FadeInAnim;
        public AnimationClip FadeOutanim;

        private Animation animationComp;
        /// <summary>
        /// Pending completion callback, polled in Update rather than driven by an animation event.
        /// </summary>
        private Action animationCallback;

        public event Action<PermanentBoostShopEntry,int> Clicked;

        private PermanentBoostShopEntry config;
        private int slot;

        private void Awake() {
            animationComp = GetComponent<Animation>();
        }

        private void Start() {
            // Wallet and button subscriptions live from Start to OnDestroy, independent of
            // SetConfig.
            WalletManager.Instance.DarkMatterIncreased += onDarkMatterIncreased;
            WalletManager.Instance.DarkMatterDecreased += onDarkMatterDecreased;
            this.Button.Clicked += onButtonClicked;
        }

        private void onButtonClicked(TutorialAwareButton _btn) {
            if (Clicked != null) {
                Clicked(this.config,slot);
            }
        }

        private void OnDestroy() {
            WalletManager.Instance.DarkMatterIncreased -= onDarkMatterIncreased;
            WalletManager.Instance.DarkMatterDecreased -= onDarkMatterDecreased;
            this.Button.Clicked -= onButtonClicked;
        }

        private void onDarkMatterDecreased() {
            updateButtonState();
        }

        private void onDarkMatterIncreased(double _d) {
            updateButtonState();
        }

        public void SetConfig(PermanentBoostShopEntry _config,int _slot) {
            this.slot = _slot;
            this.config = _config;

            var _boostDef = BoostManager.Instance.GetBoostDefinitionByType(config.Type);

            this.Image.sprite = _boostDef.Image;
            this.NameLabel.text = _boostDef.Name.LocalizedText;
            // The "##1##" placeholder gets the value as a percentage: a Value of 0.05 becomes 5.
            this.ValueLabel.text = _boostDef.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(config.Value*100));
            this.CostLabel.text = GameUtil.DoubleToFormatedString(config.Cost);
            // The tutorial id combines boost type and counting number, so identical boost types in
            // different slots still get distinct ids.
            this.Button.SetTutorialId("DM_SHOP_" + _config.Type + "_" + _config.CountingNumber);

            updateButtonState();
        }

        private void updateButtonState() {
            // With a cost of 100 and 99 dark matter the button is disabled; before SetConfig it is
            // always disabled.
            this.Button.Button.interactable = this.config != null && this.config.Cost <= WalletManager.Instance.DarkMatter;
        }

        /// <summary>
        /// Starting a fade replaces any pending callback, so the callback of an interrupted fade
        /// never runs.
        /// </summary>
        public void FadeOut(Action _callback = null) {
            this.animationComp.Play(FadeOutanim.name);
            this.animationCallback = _callback;
        }

        public void FadeIn(Action _callback = null) {
            this.animationComp.Play(FadeInAnim.name);
            this.animationCallback = _callback;
        }

        /// <summary>
        /// The callback is cleared before it is invoked, so it runs exactly once even if it starts
        /// another fade.
        /// </summary>
        private void Update() {
            if (this.animationCallback != null && !this.animationComp.isPlaying) {
                var _callback = this.animationCallback;
                this.animationCallback = null;
                _callback();
            }
        }
    }
}
