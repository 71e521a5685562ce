using System;

namespace EVVONEX.Auth {
	/// <summary>
	/// Indicates that a user requested a provider which is not bound yet.
	/// </summary>
	public class BFAuthUnboundProviderException : Exception {

		/// <summary>
		/// Creates an instance of `BFAuthUnboundProviderException`
		/// </summary>
		public BFAuthUnboundProviderException() {}

		/// <summary>
		/// Creates an instance of `BFAuthUnboundProviderException` with a specified message
		/// </summary>
		public BFAuthUnboundProviderException(string message) : base(message) {}

		/// <summary>
		/// Creates an instance of `BFAuthUnboundProviderException` with a specified message & inner exception
		/// </summary>
		public BFAuthUnboundProviderException(string message, Exception innerException) : base(message, innerException) {}
	}
}
