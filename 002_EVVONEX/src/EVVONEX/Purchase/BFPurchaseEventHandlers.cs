/*
 * Handler signatures for purchase events covering initialization, payment transactions and product
 * requests, each with its own event-args type.
 */
namespace EVVONEX.Purchase
{
	public delegate void BFPurchaseInitializeEventHandler(object sender, BFPurchaseInitializeEventArgs e);
	public delegate void BFPaymentTransactionEventHandler(object sender, BFPaymentTransactionEventArgs e);
	public delegate void BFProductsRequestEventHandler(object sender, BFProductsRequestEventArgs e);
}
