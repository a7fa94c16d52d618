/*
 * Lets the player spend consumable tokens on ship-part booster draws, one at a time or as a
 * multi-draw. Type selects the draw tier of ShipPartBoosterSimulator. A handler first checks that
 * enough draws are left, then draws, and builds a UseBoosterTransaction with the token cost and
 * the drawn parts. Only if TransactionDBManager accepts the transaction is it applied and the
 * reward effect shown. Event subscriptions follow the pool cycle: added once in OnReset and
 * removed in OnObjectReleased. updateButtonState swaps button sprites according to token count and
 * remaining draws.
 */
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {
    public class ShipPartTokenBoosterUI : BoosterShopSubUI {

        /// <summary>
        /// Chooses the draw method and the remaining-draws counter; Elite maps to the simulator's
        /// Ultimate booster.
        /// </summary>
        public ShipPartBoosterType Type;
        public WalletManager.ConsumableItemType Token;

        public TutorialAwareButton Button1;
        /// <summary>
        /// Costs are doubles but are truncated to int when charged, so 9.9 tokens would be charged
        /// as 9.
        /// </summary>
        public double SingleCost;

        public TutorialAwareButton Button10;
        public int MultiDrawCount;
        public double MultiDrawCost;

        public Sprite EnabledButtonSprite;
        public Sprite DisabledButtonSprite;

        /// <summary>
        /// Prevents duplicate subscriptions if OnReset runs twice without a release in between.
        /// </summary>
        private bool eventsRegistered = false;

        public enum ShipPartBoosterType {
            Common,
            Advanced,
            Elite
        }

        /// <summary>
        /// Only the wallet subscription is removed here; the button handlers belong to the pooled
        /// cycle.
        /// </summary>
        private void OnDestroy() {
            WalletManager.Instance.InventoryChanged -= onInventoryChanged;
        }

        /// <summary>
        /// Refreshes the sprites on every reset, even when the events are already registered.
        /// </summary>
        public override void OnReset() {
            if (eventsRegistered == false) {
                WalletManager.Instance.InventoryChanged += onInventoryChanged;
                Button1.Clicked += onButton1;
                Button10.Clicked += onButton10;
                eventsRegistered = true;
            }
            updateButtonState();
        }

        public override void OnObjectReleased() {
            WalletManager.Instance.InventoryChanged -= onInventoryChanged;
            Button1.Clicked -= onButton1;
            Button10.Clicked -= onButton10;
            eventsRegistered = false;
        }

        private void onInventoryChanged() {
            updateButtonState();
        }

        /// <summary>
        /// Builds a fresh simulator just to read the remaining draws for this tier; an unmatched
        /// type gives 0, which blocks both buttons.
        /// </summary>
        private int getDrawCount(){
            var _boosterSimulator = new ShipPartBoosterSimulator();
            if (Type == ShipPartBoosterType.Common){
                return _boosterSimulator.CommonBoosterDrawsLeft;
            } else if (Type == ShipPartBoosterType.Advanced){
                return _boosterSimulator.AdvancedBoosterDrawsLeft;
            } else if (Type == ShipPartBoosterType.Elite){
                return _boosterSimulator.UltimateBoosterDrawsLeft;
            }
            return 0;
        }

        /// <summary>
        /// Draws _count times on one new simulator and returns its DrawnShipParts as pairs of
        /// ship-part id and amount.
        /// </summary>
        private List<KeyValuePair<string, int>> draw(int _count){
            ShipPartBoosterSimulator _boosterSimulator = new ShipPartBoosterSimulator();
            for (int i = 0; i < _count; ++i){
                if (Type == ShipPartBoosterType.Common){
                    _boosterSimulator.DrawCommonBooster();
                } else if (Type == ShipPartBoosterType.Advanced){
                    _boosterSimulator.DrawAdvancedBooster();
                } else if (Type == ShipPartBoosterType.Elite){
                    _boosterSimulator.DrawUltimateBooster();
                }
            }
            return _boosterSimulator.DrawnShipParts;
        }

        private void onButton10(TutorialAwareButton _tutorialAwareButton){
            // Only remaining draws are checked here; whether the player owns enough tokens is left
            // to CanApply on the transaction.
            if (getDrawCount() >= MultiDrawCount){
                PremiumRewardScreen.Config _config = ShopHelper.Instance.CreateRewardConfig();
                _config.Intro = PremiumRewardScreen.IntroType.Purchase;
                var _drawedParts = this.draw(MultiDrawCount);

                UseBoosterTransaction _tx = new UseBoosterTransaction();
                _tx.AddCost(Token, (int)MultiDrawCost);

                // Each drawn part goes both into the transaction and onto the reward screen; its
                // callback notifies ship-fragment and inventory listeners.
                for(int i = 0; i < _drawedParts.Count; i++){
                    _tx.AddShipPart(_drawedParts[i].Key, _drawedParts[i].Value);

                    var _shipPart = ShipPartManager.Instance.GetById(_drawedParts[i].Key);
                    _config.SetShipPart(_shipPart, _drawedParts[i].Value, () => {
                        ShipManager.Instance.NotifyShipFragmentsChanged();
                        WalletManager.Instance.NotifyInventoryChanged();
                    });
                }

                // If the transaction is rejected, nothing is applied and no reward is shown, and
                // the button sprites are not refreshed.
                if (TransactionDBManager.Instance.CanApply(_tx)){
                    TransactionDBManager.Instance.ApplyTransaction(_tx);

                    ShopHelper.Instance.ShowPremiumPurchasedFX(_config);
                    updateButtonState();
                }
            }
        }

        private void onButton1(TutorialAwareButton _tutorialAwareButton){
            // Same flow as the multi-draw handler, with one draw and SingleCost.
            if (getDrawCount() >= 1){
                PremiumRewardScreen.Config _config = ShopHelper.Instance.CreateRewardConfig();
                _config.Intro = PremiumRewardScreen.IntroType.Purchase;
                var _drawedParts = this.draw(1);

                UseBoosterTransaction _tx = new UseBoosterTransaction();
                _tx.AddCost(Token, (int)SingleCost);

                for(int i = 0; i < _drawedParts.Count; i++){
                    _tx.AddShipPart(_drawedParts[i].Key, _drawedParts[i].Value);

                    var _shipPart = ShipPartManager.Instance.GetById(_drawedParts[i].Key);
                    _config.SetShipPart(_shipPart, _drawedParts[i].Value, () => {
                        ShipManager.Instance.NotifyShipFragmentsChanged();
                        WalletManager.Instance.NotifyInventoryChanged();
                    });
                }

                if (TransactionDBManager.Instance.CanApply(_tx)){
                    TransactionDBManager.Instance.ApplyTransaction(_tx);

                    ShopHelper.Instance.ShowPremiumPurchasedFX(_config);
                    updateButtonState();
                }
            }
        }

        /// <summary>
        /// Only the sprites change, not interactable, so clicks still reach the handlers and their
        /// own checks. With SingleCost 1, one token and zero draws left, the single button shows
        /// the disabled sprite.
        /// </summary>
        private void updateButtonState() {
            var _itemCount = WalletManager.Instance.GetItemCount(Token);

            var _count = getDrawCount();
            if (_itemCount >= SingleCost && _count >= 1){
                Button1.Button.image.sprite = EnabledButtonSprite;
            } else {
                Button1.Button.image.sprite = DisabledButtonSprite;
            }

            if (_itemCount >= MultiDrawCost && _count >= MultiDrawCount){
                Button10.Button.image.sprite = EnabledButtonSprite;
            } else {
                Button10.Button.image.sprite = DisabledButtonSprite;
            }
        }

        public override void OnConfirmDiscard() {
        }
    }
}
