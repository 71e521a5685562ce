/*
 * Event payload carrying one payment transaction to its handlers.
 */
namespace EVVONEX.Purchase
{
	public class BFPaymentTransactionEventArgs : System.EventArgs
	{
		public BFPaymentTransaction transaction;
	}
}
