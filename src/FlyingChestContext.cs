/*
 * Scene-level singleton that decides when a flying chest appears, handles taps on it and turns the
 * chest screen's outcome into a reward. Awake schedules the first appearance. Update starts a
 * silver or gold chest command group once that time passes and a "FlyingChest" ad is available.
 * CheckTap raycasts onto Chest objects, releases the tapped one and pushes the chest screen with a
 * close callback that reschedules and applies a transaction. The flags chestActive and
 * chestScreenActive block a second chest while one is flying or its screen is open.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.statemachine;
using aldetor.tracking;
using aldetor.transaction;
using aldetor.ui;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    public class FlyingChestContext : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake and cleared only when that same instance is destroyed.
        /// </summary>
        private static FlyingChestContext instance;
        public static FlyingChestContext Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Runs the command group that brings a chest on screen; its GroupCompleted event clears
        /// chestActive.
        /// </summary>
        private CommandGroupHandler groupHandler = new CommandGroupHandler();
        private CachedCamera camera = new CachedCamera();

        /// <summary>
        /// Screen pushed on tap, with a FlyingChestScreen.Config as its data.
        /// </summary>
        public IScreen ChestScreen;

        /// <summary>
        /// Chests registered by RegisterChest; duplicates are kept, and UnregisterChest removes one
        /// occurrence.
        /// </summary>
        private List<Chest> chests = new List<Chest>();

        private bool chestActive = false;
        private bool chestScreenActive = false;
        /// <summary>
        /// UTC time after which Update may start the next chest.
        /// </summary>
        private DateTime nextChest;

        void Awake()
        {
            // A second instance destroys its own GameObject and returns before scheduling or
            // subscribing, so only the first instance reacts to group completion.
            if (instance != null && instance.GetInstanceID () != GetInstanceID()) 
            {
                Destroy (this.gameObject);
                return;
            }
            else 
            {
                instance = this;
            }

            // Next chest = last chest + CooldownSeconds + a random share of CooldownVariation.
            // Example: cooldown 600 and variation 120 with Random.value 0.25 give last chest + 630
            // s.
            nextChest = FlyingChestManager.Instance.LastChest;
            nextChest = nextChest.AddSeconds(GlobalConfig.Instance.FlyingChests.CooldownSeconds);
            nextChest = nextChest.AddSeconds(UnityEngine.Random.value * GlobalConfig.Instance.FlyingChests.CooldownVariation);
            // If that moment has already passed, the first chest is due within CooldownVariation
            // seconds of now rather than at once.
            if (DateTime.Compare(nextChest, DateTime.UtcNow) < 0)
            {
                nextChest = DateTime.UtcNow.AddSeconds(UnityEngine.Random.value * GlobalConfig.Instance.FlyingChests.CooldownVariation);
            }

            groupHandler.GroupCompleted += onCommandGroupCompleted;
        }

        void OnDestroy()
        {
            // This also runs on a destroyed duplicate, where removing a handler that was never
            // added has no effect.
            groupHandler.GroupCompleted -= onCommandGroupCompleted;

            if (instance != null && instance.GetInstanceID () == GetInstanceID()) 
            {
                instance = null;
            }
        }

        public void RegisterChest(Chest _chest)
        {
            chests.Add(_chest);
        }

        public void UnregisterChest(Chest _chest)
        {
            chests.Remove(_chest);
        }

        /// <summary>
        /// Compares GameObject names and returns the first match, or null when none is registered.
        /// </summary>
        public Chest GetByName(string _name)
        {
            for (int i=0; i<chests.Count; ++i)
            {
                if (chests[i].gameObject.name == _name)
                {
                    return chests[i];
                }
            }
            return null;
        }

        void Update()
        {
            // Nothing spawns until the highest reached sector reaches UnlockSector. Reading
            // CurrentChest may itself choose and store a new chest.
            if (GameProgressManager.Instance.HighestSector >= GlobalConfig.Instance.FlyingChests.UnlockSector)
            {
                FlyingChestConfig chestConfig = FlyingChestManager.Instance.CurrentChest;
                if (!chestActive && !chestScreenActive && chestConfig != null)
                {
                    // The chest spawns only once nextChest lies in the past and the FlyingChest
                    // placement reports an ad; otherwise the check repeats next frame.
                    if (DateTime.Compare(nextChest, DateTime.UtcNow) < 0)
                    {
                        bool adAvailable = IronSrcHelper.Instance.IsAdAvailable("FlyingChest");
                        if (adAvailable)
                        {
                            // Set before the group starts, so later frames skip this block. It is
                            // cleared by onCommandGroupCompleted or by the screen's close
                            // callback.
                            chestActive = true;

                            // Silver is the default for every rarity other than Gold.
                            var chestGroup = CommandGroupHelper.Instance.GetRandomSilverChestGroup();
                            if (chestConfig.Rarity == FlyingChestRarity.Gold)
                            {
                                chestGroup = CommandGroupHelper.Instance.GetRandomGoldChestGroup();
                            }

                            // No completion action is passed here; completion is observed through
                            // GroupCompleted instead.
                            groupHandler.ActivateGroup(chestGroup, -1, () => {});
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the ##1## placeholder with the same kind of amount the close callback grants when
        /// the ad is watched. Other chest types, and Crystals, return the localized text unchanged.
        /// </summary>
        private string getDescription(FlyingChestConfig _config)
        {
            if (_config.Type == FlyingChestType.Currency)
            {
                if (_config.CurrencyType == WalletManager.Currency.Credits)
                {
                    // The simulator starts from the ship's current weapon, ability and hull levels
                    // and the wallet's credits, and reports the credits needed for the next
                    // CreditsUpgradeCount upgrades.
                    ShipUpgradeSimulator sim = new ShipUpgradeSimulator();
                    ShipManager s = ShipManager.Instance;
                    sim.SetLevel(s.GetLevel(ShipPropertyType.MachineGun), s.GetLevel(ShipPropertyType.Missile), s.GetLevel(ShipPropertyType.Abilities), s.GetLevel(ShipPropertyType.Hull));

                    sim.SetCredits(WalletManager.Instance.Credits);
                    double creditsNeeded = sim.GetCreditsForNextUpgrades((int)_config.CreditsUpgradeCount);

                    return _config.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(creditsNeeded));
                }
                else if (_config.CurrencyType == WalletManager.Currency.DarkMatter)
                {
                    List<PermanentBoostShopEntry> list = BoostManager.Instance.GetShopList();

                    // -1 marks that no cost has been seen yet, so the first entry always sets it;
                    // the loop ends with the cheapest shop entry's cost.
                    double lowestCost = -1;
                    for (int i=0; i<list.Count; ++i)
                    {
                        if (lowestCost < 0 || lowestCost > list[i].Cost)
                        {
                            lowestCost = list[i].Cost;
                        }
                    }
                    // A quarter of the cheapest cost, truncated: costs 40, 30 and 50 give 30 *
                    // 0.25 = 7.5, shown as 7.
                    lowestCost = Math.Truncate(lowestCost * 0.25);

                    return _config.Description.LocalizedText.Replace("##1##", GameUtil.DoubleToFormatedString(lowestCost));
                }
            }
            return _config.Description.LocalizedText;
        }

        private void onCommandGroupCompleted(CommandGroupHandler _commandGroupHandler)
        {
            chestActive = false;
        }

        /// <summary>
        /// Takes a screen position and ignores the tap while the tutorial disallows CHEST_TAP.
        /// </summary>
        public void CheckTap(Vector2 _position)
        {
            if (!TutorialManager.Instance.IsButtonAllowed("CHEST_TAP"))
            {
                return; // no Chest while in tutorial
            }

            Ray ray = camera.Main.ScreenPointToRay(_position);
            RaycastHit hit;
            // The mask 1 << layer index restricts the ray to colliders on the Chest layer.
            bool rayHit = Physics.Raycast(ray, out hit, 1000000000, 1 << LayerMask.NameToLayer("Chest"));

            if (rayHit)
            {
                // Reports the tap to the tutorial as a CHEST_TAP button click before the hit
                // object is checked for a Chest component.
                TutorialManager.Instance.SimulateButtonClick("CHEST_TAP");

                GameObject ch = hit.collider.gameObject;
    
                Chest c = ch.GetComponent<Chest>();
                if (c != null)
                {
                    InGameUIController.Instance.ShowCollectChestEffect(c.transform.position);
                    // The chest goes back to the pool before the screen opens; the reward comes
                    // from CurrentChest, not from the tapped object.
                    PooledObjectManager.Instance.ReleaseObject(c.gameObject);

                    FlyingChestScreen.Config config = new FlyingChestScreen.Config();

                    // Captured by the close callback, so the reward matches the chest shown even
                    // if CurrentChest changes while the screen is open.
                    FlyingChestConfig chestConfig = FlyingChestManager.Instance.CurrentChest;
                    
                    config.Rarity = chestConfig.Rarity;
                    config.ItemImage = chestConfig.Icon;
                    config.Header = chestConfig.Header.LocalizedText;
                    config.Description = getDescription(chestConfig);

                    // The screen calls this with true when the ad reward arrives and with false
                    // when closed without it. Both paths reschedule the next chest and apply the
                    // transaction.
                    config.ClosedCallback = (bool _watched) => {
                        chestScreenActive = false;
                        TrackingUtility.TrackFlyingChest(chestConfig.name, _watched);
                        ScreenController.MenuInstance.PopScreen();
                        chestActive = false;

                        // Unlike in Awake, the new time always lies in the future: now +
                        // CooldownSeconds + a random share of CooldownVariation.
                        nextChest = DateTime.UtcNow.AddSeconds(GlobalConfig.Instance.FlyingChests.CooldownSeconds)
                                                   .AddSeconds(UnityEngine.Random.value * GlobalConfig.Instance.FlyingChests.CooldownVariation);

                        // Created for both outcomes; without a watched ad, no reward is set on it
                        // before it is applied.
                        OpenChestTransaction_v2 trans = new OpenChestTransaction_v2(_watched);

                        if (_watched)
                        {
                            // Each branch below records the reward on the transaction and adds it
                            // to the reward screen config with a callback that notifies the
                            // wallet.
                            PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
                            rewardConfig.Intro = PremiumRewardScreen.IntroType.Purchase;

                            if (chestConfig.Type == FlyingChestType.Currency)
                            {
                                if (chestConfig.CurrencyType == WalletManager.Currency.Credits)
                                {
                                    ShipUpgradeSimulator sim = new ShipUpgradeSimulator();
                                    ShipManager s = ShipManager.Instance;
                                    sim.SetLevel(s.GetLevel(ShipPropertyType.MachineGun), s.GetLevel(ShipPropertyType.Missile), s.GetLevel(ShipPropertyType.Abilities), s.GetLevel(ShipPropertyType.Hull));
                                    sim.SetCredits(WalletManager.Instance.Credits);
                                    // Recomputed here from the levels and credits at close time,
                                    // not reused from the description text.
                                    double creditsNeeded = sim.GetCreditsForNextUpgrades((int)chestConfig.CreditsUpgradeCount);

                                    trans.SetCurrencyReward(WalletManager.Currency.Credits, creditsNeeded);
                                    rewardConfig.SetCredits(creditsNeeded, () => {
                                        WalletManager.Instance.NotifyCreditsIncreased(creditsNeeded);
                                    });
                                }
                                else if (chestConfig.CurrencyType == WalletManager.Currency.Crystals)
                                {
                                    rewardConfig.SetCrystals(chestConfig.CurrencyAmount, () => {
                                        WalletManager.Instance.NotifyCrystalsIncreased(chestConfig.CurrencyAmount);
                                    });
                                    trans.SetCurrencyReward(WalletManager.Currency.Crystals, chestConfig.CurrencyAmount);
                                }
                                else if (chestConfig.CurrencyType == WalletManager.Currency.DarkMatter)
                                {
                                    List<PermanentBoostShopEntry> list = BoostManager.Instance.GetShopList();

                                    // Same cheapest-cost quarter as in getDescription, so the
                                    // granted amount matches the shown text.
                                    double lowestCost = -1;
                                    for (int i=0; i<list.Count; ++i)
                                    {
                                        if (lowestCost < 0 || lowestCost > list[i].Cost)
                                        {
                                            lowestCost = list[i].Cost;
                                        }
                                    }
                                    lowestCost = Math.Truncate(lowestCost * 0.25);

                                    rewardConfig.SetDarkMatter(lowestCost, () => {
                                        WalletManager.Instance.NotifyDarkMatterIncreased(lowestCost);
                                    });
                                    trans.SetCurrencyReward(WalletManager.Currency.DarkMatter, lowestCost);
                                }
                            }
                            else if (chestConfig.Type == FlyingChestType.Item)
                            {
                                // Only the item types listed here are granted; any other item type
                                // leaves both the transaction and the reward screen without an
                                // item.
                                if (chestConfig.ItemType == WalletManager.ConsumableItemType.HyperDrive_30sec)
                                {
                                    rewardConfig.SetHyperDrive(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                    trans.SetItemReward(WalletManager.ConsumableItemType.HyperDrive_30sec, chestConfig.ItemAmount);
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.MG_Damage_x2_20min)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.MG_Damage_x2_20min, chestConfig.ItemAmount);
                                    rewardConfig.SetDoubleMGDamage(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.Credits_x2_20min)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.Credits_x2_20min, chestConfig.ItemAmount);
                                    rewardConfig.SetDoubleCredits(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.ShipToken_Advanced)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.ShipToken_Advanced, chestConfig.ItemAmount);
                                    rewardConfig.SetAdvancedToken(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.ShipToken_Ultimate)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.ShipToken_Ultimate, chestConfig.ItemAmount);
                                    rewardConfig.SetEliteToken(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.RepairKit)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.RepairKit, chestConfig.ItemAmount);
                                    rewardConfig.SetReapirKits(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.Scrap)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.Scrap, chestConfig.ItemAmount);
                                    rewardConfig.SetScrap(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.BountyRush_x5)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.BountyRush_x5, chestConfig.ItemAmount);
                                    rewardConfig.SetBountyRush(chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.Christmas_2017)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.Christmas_2017, chestConfig.ItemAmount);
                                    rewardConfig.SetItem(WalletManager.ConsumableItemType.Christmas_2017, chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.Birthday_2018)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.Birthday_2018, chestConfig.ItemAmount);
                                    rewardConfig.SetItem(WalletManager.ConsumableItemType.Birthday_2018, chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.Halloween_reroll_2018)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.Halloween_reroll_2018, chestConfig.ItemAmount);
                                    rewardConfig.SetItem(WalletManager.ConsumableItemType.Halloween_reroll_2018, chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.StPatrick_2018)
                                {
                                    trans.SetItemReward(WalletManager.ConsumableItemType.StPatrick_2018, chestConfig.ItemAmount);
                                    rewardConfig.SetItem(WalletManager.ConsumableItemType.StPatrick_2018, chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                                else if (chestConfig.ItemType == WalletManager.ConsumableItemType.Techtree_Event_Keys)
                                {
                                    // This branch passes the config's item type through, which
                                    // equals Techtree_Event_Keys here.
                                    trans.SetItemReward(chestConfig.ItemType, chestConfig.ItemAmount);
                                    rewardConfig.SetItem(chestConfig.ItemType, chestConfig.ItemAmount, () => {
                                        WalletManager.Instance.NotifyInventoryChanged();
                                    });
                                }
                            }
                            else if (chestConfig.Type == FlyingChestType.Energy)
                            {
                                // The energy reward is recorded for any energy type, but only
                                // daily and event energy are added to the reward screen.
                                trans.SetEnergyReward(chestConfig.EnergyType, chestConfig.EnergyAmount, DateTime.UtcNow);
                                if (chestConfig.EnergyType == aldetor.transaction.db.InventoryEnergy.EnergyTypes.DailyEnergy)
                                {
                                    rewardConfig.SetDailyEnergy(chestConfig.EnergyAmount, () => {
                                    });
                                }
                                if (chestConfig.EnergyType == aldetor.transaction.db.InventoryEnergy.EnergyTypes.EventEnergy)
                                {
                                    rewardConfig.SetEventEnergy(chestConfig.EnergyAmount, () => {
                                    });
                                }
                            }

                            // With a watched ad, the menu pop event is handled from the reward
                            // effect's callback; otherwise it is handled right away.
                            ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig, () => {
                                TimeManager.Instance.HandleMenuScreenPopEvent();
                            });
                        }
                        else
                        {
                            TimeManager.Instance.HandleMenuScreenPopEvent();
                        }

                        // The transaction is applied in both outcomes, and the achievement hook
                        // runs only when an AchievementContext instance exists.
                        TransactionDBManager.Instance.ApplyTransaction(trans);
                        if (AchievementContext.Instance)
                        {
                            AchievementContext.Instance.OnChestOpened();
                        }
                    };

                    // When the upgrade menu is the only screen, it is popped first so the chest
                    // screen does not open on top of it.
                    if (ScreenController.MenuInstance.ScreenCount == 1)
                    {
                        IScreen cs = ScreenController.MenuInstance.CurrentScreen;
                        if (cs != null && cs is UpgradeMenuScreen)
                        {
                            ScreenController.MenuInstance.PopScreen();
                        }
                    }

                    // Set before pushing, so Update spawns no new chest while the screen is open;
                    // the close callback clears it.
                    chestScreenActive = true;
                    ScreenController.MenuInstance.PushScreen(ChestScreen, config);
                    
                    // Fades the time factor to 0 while the screen is open; the close callback
                    // later calls HandleMenuScreenPopEvent.
                    TimeManager.Instance.FadeTimeFactor(0f, 0.3f, SplineEasing.CubicOut);
                }
            }
        }
    }
}
