/*
 * Gathers the data of one shop visit in a lazily created shared instance. OpenContext and
 * CloseContext nest like a counter. Only an open that finds the count at zero records the opening
 * context and clears the premium flag and the purchase list, so purchases made in nested contexts
 * accumulate into the same visit. MarkPremiumPurchase and AddPurchase both append to that list,
 * and only MarkPremiumPurchase also sets the premium flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statistics
{
    public class ShopStatistics
    {
        private static ShopStatistics instance;
        public static ShopStatistics Instance {
            get {
                if(instance == null) {
                    instance = new ShopStatistics();
                }
                return instance;
            }
        }

        public ShopStatistics() {
            
        }

        private string openingContext;
        public string OpeningContext {
            get {
                // A null or empty opening context reads as "unknown".
                if(string.IsNullOrEmpty(openingContext) == false) {
                    return openingContext;
                }
                return "unknown";
            }
        }

        private int contextCount;
        public int ContextCount {
            get {
                return contextCount;
            }
        }

        public void OpenContext(string _context) {
            // Example: Open("a"), Open("b"), Close, Open("c") leaves the count at 2 and the
            // opening context at "a", because only the first open saw a zero count.
            if (contextCount == 0) {
                openingContext = _context;
                wasPremiumPurchase = false;
                purchases.Clear();
            }
            contextCount++;
        }

        public void CloseContext() {
            // An unmatched close drops the count below zero. The next OpenContext then sees a
            // nonzero count and skips the reset.
            contextCount--;
        }

        private bool wasPremiumPurchase;
        public bool WasPremiumPurchase { 
            get {
                return wasPremiumPurchase;
            }
        }

        public void MarkPremiumPurchase(string _product) {
            wasPremiumPurchase = true;
            purchases.Add(_product);
        }

        private List<string> purchases = new List<string>();
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later additions and clears.
        /// </summary>
        public List<string> Purchases {
            get {
                return purchases;
            }
        }

        public void AddPurchase(string _product) {
            purchases.Add(_product);
        }
    }
}
