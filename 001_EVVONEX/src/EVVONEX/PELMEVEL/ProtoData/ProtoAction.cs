/*
 * Models a data-driven action whose requirements, costs and effects are script objects. They are
 * evaluated against a Context built from the caller's context plus per-call parameters. Evaluate
 * and CanExecute only check, Execute and Run pay costs and run effects, and GetCosts reports what
 * would be paid. Every path walks the Base chain first, so a base action's checks, messages, costs
 * and effects always come before the derived action's. Members are exposed to scripts under their
 * schema names, and the member serializer writes and reads them by name.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Something a player or sim object does: requirements to meet, costs to pay, effects to run.
	/// Base, when set, is checked, paid and run before this action's own parts.
	/// </summary>
	[ProtoName("action")]
	[RecursiveImport(true)]
	public class ProtoAction : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Why an action cannot run; Passed when it can.
		/// </summary>
		[Flags]
		public enum EvalResult
		{
			/// <summary>
			/// Flag values combine with |: a value of 3 means both requirements and costs failed,
			/// and only 0 means success.
			/// </summary>
			Passed = 0,
			RequirementsFailed = 1,
			CostsFailed = 2
		}

		/// <summary>
		/// Passed is 0, so comparing a result with OkResult is the same as checking that no failure
		/// bit is set.
		/// </summary>
		public const EvalResult OkResult = EvalResult.Passed;

		[ProtoSchema(".costs.*", Parse.As.Type)]
		[ListMergeAppend]
		public List<Cost> Costs;
		[ProtoSchema(".action_requirement", Parse.As.Type)]
		public Requirement ActionRequirement;
		[ProtoSchema(".target_requirement", Parse.As.Type)]
		public Requirement TargetRequirement;
		[ProtoSchema(".effects.*", Parse.As.Type)]
		public List<Effect> Effects;
		[ProtoSchema("@base", Parse.As.Type)]
		public ProtoAction Base;
		[ProtoSchema("@dispatch", Parse.As.Type)]
		public Expression Dispatch;
		[ProtoSchema("@multiple_targets", Parse.As.Type)]
		public bool AllowMultipleTargets;

		/// <summary>
		/// Format version for serialization; Deserialize here ignores the version it is given.
		/// </summary>
		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// The context the action's parts run in: params_ over context_, with "action" and "params".
		/// </summary>
		public Context BuildProxyContext(IScriptInspectable context_, Dictionary<string, object> params_)
		{
			// With params_, lookups check the parameters before context_; without them, the new
			// context only wraps context_.
			var context = params_ != null ? new Context(params_, context_) : new Context(context_);
			context.Set("action", this);
			// Scripts can read params even when none were passed, because null becomes an empty
			// dictionary.
			context.Set("params", params_ ?? new Dictionary<string, object>());
			return context;
		}

		/// <summary>
		/// Checks requirements and costs, adding the failure messages to the lists given.
		/// </summary>
		public EvalResult Evaluate(IScriptInspectable context_, Dictionary<string, object> values, List<LocalizedString> requirementErrors_ = null, List<LocalizedString> costErrors_ = null)
		{
			// Base is evaluated first with the same lists, so its messages come first and its
			// failure bits are kept. For example, a base that fails requirements (1) and an action
			// that fails costs (2) give 3.
			var result = Base != null ? Base.Evaluate(context_, values, requirementErrors_, costErrors_) : EvalResult.Passed;
			var context = BuildProxyContext(context_, values);
			// Both checks always run, even after a failure, so every message is collected.
			if (!MeetsRequirements(context, requirementErrors_)) result |= EvalResult.RequirementsFailed;
			if (!Costs.EvaluateAll(context, costErrors_)) result |= EvalResult.CostsFailed;
			return result;
		}

		private bool MeetsRequirements(IScriptInspectable context_, List<LocalizedString> errors_)
		{
			// Requirements is evaluated before ActionRequirement and kept in met, so both add
			// their messages even when the first fails. The result is the logical and of the two,
			// and a missing ActionRequirement counts as met.
			var met = Requirements.EvaluateAnd(context_, errors_);
			return (ActionRequirement == null || ActionRequirement.Evaluate(context_, errors_)) && met;
		}

		public bool CanExecute(IScriptInspectable context_, Dictionary<string, object> params_ = null, List<LocalizedString> errors_ = null)
		{
			// One list receives both requirement and cost messages. Any failure bit, from this
			// action or its Base chain, makes this false.
			return Evaluate(context_, params_, errors_, errors_) == EvalResult.Passed;
		}

		/// <summary>
		/// Pays the costs and runs the effects, with owner_ as "owner" and event_ as "event". The
		/// caller checks CanExecute first. For a sim object or a simulation it runs as an RPG.Action,
		/// which publishes its begin and end.
		/// </summary>
		public void Execute(object owner_, IScriptInspectable context_, Dictionary<string, object> params_ = null, Core.Events.Event event_ = null)
		{
			var simObject = owner_ as SimObject;
			// A Simulation owner is used as it is, with no sim object. A SimObject owner gives its
			// Sim, and any other owner runs directly through Run with no RPG.Action.
			var sim = owner_ as Simulation ?? (simObject != null ? simObject.Sim : null);
			if (sim != null) new RPG.Action(this, simObject, params_, event_, sim).Perform(context_, params_);
			else Run(owner_, context_, params_, event_);
		}

		/// <summary>
		/// Execute's work, run by the RPG.Action that performs it.
		/// </summary>
		public void Run(object owner_, IScriptInspectable context_, Dictionary<string, object> params_ = null, Core.Events.Event event_ = null)
		{
			// Base costs and effects run before this action's, with the same owner, params and
			// event.
			if (Base != null) Base.Run(owner_, context_, params_, event_);
			var context = BuildProxyContext(context_, params_);
			// owner and event are added only here; the context Evaluate builds does not add them.
			context.Set("owner", owner_);
			if (event_ != null) context.Set("event", event_);
			// Costs are paid before any effect runs.
			Costs.ApplyAll(context);
			Effects.ExecuteAll(context);
		}

		public bool IsValidTarget(IScriptInspectable context_, SimObject target_)
		{
			// A null target is never valid, and with no TargetRequirement any other target is. The
			// requirement sees target over context_, in a context without the action and params
			// entries that BuildProxyContext adds.
			return target_ != null && (TargetRequirement == null || TargetRequirement.Evaluate(new Context(new Dictionary<string, object> { { "target", target_ } }, context_)));
		}

		public List<Cost.Data> GetCosts(IScriptInspectable context_, Dictionary<string, object> params_ = null)
		{
			// The base chain's cost list is built first and passed down as the list to add to.
			var list = Base != null ? Base.GetCosts(context_, params_) : null;
			// If this action yields no list, the base list is returned, or else an empty one, so
			// the result is never null.
			return Costs.EvaluateCosts(BuildProxyContext(context_, params_), list) ?? list ?? new List<Cost.Data>();
		}

		/// <summary>
		/// Whether every cost is met now, with none needing a purchase.
		/// </summary>
		public bool CostsMetWithoutPurchaseFlow(IScriptInspectable context_, Dictionary<string, object> params_ = null)
		{
			// A cost with an IapId fails here even when it is met. An empty cost list gives true.
			return GetCosts(context_, params_).TrueForAll(cost => string.IsNullOrEmpty(cost.IapId) && cost.CostMet);
		}

		public bool ScriptCanExecute(IScriptInspectable context_, Expression params_ = null)
		{
			// params_ is evaluated in context_ to the dictionary the action is checked with.
			return CanExecute(context_, params_.EvaluateAs<Dictionary<string, object>>(context_));
		}

		public bool ScriptMeetActionReqs(IScriptInspectable context_, Expression params_ = null)
		{
			// Only the requirements bit counts: a result of CostsFailed (2) gives 2 & 1 = 0, so
			// this returns true.
			return (Evaluate(context_, params_.EvaluateAs<Dictionary<string, object>>(context_)) & EvalResult.RequirementsFailed) == 0;
		}

		public List<Cost.Data> ScriptGetCosts(IScriptInspectable context_, Expression params_ = null)
		{
			return GetCosts(context_, params_.EvaluateAs<Dictionary<string, object>>(context_));
		}

		/// <summary>
		/// Members are written only when set, and AllowMultipleTargets only when true. A member
		/// that is not written keeps its default when read back.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Costs != null) serializer_.SerializeMember("Costs", Costs);
			if (ActionRequirement != null) serializer_.SerializeMember("ActionRequirement", ActionRequirement);
			if (TargetRequirement != null) serializer_.SerializeMember("TargetRequirement", TargetRequirement);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
			if (Base != null) serializer_.SerializeMember("Base", Base);
			if (Dispatch != null) serializer_.SerializeMember("Dispatch", Dispatch);
			if (AllowMultipleTargets) serializer_.SerializeMember("AllowMultipleTargets", AllowMultipleTargets);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			// Names must match the strings Serialize writes; any other name goes to the base
			// class.
			switch (member_)
			{
				case "Costs": Costs = (List<Cost>)value_; break;
				case "ActionRequirement": ActionRequirement = (Requirement)value_; break;
				case "TargetRequirement": TargetRequirement = (Requirement)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				case "Base": Base = (ProtoAction)value_; break;
				case "Dispatch": Dispatch = (Expression)value_; break;
				case "AllowMultipleTargets": AllowMultipleTargets = (bool)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// Keys are the schema names without their @ or . prefix. A known key answers true even
			// when its member is null.
			switch (key_?.ToString())
			{
				case "costs": result_ = Costs; return true;
				case "action_requirement": result_ = ActionRequirement; return true;
				case "target_requirement": result_ = TargetRequirement; return true;
				case "effects": result_ = Effects; return true;
				case "base": result_ = Base; return true;
				case "dispatch": result_ = Dispatch; return true;
				case "multiple_targets": result_ = AllowMultipleTargets; return true;
			}
			return base.ScriptTryGet(key_, out result_);
		}

		public override object ScriptGet(object key_)
		{
			object result;
			// Keys that neither this class nor the base's ScriptTryGet knows fall back to the base
			// class's ScriptGet.
			return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_);
		}

		public override bool ScriptIsSet(object key_)
		{
			object result;
			// True for any key this class knows, or that the base class reports as set.
			return ScriptTryGet(key_, out result) || base.ScriptIsSet(key_);
		}
	}

	public static class ProtoActionHelpers
	{
		/// <summary>
		/// For example, 3 gives false here and false in CostsMet, while 2 gives true here and false
		/// there.
		/// </summary>
		public static bool RequirementsMet(this ProtoAction.EvalResult result_)
		{
			return (result_ & ProtoAction.EvalResult.RequirementsFailed) == 0;
		}

		public static bool CostsMet(this ProtoAction.EvalResult result_)
		{
			return (result_ & ProtoAction.EvalResult.CostsFailed) == 0;
		}
	}
}
