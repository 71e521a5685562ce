// Stand-in for the Android billing plugin class com.zalvilia.purchase.PurchaseManager (no store is rebuilt): nothing can be bought, so every purchase comes back unpaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AndroidJava
{
    /// <summary>Answers through the game's callback proxy on the engine's next frame, as the store answers on its own thread.
    /// There is no store: no product is found, nothing is owned, and a purchase ends with BILLING_UNAVAILABLE.</summary>
    public class PurchaseManager
    {
        public const int BillingUnavailable = 3;

        /// <summary>A result handed to onQueryPurchases / onPurchasesUpdated: a code and the purchases it carries.</summary>
        public class PurchasesResult
        {
            public int resultCode;
            public object[] purchaseArray = new object[0];
        }

        readonly AndroidJavaProxy _callbacks;
        string[] _found = new string[0], _failed = new string[0];

        public PurchaseManager(UnityPlayerActivity activity, AndroidJavaProxy callbacks)
        {
            _callbacks = callbacks;
            Answer("onInitializeComplete");
        }

        void Answer(string method, params object[] args) { PlayerLoop.Post(() => _callbacks.Invoke(method, args)); }

        public void requestProducts(ArrayList productIds)
        {
            _failed = productIds.Select(p => (string)p).ToArray();
            _found = new string[0];
            Answer("onQueryProductsComplete");
        }
        public string[] getFoundProducts() { return _found; }
        public string[] getFailedProducts() { return _failed; }
        /// <summary>Null: no product is known without a store.</summary>
        public object getProductInformation(string productId) { return null; }
        public bool canStartPaymentTransaction() { return true; }

        public void startIAPPurchase(string sku)
        {
            Debug.Log("[Billing] purchase of " + sku + ": no store on this host, nothing is paid");
            Answer("onPurchasesUpdated", new PurchasesResult { resultCode = BillingUnavailable });
        }
        public void queryPurchases() { Answer("onQueryPurchases", new PurchasesResult()); }
        /// <summary>Nothing was bought, so there is nothing to consume and no answer.</summary>
        public void consumeIAPPurchase(string token) { Debug.Log("[Billing] consume " + token + ": no such purchase"); }
        public void onPause() { }
        public void onCleanup() { }
    }
}
