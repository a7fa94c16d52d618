// The references of the data assets (items, techtree, shop, boosts, events, promotions, chests, backgrounds, music)
// to art, prefabs and other configs, which the asset files (JSON) cannot hold, and the prefabs and screen entries
// that show them. Art is left blank.
using System.Collections.Generic;
using System.Reflection;
using aldetor;
using aldetor.conditions;
using aldetor.config;
using aldetor.data;
using aldetor.ui;
using MyNamespace;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Fills in, once the data assets can be loaded, the links those assets and the game's screens
    /// need but cannot carry: blank sprites and clips, shared prefabs, references between configs,
    /// and each screen's child objects and text templates. Register is the entry point, and its
    /// order matters: items() stores the shared HUD particle before the shop and converter read it,
    /// and techtree() sets parents before research() sorts entries into tiers. Build.Screen caches
    /// screens by name, so every call with the same type and name edits one shared instance.
    /// ActiveItems and NotificationIcons are called separately with HUD objects; NotificationIcons
    /// only works after Register.
    /// </summary>
    public static class DataPrefabs
    {
        /// <summary>
        /// The one sprite given to every image field filled here. It stays null until Register
        /// runs, so nothing may read it before then.
        /// </summary>
        public static Sprite Blank;
        /// <summary>
        /// The loading spinner prefab shared by the premium entries, the starter pack, the free
        /// crystal ad and the temporary boosts. It is set by Register before any of them is built.
        /// </summary>
        public static Prefetchable Spinner;
        /// <summary>
        /// The HUD particle prefab built by items(). scrapConverter reads this field, so items()
        /// must run before boosterShop().
        /// </summary>
        private static Prefetchable particle;

        /// <summary>
        /// Each call appends entries to the lists of the screens that Build.Screen caches. A second
        /// call without Engine.Reset in between therefore doubles those lists, while it builds
        /// fresh prefabs for the uncached parts.
        /// </summary>
        public static void Register()
        {
            // A 2x2 texture. The sprite rect covers all of it, and the pivot sits at the
            // bottom-left corner (Vector2.zero).
            Blank = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            // Registered under a path as well, so a lookup of "Sprites/Blank" gets this same
            // instance.
            Resources.Register("Sprites/Blank", Blank);
            // A material on the built-in Standard shader, registered under
            // Materials/EventBackground.
            Resources.Register("Materials/EventBackground", new Material(Shader.Find("Standard")));
            // Build.Prefab without an id adds no Prefetchable, so this background prefab holds
            // only its ScrollingBackground component.
            Resources.Register("Backgrounds/EventStars", Build.Prefab<ScrollingBackground>("EventStars"));
            // UiPrefab gives the spinner a Prefetchable with the id "ShopLoadingSpinner". The
            // entries hold that Prefetchable, not the RectTransform.
            Spinner = Build.UiPrefab<RectTransform>("ShopLoadingSpinner").GetComponent<Prefetchable>();

            // The config steps run first and fill the asset fields that the screen builders below
            // read. research() needs the parents from techtree(), and friends() reads the
            // HudParticle that items() puts on the first item.
            items();
            shipParts();
            techtree();
            shop();
            boosts();
            events();
            promotions();
            // Every chest, objective and boost image is filled with the same Blank instance.
            foreach (FlyingChestConfig chest in Resources.LoadAll<FlyingChestConfig>("Config/FlyingChests"))
            {
                chest.Icon = Blank;
            }
            foreach (ObjectiveConfig objective in Resources.LoadAll<ObjectiveConfig>("Config/Objectives"))
            {
                objective.Image = Blank;
            }
            foreach (MusicTrackConfig track in Resources.LoadAll<MusicTrackConfig>("Config/Music"))
            {
                // Each track gets a one-second mono clip named after its id: 44100 samples at
                // 44100 Hz, not streamed.
                track.Music = AudioClip.Create(track.Id, 44100, 1, 44100, false);
            }

            // The screen builders run after every config step, and in this order: abilities() is
            // built before wheel() and friends(). gameMenuFriends() must follow friends() so it
            // finds the panel friends() put under the game menu. notificationIconPrefabs() fills
            // the dictionary that NotificationIcons reads.
            premiumShop();
            boosterShop();
            darkMatterShop();
            mineralShop();
            research();
            abilities();
            eventScreens();
            inventory();
            wheel();
            friends();
            gameMenuFriends();
            notificationIconPrefabs();
            FreeCrystalScreen freeCrystals = Build.Screen<FreeCrystalScreen>();
            // AdUi is a sub-UI that Build.Wire built as a child with its own wired fields.
            // Build.Wire never gives a Prefetchable field a child, so the spinner is set by hand.
            freeCrystals.AdUi.LoadingSpinner = Spinner;
            // Build.Wire names each child after its field, so every "Button" would share a name.
            // Buttons are renamed here and below so each can be told apart by object name.
            freeCrystals.AdUi.Button.name = "WatchFreeCrystals";
            template(freeCrystals.Amount, "##1##");
            OptionsPrefabs.Register();
        }

        private static void items()
        {
            // Built once and shared by every item. The static field keeps it for the scrap
            // converter rows.
            particle = Build.UiPrefab<HudParticle>("HudParticle").GetComponent<Prefetchable>();
            // An item gets the same Blank for its full, small and grey images.
            foreach (ItemConfig item in Resources.LoadAll<ItemConfig>("Config/Items"))
            {
                item.Image = Blank;
                item.SmallImage = Blank;
                item.GreyImage = Blank;
                item.HudParticle = particle;
            }
        }

        // The ship parts (their prefab a mesh, as the hangar and menu ships colour it) and the colours, each with its material.
        private static void shipParts()
        {
            // The material's name matches the last part of its path.
            Resources.Register("Materials/ShipPart_Blue", new Material(Shader.Find("Standard")) { name = "ShipPart_Blue" });
            foreach (ShipPartConfig part in Resources.LoadAll<ShipPartConfig>("Config/ShipParts"))
            {
                // Build.Add returns the MeshRenderer the prefab already has, if any, so running
                // this again adds none. Each part's Prefab must already be set in its asset, or
                // this line throws.
                Build.Add<MeshRenderer>(part.Prefab.gameObject);
            }
            foreach (ShipColorStyleConfig color in Resources.LoadAll<ShipColorStyleConfig>("Config/ShipColors"))
            {
                color.Image = Blank;
            }
        }

        // Each category's third research needs the first at level 1.
        private static void techtree()
        {
            // Each call makes the first entry need the second at level 1. For example,
            // Missile_Crit_Chance then lists MG_Damage as its parent, so research() puts it in
            // Tier2.
            parent("Missile_Crit_Chance", "MG_Damage");
            parent("Evasion_Chance", "Hull");
            parent("Upgrade_Cost_Reduction", "Credit_Drop");
        }

        /// <summary>
        /// Replaces the whole Parents list of the entry's first level, so any parents that level
        /// had in its asset are dropped. Both names are looked up under Config/Techtree;
        /// "Evasion_Chance" loads Config/Techtree/Evasion_Chance.
        /// </summary>
        private static void parent(string name, string parent)
        {
            TechtreeEntryConfig entry = Resources.Load<TechtreeEntryConfig>("Config/Techtree/" + name);
            entry.Levels[0].Parents = new List<TechtreeParentsEntry> { new TechtreeParentsEntry { Parent = Resources.Load<TechtreeEntryConfig>("Config/Techtree/" + parent), Level = 1 } };
        }

        private static void shop()
        {
            // The promo pack's Original is the plain Crystals_3 pack. promotions() uses the same
            // pair again for the CrystalPromo exchange.
            Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/Crystals_3_Promo").Original = Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/Crystals_3");
        }

        private static void boosts()
        {
            foreach (BoostDefinitionConfig definition in Resources.LoadAll<BoostDefinitionConfig>("Config/Boosts/Definitions"))
            {
                definition.Image = Blank;
            }
        }

        // The events with their reward lists, bosses or map, background and notification, and the prefabs and screens
        // they name by path.
        private static void events()
        {
            // One background and one notification are shared by all three events, their boss lists
            // and the map.
            LevelBackgroundConfig background = Resources.Load<LevelBackgroundConfig>("Config/LevelBackgrounds/EventSpace");
            LocalNotificationConfig notification = Resources.Load<LocalNotificationConfig>("Config/Notifications/EventStarted");
            // The field is private, so it is set by reflection. If the name does not match,
            // GetField returns null, and SetValue in the loop then throws NullReferenceException.
            // Renaming that field breaks this only at run time.
            FieldInfo localNotification = typeof(EventConfig).GetField("localNotification", BindingFlags.Instance | BindingFlags.NonPublic);
            // The lists are found by suffix. For "DarkMoon" they are
            // Config/Events/DarkMoon_Rewards, DarkMoon_ExtraRewards and DarkMoon_BossRewards. A
            // missing asset leaves the field null here rather than failing.
            foreach (string name in new[] { "Supernova", "DarkMoon", "Christmas" })
            {
                EventConfig config = Resources.Load<EventConfig>("Config/Events/" + name);
                config.Rewards = Resources.Load<EventRewardListConfig>("Config/Events/" + name + "_Rewards");
                config.ExtraRewards = Resources.Load<EventRewardListConfig>("Config/Events/" + name + "_ExtraRewards");
                config.BossRewards = Resources.Load<EventRewardListConfig>("Config/Events/" + name + "_BossRewards");
                localNotification.SetValue(config, notification);
            }
            // Supernova is left out of this loop: it gets a map below in place of a boss list.
            foreach (string name in new[] { "DarkMoon", "Christmas" })
            {
                EventBossConfig bosses = Resources.Load<EventBossConfig>("Config/Events/" + name + "_Bosses");
                bosses.Background = background;
                Resources.Load<EventConfig>("Config/Events/" + name).EventBossConfig = bosses;
            }
            EventMapConfig map = Resources.Load<EventMapConfig>("Config/Events/Supernova_Map");
            map.Background = background;
            // The map gets the same Supernova_BossRewards list that the loop above gave the
            // event's BossRewards.
            map.Rewards = Resources.Load<EventRewardListConfig>("Config/Events/Supernova_BossRewards");
            Resources.Load<EventConfig>("Config/Events/Supernova").EventMapConfig = map;
        }

        // The promotions with the crystal pack they swap and the banner and notification they name by path. Each one's
        // promotion condition (how often it ran, how long ago) is about itself.
        private static void promotions()
        {
            // Only the top-level conditions of each promotion are checked. A PromoCondition found
            // there is pointed at the promotion that holds it.
            foreach (PromotionConfig promotion in Resources.LoadAll<PromotionConfig>("Config/Promotions"))
            {
                foreach (IGameCondition condition in promotion.Condition.Conditions)
                {
                    if (condition is PromoCondition own)
                    {
                        own.Promotion = promotion;
                    }
                }
            }
            // UiPrefab gives the banner a Prefetchable with the id "StarterPackBanner", and that
            // Prefetchable is registered under the Promotions path.
            StarterPack starterPack = Build.UiPrefab<StarterPack>("StarterPackBanner");
            starterPack.PremiumItem = Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/StarterPack");
            // The same cached PurchaseFailedScreen that premiumShop() gives the premium shop.
            starterPack.PurchaseFailed = Build.Screen<PurchaseFailedScreen>();
            starterPack.LoadingSpinner = Spinner;
            template(starterPack.CrystalAmount, "##1##");
            template(starterPack.MissileStormAmount, "x##1##");
            template(starterPack.RepairKitAmount, "x##1##");
            starterPack.BuyButton.name = "BuyStarterPack";
            Resources.Register("Promotions/StarterPackBanner", starterPack.GetComponent<Prefetchable>());
            PromoPrefabs.Register();
            // Index 0: the CrystalPromo asset must list at least one exchange. The exchange swaps
            // the Crystals_3 pack for Crystals_3_Promo.
            PremiumItemExchangeConfig exchange = Resources.Load<PromotionConfig>("Config/Promotions/CrystalPromo").ExchangedPremiumItems[0];
            exchange.Original = Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/Crystals_3");
            exchange.Replacement = Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/Crystals_3_Promo");
        }

        // The crystal packs, one entry each.
        private static void premiumShop()
        {
            PremiumShopScreen screen = Build.Screen<PremiumShopScreen>();
            screen.PurchaseFailed = Build.Screen<PurchaseFailedScreen>();
            // The same cached instance as on the line above, so the shop and the starter pack show
            // this error text.
            template(Build.Screen<PurchaseFailedScreen>().ErrorText, "The purchase failed (error ##1##).");
            // Six entries. For i = 3 this builds the object "Crystals_3Entry" under the screen's
            // Content, the button "Crystals_3" and the pack Config/Shop/Premium/Crystals_3.
            for (int i = 1; i <= 6; i++)
            {
                PremiumShopEntryUI entry = ui<PremiumShopEntryUI>("Crystals_" + i + "Entry", screen.Content);
                entry.PurchaseButton.name = "Crystals_" + i;
                entry.PremiumShopItem = Resources.Load<PremiumShopItemConfig>("Config/Shop/Premium/Crystals_" + i);
                entry.LoadingSpinner = Spinner;
                screen.entries.Add(entry);
            }
        }

        // The item tab lists the bundles (Config/Shop/Bundles); the ship part tab the token boosters and the scrap converter.
        // The boosters draw the parts of Config/BoosterParts (advanced, rare and elite).
        private static void boosterShop()
        {
            // Each booster part gets a new prefab whose object name and Prefetchable id are both
            // its Id, in place of whatever the asset held.
            foreach (ShipPartConfig part in Resources.LoadAll<ShipPartConfig>("Config/BoosterParts"))
            {
                part.Prefab = Build.Prefab<Prefetchable>(part.Id, part.Id);
            }
            BoosterShopScreen screen = Build.Screen<BoosterShopScreen>();
            // Build.Wire already gave the screen a child for each tab field. replace destroys that
            // child and puts the fully wired tab built here in its place.
            screen.ItemsTab = replace(screen.ItemsTab, ui<BoosterShopTabUI>("ItemsTab", screen));
            screen.ShipPartTab = replace(screen.ShipPartTab, ui<BoosterShopTabUI>("ShipPartTab", screen));
            // The tab is read back through a cast to reach the ScrollView and UIList that the
            // entries go into.
            BoosterShopTabUI items = (BoosterShopTabUI)screen.ItemsTab;
            // One entry per bundle asset. The entry object is named after the asset with "Entry"
            // added, and its button is named after the asset alone.
            foreach (ShopBundleConfig bundle in Resources.LoadAll<ShopBundleConfig>("Config/Shop/Bundles"))
            {
                BoosterShopItemBundleUI entry = ui<BoosterShopItemBundleUI>(bundle.name + "Entry", items.ScrollView);
                entry.Button.name = bundle.name;
                entry.ShopItem = bundle;
                entry.DefaultButtonSprite = Blank;
                entry.ConfirmButtonSprite = Blank;
                // The confirm scale is 1.1 on both axes. The mineral chests and the research
                // upgrade screen use the same value.
                entry.ConfirmScale = new Vector2(1.1f, 1.1f);
                entry.CurrencyImage.sprite = Blank;
                items.UIList.Add(entry);
            }
            BoosterShopTabUI parts = (BoosterShopTabUI)screen.ShipPartTab;
            // The buttons become AdvancedBooster1 and AdvancedBooster10. The elite booster draws
            // ShipToken_Ultimate tokens.
            tokenBooster(parts, "AdvancedBooster", ShipPartTokenBoosterUI.ShipPartBoosterType.Advanced, WalletManager.ConsumableItemType.ShipToken_Advanced);
            tokenBooster(parts, "EliteBooster", ShipPartTokenBoosterUI.ShipPartBoosterType.Elite, WalletManager.ConsumableItemType.ShipToken_Ultimate);
            ScrapConverterButton scrap = ui<ScrapConverterButton>("ScrapConverterEntry", parts.ScrollView);
            scrap.Button.name = "ScrapConverter";
            // The converter button opens this cached screen, and the two rows below are added to
            // that same screen.
            ScrapConverterScreen converter = Build.Screen<ScrapConverterScreen>();
            scrap.Overlay = converter;
            parts.UIList.Add(scrap);
            // ConvertAdvanced takes 10 scrap for 10 advanced tokens. ConvertElite takes 50 scrap
            // for 1 elite token. Each row flies the shared particle to its token's HUD icon.
            scrapConverter(converter, "ConvertAdvanced", 10, WalletManager.ConsumableItemType.ShipToken_Advanced, 10, HudPositionHelper.Type.AdvancedTokenIcon);
            scrapConverter(converter, "ConvertElite", 50, WalletManager.ConsumableItemType.ShipToken_Ultimate, 1, HudPositionHelper.Type.EliteTokenIcon);
        }

        // A row of the scrap converter: that much scrap becomes that many tokens.
        private static void scrapConverter(ScrapConverterScreen screen, string name, int scrap, WalletManager.ConsumableItemType result, int amount, HudPositionHelper.Type target)
        {
            ScrapConverterUI row = ui<ScrapConverterUI>(name + "Entry", screen);
            row.Button.name = name;
            row.ScrapAmount = scrap;
            row.ResultItem = result;
            row.ResultAmount = amount;
            row.Particle = particle;
            row.HudUITarget = target;
            screen.subUI.Add(row);
        }

        private static void tokenBooster(BoosterShopTabUI tab, string name, ShipPartTokenBoosterUI.ShipPartBoosterType type, WalletManager.ConsumableItemType token)
        {
            ShipPartTokenBoosterUI booster = ui<ShipPartTokenBoosterUI>(name, tab.ScrollView);
            booster.Button1.name = name + "1";
            booster.Button10.name = name + "10";
            booster.Type = type;
            booster.Token = token;
            // One draw costs 1 token. A multi draw gives 10 draws for 9 tokens, one less than ten
            // single draws.
            booster.SingleCost = 1;
            booster.MultiDrawCount = 10;
            booster.MultiDrawCost = 9;
            booster.EnabledButtonSprite = Blank;
            booster.DisabledButtonSprite = Blank;
            tab.UIList.Add(booster);
        }

        // Six slots for the permanent boosts on offer (BoostManager.GetShopList) and the entry that shows one.
        private static void darkMatterShop()
        {
            DarkMatterShopUI shop = Build.Screen<DarkMatterShopScreen>().DarkMatterShop;
            // A new six-slot array replaces the one on the screen. Its slots are children named
            // Slot1 to Slot6 under the shop UI.
            shop.Slots = new Transform[6];
            for (int i = 0; i < shop.Slots.Length; i++)
            {
                shop.Slots[i] = Build.Ui<RectTransform>("Slot" + (i + 1), shop);
            }
            // A Prefab with no id, so the entry has no Prefetchable.
            DarkMatterShopEntryUI entry = Build.Prefab<DarkMatterShopEntryUI>("DarkMatterShopEntry");
            // The Animation is added before Build.Wire. Wire's second pass adds a blank clip for
            // each clip field to every Animation under the component, its own object included, and
            // it would find none afterwards.
            entry.gameObject.AddComponent<RectTransform>();
            Build.Add<Animation>(entry.gameObject);
            Build.Wire(entry);
            entry.Button.name = "BuyBoost";
            // Build.Wire had filled EntryUI with a child object. That child is destroyed and the
            // field is pointed at the prefab's object.
            Object.DestroyImmediate(shop.EntryUI);
            shop.EntryUI = entry.gameObject;
            shop.ConfirmJumpScreen = Build.Screen<ConfirmDimensionJumpUI>();
            shop.BoosterInfoScreen = Build.Screen<BoosterInfoScreen>();
        }

        // The mineral chests: a key buys dust, shards and cores.
        private static void mineralShop()
        {
            ConfirmableShopUI list = Build.Screen<MineralsShopScreen>().ShopList;
            // One box prefab, with the id "MineralBox3D", is shared by all three chests.
            Prefetchable box = box3D("MineralBox3D");
            ChestRewardScreen reward = Build.Screen<ChestRewardScreen>();
            // The reward FX is a pooled prefab. The reward screen holds its Prefetchable.
            BossRewardGenericTokenFX mineralFX = Build.UiPrefab<BossRewardGenericTokenFX>("MineralRewardFX");
            template(mineralFX.Count, "##1##");
            reward.ItemAnimation = mineralFX.GetComponent<Prefetchable>();
            ChestRewardSumaryScreen summary = Build.Screen<ChestRewardSumaryScreen>();
            reward.SummaryOverlay = summary;
            // The summary has a row per grade: Tier1 holds the dusts, Tier2 the shards and Tier3
            // the cores. Each row holds Radogen, Gradon and Berium.
            minerals(summary.Tier1, WalletManager.ConsumableItemType.Radogen_Dust, WalletManager.ConsumableItemType.Gradon_Dust, WalletManager.ConsumableItemType.Berium_Dust);
            minerals(summary.Tier2, WalletManager.ConsumableItemType.Radogen_Shard, WalletManager.ConsumableItemType.Gradon_Shard, WalletManager.ConsumableItemType.Berium_Shard);
            minerals(summary.Tier3, WalletManager.ConsumableItemType.Radogen_Core, WalletManager.ConsumableItemType.Gradon_Core, WalletManager.ConsumableItemType.Berium_Core);
            // After the key come the cost and then Tier1, Tier2 and Tier3. The small chest costs
            // one MineralKey_1 and carries 30, 3 and 0. The research chest costs 100
            // Techtree_Event_Keys and carries 100, 15 and 3.
            mineralChest(list, box, "SmallMineralChest", WalletManager.ConsumableItemType.MineralKey_1, 1, 30, 3, 0);
            mineralChest(list, box, "BigMineralChest", WalletManager.ConsumableItemType.MineralKey_2, 1, 60, 8, 1);
            mineralChest(list, box, "ResearchChest", WalletManager.ConsumableItemType.Techtree_Event_Keys, 100, 100, 15, 3);
        }

        // A tier row of the chest summary: the three minerals of that tier.
        private static void minerals(ChestRewardSumaryTierUI tier, WalletManager.ConsumableItemType radogen, WalletManager.ConsumableItemType gradon, WalletManager.ConsumableItemType berium)
        {
            tier.Radogen.Type = radogen;
            tier.Gradon.Type = gradon;
            tier.Berium.Type = berium;
            foreach (ChestRewardMineralUI mineral in new[] { tier.Radogen, tier.Gradon, tier.Berium })
            {
                template(mineral.NameLabel, "##1##");
                template(mineral.CountLabel, "x##1##");
            }
        }

        /// <summary>
        /// The name serves as the button name and the tracking id, and with "Entry" added as the
        /// object name.
        /// </summary>
        private static void mineralChest(ConfirmableShopUI list, Prefetchable box, string name, WalletManager.ConsumableItemType key, int cost, int tier1, int tier2, int tier3)
        {
            MineralChestUI chest = ui<MineralChestUI>(name + "Entry", list.ScrollView);
            chest.Button.name = name;
            chest.TrackingId = name;
            template(chest.Description, "##1## minerals");
            chest.CostItem = key;
            chest.CostAmount = cost;
            chest.Tier1 = tier1;
            chest.Tier2 = tier2;
            chest.Tier3 = tier3;
            chest.DefaultButtonSprite = Blank;
            chest.ConfirmButtonSprite = Blank;
            chest.ConfirmScale = new Vector2(1.1f, 1.1f);
            // All chests share one cached overlay. Its template is written again on each call with
            // the same text.
            chest.NotEnoughKeys = Build.Screen<NotEnoughKeysOverlay>();
            template(Build.Screen<NotEnoughKeysOverlay>().CountDescription, "##1## more keys needed");
            // The same cached reward screen that mineralShop() wired to the FX and summary.
            chest.RewardScreen = Build.Screen<ChestRewardScreen>();
            chest.Box = box;
            list.UIList.Add(chest);
        }

        // The three research trees (Config/Techtree): each category's entries in two tiers, the third entry behind the
        // first.
        private static void research()
        {
            ResearchScreen screen = Build.Screen<ResearchScreen>();
            screen.UpgradeScreen = upgradeScreen();
            screen.ResourceConverterScreen = converter();
            // One researching prefab and one completed prefab are shared by every entry of every
            // tree.
            Prefetchable researching = Build.UiPrefab<TechtreeResearchTimerUI>("TechtreeResearchingUI").GetComponent<Prefetchable>();
            Prefetchable completed = Build.UiPrefab<RectTransform>("TechtreeCompletedUI").GetComponent<Prefetchable>();
            // Only two trees are given a category here. DamageTree keeps the category its
            // component starts with.
            screen.DefenseTree.Category = TechtreeEntryConfig.ResearchCategory.DefenseResearch;
            screen.LeadershipTreee.Category = TechtreeEntryConfig.ResearchCategory.LeadershipResearch;
            foreach (TechtreeUI tree in new[] { screen.DamageTree, screen.DefenseTree, screen.LeadershipTreee })
            {
                TechtreeTierUI first = ui<TechtreeTierUI>("Tier1", tree.Content);
                TechtreeTierUI second = ui<TechtreeTierUI>("Tier2", tree.Content);
                // Each tree reloads every techtree entry and keeps those of its own category. An
                // entry is placed only in a tree whose Category equals its own.
                foreach (TechtreeEntryConfig config in Resources.LoadAll<TechtreeEntryConfig>("Config/Techtree"))
                {
                    if (config.Category != tree.Category)
                    {
                        continue;
                    }
                    // An entry whose first level lists no parents goes into Tier1. Any other entry
                    // goes into Tier2, such as Hull in Tier1 and Evasion_Chance, given Hull as
                    // parent by techtree(), in Tier2. Every entry's first level needs a non-null
                    // Parents list, or Count throws.
                    TechtreeTierUI tier = config.Levels[0].Parents.Count == 0 ? first : second;
                    TechtreeEntryUI entry = ui<TechtreeEntryUI>(config.name + "Entry", tier);
                    entry.Button.name = config.name;
                    entry.Config = config;
                    entry.ResearchingUI = researching;
                    entry.CompletedUI = completed;
                    // The cheat buttons become children of CheatGroup, so hiding that group hides
                    // them.
                    into(entry.CheatGroup, entry.CheatPlusButton, entry.CheatMinusButton);
                    tier.Entries.Add(entry);
                }
                // Tier1 is added before Tier2, so the tree's Tiers list runs from the root entries
                // to their children.
                tree.Tiers.Add(first);
                tree.Tiers.Add(second);
            }
        }

        // The ability menu: the three slots, a list entry for each ability and the overlay that puts the chosen one in a slot.
        private static void abilities()
        {
            AbilityMenuScreen menu = Build.Screen<AbilityMenuScreen>();
            AbilityInfoUI entry = Build.UiPrefab<AbilityInfoUI>("AbilityEntry");
            entry.Button.name = "Ability";
            template(entry.SectorText, "Unlocks after sector ##1##");
            template(entry.CoolDown, "##1##s");
            // The sector text sits in the locked group. The stats display sits in the unlocked
            // group, together with its cooldown and stats.
            into(entry.LockedSectorGroup, entry.SectorText);
            into(entry.StatsDisplay, entry.CoolDown, entry.Stats);
            into(entry.UnlockedGroup, entry.StatsDisplay.transform);
            menu.AbilityEntry = entry.GetComponent<Prefetchable>();
            // The loop runs over whatever length the screen's Selection array already has. Each
            // element is replaced by a new wired child named Selection1, Selection2 and so on,
            // with a button of the same name.
            for (int i = 0; i < menu.Selection.Length; i++)
            {
                menu.Selection[i] = ui<AbilitySelectionUI>("Selection" + (i + 1), menu);
                menu.Selection[i].Button.name = "Selection" + (i + 1);
                menu.Selection[i].EmptyImage = Blank;
            }
            SelectSlotScreen slots = Build.Screen<SelectSlotScreen>();
            template(slots.CoolDown, "##1##s");
            // n++ gives the current value before adding one, so the buttons are named Slot1, Slot2
            // and Slot3.
            int n = 1;
            foreach (SelectSlotUI slot in new[] { slots.Slot1, slots.Slot2, slots.Slot3 })
            {
                slot.Button.name = "Slot" + n++;
                slot.EmptyImage = Blank;
            }
            menu.SelectSlotScreen = slots;
        }

        // The research of one entry: its level and values, the minerals it costs against those held (one row for each
        // cost, one for the parent research) and the timer of a running research.
        private static TechtreeUpgradeScreen upgradeScreen()
        {
            TechtreeUpgradeScreen screen = Build.Screen<TechtreeUpgradeScreen>();
            screen.DefaultButtonSprite = Blank;
            screen.ConfirmButtonSprite = Blank;
            screen.ConfirmScale = new Vector2(1.1f, 1.1f);
            // LevelLabel fills ##1## and ##2##, as in "Level 3 of 10".
            template(screen.infoUI.LevelLabel, "Level ##1## of ##2##");
            // An entry shows either its level values or its description (TechtreeUpgradeInfoUI hides the other group).
            into(screen.infoUI.LevelInfoUI, screen.infoUI.LevelLabel, screen.infoUI.CurrentVal, screen.infoUI.NextInc);
            into(screen.infoUI.DescriptionUI, screen.infoUI.Description);
            template(screen.infoUI.CurrentVal, "##1##");
            template(screen.infoUI.NextInc, "next ##1##");
            template(screen.costUI.TimerLabel, "##1##");
            template(screen.progressUI.TimerLabel, "##1## left");
            template(screen.ParentResearchDescription, "Needs ##1## at level ##2##");
            into(screen.ParentResearchNeededGroup, screen.ParentResearchDescription, screen.ParentResearchImage, screen.ParentResearchButton);
            // The buttons sit in the groups that the screen switches: the speed-up (crystals or an ad) of a running
            // research, the button row, the research running elsewhere and the way to more minerals.
            into(screen.SpeedUpButton.gameObject, screen.SpeedUpCostLabel, screen.CrystalUI.transform, screen.FreeUI.transform);
            into(screen.WatchButton.gameObject, screen.WatchLoadingspinnerUI.transform, screen.WatchTextUI.transform);
            // The nesting is built inside out. Both speed-up buttons go into SpeedUpGroup, which
            // goes into ButtonGroup, so hiding ButtonGroup also hides them.
            into(screen.SpeedUpGroup, screen.SpeedUpButton, screen.WatchButton);
            into(screen.ButtonGroup, screen.UpgradeButton, screen.ClaimButton, screen.SpeedUpGroup.transform);
            into(screen.ResearchInProgressGroup, screen.CurrentResearchImage, screen.CurrentResearchButton);
            into(screen.MineralsNeededGroup, screen.MineralShopButton, screen.EventButton);
            // Three item cost rows, Cost1 to Cost3, with Idx 0 to 2 as their position among the
            // costs. The one Parent row uses the Techtree type with Idx 0.
            for (int i = 0; i < 3; i++)
            {
                screen.costUI.Resources.Add(resource("Cost" + (i + 1), screen.costUI, TechtreeUpgradeScreenResourceUI.ResourceType.Item, i));
            }
            screen.costUI.Techtree.Add(resource("Parent", screen.costUI, TechtreeUpgradeScreenResourceUI.ResourceType.Techtree, 0));
            return screen;
        }

        /// <summary>
        /// The name serves as both the row's object name and its button name. The text shows
        /// "held/needed"-style pairs through ##1##/##2##.
        /// </summary>
        private static TechtreeUpgradeScreenResourceUI resource(string name, Component parent, TechtreeUpgradeScreenResourceUI.ResourceType type, int idx)
        {
            TechtreeUpgradeScreenResourceUI resource = ui<TechtreeUpgradeScreenResourceUI>(name, parent);
            resource.Type = type;
            resource.Idx = idx;
            resource.Button.name = name;
            resource.TextColor = Color.white;
            // Full red, opaque.
            resource.ErrorColor = new Color(1, 0, 0, 1);
            template(resource.Text, "##1##/##2##");
            return resource;
        }

        // The mineral converter: each mineral with its count, 15 of one grade make one of the next.
        private static ResourceConverterScreen converter()
        {
            // Nine rows: three minerals in three grades each, each row with its own button name
            // and count label.
            ResourceConverterScreen screen = Build.Screen<ResourceConverterScreen>();
            mineral(screen.RadogenDust, "RadogenDust", WalletManager.ConsumableItemType.Radogen_Dust);
            mineral(screen.RadogenShard, "RadogenShard", WalletManager.ConsumableItemType.Radogen_Shard);
            mineral(screen.RadogenCore, "RadogenCore", WalletManager.ConsumableItemType.Radogen_Core);
            mineral(screen.GradonDust, "GradonDust", WalletManager.ConsumableItemType.Gradon_Dust);
            mineral(screen.GradonShard, "GradonShard", WalletManager.ConsumableItemType.Gradon_Shard);
            mineral(screen.GradonCore, "GradonCore", WalletManager.ConsumableItemType.Gradon_Core);
            mineral(screen.BeriumDust, "BeriumDust", WalletManager.ConsumableItemType.Berium_Dust);
            mineral(screen.BeriumShard, "BeriumShard", WalletManager.ConsumableItemType.Berium_Shard);
            mineral(screen.BeriumCore, "BeriumCore", WalletManager.ConsumableItemType.Berium_Core);
            ResourceConverterConfirmOverlay confirm = Build.Screen<ResourceConverterConfirmOverlay>();
            template(confirm.SourceCount, "##1##");
            template(confirm.DestinationCount, "##1##");
            screen.ConfirmOverlay = confirm;
            return screen;
        }

        /// <summary>
        /// The count label puts the name before the number. For "GradonShard" it reads
        /// "GradonShard: ##1##".
        /// </summary>
        private static void mineral(ResourceConverterMineralUI mineral, string name, WalletManager.ConsumableItemType type)
        {
            mineral.Type = type;
            mineral.MineralButton.name = name;
            template(mineral.NameLabel, "##1##");
            template(mineral.CountLabel, name + ": ##1##");
        }

        // The text a label shows, its values in place of ##1##, ##2##.
        internal static void template(LocalizableText label, string text)
        {
            // The label's whole Texts array is replaced by a one-element array, so any texts it
            // held before are dropped.
            label.LocalizedText.Texts = new[] { text };
        }

        // Puts the parts inside the group that shows and hides them.
        internal static void into(GameObject group, params Component[] parts)
        {
            foreach (Component part in parts)
            {
                // SetParent with worldPositionStays false keeps each part's local position,
                // rotation and scale relative to its new group.
                part.transform.SetParent(group.transform, false);
            }
        }

        // What the events (Config/Events) name by path: their banners, notification, chest box and screens.
        private static void eventScreens()
        {
            // Each event gets three pooled prefabs, each registered under the Events path. For
            // "DarkMoon" they are Events/DarkMoonBanner, Events/DarkMoonChestBanner (button
            // "DarkMoonChest") and Events/DarkMoonNotification.
            foreach (string name in new[] { "Supernova", "DarkMoon", "Christmas" })
            {
                EventEliteBossButtonUI banner = Build.UiPrefab<EventEliteBossButtonUI>(name + "Banner");
                banner.Button.name = name;
                Resources.Register("Events/" + name + "Banner", banner.GetComponent<Prefetchable>());
                EventChestBannerButton chestBanner = Build.UiPrefab<EventChestBannerButton>(name + "ChestBanner");
                chestBanner.Button.name = name + "Chest";
                // All chest banners share the cached NotEnoughKeysOverlay that the mineral chests
                // use.
                chestBanner.NotenoughKeys = Build.Screen<NotEnoughKeysOverlay>();
                Resources.Register("Events/" + name + "ChestBanner", chestBanner.GetComponent<Prefetchable>());
                EventNotificationUI notification = Build.UiPrefab<EventNotificationUI>(name + "Notification");
                notification.Button.name = name + "Notification";
                Resources.Register("Events/" + name + "Notification", notification.GetComponent<Prefetchable>());
            }
            // The box is kept in a local because the map's chest info overlay below shows this
            // same prefab.
            Prefetchable eventBox = box3D("EventBox3D");
            Resources.Register("Events/EventBox3D", eventBox);
            // ScreenRef builds or reuses the cached screen and registers it under Screens/ with
            // its name. The Build.Screen calls that follow edit that same instance.
            Build.ScreenRef<EventNotificationScreen>();
            Build.ScreenRef<RegularEventEPScreen>();
            template(Build.Screen<RegularEventEPScreen>().XPText, "EP: ##1##/##2##");
            template(Build.Screen<RegularEventEPScreen>().RewardAmount, "Reward: ##1##");
            Build.ScreenRef<RegularEventChestScreen>();
            // multiRewardFX() fills the cached MultiRewardFX. ChristmasPrefabs.Register, called at
            // the end of this method, asks Build.Screen for it again and gets this same filled
            // instance.
            Build.Screen<RegularEventChestScreen>().MultiRewardFX = multiRewardFX();
            Build.ScreenRef<HalloweenScreen>();
            Build.Screen<HalloweenScreen>().PreviewEntry = Build.UiPrefab<HalloweenRewardEntryUI>("HalloweenRewardEntry").GetComponent<Prefetchable>();
            template(Build.Screen<HalloweenScreen>().ProgressText, "##1## / ##2##");

            // One friend list screen and one entry prefab serve the Christmas bosses, the map and
            // the boss list.
            ChristmasEventBossFriendListScreen friends = Build.Screen<ChristmasEventBossFriendListScreen>();
            friends.PlayerDefaultSprite = Blank;
            ChristmasEventBossFriendListEntryUI friendEntry = Build.UiPrefab<ChristmasEventBossFriendListEntryUI>("EventFriendEntry");
            friendEntry.Button.name = "FriendButton";
            template(friendEntry.LastLogin, "##1##");
            friends.FriendEntry = friendEntry.GetComponent<Prefetchable>();

            // The map event (Supernova): one entry for each step of its map.
            Build.ScreenRef<BossMapV2Screen>();
            BossMapV2Screen map = Build.Screen<BossMapV2Screen>();
            // The default-named YesNoWarningOverlay is shared by the map, the boss list and the
            // Christmas bosses. friends() asks for its own overlays by other names, so its texts
            // do not overwrite this one.
            map.ResetWarning = Build.Screen<YesNoWarningOverlay>();
            // The reset warning gets no name (its Text is empty).
            template(Build.Screen<YesNoWarningOverlay>().Text, "Reset the event progress?");
            template(map.ResetTimer, "Reset in ##1##");
            map.ResetText.text = "Reset progress";
            map.NotEnoughEnergy = Build.Screen<NotEnoughEnergyOverlay>();
            map.RefillCrystals = 20;
            // A refill costs 20 crystals. The map refills 5 energy, where the boss lists refill
            // 10.
            map.RefillEnergy = 5;
            EnergyUI energy = ui<EnergyUI>("EnergyUI", map);
            energy.EnergyType = aldetor.transaction.db.InventoryEnergy.EnergyTypes.EventEnergy;
            template(energy.EnergyCount, "##1##/##2##");
            map.FriendsScreen = friends;
            epScreenButton(map);
            BossMapV2ChestInfoOverlay chest = Build.Screen<BossMapV2ChestInfoOverlay>();
            chest.Box3dObject = eventBox;
            map.ChestInfoOverlay = chest;
            BossMapV2BossInfoOverlay boss = Build.Screen<BossMapV2BossInfoOverlay>();
            boss.Button.name = "FightButton";
            template(boss.EPLabel, "##1## EP");
            map.BossInfoOverlay = boss;
            // The scroll content is 1000 high with a 400 high viewport.
            map.ContentHeight = 1000;
            map.ViewportHeight = 400;
            EventMapConfig mapConfig = Resources.Load<EventMapConfig>("Config/Events/Supernova_Map");
            // One entry per step of the map config. With 4 steps this builds MapEntry1 to
            // MapEntry4 under the ScrollRect, each button named like its entry object.
            for (int i = 0; i < mapConfig.MapStructure.Count; i++)
            {
                BossMapV2EntryUI entry = ui<BossMapV2EntryUI>("MapEntry" + (i + 1), map.ScrollRect);
                entry.Button.name = entry.name;
                map.Entries.Add(entry);
            }

            // The boss list event (Dark Moon): a row for each boss.
            Build.ScreenRef<RegularEventBossScreen>();
            RegularEventBossScreen bosses = Build.Screen<RegularEventBossScreen>();
            // The boss list reuses the map's overlay instances rather than asking Build.Screen
            // again.
            bosses.ResetWarning = map.ResetWarning;
            bosses.NotEnoughEnergy = map.NotEnoughEnergy;
            bosses.RefillCrystals = 20;
            bosses.RefillEnergy = 10;
            // Sets the text directly, which is the same as calling template with this text.
            bosses.EnergyCount.LocalizedText.Texts = new[] { "##1##/##2##" };
            template(bosses.ResetTimer, "Reset in ##1##");
            bosses.ResetText.text = "Reset progress";
            // The count label goes inside ActiveGroup, so it shows only with that group.
            into(bosses.EPDouberUI.ActiveGroup, bosses.EPDouberUI.CountLabel);
            template(bosses.EPDouberUI.CountLabel, "x##1##");
            bosses.FriendsScreen = friends;
            epScreenButton(bosses);
            RegularEventBossEntryUI row = Build.UiPrefab<RegularEventBossEntryUI>("EventBossEntry");
            row.XPIcon.sprite = Blank;
            template(row.EntryNr, "##1##");
            bosses.MissionEntry = row.GetComponent<Prefetchable>();
            // Runs last, after the overlays, the friend list and the MultiRewardFX it asks for are
            // configured. It relies on box3D and template above.
            ChristmasPrefabs.Register();
        }

        // The reward FX of the chest screen: three reward places, each with the clip that flies it to the HUD.
        private static MultiRewardFX multiRewardFX()
        {
            // Three reward places. Place 2 gets Count2, Image2 and Highlight2 as children of the
            // FX, and a blank clip named FadeOut2. The clip is listed in FadeOutClips and added to
            // AnimationComp under the same name.
            MultiRewardFX fx = Build.Screen<MultiRewardFX>();
            for (int i = 1; i <= 3; i++)
            {
                LocalizableText count = Build.Ui<LocalizableText>("Count" + i, fx);
                template(count, "##1##");
                fx.ItemPlaceHolder.Add(new MultiRewardFX.RewardUIDefinition { Count = count, Image = Build.Ui<Image>("Image" + i, fx), Highlight = Build.Ui<Image>("Highlight" + i, fx) });
                AnimationClip clip = new AnimationClip { name = "FadeOut" + i };
                fx.FadeOutClips.Add(clip);
                fx.AnimationComp.AddClip(clip, clip.name);
            }
            return fx;
        }

        // A boss screen's EP button: it opens the EP screen that its event names (EventXPScreen).
        private static void epScreenButton(IScreen screen)
        {
            // The button is a wired child of the screen. The screen holds no reference to it.
            EventBossButtonUI button = ui<EventBossButtonUI>("EPScreenButton", screen);
            button.Type = EventBossButtonUI.EventBossButtonTypes.EPScreen;
            button.Button.name = "EPScreenButton";
        }

        // The items that can be used: time warps, the x2 boosts, hyper drives and bounty rushes, each with its confirm overlay.
        private static void inventory()
        {
            InventoryScreen screen = Build.Screen<InventoryScreen>();
            // One shop warning is shared by every panel and overlay of the inventory. The
            // not-stackable warning is a separate instance because it has a name of its own.
            InventoryShopWarning shopWarning = Build.Screen<InventoryShopWarning>();
            SimpleWarningOverlay notStackable = Build.Screen<SimpleWarningOverlay>("NotStackableWarning");

            InventoryTimeWarpUI timeWarp = ui<InventoryTimeWarpUI>("TimeWarp", screen);
            timeWarp.UseButton.name = "UseTimeWarp";
            timeWarp.ConfirmScreen = timeWarpOverlay(shopWarning);
            counts(timeWarp, WalletManager.ConsumableItemType.TimeWarp_4h, WalletManager.ConsumableItemType.TimeWarp_12h, WalletManager.ConsumableItemType.TimeWarp_24h);
            timeWarp.ShopWarning = shopWarning;
            timeWarp.EnabledButtonSprite = Blank;
            timeWarp.DisabledButtonSprite = Blank;
            screen.SubUIList.Add(timeWarp);

            // Each boost lists its three item durations. Those durations become the confirm
            // overlay's buttons and the panel's stock counts.
            temporaryBoost(screen, "DoubleCredits", BoostManager.TemporaryBoostType.Credits_x2, shopWarning, WalletManager.ConsumableItemType.Credits_x2_20min, WalletManager.ConsumableItemType.Credits_x2_4h, WalletManager.ConsumableItemType.Credits_x2_12h);
            temporaryBoost(screen, "DoubleDamage", BoostManager.TemporaryBoostType.MGDamage_x2, shopWarning, WalletManager.ConsumableItemType.MG_Damage_x2_20min, WalletManager.ConsumableItemType.MG_Damage_x2_4h, WalletManager.ConsumableItemType.MG_Damage_x2_12h);

            InventoryHyperDriveUI hyperDrive = ui<InventoryHyperDriveUI>("HyperDrive", screen);
            hyperDrive.UseButton.name = "UseHyperDrive";
            // Each confirm overlay is asked for by a distinct name. Build.Screen caches by name,
            // so without one every panel would share one overlay and collect every panel's
            // buttons.
            hyperDrive.ConfirmScreen = confirmOverlay("ConfirmHyperDriveOverlay", shopWarning, WalletManager.ConsumableItemType.HyperDrive_30sec, WalletManager.ConsumableItemType.HyperDrive_120sec, WalletManager.ConsumableItemType.HyperDrive_4min);
            hyperDrive.ButtonEnabledSprite = Blank;
            hyperDrive.ButtonDisabledSprite = Blank;
            hyperDrive.NotStackableWarning = notStackable;
            template(hyperDrive.TimeLeft, "##1##");
            counts(hyperDrive, WalletManager.ConsumableItemType.HyperDrive_30sec, WalletManager.ConsumableItemType.HyperDrive_120sec, WalletManager.ConsumableItemType.HyperDrive_4min);
            hyperDrive.ShopWarning = shopWarning;
            screen.SubUIList.Add(hyperDrive);

            InventoryBountyRushUI bountyRush = ui<InventoryBountyRushUI>("BountyRush", screen);
            bountyRush.UseButton.name = "UseBountyRush";
            bountyRush.ConfirmScreen = confirmOverlay("ConfirmBountyRushOverlay", shopWarning, WalletManager.ConsumableItemType.BountyRush_x5);
            bountyRush.ButtonEnabledSprite = Blank;
            bountyRush.ButtonDisabledSprite = Blank;
            bountyRush.NotStackableWarning = notStackable;
            template(bountyRush.TimeLeft, "##1##");
            counts(bountyRush, WalletManager.ConsumableItemType.BountyRush_x5);
            bountyRush.ShopWarning = shopWarning;
            screen.SubUIList.Add(bountyRush);
        }

        // The icons of the running boosts on the HUD (ActiveItemsUI), each with its time left; the bounty rush with the rushes left.
        public static void ActiveItems(ActiveItemsUI items)
        {
            // Called with the HUD's ActiveItemsUI. It builds new icon prefabs on each call, while
            // the inventory screen comes from the cache.
            items.InventoryScreen = Build.Screen<InventoryScreen>();
            items.Credits_x2_Icon = boostIcon("Credits_x2_Icon", BoostManager.TemporaryBoostType.Credits_x2);
            items.MGDamage_x2_Icon = boostIcon("MGDamage_x2_Icon", BoostManager.TemporaryBoostType.MGDamage_x2);
            items.HyperDrive_Icon = boostIcon("HyperDrive_Icon", BoostManager.TemporaryBoostType.HyperDrive);
            BountyRushIconUI bountyRush = Build.UiPrefab<BountyRushIconUI>("BountyRush_Icon");
            // The bounty rush icon counts the rushes left instead of a time.
            template(bountyRush.Counter, "##1##");
            items.BountyRush_Icon = bountyRush.GetComponent<Prefetchable>();
        }

        private static Prefetchable boostIcon(string name, BoostManager.TemporaryBoostType type)
        {
            TemporaryBoostIconUI icon = Build.UiPrefab<TemporaryBoostIconUI>(name);
            icon.BoostType = type;
            template(icon.TimeLeft, "##1##");
            return icon.GetComponent<Prefetchable>();
        }

        private static void temporaryBoost(InventoryScreen screen, string name, BoostManager.TemporaryBoostType type, IScreen shopWarning, params WalletManager.ConsumableItemType[] items)
        {
            InventoryTemporaryBoostUI boost = ui<InventoryTemporaryBoostUI>(name, screen);
            boost.UseButton.name = "Use" + name;
            boost.WatchButton.name = "Watch" + name;
            boost.BoostType = type;
            boost.ConfirmScreen = confirmOverlay("Confirm" + name + "Overlay", shopWarning, items);
            boost.ShopWarning = shopWarning;
            boost.EnabledButtonSprite = Blank;
            boost.DisabledButtonSprite = Blank;
            boost.LoadingSpinner = Spinner;
            template(boost.TimeLeft, "##1##");
            counts(boost, items);
            screen.SubUIList.Add(boost);
        }

        // The stock of each item, shown on its panel.
        private static void counts(Component panel, params WalletManager.ConsumableItemType[] items)
        {
            foreach (WalletManager.ConsumableItemType item in items)
            {
                // Each count is a child named after its item, such as "TimeWarp_4h", under the
                // panel. Its text shows the stock as ##1##.
                InventoryItemCountUI count = Build.Ui<InventoryItemCountUI>(item.ToString(), panel);
                count.Type = item;
                template(count.GetComponent<LocalizableText>(), "##1##");
            }
        }

        // The time warp overlay: what 4 and 12 hours would bring, and a button for each.
        private static IScreen timeWarpOverlay(IScreen shopWarning)
        {
            // Only the 4h and 12h buttons and texts are set here. Each description takes three
            // values: sectors, bosses and credits.
            InventoryConfirmTimeWarpOverlay overlay = Build.Screen<InventoryConfirmTimeWarpOverlay>();
            overlay.EnabledButtonSprite = Blank;
            overlay.DisabledButtonSprite = Blank;
            overlay.ShopWarning = shopWarning;
            overlay.Button4h.name = "TimeWarp_4h";
            overlay.Button12h.name = "TimeWarp_12h";
            template(overlay.Description4h, "##1## sectors, ##2## bosses, ##3## credits");
            template(overlay.Description12h, "##1## sectors, ##2## bosses, ##3## credits");
            template(overlay.Amount4h, "##1##");
            template(overlay.Amount12h, "##1##");
            return overlay;
        }

        // The overlay that asks which of the items to use: one button for each.
        private static IScreen confirmOverlay(string name, IScreen shopWarning, params WalletManager.ConsumableItemType[] items)
        {
            InventoryConfirmTemporaryBoostOverlay overlay = Build.Screen<InventoryConfirmTemporaryBoostOverlay>(name);
            overlay.EnabledButtonSprite = Blank;
            overlay.DisabledButtonSprite = Blank;
            overlay.ShopWarning = shopWarning;
            foreach (WalletManager.ConsumableItemType item in items)
            {
                InventoryConfirmTemporaryBoostOverlay.Entry entry = new InventoryConfirmTemporaryBoostOverlay.Entry();
                entry.Type = item;
                // The button is built on the same object as its Image, named after the item. The
                // amount label is a child of the button named "Amount".
                entry.Button = Build.Add<TutorialAwareButton>(Build.Ui<Image>(item.ToString(), overlay).gameObject);
                entry.Amount = Build.Ui<LocalizableText>("Amount", entry.Button);
                template(entry.Amount, "##1##");
                overlay.Buttons.Add(entry);
            }
            return overlay;
        }

        // The wheel of fortune: its id, its cost and what it can land on (currencies and items), each with its spin clip.
        private static void wheel()
        {
            WheelOfFortuneScreen screen = Build.Screen<WheelOfFortuneScreen>();
            // The wheel costs one Friend_Token per spin, in both cost fields.
            screen.Id = "DefaultWOF";
            screen.CostItemType = WalletManager.ConsumableItemType.Friend_Token;
            screen.CostItemAmount = 1;
            screen.CostItemAmount_v2 = 1;
            template(screen.Timer, "##1##");
            WheelUI wheel = screen.Wheel;
            // Each line gives chance, reward type, currency, item and amount. The eight chances
            // add up to 16. Currency entries pass ConsumableItemType.None, and item entries pass
            // Credits as the currency.
            wheelEntry(wheel, 3, GenericRewardType.Currency, WalletManager.Currency.Crystals, WalletManager.ConsumableItemType.None, 10);
            wheelEntry(wheel, 1, GenericRewardType.Currency, WalletManager.Currency.Crystals, WalletManager.ConsumableItemType.None, 50);
            wheelEntry(wheel, 3, GenericRewardType.Items, WalletManager.Currency.Credits, WalletManager.ConsumableItemType.RepairKit, 2);
            wheelEntry(wheel, 3, GenericRewardType.Items, WalletManager.Currency.Credits, WalletManager.ConsumableItemType.HyperDrive_30sec, 1);
            wheelEntry(wheel, 2, GenericRewardType.Items, WalletManager.Currency.Credits, WalletManager.ConsumableItemType.Credits_x2_20min, 1);
            wheelEntry(wheel, 2, GenericRewardType.Items, WalletManager.Currency.Credits, WalletManager.ConsumableItemType.MG_Damage_x2_20min, 1);
            wheelEntry(wheel, 1, GenericRewardType.Items, WalletManager.Currency.Credits, WalletManager.ConsumableItemType.ShipToken_Advanced, 1);
            wheelEntry(wheel, 1, GenericRewardType.Items, WalletManager.Currency.Credits, WalletManager.ConsumableItemType.TimeWarp_4h, 1);
        }

        // The notification icons of the HUD panel: prefabs, one for each kind, whose button goes by the kind's name
        // (DailyRaffleNotification, FreeCrystalNotification, RaffleWheel ...).
        public static void NotificationIcons(NotificationsPanelUI panel)
        {
            // Each key must be the exact name of a public field of NotificationsPanelUI, and that
            // field must hold an icon. Otherwise GetField or gameObject throws. icons is null
            // until Register has run notificationIconPrefabs(), so this must come after Register.
            foreach (KeyValuePair<string, NotificationIconUI> icon in icons)
            {
                FieldInfo f = typeof(NotificationsPanelUI).GetField(icon.Key);
                // The icon the panel held is destroyed at once and its field is pointed at the
                // prefab.
                Object.DestroyImmediate(((NotificationIconUI)f.GetValue(panel)).gameObject);
                f.SetValue(panel, icon.Value);
            }
        }

        private static Dictionary<string, NotificationIconUI> icons;

        private static void notificationIconPrefabs()
        {
            icons = new Dictionary<string, NotificationIconUI>();
            foreach (KeyValuePair<string, NotificationsPanelUI.NotificationType> icon in notificationIcons)
            {
                NotificationIconUI prefab = Build.UiPrefab<NotificationIconUI>(icon.Key);
                prefab.Type = icon.Value;
                // The button takes the enum name. FreeCrystalIcon and FreeCrystalIcon2 map to the
                // same type, so both buttons are named "FreeCrystalNotification".
                prefab.Button.name = icon.Value.ToString();
                icons[icon.Key] = prefab;
            }
        }

        /// <summary>
        /// Eleven icons. Each key is both the prefab's name and the name of the panel field it
        /// replaces.
        /// </summary>
        private static readonly Dictionary<string, NotificationsPanelUI.NotificationType> notificationIcons = new Dictionary<string, NotificationsPanelUI.NotificationType>
        {
            { "SyncIcon", NotificationsPanelUI.NotificationType.SyncNotification }, { "AdminMsgIcon", NotificationsPanelUI.NotificationType.AdminMessageNotification },
            { "FacebookIcon", NotificationsPanelUI.NotificationType.FacebookNotification }, { "InfoIcon", NotificationsPanelUI.NotificationType.InfoNotification },
            { "DailyRaffleIcon", NotificationsPanelUI.NotificationType.DailyRaffleNotification }, { "RaffleWheelIcon", NotificationsPanelUI.NotificationType.RaffleWheel },
            { "TutorialIcon", NotificationsPanelUI.NotificationType.TutorialNotification }, { "FreeCrystalIcon", NotificationsPanelUI.NotificationType.FreeCrystalNotification },
            { "FreeCrystalIcon2", NotificationsPanelUI.NotificationType.FreeCrystalNotification }, { "Mailbox", NotificationsPanelUI.NotificationType.Mailbox },
            { "NewVersionIcon", NotificationsPanelUI.NotificationType.NewVersionDetected },
        };

        // The friends panel of the game menu (GameMenuScreen): the wheel, the daily raffle and the achievements.
        private static void gameMenuFriends()
        {
            GameMenuScreen menu = Build.Screen<GameMenuScreen>();
            // GetComponentInChildren with true also finds inactive children. The panel that
            // friends() put under the game menu is found and reused, and a new one is built only
            // when there is none.
            GameMenuFriends friends = menu.GetComponentInChildren<GameMenuFriends>(true) ?? ui<GameMenuFriends>("GameMenuFriends", menu);
            friends.WheelOfFortuneScreen = Build.Screen<WheelOfFortuneScreen>();
            friends.DailyRaffleScreen = Build.Screen<DailyRaffleScreen>();
            Build.Screen<DailyRaffleScreen>().Raffle = Resources.Load<DailyRaffleConfig>("Config/DailyRaffle/DailyRaffle");
            friends.AchievementsScreen = Build.Screen<AchievementScreen>();
            Build.Screen<AchievementScreen>().AchievementEntry = achievementEntry().GetComponent<Prefetchable>();
        }

        // A row of the achievement list, with a rank icon for each rank.
        private static AchievementEntryUI achievementEntry()
        {
            AchievementEntryUI entry = Build.UiPrefab<AchievementEntryUI>("AchievementEntry");
            template(entry.ProgressText, "##1## / ##2##");
            entry.HudParticle = Build.UiPrefab<HudParticle>("HudParticle").GetComponent<Prefetchable>();
            Prefetchable icon = Build.UiPrefab<AchievementIconUI>("AchievementIcon").GetComponent<Prefetchable>();
            // GetFields() returns the public fields. HudParticle is set first, so it is not null
            // here and does not get the icon; every other Prefetchable field still null gets the
            // one shared icon prefab.
            foreach (FieldInfo f in typeof(AchievementEntryUI).GetFields())
            {
                if (f.FieldType == typeof(Prefetchable) && f.GetValue(entry) == null)
                {
                    f.SetValue(entry, icon);
                }
            }
            return entry;
        }

        private static void wheelEntry(WheelUI wheel, float chance, GenericRewardType type, WalletManager.Currency currency, WalletManager.ConsumableItemType item, double amount)
        {
            WheelOfFortuneEntry entry = new WheelOfFortuneEntry();
            entry.Chance = chance;
            // The clip number is the entry count before adding, plus one, so the first entry's
            // clip is WheelSpin1 and the eighth's WheelSpin8. Each clip is 3 long.
            entry.AnimationClip = new AnimationClip { name = "WheelSpin" + (wheel.Entries.Entries.Count + 1), length = 3 };
            entry.Reward = new GenericRewardEntry { Type = type, Currency = currency, ItemType = item, Amount = amount };
            wheel.Entries.Entries.Add(entry);
        }

        // The game menu's friends panel; the friend list with its pages (friends, invite by search, requests) and the
        // mailbox, each with its rows and warnings.
        private static void friends()
        {
            // Takes the first item's HudParticle, which items() set. At least one item config must
            // exist, or indexing [0] throws.
            Prefetchable particle = Resources.LoadAll<ItemConfig>("Config/Items")[0].HudParticle;
            GameMenuFriends menu = ui<GameMenuFriends>("GameMenuFriends", Build.Screen<GameMenuScreen>());
            menu.FriendsScreen = Build.Screen<FriendListScreen>();
            menu.MailboxScreen = Build.Screen<MailboxScreen>();
            template(menu.MailboxText, "Mailbox ##1##");

            // One friend entry prefab is shared by the list, the invite suggestions and the
            // requests.
            FriendEntryUI entry = Build.UiPrefab<FriendEntryUI>("FriendEntry");
            entry.DefaultImage = Blank;
            template(entry.LastLogin, "##1##");
            Prefetchable friendEntry = entry.GetComponent<Prefetchable>();
            FriendListScreen screen = Build.Screen<FriendListScreen>();
            FriendsListListUI list = ui<FriendsListListUI>("ListUI", screen);
            list.FriendPrefab = friendEntry;
            template(list.FriendsCount, "##1## / ##2##");
            list.HudParticle = particle;
            // Each warning is asked for by its own name, so each is a separate cached overlay. The
            // two YesNo overlays get their own texts below.
            list.MaxDeletes = Build.Screen<GenericWarningOverlay>("MaxDeletesOverlay");
            list.MaxGift = Build.Screen<GenericWarningOverlay>("MaxGiftOverlay");
            list.WarnRemove = Build.Screen<YesNoWarningOverlay>("WarnRemoveOverlay");
            list.WarnAbort = Build.Screen<YesNoWarningOverlay>("WarnAbortOverlay");
            template(Build.Screen<YesNoWarningOverlay>("WarnRemoveOverlay").Text, "Remove ##1## from your friends?");
            template(Build.Screen<YesNoWarningOverlay>("WarnAbortOverlay").Text, "Take back your invite to ##1##?");
            // As with the booster tabs, the child that Build.Wire made for each page field is
            // destroyed and replaced by the page built here.
            screen.ListUI = replace(screen.ListUI, list);
            FriendsListInviteUI invite = ui<FriendsListInviteUI>("InviteUI", screen);
            invite.DeeplinkOverlay = Build.Screen<DeeplinkShareInviteOverlay>();
            invite.PleaseWaitPrefab = Build.UiPrefab<RectTransform>("PleaseWaitEntry").GetComponent<Prefetchable>();
            invite.SuggestedPrefab = friendEntry;
            invite.NoUsersFoundPrefab = Build.UiPrefab<RectTransform>("NoUsersFoundEntry").GetComponent<Prefetchable>();
            invite.AlreadyInvited = Build.Screen<GenericWarningOverlay>("AlreadyInvitedOverlay");
            invite.SelfInvite = Build.Screen<GenericWarningOverlay>("SelfInviteOverlay");
            invite.AlreadyFriend = Build.Screen<GenericWarningOverlay>("AlreadyFriendOverlay");
            invite.IncomingInvite = Build.Screen<GenericWarningOverlay>("IncomingInviteOverlay");
            invite.MaxInvites = Build.Screen<GenericWarningOverlay>("MaxInvitesOverlay");
            invite.MaxFriends = Build.Screen<GenericWarningOverlay>("MaxFriendsOverlay");
            screen.InviteUI = replace(screen.InviteUI, invite);
            FriendsListRequestUI requests = ui<FriendsListRequestUI>("RequestUI", screen);
            requests.NoPendingPrefab = Build.UiPrefab<RectTransform>("NoPendingEntry").GetComponent<Prefetchable>();
            requests.FriendPrefab = friendEntry;
            screen.RequestUI = replace(screen.RequestUI, requests);

            MailboxScreen mailbox = Build.Screen<MailboxScreen>();
            mailbox.EmptyPlaceholder = Build.UiPrefab<RectTransform>("MailboxEmptyEntry").GetComponent<Prefetchable>();
            FriendTokenGiftEntryUI gift = Build.UiPrefab<FriendTokenGiftEntryUI>("FriendTokenGiftEntry");
            gift.DefaultImage = Blank;
            gift.HudParticle = particle;
            template(gift.Count, "##1##");
            mailbox.FriendTokenGift = gift.GetComponent<Prefetchable>();
            FriendRequestEntryUI request = Build.UiPrefab<FriendRequestEntryUI>("FriendRequestEntry");
            request.DefaultImage = Blank;
            // The same cached "MaxFriendsOverlay" instance that the invite page holds.
            request.MaxFriends = Build.Screen<GenericWarningOverlay>("MaxFriendsOverlay");
            mailbox.FriendRequest = request.GetComponent<Prefetchable>();
        }

        // A chest box shown by its own camera.
        internal static Prefetchable box3D(string name)
        {
            // Every box, Christmas or not, uses the ChristmasBox3D component. The prefab's name is
            // also its Prefetchable id.
            ChristmasBox3D box = Build.Prefab<ChristmasBox3D>(name, name);
            // Obj with a parent makes the camera a child of the box, not a scene root.
            box.Cam = Build.Obj<Camera>("Camera", box);
            return box.GetComponent<Prefetchable>();
        }

        // A UI part under the parent, with its UI fields wired.
        private static T ui<T>(string name, Component parent) where T : Component
        {
            // Wires the part's own UI fields too. Sub-UI fields are wired two levels deep.
            return Build.Wire(Build.Ui<T>(name, parent));
        }

        // Puts the part built here in the place of the one that Build.Wire gave the field.
        private static T replace<T>(T wired, T part) where T : Component
        {
            // DestroyImmediate removes the wired child at once, not at the end of the frame.
            // Lookups later in the same setup pass, such as GetComponentInChildren, no longer find
            // it.
            Object.DestroyImmediate(wired.gameObject);
            return part;
        }
    }
}
