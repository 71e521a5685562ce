/*
 * Event payload listing the product ids that loaded and those that failed.
 */
namespace EVVONEX.Purchase 
{
	public class BFProductsRequestEventArgs : System.EventArgs 
	{
		public string[] successes;
		public string[] failures;
	}
}
