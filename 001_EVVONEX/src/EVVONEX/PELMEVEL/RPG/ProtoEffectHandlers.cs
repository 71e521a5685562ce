/*
 * Defines how effects are bound to events in proto data, and how an effect is queued to run. A
 * ProtoEffectHandler is an effect with an event, a scope and a subscription condition.
 * ProtoEffectHandlers groups handlers, either under member names that match a pattern or in a
 * plain list. Both types expose their members to scripts by snake_case key and fall back to their
 * base for any other key. The Queue extensions build the argument context and pass the effect list
 * to EffectTask.
 */
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Effects;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// Effects queued when an event arrives: the event name(s), the scope listened on and a
	/// condition checked when subscribing.
	/// </summary>
	[RecursiveImport(true)]
	public class ProtoEffectHandler : ProtoEffect, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@event", Parse.As.Type)]
		public Expression Event;
		[ProtoSchema("@scope", Parse.As.Type)]
		public Expression Scope;
		[ProtoSchema("@subscribe_if", Parse.As.Type)]
		public Expression SubscribeIf;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Event != null) serializer_.SerializeMember("Event", Event);
			if (Scope != null) serializer_.SerializeMember("Scope", Scope);
			if (SubscribeIf != null) serializer_.SerializeMember("SubscribeIf", SubscribeIf);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Event": Event = (Expression)value_; break;
				case "Scope": Scope = (Expression)value_; break;
				case "SubscribeIf": SubscribeIf = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// A null key skips every case and goes to the base lookup.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "event": result_ = Event; return true;
				case "scope": result_ = Scope; return true;
				case "subscribe_if": result_ = SubscribeIf; return true;
				// params and effects are inherited from ProtoEffect and exposed again under these
				// keys.
				case "params": result_ = Params; return true;
				case "effects": result_ = Effects; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		/// <summary>
		/// True for every listed key, even one whose value is null, because ScriptTryGet still
		/// returns true for it.
		/// </summary>
		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		/// <summary>
		/// When no key matches, the base ScriptGet supplies the value.
		/// </summary>
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A set of effect handlers: a default scope, a subscription requirement, handlers keyed by
	/// event name and handlers listed under "on".
	/// </summary>
	[RecursiveImport(true)]
	public class ProtoEffectHandlers : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@scope", Parse.As.Type)]
		public Expression DefaultScope;
		[ProtoSchema("subscription_requirement", Parse.As.Type)]
		public Requirement SubscriptionRequirement;
		/// <summary>
		/// Filled from members named "on", an optional underscore and a word, such as on_hit or
		/// onhit.
		/// </summary>
		[ProtoSchema(@"/on[_]?(\w+)/", Parse.As.Type)]
		[RecursiveImport(true)]
		public Dictionary<string, ProtoEffectHandler> EventHandlers;
		/// <summary>
		/// Handlers listed under a single .on element, kept in order.
		/// </summary>
		[ProtoSchema(".on", Parse.As.Type)]
		public List<ProtoEffectHandler> ExpressionHandlers;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (DefaultScope != null) serializer_.SerializeMember("DefaultScope", DefaultScope);
			if (SubscriptionRequirement != null) serializer_.SerializeMember("SubscriptionRequirement", SubscriptionRequirement);
			if (EventHandlers != null) serializer_.SerializeMember("EventHandlers", EventHandlers);
			if (ExpressionHandlers != null) serializer_.SerializeMember("ExpressionHandlers", ExpressionHandlers);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "DefaultScope": DefaultScope = (Expression)value_; break;
				case "SubscriptionRequirement": SubscriptionRequirement = (Requirement)value_; break;
				case "EventHandlers": EventHandlers = (Dictionary<string, ProtoEffectHandler>)value_; break;
				case "ExpressionHandlers": ExpressionHandlers = (List<ProtoEffectHandler>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "default_scope": result_ = DefaultScope; return true;
				case "subscription_requirement": result_ = SubscriptionRequirement; return true;
				// The dictionary is exposed under the key events, the same key ProtoSimObject uses
				// for its own handlers.
				case "events": result_ = EventHandlers; return true;
				case "expression_handlers": result_ = ExpressionHandlers; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	public static class ProtoEffectExtensions
	{
		/// <summary>
		/// Queues the effects, one after another, on the context's "task_manager", with args_ in
		/// front of context_ and the declared params the caller left out.
		/// </summary>
		public static void Queue(this ProtoEffect effect_, IScriptInspectable context_, Dictionary<string, object> args_)
		{
			// Copies args_ so that merging never changes the caller's dictionary; a null args_
			// starts from an empty one.
			var args = args_ != null ? new Dictionary<string, object>(args_) : new Dictionary<string, object>();
			args.Merge(effect_.Params, context_);
			// A new Context over the merged args and context_ carries the effect's Effects list.
			// EffectTask.Queue then places the task using context_.
			EffectTask.Queue(context_, new EffectTask(new Context(args, context_), effect_.Effects, false));
		}

		public static void Queue(this ProtoEffect effect_, IScriptInspectable context_, params object[] args_)
		{
			// Passes the loose arguments through ToNamedValues and on to the dictionary overload.
			Queue(effect_, context_, args_.ToNamedValues());
		}
	}
}
