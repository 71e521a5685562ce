/*
 * Settings for a field or property, with two derived strings that turn Scope and Strict into text.
 * The mark is kept only under UNITY_EDITOR or BF_CODE_GENERATOR.
 */
using System;
using Diagnostics = System.Diagnostics;
namespace EVVONEX.Core.BFScript
{

[Diagnostics.Conditional("UNITY_EDITOR")]
[Diagnostics.Conditional("BF_CODE_GENERATOR")]
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class BFScriptMemberAttribute : Attribute
{
	public string Name;
	public Null Null = Null.Default;
	public string Scope;
	public string ScopeExp;
	public bool Strict = true;
	public string StrictExp;
	public string OnScriptSet;
	public Type SetterType;
	public string Setter;
	
	public BFScriptMemberAttribute()
	{
	}
	
	public BFScriptMemberAttribute(string name_)
	{
		Name = name_;
	}
	
	/// <summary>
	/// Is this member publicly settable.
	/// </summary>
	public bool Settable => !Scope.IsNullOrEmpty() || !ScopeExp.IsNullOrEmpty();
	
	/// <summary>
	/// Scope wins and is wrapped in quotes; for example, Scope abc gives "abc" with the quotes.
	/// Otherwise ScopeExp is returned raw, or null if both are empty.
	/// </summary>
	public string ScopeString => !Scope.IsNullOrEmpty() ? "\"{0}\"".Fmt(Scope) : !ScopeExp.IsNullOrEmpty() ? ScopeExp : null;
	
	/// <summary>
	/// StrictExp wins over Strict. An attribute with neither field touched gives "true", because
	/// Strict starts true.
	/// </summary>
	public string StrictString => !StrictExp.IsNullOrEmpty() ? StrictExp : Strict ? "true" : "false";
}

}
