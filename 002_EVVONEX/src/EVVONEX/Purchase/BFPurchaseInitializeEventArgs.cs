/*
 * Empty payload raised with the initialize result events.
 */
namespace EVVONEX.Purchase
{
	public class BFPurchaseInitializeEventArgs :  System.EventArgs {
		
	}
}
