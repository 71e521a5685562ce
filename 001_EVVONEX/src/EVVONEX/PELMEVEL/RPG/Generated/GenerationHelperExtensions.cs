using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
	public static class GenerationHelperExtensions
	{
		/// <summary>
		/// Adds a { "proto": p } entry for each fixed proto of type T, then the rows table_ rolls
		/// (each naming its proto); a missing list or table adds nothing.
		/// </summary>
		public static void AddProtoObjectsAndTables<T>(this List<Dictionary<string, object>> data_, IList<ProtoObject> protos_, RandomTable table_, EVVONEX.Core.Random rand_, IScriptInspectable context_) where T : ProtoObject
		{
			for (int i = 0; protos_ != null && i < protos_.Count; i++)
			{
				if (protos_[i] is T) data_.Add(new Dictionary<string, object> { { "proto", protos_[i] } });
			}
			var rolled = table_ != null ? table_.Roll(rand_, context_) : null;
			if (rolled != null) data_.AddRange(rolled);
		}
	}
}
