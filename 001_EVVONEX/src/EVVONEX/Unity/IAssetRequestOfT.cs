/*
 * Adds the typed, loaded asset to the shared request interface.
 */
namespace EVVONEX.Unity
{
	public interface IAssetRequest<T> : IAssetRequest
	{
		T asset { get; }
	}
}
