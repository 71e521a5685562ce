using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.Core.BFScript;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	/// <summary>
	/// Creates a game object from a template and runs InnerEffects with it in scope. A missing
	/// template is an error unless Proto is optional.
	/// </summary>
	[ProtoName("generate")]
	public class GenerateEffect : Effect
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

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);

			var proto = Proto.EvaluateAs<ProtoSimObject>(context_);
			if(proto != null)
			{
				var parent = Parent.EvaluateAs<GeneratedSimObject>(context_);
				// Named attribute parameters are evaluated first, then merged with the result of
				// ParamsExp.
				var paramsDict = Params.Evaluate(context_).Merge(ParamsExp, context_);

				var generated = proto.Generate(context_, parent, paramsDict);
				if(generated != null && InnerEffects != null)
				{
					var innerContext = new Context(context_);
					// The object is bound under three names: "generated", "generated_" plus its
					// script name, and its bare script name.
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
				// An optional Proto that resolves to null skips generation without an error.
				throw new InvalidOperationException("Unable to find ProtoSimObject ({0})".Fmt(Proto));
			}
		}
	}
}
