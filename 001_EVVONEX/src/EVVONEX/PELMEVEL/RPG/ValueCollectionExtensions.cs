namespace EVVONEX.PELMEVEL.RPG {
	using System;
	using System.Collections.Generic;
	using EVVONEX.Core;
	using EVVONEX.Core.BFScript;
	using EVVONEX.PELMEVEL.Sim;

	/// <summary>
	/// Extension methods for <see cref="ValueCollection"/>
	/// </summary>
	public static class ValueCollectionExtensions {
		/// <summary>
		/// Initializes an existing value collection to match the prototype.
		/// </summary>
		/// <param name="values_">dictionary of ValueCollections to intialize</param>
		/// <param name="protos_">the prototype values to initialize from</param>
		/// <param name="context_">scriptable context for dependency registration</param>
		/// <param name="dependencyToken_">Callback token for script dependency registration</param>
		/// <param name="scope_">Scope for script dependency registration</param>
		public static void Initialize(this Dictionary<string, ValueCollection> values_, Dictionary<string, ProtoValueCollection> protos_, IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_ = null, string scope_ = null) {
			// Both dictionaries are required, while context_, simulation_, the token and the scope
			// are passed through without checks.
			if (values_ == null) {
				throw new ArgumentNullException("values_");
			}

			if (protos_ == null) {
				throw new ArgumentNullException("protos_");
			}

			// Only keys in protos_ are touched. Collections in values_ with no matching prototype
			// are left as they are, and missing ones are created before being initialized.
			foreach(var kvp in protos_) {
				var value = values_.GetOrCreate(kvp.Key);
				value.Initialize(kvp.Value, context_, simulation_, dependencyToken_, scope_);
			}
		}
	}
}
