/*
 * Marks a method with an optional Name plus StaticEvaluate and EvalArgs flags, and EvalArgs starts
 * true. The mark is kept only under UNITY_EDITOR or BF_CODE_GENERATOR.
 */
using System;
using Diagnostics = System.Diagnostics;
namespace EVVONEX.Core.BFScript
{

[Diagnostics.Conditional("UNITY_EDITOR")]
[Diagnostics.Conditional("BF_CODE_GENERATOR")]
[AttributeUsage(AttributeTargets.Method)]
public class BFScriptMethodAttribute : Attribute
{
	public string Name;
	public bool StaticEvaluate;
	public bool EvalArgs = true;

	public BFScriptMethodAttribute()
	{
	}
	
	public BFScriptMethodAttribute(string name_)
	{
		Name = name_;
	}
}

}
