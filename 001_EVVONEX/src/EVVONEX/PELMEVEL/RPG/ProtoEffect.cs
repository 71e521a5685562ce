using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A named list of effects with declared parameters, run as one script callback.
	/// </summary>
	public class ProtoEffect : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		/// <summary>
		/// Declared parameters with their default expressions.
		/// </summary>
		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> Effects;

		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Params != null) serializer_.SerializeMember("Params", Params);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Params": Params = (Dictionary<string, Expression>)value_; break;
				case "Effects": Effects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		/// <summary>
		/// Runs the effects with the given name/value pairs in front of context_, e.g.
		/// Execute(ctx, "previous_value", 3). A declared parameter the caller leaves out gets its
		/// default, evaluated in context_.
		/// </summary>
		public void Execute(IScriptInspectable context_, params object[] args_)
		{
			Execute(context_, args_.ToNamedValues());
		}

		/// <summary>
		/// Runs the effects with the named values args_ in front of context_.
		/// </summary>
		public void Execute(IScriptInspectable context_, Dictionary<string, object> args_)
		{
			var args = args_ != null ? new Dictionary<string, object>(args_) : new Dictionary<string, object>();
			if (Params != null)
			{
				foreach (var param in Params)
				{
					if (!args.ContainsKey(param.Key)) args[param.Key] = param.Value.Evaluate(context_);
				}
			}
			Effects.ExecuteAll(new Context(args, context_));
		}
	}
}
