/*
 * Marks methods and carries no data; like its siblings, the mark stays in metadata only where
 * UNITY_EDITOR or BF_CODE_GENERATOR is defined.
 */
using System;
using Diagnostics = System.Diagnostics;
namespace EVVONEX.Core.BFScript
{

[Diagnostics.Conditional("UNITY_EDITOR")]
[Diagnostics.Conditional("BF_CODE_GENERATOR")]
[AttributeUsage(AttributeTargets.Method)]
public class BFScriptGetMembersAttribute : Attribute
{
}

}
