/*
 * Lets the player spend event tokens to open a 3D chest, rendered by the chest's own camera into a
 * RenderTexture shown on a RawImage, claiming rewards one tier at a time. Reset creates the
 * texture once and subscribes the handlers. Init takes the chest from the asset cache and the
 * pool, points its camera at the texture and listens for state changes, so it relies on Reset
 * having run first. Taking applies a transaction and opens the chest; the Opened state shows a
 * reward overlay built from cached rewards, and closing that overlay closes the chest, whose
 * Closed state refreshes the price for the next tier.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.transaction;
using aldetor.transaction.db;
using aldetor.util;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ChristmasEventScreen : IScreen, IPoolingAware
    {
        [Header("UI")]
        public Button ClickCatcher;
        public TutorialAwareButton TakeButton;
        public TutorialAwareButton ShopButton;
        public ItemCountUI BalanceUI;
        public Highlight NotEnoughKeys;

        [Header("3D UI")]
        public RawImage RenderImage;

        [Header("Screens")]
        public IScreen MultiRewardFX;

        private EventScreenConfig config;

        /// <summary>
        /// Created once by the first Reset and kept across pool reuse; release only detaches it
        /// from RenderImage.
        /// </summary>
        private RenderTexture renderTexture;
        /// <summary>
        /// The pooled chest object obtained in Init. It is unsubscribed and returned to the pool on
        /// release.
        /// </summary>
        private GameObject boxInstance;

        /// <summary>
        /// Rewards computed when Take is pressed and read by the Opened handler. They are cleared
        /// when the reward overlay closes or the screen is released.
        /// </summary>
        private List<EventRewardEntry> cachedReward;

        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.RemoveAllListeners();

            RenderImage.texture = null;

            if (boxInstance != null)
            {
                ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
                if (box != null)
                {
                    // Unsubscribing before the chest returns to the pool stops a reused chest from
                    // calling this screen.
                    box.StateChanged -= onBoxStateChanged;
                }

                // release 3d ui object
                PooledObjectManager.Instance.ReleaseObject(boxInstance.gameObject);
                boxInstance = null;
            }

            TakeButton.Clicked -= onTakeButton;

            if (ShopButton != null)
            {
                ShopButton.Clicked -= onShopButton;
            }

            cachedReward = null;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);

            ClickCatcher.onClick.AddListener(onClickCatcher);

            // Oversamples the texture for high-resolution screens. With a 1080×1920 reference on a
            // 2160×3840 screen, both factors are 2 and the scale is 4, so a 300×200 image gets a
            // 1200×800 texture with a 16-bit depth buffer.
            if (renderTexture == null)
            {
                Vector2 rectSize = RenderImage.rectTransform.rect.size;

                // adjust render texture size to look good on hi res device
                CanvasScaler canvasScaler = CanvasContext.GetCanvas<CanvasScaler>(CanvasContextType.MainMenu);

                Vector2 referenceResolution = canvasScaler.referenceResolution;

                // calc scaling factors
                float scaleX = Screen.width / referenceResolution.x;
                float scaleY = Screen.height / referenceResolution.y;

                // The larger axis factor is used, then doubled, so neither axis is undersampled.
                float scale = Mathf.Max(scaleX, scaleY) * 2f;

                // apply the factors
                renderTexture = new RenderTexture((int)(rectSize.x * scale), (int)(rectSize.y * scale), 16);
            }

            RenderImage.texture = renderTexture;

            TakeButton.Clicked += onTakeButton;

            if (ShopButton != null)
            {
                ShopButton.Clicked += onShopButton;
            }
        }

        private void onShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Premium, "Christmas_Chest");
        }

        /// <summary>
        /// Presses only take effect while the chest is Closed, so taps during opening, open or
        /// closing do nothing.
        /// </summary>
        private void onTakeButton(TutorialAwareButton tutorialAwareButton)
        {
            ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();

            if (box != null && box.State == ChristmasBox3D.BoxState.Closed)
            {
                int takenReward = TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.EventConfig.Id);
                EventReward reward = config.EventConfig.GetReward(takenReward);

                // Rewards are cached even when tokens are short; the next successful take
                // overwrites them.
                cachedReward = reward.GetRewards(TransactionDBManager.Instance.ShipData);

                if (WalletManager.Instance.GetItemCount(config.EventConfig.Token) >= reward.NeededTokens)
                {
                    TakeEventRewardTransaction_v2 transaction = new TakeEventRewardTransaction_v2(config.EventConfig.Id, config.EventConfig.name, takenReward);

                    // The transaction records the token cost along with every currency, item and
                    // ship-part entry. Entries of other types are not granted.
                    transaction.SetUsedTokens(config.EventConfig.Token, reward.NeededTokens);

                    for (int i = 0; i < reward.Rewards.Count; i++)
                    {
                        EventRewardEntry rewardEntry = reward.Rewards[i].GetExchangedEntry(TransactionDBManager.Instance.ShipData);

                        // currency
                        if (rewardEntry.Type == EventRewardType.Currency)
                        {
                            transaction.AddCurrency(rewardEntry.Currency, rewardEntry.Amount);
                        }
                        // items
                        else if (rewardEntry.Type == EventRewardType.Items)
                        {
                            transaction.AddItem(rewardEntry.ItemType, (int)rewardEntry.Amount);
                        }
                        // ship parts
                        else if (rewardEntry.Type == EventRewardType.ShipParts)
                        {
                            transaction.AddFragments(rewardEntry.ShipPart.Id, (int)rewardEntry.Amount);
                        }
                    }

                    TransactionDBManager.Instance.ApplyTransaction(transaction);
                    // HUD listeners are notified only after the transaction is stored.
                    WalletManager.Instance.NotifyInventoryChanged();

                    // Opening leads to the Opened state, whose handler shows the reward overlay.
                    box.Open();
                }
                else
                {
                    // When tokens are short, the chest wobbles and the not-enough-keys highlight
                    // pulses, and nothing is spent.
                    box.Wobble();
                    NotEnoughKeys.Pulse(null);
                }
            }
        }

        private void onBoxStateChanged(ChristmasBox3D.BoxState _state)
        {
            if (_state == ChristmasBox3D.BoxState.Closed)
            {
                // Returning to Closed means the previous opening finished, so price and unlock
                // state are recomputed for the next tier.
                updateUI();
            }

            if (_state == ChristmasBox3D.BoxState.Opened)
            {
                // Each reward gets an icon, amount, particle settings and a callback that tells
                // the matching manager about the increase.
                MultiRewardFX.Config rewardFXConfig = new MultiRewardFX.Config();

                List<EventRewardEntry> rewards = cachedReward;
                for (int index = 0; index < rewards.Count; ++index)
                {
                    EventRewardEntry reward = rewards[index];

                    if (reward.Type == EventRewardType.Currency)
                    {
                        ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(reward.Currency);
                        // Only credits, crystals and dark matter are reported; other currencies
                        // get a callback that does nothing.
                        rewardFXConfig.AddReward(itemConfig.Image, reward.Amount, itemConfig.HudParticle, itemConfig.HudParticleTarget, false, () =>
                        {
                            if (reward.Currency == WalletManager.Currency.Credits)
                            {
                                WalletManager.Instance.NotifyCreditsIncreased(reward.Amount);
                            }

                            if (reward.Currency == WalletManager.Currency.Crystals)
                            {
                                WalletManager.Instance.NotifyCrystalsIncreased(reward.Amount);
                            }

                            if (reward.Currency == WalletManager.Currency.DarkMatter)
                            {
                                WalletManager.Instance.NotifyDarkMatterIncreased(reward.Amount);
                            }
                        });
                    }
                    else if (reward.Type == EventRewardType.Items)
                    {
                        ItemConfig itemConfig = ItemManager.Instance.GetConfigByType(reward.ItemType);
                        rewardFXConfig.AddReward(
                            itemConfig.Image,
                            reward.Amount,
                            itemConfig.HudParticle,
                            itemConfig.HudParticleTarget,
                            false, () =>
                            {
                                WalletManager.Instance.NotifyInventoryChanged();
                            });
                    }
                    else if (reward.Type == EventRewardType.ShipParts)
                    {
                        // The part icon is loaded synchronously so GetObject can return the sprite
                        // straight away.
                        AssetCache.Instance.EnsureSync(reward.ShipPart.PartIcon);
                        Sprite partImage = AssetCache.Instance.GetObject<Sprite>(reward.ShipPart.PartIcon);
                        ItemConfig fragmentConfig = ItemManager.Instance.ShipPartConfig;
                        rewardFXConfig.AddReward(
                            partImage,
                            reward.Amount,
                            fragmentConfig.HudParticle,
                            fragmentConfig.HudParticleTarget,
                            true,
                            () =>
                            {
                                ShipManager.Instance.NotifyShipFragmentsChanged();
                            });
                    }
                }

                // Closing the overlay returns the chest to Closed if it is still open, and that
                // transition triggers updateUI for the next tier.
                rewardFXConfig.ClosedCallback = () =>
                {
                    cachedReward = null;

                    ScreenController.PopOverlay();

                    ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();

                    if (box != null && box.State == ChristmasBox3D.BoxState.Opened)
                    {
                        box.Close();
                    }
                };

                ScreenController.PushOverlay(MultiRewardFX, rewardFXConfig);
            }
        }

        private void onClickCatcher()
        {
            if (config != null && config.ClosedCallback != null)
            {
                System.Action<bool> callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(false);
            }
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            // A non-EventScreenConfig argument leaves config null, so no chest is created and
            // updateUI does nothing.
            config = _data as EventScreenConfig;

            if (config != null)
            {
                if (BalanceUI != null)
                {
                    BalanceUI.SetItemType(config.EventConfig.Token);
                }

                AssetCache.Instance.EnsureSync(config.EventConfig.Box3dObject);
                Prefetchable boxPrefab = AssetCache.Instance.GetObject<Prefetchable>(config.EventConfig.Box3dObject);
                boxInstance = PooledObjectManager.Instance.GetObject(boxPrefab);

                ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
                Camera cam = box.Cam;
                cam.targetTexture = renderTexture;

                // The chest is reset before subscribing, so any state change during its reset is
                // not handled here.
                box.Reset();

                // register to state change to fill reward when box is opening
                box.StateChanged += onBoxStateChanged;
            }

            updateUI();
        }

        /// <summary>
        /// The price always comes from the next untaken tier. MarkUnlocked is only called when the
        /// balance covers it; the chest is never re-locked here.
        /// </summary>
        private void updateUI()
        {
            if (config != null)
            {
                int takenReward = TransactionDBManager.Instance.Statistics.events.GetTakenReward(config.EventConfig.Id);
                EventReward reward = config.EventConfig.GetReward(takenReward);

                ChristmasBox3D box = boxInstance.GetComponent<ChristmasBox3D>();
                if (box != null)
                {
                    box.SetPrice(reward.NeededTokens.DoubleToFormatedString(false));
                }

                if (WalletManager.Instance.GetItemCount(config.EventConfig.Token) >= reward.NeededTokens)
                {
                    box.MarkUnlocked();
                }
            }
        }

        /// <summary>
        /// Empty, because handlers are subscribed in Reset and the UI is filled in Init.
        /// </summary>
        public override void Show(bool _firstTime)
        {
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
            return new SerializableData(1);
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
