/*
 * Evaluates the Proto expression to a prototype and builds an object from it. The object is placed
 * under an evaluated parent and given parameters merged from the per-attribute Params expressions
 * and the ParamsExp expression. Nested effects then run in a child context where the new object is
 * bound under three names. Serialize writes only non-null members, and Deserialize maps those
 * names back to fields, handing any other name to the base Effect.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	[ProtoName("generate")]
	public class GenerateEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@parent", Parse.As.Type)]
		public Expression Parent;

		[ProtoSchema("@proto", Parse.As.Type)]
		public Expression Proto;

		[ProtoSchema("@params", Parse.As.Type)]
		public Expression ParamsExp;

		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		[ProtoSchema(".*", Parse.As.Type)]
		public List<Effect> InnerEffects;

		/// <summary>
		/// Deserialize receives a version byte but ignores it for these members and only forwards
		/// it to the base.
		/// </summary>
		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Null members are skipped, so after a round trip they stay null rather than being
			// assigned.
			if (Parent != null) serializer_.SerializeMember("Parent", Parent);
			if (Proto != null) serializer_.SerializeMember("Proto", Proto);
			if (ParamsExp != null) serializer_.SerializeMember("ParamsExp", ParamsExp);
			if (Params != null) serializer_.SerializeMember("Params", Params);
			if (InnerEffects != null) serializer_.SerializeMember("InnerEffects", InnerEffects);
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Parent": Parent = (Expression)value_; break;
				case "Proto": Proto = (Expression)value_; break;
				case "ParamsExp": ParamsExp = (Expression)value_; break;
				case "Params": Params = (Dictionary<string, Expression>)value_; break;
				case "InnerEffects": InnerEffects = (List<Effect>)value_; break;
				// Names not matched here belong to the base Effect's members.
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			var proto = Proto.EvaluateAs<ProtoSimObject>(context_);
			if(proto != null)
			{
				var parent = Parent.EvaluateAs<GeneratedSimObject>(context_);
				// The Params expressions are evaluated against the context first, and the result
				// is then merged with ParamsExp.
				var paramsDict = Params.Evaluate(context_).Merge(ParamsExp, context_);

				var generated = proto.Generate(context_, parent, paramsDict);
				// Inner effects run only when Generate returned an object and there are effects to
				// run.
				if(generated != null && InnerEffects != null)
				{
					// The bindings are set on a new Context built from context_, not on context_
					// itself.
					var innerContext = new Context(context_);
					// For example, a generated object whose ScriptName is "x" can be reached as
					// "generated", "generated_x" and "x".
					innerContext.Set(new string[]{
						"generated",
						"generated_" + generated.ScriptName,
						generated.ScriptName},
						generated);
					InnerEffects.ExecuteAll(innerContext);
				}
			}
			else if(!(Proto is OptionalExpression))
			{
				throw new InvalidOperationException("Unable to find ProtoSimObject ({0})".Fmt(Proto));
			}
		}
	}
}
