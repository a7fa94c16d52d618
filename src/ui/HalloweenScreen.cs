/*
 * Shows the reward track of a token-based event. Init stores the EventScreenConfig. Show
 * subscribes the button handlers, adds one pooled row per reward, and refreshes the panel for the
 * next reward. The next reward is the one whose index equals the count of rewards already taken
 * for the event. The take button grants it through a transaction, plays the reward FX and then
 * refreshes. Closing by click catcher or back button invokes the config's ClosedCallback once,
 * with false. onObjectReleased, also run from OnDestroy, undoes the subscriptions and returns rows
 * to the pool, and Reset registers the back button and scrolls to the top.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.transaction;
using System;
using System.Collections.Generic;

namespace aldetor.ui
{
    public class HalloweenScreen : IScreen, IPoolingAware
    {
        public HalloweenShipRewardUI ShipRewardGroup;
        public HalloweenItemRewardUI ItemRewardGroup;

        public GameObject AllCollectedGroup;
        public GameObject NextRewardText;

        public TutorialAwareButton TakeButton;
        public ProgressBar ProgressBar;
        public LocalizableText ProgressText;
        public TutorialAwareButton ShopButton;

        public Button ClickCatcher;

        public Prefetchable PreviewEntry;
        public Transform Content;
        public ScrollRect ScrollView;

        /// <summary>
        /// Set by Init; it is null when the data passed is not an EventScreenConfig, and then Show
        /// adds no rows and the take and close handlers do nothing.
        /// </summary>
        EventScreenConfig config;

        /// <summary>
        /// Rows taken from the pool in Show; cleanupItems releases them and empties the list.
        /// </summary>
        List<HalloweenRewardEntryUI> entries = new List<HalloweenRewardEntryUI>();


        void OnDestroy()
        {
            // Runs the same teardown as a pool release, so the back button callback and listeners
            // are removed even when the object is destroyed instead of pooled.
            onObjectReleased(null);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            // Pairs with the registration in Reset.
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            TakeButton.Clicked -= onTakeButton;
            ShopButton.Clicked -= onShopButton;
            cleanupItems();
        }

        public void Reset()
        {
            // The back button callback is registered here rather than in Show; a vertical
            // normalized position of 1 scrolls to the top.
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ScrollView.verticalNormalizedPosition = 1;
        }

        void cleanupItems()
        {
            for (int i=0; i<entries.Count; ++i)
            {
                HalloweenRewardEntryUI entry = entries[i];
                // Detached from Content before release, so the pooled object no longer sits under
                // this screen's layout.
                entry.transform.SetParent(null);
                PooledObjectManager.Instance.ReleaseObject(entry.gameObject);
            }
            entries.Clear();
        }

        void onBackButton()
        {
            onClickCatcher();
        }

        void onClickCatcher()
        {
            if (config != null)
            {
                if (config.ClosedCallback != null)
                {
                    // The callback is cleared before it is invoked, so a second click or back
                    // press during closing does nothing.
                    Action<bool> tmp = config.ClosedCallback;
                    config.ClosedCallback = null;
                    tmp(false);
                }
            }
        }

        public override void Init(object _data)
        {
            config = _data as EventScreenConfig;
        }

        public override void Show(bool _firstTime)
        {
            // These subscriptions are removed again in onObjectReleased.
            ClickCatcher.onClick.AddListener(onClickCatcher);
            TakeButton.Clicked += onTakeButton;
            ShopButton.Clicked += onShopButton;

            // Fill entries
            if (config != null)
            {
                EventConfig eventConfig = config.EventConfig;

                List<EventReward> rewards = eventConfig.Rewards.RewardList;
                for (int i=0; i<rewards.Count; ++i)
                {
                    GameObject obj = PooledObjectManager.Instance.GetObject(PreviewEntry);
                    HalloweenRewardEntryUI entry = obj.GetComponent<HalloweenRewardEntryUI>();
                    // Each row receives the wallet's current token count along with its reward.
                    entry.SetReward(rewards[i], WalletManager.Instance.GetItemCount(eventConfig.Token));
                    obj.transform.SetParent(Content);
                    // Scale is reset after reparenting so the reused object shows at its natural
                    // size.
                    obj.transform.localScale = Vector3.one;
                    // Appending each row last keeps the rows in reward-list order.
                    obj.transform.SetAsLastSibling();
                    entries.Add(entry);
                }
            }

            updateRewardView();
        }

        void onShopButton(TutorialAwareButton _tutorialAwareButton)
        {
            ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "Halloween_Event");
        }

        /// <summary>
        /// Uses the taken count as an index into the reward list. With 5 rewards and 2 taken it
        /// returns rewards[2]; with 5 taken it returns null, which the view treats as everything
        /// collected.
        /// </summary>
        EventReward GetNextReward()
        {
            if (config != null)
            {
                EventConfig eventConfig = config.EventConfig;

                int tokenCount = WalletManager.Instance.GetItemCount(eventConfig.Token);
                List<EventReward> rewards = eventConfig.Rewards.RewardList;
                int takenCount = TransactionDBManager.Instance.Statistics.events.GetTakenReward(eventConfig.Id);
                if (takenCount < rewards.Count)
                {
                    return rewards[takenCount];
                }
            }
            return null;
        }

        void onTakeButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Spend tokens
            // Give reward / FX
            // Update button state
            if (config != null)
            {
                // When all rewards are taken this is null and the click does nothing.
                EventReward reward = GetNextReward();
                if (reward != null)
                {
                    // Grant reward
                    EventConfig eventConfig = config.EventConfig;

                    int tokenCount = WalletManager.Instance.GetItemCount(eventConfig.Token);
                    List<EventReward> rewards = eventConfig.Rewards.RewardList;
                    int takenCount = TransactionDBManager.Instance.Statistics.events.GetTakenReward(eventConfig.Id);

                    // The taken count identifies which reward in the list this transaction takes.
                    TakeEventRewardTransaction trans = new TakeEventRewardTransaction(eventConfig.Id, eventConfig.name, takenCount);
                    // The reward's NeededTokens threshold is recorded as the tokens used.
                    trans.SetUsedTokens(eventConfig.Token, reward.NeededTokens);

                    PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                    // Give reward / FX
                    foreach (EventRewardEntry entry in reward.Rewards)
                    {
                        if (entry.Type == EventRewardType.Currency)
                        {
                            trans.AddCurrency(entry.Currency, entry.Amount);
                            // Other currencies are still added to the transaction but get no entry
                            // in the reward display.
                            if (entry.Currency == WalletManager.Currency.Credits)
                            {
                                // The foreach variable is fresh for each iteration, so each
                                // delegate reports its own entry's amount.
                                rewardConfig.SetCredits(entry.Amount, delegate {
                                    WalletManager.Instance.NotifyCreditsIncreased(entry.Amount);
                                });
                            }
                            else if (entry.Currency == WalletManager.Currency.Crystals)
                            {
                                rewardConfig.SetCrystals(entry.Amount, delegate {
                                    WalletManager.Instance.NotifyCrystalsIncreased(entry.Amount);
                                });
                            }
                            else if (entry.Currency == WalletManager.Currency.DarkMatter)
                            {
                                rewardConfig.SetDarkMatter(entry.Amount, delegate {
                                    WalletManager.Instance.NotifyDarkMatterIncreased(entry.Amount);
                                });
                            }
                        }
                        if (entry.Type == EventRewardType.Items)
                        {
                            // Amount is cast to int for items; the currency branches pass it
                            // through uncast.
                            trans.AddItem(entry.ItemType, (int)entry.Amount);
                            rewardConfig.SetItem(entry.ItemType, (int)entry.Amount, delegate {
                                WalletManager.Instance.NotifyInventoryChanged();
                            });
                        }
                        if (entry.Type == EventRewardType.UnlockedShipPart)
                        {
                            ShipPartConfig part = entry.ShipPart;
                            // Only the fragments missing to reach the tier are granted. If the
                            // tier needs 30 and 12 are collected, 18 are added; with 30 or more
                            // collected, nothing is added or shown.
                            int totalCount = part.Modifier.GetFragmentsForTier(entry.Tier);
                            int currentCount = ShipManager.Instance.GetCollectedFragments(part.Id);
                            int diffCount = totalCount - currentCount;

                            if (diffCount > 0)
                            {
                                trans.AddFragments(part.Id, diffCount);

                                rewardConfig.SetShipPart(part, diffCount, delegate {
                                    ShipManager.Instance.NotifyShipFragmentsChanged();
                                });
                            }
                        }
                    }

                    // Apply transaction
                    TransactionDBManager.Instance.ApplyTransaction(trans);

                    // Play FX
                    ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, delegate {
                        // Refreshes only after the FX finishes, so the panel moves to the next
                        // reward when the animation ends.
                        updateRewardView();
                    });
                }
            }
        }

        /// <summary>
        /// True if any entry of the reward is a ship part; this chooses between the ship panel and
        /// the item panel.
        /// </summary>
        bool isShipReward(EventReward _reward)
        {
            for (int i=0; i<_reward.Rewards.Count; ++i)
            {
                if (_reward.Rewards[i].Type == EventRewardType.UnlockedShipPart)
                {
                    return true;
                }
            }
            return false;
        }

        void updateRewardView()
        {
            EventReward reward = GetNextReward();
            
            EventConfig eventConfig = config.EventConfig;

            int tokenCount = WalletManager.Instance.GetItemCount(eventConfig.Token);
            List<EventReward> rewards = eventConfig.Rewards.RewardList;
            int takenCount = TransactionDBManager.Instance.Statistics.events.GetTakenReward(eventConfig.Id);

            if (reward != null)
            {
                if (isShipReward(reward))
                {
                    ShipRewardGroup.SetShipPart(reward);
                    ShipRewardGroup.gameObject.SetActive(true);
                    ItemRewardGroup.gameObject.SetActive(false);
                }
                else
                {
                    ItemRewardGroup.SetReward(reward);
                    ItemRewardGroup.gameObject.SetActive(true);
                    ShipRewardGroup.gameObject.SetActive(false);
                }

                // Shows current tokens against the next reward's threshold.
                ProgressText.SetText(tokenCount.ToString(), reward.NeededTokens.ToString());
                int prevNeededTokens = 0;
                if (takenCount > 0)
                {
                    // Thresholds are treated as cumulative, so progress is measured from the
                    // previous reward's threshold.
                    prevNeededTokens = rewards[takenCount-1].NeededTokens;
                }
                // With a previous threshold of 10, a next threshold of 25 and 16 tokens, the
                // result is (16-10)/15 = 0.4; clamping keeps counts below or past the range at 0
                // or 1.
                float percent = Mathf.Clamp01((float)(tokenCount - prevNeededTokens) / (float)(reward.NeededTokens - prevNeededTokens));
                ProgressBar.SetProgress(percent);
                // The button shows but stays disabled until the token count reaches the threshold.
                TakeButton.Button.interactable = (tokenCount >= reward.NeededTokens);
                AllCollectedGroup.SetActive(false);
                TakeButton.gameObject.SetActive(true);
                NextRewardText.gameObject.SetActive(true);
                ProgressBar.gameObject.SetActive(true);
            }
            else
            {
                // Every reward has been taken, so only the all-collected group stays visible.
                TakeButton.Button.interactable = false;
                ShipRewardGroup.gameObject.SetActive(false);
                ItemRewardGroup.gameObject.SetActive(false);
                AllCollectedGroup.SetActive(true);
                TakeButton.gameObject.SetActive(false);
                NextRewardText.gameObject.SetActive(false);
                ProgressBar.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// No animation; the callback runs at once, and FadeOut does the same.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
            _callback.Invoke();
        }

        public override void FadeOut(Action _callback)
        {
            _callback.Invoke();
        }

        public override SerializableData Serialize()
        {
            // No screen state is written, and Deserialize reads none back.
            SerializableData storage = new SerializableData(1);
            return storage;
        }

        public override void Deserialize(SerializableData _data)
        {
        }
    }
}
