namespace EVVONEX.Core.Values
{
	/// <summary>
	/// Script keys shared by the values; const so they can be case labels.
	/// </summary>
	public static class BaseValueUtils {
		public static class Keys {
			public const string COLLECTION = "collection";
			public const string PROTO = "proto";
		}
	}

	public static class DictionaryUtils {
		public static class Keys {
			public const string KEYS = "keys";
			public const string VALUES = "values";
			public const string ENTRIES = "entries";
			public const string COUNT = "count";
			public const string ANY = "any";
		}
	}

	public static class ListUtils {
		public static class Keys {
			public const string COUNT = "count";
		}
	}

	/// <summary>
	/// Stands for a null argument in a cache key, since dictionary keys cannot be null.
	/// </summary>
	public class CacheNullArg {
	}
}
