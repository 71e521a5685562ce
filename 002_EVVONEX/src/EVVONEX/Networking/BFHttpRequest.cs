using System;
using System.Collections.Generic;
using System.Text;

namespace EVVONEX.Networking
{
	/// <summary>
	/// Convenient wrapper for all parameters in HTTP request.
	/// </summary>
	public class BFHttpRequest
	{
		public string Url;
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
		public string Method;
		public string Content;
		public object UserData;

		/// <summary>
		/// Builds an application/x-www-form-urlencoded body from the given pairs.
		/// </summary>
		public static string BuildFormURLEncodedContent(Dictionary<string, string> data)
		{
			// Null or empty input yields an empty string; pairs are joined with "&" in dictionary
			// enumeration order.
			var builder = new StringBuilder();
			bool isFirst = true;

			if (data != null)
			{
				foreach (var pair in data)
				{
					if (!isFirst)
					{
						builder.Append("&");
					}
					isFirst = false;

					builder.Append(Uri.EscapeDataString(pair.Key));
					// A key with a null or empty value is written bare, without "=", so
					// {"a":"1","b":""} gives "a=1&b".
					if (!string.IsNullOrEmpty(pair.Value))
					{
						builder.Append("=");
						builder.Append(Uri.EscapeDataString(pair.Value));
					}
				}
			}

			return builder.ToString();
		}
	}
}
