using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A definition a live value is built from, once its dependencies can be evaluated.
	/// </summary>
	public interface IProtoValue
	{
		string Name { get; }
		bool Lazy { get; }
		bool Serializable { get; }
		IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_);
		IGettable CreateValueInstance<T>(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_) where T : struct;
		bool CanEvaluateDependencies(IScriptInspectable context_);
		Expression[] GetDependencies();
	}
}
