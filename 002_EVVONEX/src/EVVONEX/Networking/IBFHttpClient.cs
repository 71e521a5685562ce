/*
 * HTTP transport: starts requests that are answered through a callback, cancels every task, and
 * cleans up.
 */
using System;

namespace EVVONEX.Networking
{
	public interface IBFHttpClient
	{
		IBFHttpTask StartRequest(BFHttpRequest req, Action<BFHttpRequest, BFHttpResponse> callback);
		void CancelAllTasks();
		void Cleanup();
	}
}
