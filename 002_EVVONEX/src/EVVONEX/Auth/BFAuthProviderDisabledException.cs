using System;

namespace EVVONEX.Auth {
	/// <summary>
	/// Indicates that the provider is disabled by the game.
	/// </summary>
	public class BFAuthProviderDisabledException : Exception {

		/// <summary>
		/// Creates an instance of `BFAuthProviderDisabledException`
		/// </summary>
		public BFAuthProviderDisabledException() {}

		/// <summary>
		/// Creates an instance of `BFAuthProviderDisabledException` with a specified message
		/// </summary>
		public BFAuthProviderDisabledException(string message) : base(message) {}

		/// <summary>
		/// Creates an instance of `BFAuthProviderDisabledException` with a specified message & inner exception
		/// </summary>
		public BFAuthProviderDisabledException(string message, Exception innerException) : base(message, innerException) {}
	}
}
