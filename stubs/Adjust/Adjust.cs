// Stand-in for the Adjust attribution SDK (com.adjust.sdk): events are built and dropped, nothing is sent.
namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public string EventToken { get; private set; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public string TransactionId { get; private set; }

        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount;
            Currency = currency;
        }

        public void setTransactionId(string transactionId)
        {
            TransactionId = transactionId;
        }
    }

    public static class Adjust
    {
        /// <summary>
        /// The real Adjust.trackEvent passes the event to the SDK for sending; this one ignores its
        /// argument.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent) { }
    }
}
