using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public static class CostHelperExtensions
	{
		/// <summary>
		/// Whether every cost can be paid. With a message list all costs are checked so every
		/// message is gathered; without one it stops at the first that cannot. A null list is free.
		/// </summary>
		public static bool EvaluateAll(this List<Cost> costs_, IScriptInspectable context_, List<LocalizedString> messages_ = null)
		{
			bool result = true;
			if (costs_ == null) return result;
			for (int i = 0; i < costs_.Count && (result || messages_ != null); ++i)
			{
				result = costs_[i].Evaluate(context_, messages_) && result;
			}
			return result;
		}

		/// <summary>
		/// The costs flattened into Data entries, appended to list_ when given.
		/// </summary>
		public static List<Cost.Data> EvaluateCosts(this List<Cost> costs_, IScriptInspectable context_, List<Cost.Data> list_ = null)
		{
			list_ = list_ ?? new List<Cost.Data>();
			if (costs_ != null)
			{
				for (int i = 0; i < costs_.Count; ++i)
				{
					costs_[i].EvaluateCost(context_, list_);
				}
			}
			return list_;
		}

		public static void ApplyAll(this List<Cost> costs_, IScriptInspectable context_, List<Cost.AppliedCost> applied_ = null)
		{
			if (costs_ == null) return;
			for (int i = 0; i < costs_.Count; ++i)
			{
				costs_[i].Apply(context_, applied_);
			}
		}

		/// <summary>
		/// True, with the entry in insufficient_, when some cost cannot be met.
		/// </summary>
		public static bool FindFirstUnaffordableCost(this List<Cost> costs_, IScriptInspectable context_, out Cost.Data insufficient_)
		{
			foreach (var data in costs_.EvaluateCosts(context_))
			{
				if (!data.CostMet)
				{
					insufficient_ = data;
					return true;
				}
			}
			insufficient_ = default(Cost.Data);
			return false;
		}
	}
}
