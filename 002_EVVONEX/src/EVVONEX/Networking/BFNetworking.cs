/*
 * Builds either the WWW-based client or the UnityWebRequest client with a timeout in seconds.
 */
namespace EVVONEX.Networking
{	
	public class BFNetworking
	{
		public static IBFHttpClient CreateHttpClient()
		{
			return new BFHttpClient_Default();
		}

		public static IBFHttpClient CreateHttpClient_TimeOut(int timeOut)
		{
			return new BFHttpClient_TimeOut(timeOut);
		}
	}
}
