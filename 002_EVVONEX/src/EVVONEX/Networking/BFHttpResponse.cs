using System;
using System.Collections.Generic;

namespace EVVONEX.Networking
{
	/// <summary>
	/// Convenient wrapper for all parameters in HTTP response.
	/// </summary>
	public class BFHttpResponse
	{
		/// <summary>
		/// Error is null when the request reported no error; Content may still hold a body either
		/// way.
		/// </summary>
		public string Content;
		public Exception Error;
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
	}
}
