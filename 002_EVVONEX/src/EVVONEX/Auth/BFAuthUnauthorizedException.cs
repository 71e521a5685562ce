using System;

namespace EVVONEX.Auth {
	/// <summary>
	/// Indicates that something failed to work with Auth using an invalid access token,
	/// and inquiries should be retried using a new access token.
	/// </summary>
	public class BFAuthUnauthorizedException : Exception {

		/// <summary>
		/// Creates an instance of `BFAuthUnauthorizedException`
		/// </summary>
		public BFAuthUnauthorizedException() {}

		/// <summary>
		/// Creates an instance of `BFAuthUnauthorizedException` with a specified message
		/// </summary>
		public BFAuthUnauthorizedException(string message) : base(message) {}

		/// <summary>
		/// Creates an instance of `BFAuthUnauthorizedException` with a specified message & inner exception
		/// </summary>
		public BFAuthUnauthorizedException(string message, Exception innerException) : base(message, innerException) {}
	}
}
