/*
 * Copies a string-keyed dictionary into a new one, leaving the input unchanged, and adds extra
 * keys for the same value: lowercased, passed through Scriptify, or both, depending on the Alias
 * flags.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.Core.BFScript
{
	public static class ScriptAliasExtension
	{
		public static Dictionary<string, T> WithScriptAliases<T>(this Dictionary<string, T> dictionary_, Alias include_ = Alias.All)
		{
			Dictionary<string, T> aliased_ = new Dictionary<string, T>();
			foreach (KeyValuePair<string, T> k_v in dictionary_)
			{
				string key_ = k_v.Key;
				T value_ = k_v.Value;
				// Keys are assigned, not added, so an alias that matches another entry's key
				// quietly overwrites it, and whichever write comes last wins.
				aliased_[key_] = value_;
				if ((include_ & Alias.Lower) == Alias.Lower)
				{
					string lowercased_ = key_.ToLower();
					aliased_[lowercased_] = value_;
				}
				if ((include_ & Alias.BFML) == Alias.BFML)
				{
					string scriptified_ = key_.Scriptify();
					aliased_[scriptified_] = value_;
				}
			}
			return aliased_;
		}
	}
}
