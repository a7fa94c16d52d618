using aldetor;
using aldetor.config;
using aldetor.transaction;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Game.Tests
{
    public class PurchaseTests
    {
        [Fact]
        public void ADeliveredPurchaseWhoseReceiptDoesNotValidateGrantsNothingAndStaysPending()
        {
            PlayerBoot.FreshToLevel();
            // The premium shop's smallest crystal pack, as its data holds it.
            PremiumShopItemConfig item = PremiumShopConfigManager.Instance.GetPremiumShopItemById("crystals_1");
            int succeeded = 0;
            PremiumShopManager.Instance.PurchaseSucceeded += config => succeeded++;
            ulong applied = TransactionDBManager.Instance.LatestLiveTransaction;
            string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.0001\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"c2ln\\\"}\"}";

            PurchaseProcessingResult result = StandInStore.DeliverPurchase(item.Id, "GPA.0001", receipt);

            Assert.Equal(PurchaseProcessingResult.Pending, result);
            Assert.Equal(0, succeeded);
            Assert.Equal(0d, WalletManager.Instance.Crystals);
            Assert.False(TransactionDBManager.Instance.Statistics.shop.HasTransactionId("GPA.0001"));
            // The transaction was applied and logged (for the server to see); it is its own receipt check that refused.
            Assert.Equal(applied + 1, TransactionDBManager.Instance.LatestLiveTransaction);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
