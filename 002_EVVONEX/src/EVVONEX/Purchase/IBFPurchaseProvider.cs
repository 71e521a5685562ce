/*
 * A store backend, initialized with a config dictionary, a logger and log channel, and the product
 * ids. It exposes events for initialization, payment outcomes, finished product requests and
 * outstanding purchases found. Products are stored and read by id, and a transaction is started
 * from a product id and payload, then completed with the transaction object.
 */
using System.Collections.Generic;

namespace EVVONEX.Purchase
{
	public interface IBFPurchaseProvider
	{
		event BFPurchaseInitializeEventHandler InitializeSucceeded;
		event BFPurchaseInitializeEventHandler InitializeFailed;
		event BFPaymentTransactionEventHandler PaymentTransactionSucceeded;
		event BFPaymentTransactionEventHandler PaymentTransactionFailed;
		event BFProductsRequestEventHandler ProductsRequestCompleted;
		event BFPaymentTransactionEventHandler FoundOutstandingPurchase;

		void Initialize(Dictionary<string, object> config, ILogger logger, int logChannel, string[] productIds);
		void Pause();
		void Resume();
		void Cleanup();
		void RequestProducts(string[] productIds);
		void AddUpdateProduct(string productID, BFProduct product);
		BFProduct GetProduct(string productId);
		bool CanStartPaymentTransaction(string productId);
		void StartPaymentTransaction(string productId, string payload);
		void CompletePaymentTransaction(BFPaymentTransaction transaction);
		void GetOutstandingPurchases();
		void CompleteAllPaymentTransactions();
	}
}
