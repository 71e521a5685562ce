/*
 * Holds one purchase result. The object constructor reads each field by key from parsed JSON data,
 * giving null or false as the default.
 */
using MiniJSON;

namespace EVVONEX.Purchase
{
	public class BFPaymentTransaction 
	{
		public string productId;
		public string transactionId;
		public string receipt;
		public string userId;
		public bool succeeded;
		public bool canceled;
		
		public BFPaymentTransaction(){}
		
		public BFPaymentTransaction(object data)
		{
			// Key names here must match the ones the native side sends.
			productId		= Json.GetValue<string>(data, "productId", null);		
			transactionId	= Json.GetValue<string>(data,  "transactionId", null);	
			receipt			= Json.GetValue<string>(data, "receipt", null);
			userId			= Json.GetValue<string>(data, "userId", null);
			succeeded		= Json.GetValue<bool>(data, "succeeded", false);
			canceled		= Json.GetValue<bool>(data, "canceled", false);
		}
	}
}
