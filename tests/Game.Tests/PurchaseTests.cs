using System.Collections;
using System.Collections.Generic;
using aldetor;
using aldetor.config;
using aldetor.transaction;
using aldetor.ui;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PurchaseTests
    {
        private class CoroutineHost : MonoBehaviour
        {
        }

        // The game's premium shop item, as its data holds it, and the managers started in the order of Lifecycle's boot.
        private static PremiumShopItemConfig startShop()
        {
            PremiumShopItemConfig item = ScriptableObject.CreateInstance<PremiumShopItemConfig>();
            item.Id = "crystals_small";
            item.GooleId = "com.example.crystals_small";
            item.Crystals = 100;
            Resources.Register("PremiumShop/crystals_small", item);

            bool booted = false;
            new GameObject("host").AddComponent<CoroutineHost>().StartCoroutine(boot(() => booted = true));
            FrameLoop.RunUntil(() => booted && PremiumShopManager.Instance.IsInitialized);
            return PremiumShopConfigManager.Instance.GetPremiumShopItemById(item.Id);
        }

        private static IEnumerator boot(System.Action _done)
        {
            yield return TransactionDBManager.Instance.Initialize();
            yield return PremiumShopConfigManager.Instance.InitCo();
            yield return PremiumShopManager.Instance.InitCo();
            yield return PromotionManager.Instance.InitCo();
            _done();
        }

        [Fact]
        public void APurchaseWithTheStoreAsItIsFailsAndCreditsNothing()
        {
            GameRestart.FreshDataFolder();
            PremiumShopItemConfig item = startShop();
            List<PurchaseFailureReason> failures = new List<PurchaseFailureReason>();
            int succeeded = 0;
            PremiumShopManager.Instance.PurchaseFailed += reason => failures.Add(reason);
            PremiumShopManager.Instance.PurchaseSucceeded += config => succeeded++;

            PremiumShopManager.Instance.Purchase(item);
            FrameLoop.RunUntil(() => failures.Count > 0);
            Engine.RunFrames(5);

            Assert.Equal(new[] { PurchaseFailureReason.PurchasingUnavailable }, failures);
            Assert.Equal(0, succeeded);
            Assert.Equal(0d, WalletManager.Instance.Crystals);
            Assert.Empty(TransactionDBManager.Instance.Statistics.shop.BuyedPremiumPackages);
            Assert.Equal(0ul, TransactionDBManager.Instance.LatestLiveTransaction);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ADeliveredPurchaseWhoseReceiptDoesNotValidateGrantsNothingAndStaysPending()
        {
            GameRestart.FreshDataFolder();
            PremiumShopItemConfig item = startShop();
            int succeeded = 0;
            PremiumShopManager.Instance.PurchaseSucceeded += config => succeeded++;
            string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.0001\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"c2ln\\\"}\"}";

            PurchaseProcessingResult result = StandInStore.DeliverPurchase(item.Id, "GPA.0001", receipt);

            Assert.Equal(PurchaseProcessingResult.Pending, result);
            Assert.Equal(0, succeeded);
            Assert.Equal(0d, WalletManager.Instance.Crystals);
            Assert.False(TransactionDBManager.Instance.Statistics.shop.HasTransactionId("GPA.0001"));
            // The transaction was applied and logged (for the server to see); it is its own receipt check that refused.
            Assert.Equal(1ul, TransactionDBManager.Instance.LatestLiveTransaction);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheFreeCrystalAdGrantsNothingWhenNoAdIsAvailable()
        {
            GameRestart.FreshDataFolder();
            IronSource.Agent.StandInSetAdAvailable(false);
            GameObject spinner = new GameObject("spinner");
            spinner.AddComponent<Prefetchable>().Id = "loadingSpinner";
            spinner.SetActive(false);
            GameObject buttonObj = new GameObject("watch");
            buttonObj.AddComponent<Button>();
            FreeCrystalAdUI adUi = new GameObject("adUi").AddComponent<FreeCrystalAdUI>();
            adUi.Button = buttonObj.AddComponent<TutorialAwareButton>();
            adUi.Button.Activation = new aldetor.conditions.GameConditionList();
            adUi.WatchText = new GameObject("watchText");
            adUi.ShineFX = new GameObject("shine");
            adUi.LoadingSpinner = spinner.GetComponent<Prefetchable>();
            int watched = 0;
            adUi.AdWatched += () => watched++;

            adUi.OnReset();
            Engine.RunFrames(2);
            Assert.False(adUi.Button.Button.interactable);
            Assert.False(adUi.WatchText.activeSelf);

            // A click that gets through anyway: the ad cannot be shown and nothing is watched.
            adUi.Button.Button.onClick.Invoke();
            Engine.RunFrames(2);

            Assert.Equal(0, watched);
            Assert.False(IronSrcHelper.Instance.IsWatching);
            Assert.Null(IronSource.Agent.StandInShowingPlacement);
            Assert.False(adUi.Button.Button.interactable);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
