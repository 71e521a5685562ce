using System;
using System.Collections.Generic;

namespace EVVONEX.Auth {
	/// <summary>
	/// Indicates that a user requested to bind a provider which is already bound.
	///
	/// The given key/value pairs are attached to the exception object's `Data` property.
	/// </summary>
	public class BFAuthExistingBindingException : Exception {

		/// <summary>
		/// Details go only to Data and the message stays Exception's default; a null dictionary
		/// throws NullReferenceException in the loop.
		/// </summary>
		public BFAuthExistingBindingException(Dictionary<string, object> data) {
			// Entries are copied, so later additions or removals in the dictionary do not reach
			// Data.
			foreach (var kv in data) Data.Add(kv.Key, kv.Value);
		}

		/// <summary>
		/// Creates an instance of `BFAuthExistingBindingException` with a specified message
		/// </summary>
		public BFAuthExistingBindingException(string message) : base(message) {}

		/// <summary>
		/// Creates an instance of `BFAuthExistingBindingException` with a specified message & inner exception
		/// </summary>
		public BFAuthExistingBindingException(string message, Exception innerException) : base(message, innerException) {}
	}
}
