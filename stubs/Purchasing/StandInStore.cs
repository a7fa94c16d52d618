// Not a Unity type: the stand-in store behind UnityPurchasing, the controller and extension provider handed to the
// game's IStoreListener. It answers unpaid: every InitiatePurchase ends, on the next frame, in OnPurchaseFailed.
// Only a test's own call to DeliverPurchase makes it hand a purchase to ProcessPurchase; that does not make the
// receipt valid (no receipt validates, see Security/CrossPlatformValidator).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandInStore : IStoreController, IExtensionProvider
    {
        // The store whose OnInitialized has run last, or null.
        public static StandInStore Current { get; internal set; }

        private readonly IStoreListener listener;
        private readonly ProductCollection productCollection;

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            List<Product> products = new List<Product>();
            foreach (ProductDefinition d in definitions)
            {
                products.Add(new Product(d));
            }
            productCollection = new ProductCollection(products);
        }

        public ProductCollection products
        {
            get { return productCollection; }
        }

        public void InitiatePurchase(Product product, string payload)
        {
            Engine.Schedule(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
        }

        // For tests: the store delivers a purchase of the product with the given id to the listener's ProcessPurchase,
        // at once, and returns its answer. The receipt stays as given and does not validate.
        public static PurchaseProcessingResult DeliverPurchase(string productId, string transactionId, string receipt)
        {
            if (Current == null)
            {
                throw new InvalidOperationException("The store is not initialized.");
            }
            Product product = Current.productCollection.WithID(productId);
            if (product == null)
            {
                throw new ArgumentException("The store has no product " + productId, nameof(productId));
            }
            product.transactionID = transactionId;
            product.receipt = receipt;
            return Current.listener.ProcessPurchase(new PurchaseEventArgs(product));
        }
    }
}
