/*
 * Bridges the in-app purchase interface to a Java purchase manager on Android through JNI.
 * Requests go out through _purchaseManager. Results come back later through the nested
 * PurchaseManagerCallbackProxy, which turns Java purchase objects into BFPaymentTransaction values
 * and hands them to the provider's Callback methods, and those raise the public events. Initialize
 * must run first, and its completion triggers a product request for the ids given to Initialize.
 * Purchase flows share several pieces of state: the pid-by-product list, the last attempted
 * product id, the last purchase token and the ShouldConsumePurchasesOnQuery flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace EVVONEX.Purchase
{
    public class BFGooglePlayPurchaseProvider : IBFPurchaseProvider
    {
        /// <summary>
        /// Implements the Java callback interface named in the base constructor. Unity dispatches
        /// each Java callback to the public method here with the same name and matching argument
        /// types.
        /// </summary>
        private class PurchaseManagerCallbackProxy : AndroidJavaProxy
        {
            BFGooglePlayPurchaseProvider _provider;
            ILogger _logger;
            int _logChannel;

            public PurchaseManagerCallbackProxy(BFGooglePlayPurchaseProvider provider, ILogger logger, int logChannel)
                : base("com.zalvilia.purchase.PurchaseManager$CallbackHandler")
            {
                _provider = provider;
                _logger = logger;
                _logChannel = logChannel;
            }

            public void onInitializeComplete()
            {
                _provider.CallbackInitializeCompleted();
            }

            public void onQueryProductsComplete()
            {
                _provider.CallbackRequestProductsCompleted();
            }

            /// <summary>
            /// Handles a purchase query result; a non-zero resultCode is only logged and raises no
            /// event. ShouldConsumePurchasesOnQuery is read when the result arrives, not when the
            /// query was sent. If both GetOutstandingPurchases and CompleteAllPaymentTransactions
            /// are called before a result comes back, the later setting applies to both results.
            /// </summary>
            public void onQueryPurchases(AndroidJavaObject purchases)
            {
                Int32 resultCode = purchases.Get<Int32>("resultCode");
                if (resultCode != 0)
                {
                    _logger.Log(_logChannel, LogSeverity.Error, "Query/Consume purchases failed with code: " + resultCode);
                    return;
                }

                AndroidJavaObject[] purchaseArray = ExtractPurchaseArray(purchases);

                if (_provider.ShouldConsumePurchasesOnQuery == true)
                {
                    foreach (AndroidJavaObject purchase in purchaseArray)
                    {
                        _logger.Log(_logChannel, LogSeverity.Normal, "Consuming " + purchase.Get<string>("SKU") + " with OrderID " + purchase.Get<string>("OrderID"));
                        // Only productId, transactionId and receipt are filled, because
                        // CompletePaymentTransaction needs just the receipt, which holds the
                        // purchase token to consume.
                        BFPaymentTransaction paymentTransaction = new BFPaymentTransaction();
                        paymentTransaction.productId = purchase.Get<string>("SKU");
                        paymentTransaction.transactionId = purchase.Get<string>("OrderID");
                        paymentTransaction.receipt = purchase.Get<string>("PurchaseToken");
                        _provider.CompletePaymentTransaction(paymentTransaction);
                    }

                }
                else
                {
                    _logger.Log(_logChannel, LogSeverity.Normal, "Query found unconsumed purchases.  Forwarding those to the game.");
                    _provider.CallbackGetOutstandingPurchasesCompleted(resultCode, purchaseArray);
                }
            }

            /// <summary>
            /// Forwards the result without checking resultCode;
            /// CallbackStartPaymentTransactionCompleted chooses between success and failure.
            /// </summary>
            public void onPurchasesUpdated(AndroidJavaObject purchases)
            {
                Int32 resultCode = purchases.Get<Int32>("resultCode");

                AndroidJavaObject[] purchaseArray = ExtractPurchaseArray(purchases);

                _provider.CallbackStartPaymentTransactionCompleted(resultCode, purchaseArray);
            }

            /// <summary>
            /// Two overloads let the callback resolve whether the Java side passes a string or
            /// another object. The object form is turned into text with toString, and both reach
            /// the same provider callback.
            /// </summary>
            public void onConsumeComplete(AndroidJavaObject token)
            {
                string tokenString = token.Call<string>("toString");
                _provider.CallbackCompletePaymentTransactionCompleted(tokenString);
            }

            public void onConsumeComplete(string token)
            {
                _provider.CallbackCompletePaymentTransactionCompleted(token);
            }

            /// <summary>
            /// Reads the purchaseArray field from the Java result and converts the JNI array into
            /// managed AndroidJavaObject references, one per purchase.
            /// </summary>
            private AndroidJavaObject[] ExtractPurchaseArray(AndroidJavaObject purchases)
            {
                AndroidJavaObject purchaseArrayObject = purchases.Get<AndroidJavaObject>("purchaseArray");
                if (purchaseArrayObject == null)
                {
                    _logger.Log(_logChannel, LogSeverity.Normal, "purchaseArrayObject was null");
                }

                AndroidJavaObject[] purchaseArray = AndroidJNIHelper.ConvertFromJNIArray<AndroidJavaObject[]>(purchaseArrayObject.GetRawObject());
                if (purchaseArray == null)
                {
                    _logger.Log(_logChannel, LogSeverity.Normal, "purchaseArray was null");
                }

                _logger.Log(_logChannel, LogSeverity.Normal, "purchaseArray length: " + purchaseArray.Length);
                return purchaseArray;
            }
        }

        /// <summary>
        /// Set by Initialize to the most recently initialized instance.
        /// </summary>
        public static BFGooglePlayPurchaseProvider Instance = null;

        public event BFPurchaseInitializeEventHandler InitializeSucceeded;
        public event BFPurchaseInitializeEventHandler InitializeFailed;
        public event BFPaymentTransactionEventHandler PaymentTransactionSucceeded;
        public event BFPaymentTransactionEventHandler PaymentTransactionFailed;
        public event BFProductsRequestEventHandler ProductsRequestCompleted;
        public event BFPaymentTransactionEventHandler FoundOutstandingPurchase;

        /// <summary>
        /// Decides what the next query result does: true consumes each found purchase, false raises
        /// FoundOutstandingPurchase for each. Set by CompleteAllPaymentTransactions and
        /// GetOutstandingPurchases.
        /// </summary>
        public bool ShouldConsumePurchasesOnQuery;

        private ILogger _logger;
        private int _logChannel;
        private AndroidJavaObject _purchaseManager;
        private string[] _productIds;

        /// <summary>
        /// Pairs product ids with the pid values from purchase payloads, in the order the purchases
        /// were started. A list rather than a dictionary keeps several pending entries for the same
        /// product.
        /// </summary>
        private List<KeyValuePair<string, string>> purchaseTicketMapping = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Fills the product id of a failed transaction, since a failure result carries no purchase
        /// to read it from.
        /// </summary>
        private string _lastPurchaseAttemptProductId;
        /// <summary>
        /// Receipt of the most recent transaction built by CreatePaymentTransaction, consumed when
        /// CompletePaymentTransaction gets null.
        /// </summary>
        private string _lastPurchaseToken;

        /// <summary>
        /// Creates the Java purchase manager bound to the current Unity activity and registers the
        /// callback proxy. Completion is reported later through onInitializeComplete, not by this
        /// method's return.
        /// </summary>
        public void Initialize(Dictionary<string, object> config, ILogger logger, int logChannel, string[] productIds)
        {
            Instance = this;

            _logger = logger;
            _logChannel = logChannel;
            _productIds = productIds;

            AndroidJavaClass unityPlayerJava = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayerJava.GetStatic<AndroidJavaObject>("currentActivity");
            _purchaseManager = new AndroidJavaObject("com.zalvilia.purchase.PurchaseManager", activity, new PurchaseManagerCallbackProxy(this, _logger, _logChannel));
        }

        /// <summary>
        /// Raises InitializeSucceeded before asking for the products passed to Initialize, so
        /// subscribers see success before any ProductsRequestCompleted.
        /// </summary>
        public void CallbackInitializeCompleted()
        {
            _logger.Log(_logChannel, LogSeverity.Normal, "CallbackInitializeCompleted");
            InitializeSucceeded(this, new BFPurchaseInitializeEventArgs());

            RequestProducts(_productIds);
        }

        public void Pause()
        {
            _purchaseManager.Call("onPause");
        }

        public void Resume()
        {
        }

        public void Cleanup()
        {
            _purchaseManager.Call("onCleanup");
        }

        public void RequestProducts(string[] productIds)
        {
            // The ArrayList is created with productIds.Length as its capacity. Java's add returns
            // a bool, hence Call<bool>.
            AndroidJavaObject productList = new AndroidJavaObject("java.util.ArrayList", productIds.Length);
            for (int i = 0; i < productIds.Length; ++i)
            {
                productList.Call<bool>("add", productIds[i]);
            }

            _purchaseManager.Call("requestProducts", productList);
        }

        /// <summary>
        /// Runs after the Java manager reports completion: reads the found and failed id arrays
        /// from it and passes both to ProductsRequestCompleted.
        /// </summary>
        public void CallbackRequestProductsCompleted()
        {
            string[] successful = _purchaseManager.Call<string[]>("getFoundProducts");
            string[] failed = _purchaseManager.Call<string[]>("getFailedProducts");

            _logger.Log(_logChannel, LogSeverity.Normal, "Found products: ");
            _logger.Log(_logChannel, LogSeverity.Normal, "Failed products: ");
            foreach (string failure in failed)
            {
                _logger.Log(_logChannel, LogSeverity.Normal, failure);
            }

            _logger.Log(_logChannel, LogSeverity.Normal, "CallbackRequestProductsCompleted");
            ProductsRequestCompleted(this, new BFProductsRequestEventArgs() { successes = successful, failures = failed });
        }

        /// <summary>
        /// Returns null when the Java manager has no information for productId.
        /// </summary>
        public BFProduct GetProduct(string productId)
        {
            AndroidJavaObject product = _purchaseManager.Call<AndroidJavaObject>("getProductInformation", productId);
            if (product == null)
            {
                _logger.Log(_logChannel, LogSeverity.Warning, "Failed to find product with id: " + productId);
                return null;
            }

            BFProduct returnProduct = new BFProduct();
            returnProduct.description = product.Get<string>("Description");
            returnProduct.price = product.Get<string>("Price");
            returnProduct.productId = product.Get<string>("ProductId");
            returnProduct.title = product.Get<string>("Title");
            returnProduct.currencyCode = product.Get<string>("CurrencyCode");
            // The price comes in micros, millionths of the currency unit, so 1990000 becomes 1.99.
            returnProduct.priceAmount = product.Get<Int64>("PriceAmountMicros") * 1.0E-6;

            _logger.Log(_logChannel, LogSeverity.Normal, "Found product: " + productId + " with price: " + returnProduct.price);

            return returnProduct;
        }

        public bool CanStartPaymentTransaction(string productId)
        {
            return _purchaseManager.Call<bool>("canStartPaymentTransaction");
        }

        /// <summary>
        /// The payload must be a JSON object with a string pid. Otherwise the cast or the key
        /// lookup throws before the mapping entry is added or the Java purchase starts, though
        /// _lastPurchaseAttemptProductId is already set by then.
        /// </summary>
        public void StartPaymentTransaction(string productId, string payload)
        {
            _lastPurchaseAttemptProductId = productId;

			var jsonPayload = (Dictionary<string,object>)Json.Deserialize(payload);
			var pid = (string)jsonPayload[ "pid" ];

            purchaseTicketMapping.Add(new KeyValuePair<string, string>(productId, pid));
            _purchaseManager.Call("startIAPPurchase", productId);
        }

        /// <summary>
        /// A zero resultCode raises PaymentTransactionSucceeded once per returned purchase, so an
        /// empty array raises nothing. Any other code raises one PaymentTransactionFailed for the
        /// last attempted product, marked canceled only when the code is 1.
        /// </summary>
        public void CallbackStartPaymentTransactionCompleted(Int32 resultCode, AndroidJavaObject[] purchases)
        {
            _logger.Log(_logChannel, LogSeverity.Normal, "CallbackStartPaymentTransactionCompleted.  Result code: " + resultCode + " purchaseCount: " + purchases.Length);

            if (resultCode == 0)
            {
                foreach (AndroidJavaObject purchase in purchases)
                {
                    BFPaymentTransaction paymentTransaction = CreatePaymentTransaction(purchase);
                    _logger.Log(_logChannel, LogSeverity.Normal, "productId: " + paymentTransaction.productId + " transactionId: " + paymentTransaction.transactionId);

                    BFPaymentTransactionEventArgs eventArgs = new BFPaymentTransactionEventArgs();
                    eventArgs.transaction = paymentTransaction;
                    PaymentTransactionSucceeded(this, eventArgs);
                }
            }
            else
            {
                BFPaymentTransaction failTransaction = new BFPaymentTransaction();
                failTransaction.productId = _lastPurchaseAttemptProductId;
                failTransaction.succeeded = false;
                failTransaction.canceled = (resultCode == 1);

                BFPaymentTransactionEventArgs failEventArgs = new BFPaymentTransactionEventArgs();
                failEventArgs.transaction = failTransaction;
                PaymentTransactionFailed(this, failEventArgs);
            }
        }

        /// <summary>
        /// Consumes a purchase by its token. That is the transaction's receipt or, for a null
        /// transaction, the token of the last transaction built by CreatePaymentTransaction. The
        /// result arrives through onConsumeComplete.
        /// </summary>
        public void CompletePaymentTransaction(BFPaymentTransaction transaction)
        {
            if (transaction == null)
            {
                _purchaseManager.Call("consumeIAPPurchase", _lastPurchaseToken);
            }
            else
            {
                _purchaseManager.Call("consumeIAPPurchase", transaction.receipt);
            }
        }

        /// <summary>
        /// Only logs; no event is raised when a consume finishes.
        /// </summary>
        public void CallbackCompletePaymentTransactionCompleted(string token)
        {
            _logger.Log(_logChannel, LogSeverity.Normal, "CallbackCompletePaymentTransactionCompleted");
        }

        public void AddUpdateProduct(string productID, BFProduct product)
        {
        }

        /// <summary>
        /// This and CompleteAllPaymentTransactions send the same queryPurchases call, so only the
        /// flag set here tells the callback how to handle the result.
        /// </summary>
        public void GetOutstandingPurchases()
        {
            ShouldConsumePurchasesOnQuery = false;
            _purchaseManager.Call("queryPurchases");
        }

        public void CallbackGetOutstandingPurchasesCompleted(Int32 resultCode, AndroidJavaObject[] purchases)
        {
            _logger.Log(_logChannel, LogSeverity.Normal, "CallbackGetOutstandingPurchasesCompleted.  Result code: " + resultCode + " purchaseCount: " + purchases.Length);

            if (resultCode == 0)
            {
                foreach (AndroidJavaObject purchase in purchases)
                {
                    BFPaymentTransaction paymentTransaction = CreatePaymentTransaction(purchase);
                    _logger.Log(_logChannel, LogSeverity.Normal, "productId: " + paymentTransaction.productId + " transactionId: " + paymentTransaction.transactionId);

                    BFPaymentTransactionEventArgs eventArgs = new BFPaymentTransactionEventArgs();
                    eventArgs.transaction = paymentTransaction;
                    FoundOutstandingPurchase(this, eventArgs);
                }
            }
            else
            {
            }
        }

        public void CompleteAllPaymentTransactions ()
        {
            ShouldConsumePurchasesOnQuery = true;
            _purchaseManager.Call("queryPurchases");
        }

        /// <summary>
        /// Builds a successful transaction from a Java purchase and records its token in
        /// _lastPurchaseToken. The transaction id is the oldest pid saved by
        /// StartPaymentTransaction for the same product, and that entry is then removed. For
        /// example, after starting two purchases of one product with pids a and b, the first result
        /// gets a and the second gets b. With no matching entry, a warning is logged and the
        /// store's OrderID is used.
        /// </summary>
        private BFPaymentTransaction CreatePaymentTransaction(AndroidJavaObject purchase)
        {
            var transaction = new BFPaymentTransaction();
            transaction.productId = purchase.Get<string>("SKU");
            transaction.receipt = purchase.Get<string>("PurchaseToken");
            _lastPurchaseToken = transaction.receipt;
            transaction.succeeded = true;
            transaction.canceled = false;

            var purchaseMappingIndex = purchaseTicketMapping.FindIndex(element => element.Key == transaction.productId);
            if (purchaseMappingIndex != -1)
            {
                transaction.transactionId = purchaseTicketMapping[purchaseMappingIndex].Value;
                purchaseTicketMapping.RemoveAt(purchaseMappingIndex);
            }
            else
            {
                _logger.Log(_logChannel, LogSeverity.Warning, "Couldn't find purchaseTicket for productId: " + transaction.productId);
                transaction.transactionId = purchase.Get<string>("OrderID");
            }

            return transaction;
        }
    }
}
