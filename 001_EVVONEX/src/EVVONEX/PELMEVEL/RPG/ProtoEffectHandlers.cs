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
		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoEffectHandler), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoEffectHandler), member_, value_)) base.Deserialize(version_, member_, value_); }
		public override bool ScriptTryGet(object key_, out object result_) { return ProtoMembers.TryGet(this, key_, out result_); }
		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A set of effect handlers: a default scope, a subscription requirement, handlers keyed by
	/// event name and handlers listed under "on".
	/// </summary>
	[RecursiveImport(true)]
	public class ProtoEffectHandlers : ProtoFields, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@scope", Parse.As.Type)]
		public Expression DefaultScope;
		[ProtoSchema("subscription_requirement", Parse.As.Type)]
		public Requirement SubscriptionRequirement;
		[ProtoSchema(@"/on[_]?(\w+)/", Parse.As.Type)]
		[RecursiveImport(true)]
		public Dictionary<string, ProtoEffectHandler> EventHandlers;
		[ProtoSchema(".on", Parse.As.Type)]
		public List<ProtoEffectHandler> ExpressionHandlers;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoEffectHandlers), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoEffectHandlers), member_, value_); }
	}

	public static class ProtoEffectExtensions
	{
		/// <summary>
		/// Queues the effects, one after another, on the context's "task_manager", with args_ in
		/// front of context_ and the declared params the caller left out.
		/// </summary>
		public static void Queue(this ProtoEffect effect_, IScriptInspectable context_, Dictionary<string, object> args_)
		{
			var args = args_ != null ? new Dictionary<string, object>(args_) : new Dictionary<string, object>();
			args.Merge(effect_.Params, context_);
			EffectTask.Queue(context_, new EffectTask(new Context(args, context_), effect_.Effects, false));
		}

		public static void Queue(this ProtoEffect effect_, IScriptInspectable context_, params object[] args_)
		{
			Queue(effect_, context_, args_.ToNamedValues());
		}
	}
}
