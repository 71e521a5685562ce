/*
 * Marks fields, properties or methods with no data; the mark stays in metadata only where
 * UNITY_EDITOR or BF_CODE_GENERATOR is defined, so it has no effect in other builds.
 */
using System;
using Diagnostics = System.Diagnostics;
namespace EVVONEX.Core.BFScript
{

[Diagnostics.Conditional("UNITY_EDITOR")]
[Diagnostics.Conditional("BF_CODE_GENERATOR")]
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
public class BFScriptHideAttribute : Attribute
{
}

}
