/*
 * Evaluates requirement lists against a script context; a null or empty list always counts as met.
 */
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public static class RequirementHelperExtensions
	{
		public static bool EvaluateAnd(this List<Requirement> requirements_,
			IScriptInspectable context_,
			List<LocalizedString> messages_ = null)
		{
			bool result = true;
			if(requirements_ != null
				&& requirements_.Count > 0)
			{
				foreach(Requirement req in requirements_)
				{
					// Evaluating before the && keeps every requirement running while messages are
					// collected; without a message list the loop stops at the first failure.
					result = req.Evaluate(context_, messages_) && result;
					if(messages_ == null && !result)
						break;
				}
			}
			return result;
		}

		public static bool EvaluateOr(this List<Requirement> requirements_,
			IScriptInspectable context_,
			List<LocalizedString> messages_ = null)
		{
			bool result = true;
			if(requirements_ != null
				&& requirements_.Count > 0)
			{
				result = false;
				foreach(Requirement req in requirements_)
					result = result || req.Evaluate(context_, messages_);
			}
			return result;
		}
	}
}
