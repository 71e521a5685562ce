/*
 * Implements the purchase interface with no store behind it. Initialize raises InitializeSucceeded
 * and then reports every requested id as loaded, all within the same call. StartPaymentTransaction
 * immediately raises success with fixed receipt and user strings. GetProduct builds a zero-priced
 * USD product from the id. InitializeFailed, PaymentTransactionFailed and FoundOutstandingPurchase
 * are never raised here.
 */
using System.Collections.Generic;

namespace EVVONEX.Purchase
{
	public class BFDefaultPurchaseProvider : IBFPurchaseProvider
	{
		public event BFPurchaseInitializeEventHandler InitializeSucceeded;
		public event BFPurchaseInitializeEventHandler InitializeFailed;
		
		public event BFPaymentTransactionEventHandler PaymentTransactionSucceeded;
		public event BFPaymentTransactionEventHandler PaymentTransactionFailed;
		
		public event BFProductsRequestEventHandler ProductsRequestCompleted;
		
		public event BFPaymentTransactionEventHandler FoundOutstandingPurchase;	

		
		public void Initialize (Dictionary<string,object> config, ILogger logger, int logChannel, string[] productIds)
		{
            // The events are invoked without a null check, so the InitializeSucceeded and
            // ProductsRequestCompleted handlers must be attached before this call.
            InitializeSucceeded(this, new BFPurchaseInitializeEventArgs());
			RequestProducts (productIds);
		}
		public void Pause (){

		}
		public void Resume (){

		}
		public void Cleanup ()
		{
		}
		
		public void RequestProducts (string[] productIds)
		{
          	BFProductsRequestEventArgs args = new BFProductsRequestEventArgs();
            // The caller's array is passed through as is, and failures is always empty.
            args.successes = productIds;
            args.failures = new string[] {};
			ProductsRequestCompleted(this, args);
		}
		
		public BFProduct GetProduct (string productId)
		{
			return new BFProduct
			{
				productId = productId,
				price = "$0.00",
				title = productId,
				description = productId,
				priceAmount = 0.0,
				currencyCode = "USD"
			};
		}
		
		public bool CanStartPaymentTransaction (string productId)
		{
			// Always true, for any id.
			return true;
		}

		public void StartPaymentTransaction (string productId, string payload)
		{
			// The payload is ignored, transactionId stays null, and a PaymentTransactionSucceeded
			// handler must already be attached.
			BFPaymentTransactionEventArgs args = new BFPaymentTransactionEventArgs();
			BFPaymentTransaction canned = new BFPaymentTransaction();
			
			canned.productId = productId;
			canned.receipt = "default_receipt";
			canned.userId = "default_user";
			canned.succeeded = true;
			
			args.transaction = canned;
			PaymentTransactionSucceeded(this, args);
		}

		public void CompletePaymentTransaction (BFPaymentTransaction transaction)
		{
		}
		
		public void AddUpdateProduct (string productID, BFProduct product)
		{
			
		}

		public void GetOutstandingPurchases ()
		{
			
		}
		
		public void CompleteAllPaymentTransactions ()
		{
			
		}
	}
}
