// Schema attributes name Parse.As from the RPG, Effects, Sim and Mail namespaces too, where a using
// line cannot reach a nested namespace; this alias makes the name visible in every file.
global using Parse = EVVONEX.PELMEVEL.ProtoData.Parse;

namespace EVVONEX.PELMEVEL.ProtoData.Parse
{
	/// <summary>
	/// How the data loader reads a schema member: as the member's own type, as plain text, or as
	/// a script expression.
	/// </summary>
	public enum As
	{
		Type,
		String,
		Expression
	}
}
