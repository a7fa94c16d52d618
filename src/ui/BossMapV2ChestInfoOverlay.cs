/*
 * Shows an event-map chest as a 3D box that a camera renders into a RenderTexture displayed on a
 * RawImage. Reset creates the texture once and attaches input. Init then takes a pooled box,
 * points its camera at that texture, subscribes to its state changes and labels it from the config
 * State, so Reset must come before Init. Tapping a closed box while the State is Current applies a
 * transaction for the entry's item rewards and opens the box. When the box reports Opened, the
 * reward effect plays and the closed callback gets true. Tapping while the State is Uncompleted
 * only wobbles the box and pulses the not-enough-keys highlight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using aldetor.config;
using aldetor.transaction;
using Object = UnityEngine.Object;

namespace aldetor.ui
{
    public class BossMapV2ChestInfoOverlay : IScreen, IPoolingAware
    {
        /// <summary>
        /// Idx is the map entry index looked up in EventMapConfig, and EventProgress is passed to
        /// the chest transaction. State picks the box label and what a tap does.
        /// </summary>
        public class Config
        {
            public EventConfig EventConfig;
            public int EventProgress;
            public int Idx;
            
            public Action<bool> ClosedCallback;
            public BossMapV2EntryUI.States State;
        }
        
        [Header("UI")] 
        public Button ClickCatcher;
        public TutorialAwareButton TakeButton;
        public Highlight NotEnoughKeys;
        
        [Header("3D UI")]
        public RawImage RenderImage;
        
        /// <summary>
        /// Pooled prefab whose instance must carry a ChristmasBox3D component, because Init reads
        /// it directly.
        /// </summary>
        public Prefetchable Box3dObject;
        
        public LocalizableTextProperty TapMeText;
        public LocalizableTextProperty LockedText;
        
        [Header("Screens")]
        public IScreen MultiRewardFX; 
        
        private Config config;

        /// <summary>
        /// Created once in Reset and kept across pool reuses. Init hands it to the box camera.
        /// </summary>
        private RenderTexture renderTexture;
        private GameObject boxInstance;
        
        private List<EventRewardEntry> cachedReward;
        
        /// <summary>
        /// Built on a tap that applies rewards and read when the box reports Opened. If it is null
        /// at that point, no effect plays and the overlay is not closed from there.
        /// </summary>
        PremiumRewardScreen.Config rewardFxConfig;
        
        private void OnDestroy()
        {
            onObjectReleased(null);
        }

        /// <summary>
        /// Unsubscribes from the box before releasing it to the pool, so the next user of that box
        /// does not call back into this overlay. It also clears the image texture and drops the
        /// take-button handler.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.RemoveAllListeners();
            RenderImage.texture = null;
            
            if (boxInstance != null)
            {
                var box = boxInstance.GetComponent<ChristmasBox3D>();
                if (box != null)
                {
                    box.StateChanged -= onBoxStateChanged;
                }

                PooledObjectManager.Instance.ReleaseObject(boxInstance.gameObject);
                boxInstance = null;
            }
            
            TakeButton.Clicked -= onTakeButton;
            cachedReward = null;
        }

        public void Reset()
        {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
            ClickCatcher.onClick.AddListener(onClickCatcher);

            // The texture size is the image rect scaled by twice the larger of the
            // screen-to-reference ratios. For example, a 200x200 rect with a 1080x1920 reference
            // on a 2160x1920 screen gives ratios 2 and 1, a scale of 4, and an 800x800 texture
            // with a 16-bit depth buffer.
            if (renderTexture == null)
            {
                var size = RenderImage.rectTransform.rect.size;
                var refRes = CanvasContext.GetCanvas<CanvasScaler>(CanvasContextType.MainMenu).referenceResolution;

                float scale1 = (float) Screen.width / refRes.x;
                float scale2 = (float) Screen.height / refRes.y;

                float scale = Mathf.Max(scale1, scale2) * 2.0f;
                
                renderTexture = new RenderTexture((int) (size.x * scale), (int) (size.y * scale), 16);
            }

            RenderImage.texture = renderTexture;
            
            TakeButton.Clicked += onTakeButton;
        }

        /// <summary>
        /// Only a closed box reacts; once the box has opened, further taps do nothing.
        /// </summary>
        private void onTakeButton(TutorialAwareButton tutorialAwareButton)
        {
            var box = boxInstance.GetComponent<ChristmasBox3D>();
            if (box != null)
            {
                if (box.State == ChristmasBox3D.BoxState.Closed)
                {
                    if (config != null && config.State == BossMapV2EntryUI.States.Current)
                    {
                        // Only RewardBox entries build a transaction and a reward effect. Other
                        // entry types in the Current state still open the box.
                        var entryConfig = config.EventConfig.EventMapConfig.GetEntry(config.Idx);

                        if (entryConfig.Type == EventMapEntryTypes.RewardBox)
                        {
                            rewardFxConfig = new PremiumRewardScreen.Config();
                            rewardFxConfig.Intro = PremiumRewardScreen.IntroType.GenericReward;
                        
                            var transaction = new OpenEventMapChestTransaction(config.EventConfig.Id, config.EventProgress);

                            // Only Items rewards go into the transaction and the effect, and other
                            // reward types are skipped. Amount is cast to int for both.
                            for (int i = 0; i < entryConfig.Rewards.Count; i++)
                            {
                                var rewardEntryConfig = entryConfig.Rewards[i];

                                if (rewardEntryConfig.Type == EventRewardType.Items)
                                {
                                    transaction.AddItem(rewardEntryConfig.ItemType, (int)rewardEntryConfig.Amount);
                                    rewardFxConfig.SetItem(rewardEntryConfig.ItemType, (int) rewardEntryConfig.Amount, () =>
                                    {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                            }
                                
                            // The reward is recorded before the box animation starts, so closing
                            // the overlay early does not lose it.
                            TransactionDBManager.Instance.ApplyTransaction(transaction);
                        }
                        
                        box.Open();
                    }
                    else if (config != null && config.State == BossMapV2EntryUI.States.Uncompleted)
                    {
                        box.Wobble();
                        
                        NotEnoughKeys.Pulse();
                    }
                }
            }
        }
        
        /// <summary>
        /// A return to Closed reapplies the labels from config.State. Opened plays the reward
        /// effect and closes with true once the effect calls back.
        /// </summary>
        private void onBoxStateChanged(ChristmasBox3D.BoxState _state)
        {
            if (_state == ChristmasBox3D.BoxState.Closed)
            {
                updateUI();
            }
            
            if (_state == ChristmasBox3D.BoxState.Opened)
            {
                if (rewardFxConfig != null)
                {
                    // An empty handler; closing is driven by the callback passed to
                    // ShowPremiumPurchasedFX.
                    rewardFxConfig.EndedCallback = () =>
                    {
                    };
                    
                    ShopHelper.Instance.ShowPremiumPurchasedFX(rewardFxConfig, () =>
                    {
                        callClosedCallback(true);
                    });
                }
            }
        }

        /// <summary>
        /// Clears the callback before calling it, so later taps, back presses or effect completions
        /// do not close the overlay twice.
        /// </summary>
        private void callClosedCallback(bool _val)
        {
            if (config != null && config.ClosedCallback != null)
            {
                var callback = config.ClosedCallback;
                config.ClosedCallback = null;
                callback(_val);
            }
        }

        private void onClickCatcher()
        {
            callClosedCallback(false);
        }

        private void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(object _data)
        {
            // A fresh box is taken from the pool on each Init and returned in onObjectReleased.
            // box.Reset runs before the subscription, so any state event it raises is not seen
            // here, which is why updateUI is called explicitly afterwards.
            config = _data as Config;

            boxInstance = PooledObjectManager.Instance.GetObject(Box3dObject);
            var box = boxInstance.GetComponent<ChristmasBox3D>();
            
            var cam = box.Cam;
            cam.targetTexture = renderTexture;                
            box.Reset();
            box.StateChanged += onBoxStateChanged;
            
            updateUI();
        }

        /// <summary>
        /// Current shows the tap text and unlocks the box. Uncompleted shows the locked text.
        /// Completed clears the text and shows the box already open.
        /// </summary>
        private void updateUI()
        {
            if (config != null)
            {
                var box = boxInstance.GetComponent<ChristmasBox3D>();
                if (box != null)
                {
                    if (config.State == BossMapV2EntryUI.States.Current)
                    {
                        box.SetPrice(TapMeText.LocalizedText);
                        box.MarkUnlocked();
                    }

                    if (config.State == BossMapV2EntryUI.States.Uncompleted)
                    {
                        box.SetPrice(LockedText.LocalizedText);
                    }

                    if (config.State == BossMapV2EntryUI.States.Completed)
                    {
                        box.SetPrice(string.Empty);
                        box.SetOpen();
                    }
                }
            }
        }

        /// <summary>
        /// All setup happens in Init, so showing needs no work.
        /// </summary>
        public override void Show(bool _firstTime)
        {

        }

        /// <summary>
        /// Fades complete at once and no state is serialized.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
            _callback();
        }

        public override void FadeOut(Action _callback)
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
