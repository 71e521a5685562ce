/*
 * Lists types for a class or struct through a params constructor; with no arguments Types is an
 * empty array. The mark is kept only under UNITY_EDITOR or BF_CODE_GENERATOR.
 */
using System;
using Diagnostics = System.Diagnostics;
namespace EVVONEX.Core.BFScript
{

[Diagnostics.Conditional("UNITY_EDITOR")]
[Diagnostics.Conditional("BF_CODE_GENERATOR")]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class BFScriptInspectorAttribute : Attribute
{
	public Type[] Types;
	
	public BFScriptInspectorAttribute(params Type[] types_)
	{
		Types = types_;
	}
}

}
