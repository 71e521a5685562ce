/*
 * Holds settings for a class or struct in four public fields that callers set by name. The mark
 * stays in metadata only where UNITY_EDITOR or BF_CODE_GENERATOR is defined.
 */
using System;
using Diagnostics = System.Diagnostics;
namespace EVVONEX.Core.BFScript
{

[Diagnostics.Conditional("UNITY_EDITOR")]
[Diagnostics.Conditional("BF_CODE_GENERATOR")]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class BFScriptInspectableAttribute : Attribute
{
	public string Category;
	public bool AutoPublicMembers;
	public Null NullDefault;
	public bool ImplicitIsSet;
	
	/// <summary>
	/// The only way to set NullDefault from a constructor; the empty constructor leaves it at
	/// default(Null).
	/// </summary>
	public BFScriptInspectableAttribute(Null null_)
	{
		NullDefault = null_;
	}
	
	public BFScriptInspectableAttribute()
	{
	}
}

}
