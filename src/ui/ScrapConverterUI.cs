/*
 * One conversion offer that trades a fixed amount of scrap for an amount of a consumable item.
 * OnReset fills both labels and subscribes the button, OnObjectReleased unsubscribes it, and
 * Update enables the button only while the wallet holds enough scrap.
 */
using System;
using aldetor.transaction;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ScrapConverterUI : BoosterShopSubUI {
	    public TutorialAwareButton Button;
        public Highlight ButtonHighlight;
        public Transform IconPosition;
        public Text ScrapAmountLabel;
        public Text ItemAmountLabel;
        public int ScrapAmount;
        public int ResultAmount;
        public WalletManager.ConsumableItemType ResultItem;
        public Prefetchable Particle;
        public HudPositionHelper.Type HudUITarget;

        public override void OnConfirmDiscard() {
        }

        public override void OnReset() {
            this.ScrapAmountLabel.text = GameUtil.DoubleToFormatedString(this.ScrapAmount, false);
            this.ItemAmountLabel.text = GameUtil.DoubleToFormatedString(this.ResultAmount, false);
            this.Button.Clicked += this.onButton;
        }

        private void onButton(TutorialAwareButton _tutorialAwareButton) {
            var trans = new ScrapConverterTransaction(this.ScrapAmount, this.ResultItem, this.ResultAmount, false);
            TransactionDBManager.Instance.ApplyTransaction(trans);
            // The cast uses Unity's object test, so a missing or destroyed IconPosition skips the
            // particles. The inventory-changed notification is sent from the particle completion
            // callback.
            if(HudParticleManager.Instance != null && this.Particle != null && (bool)this.IconPosition) {
                HudParticleManager.Instance.SpawnParticles(this.Particle, this.IconPosition.position, 1, this.HudUITarget, null, () => {
                    WalletManager.Instance.NotifyInventoryChanged();
                });
            }
            if(this.ButtonHighlight != null) {
                this.ButtonHighlight.Pulse(null);
            }
        }

        public override void OnObjectReleased() {
            this.Button.Clicked -= this.onButton;
        }

        void Update() {
            // Checked every frame: with ScrapAmount 100, holding 99 scrap disables the button and
            // holding 100 enables it.
            this.Button.Button.interactable = WalletManager.Instance.GetItemCount(WalletManager.ConsumableItemType.Scrap) >= this.ScrapAmount;
        }
    }
}
