using System;

namespace EVVONEX.Auth {
	/// <summary>
	/// Indicates that a failure happens when connecting with the server.
	/// </summary>
	public class BFAuthServerConnectionException : Exception {

		/// <summary>
		/// Creates an instance of `BFAuthServerConnectionException`
		/// </summary>
		public BFAuthServerConnectionException() {}

		/// <summary>
		/// Creates an instance of `BFAuthServerConnectionException` with a specified message
		/// </summary>
		public BFAuthServerConnectionException(string message) : base(message) {}

		/// <summary>
		/// Creates an instance of `BFAuthServerConnectionException` with a specified message & inner exception
		/// </summary>
		public BFAuthServerConnectionException(string message, Exception innerException) : base(message, innerException) {}
	}
}
