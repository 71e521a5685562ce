using System;

namespace EVVONEX.Networking
{
	/// <summary>
	/// A request in flight; Abort (or Dispose) drops it so its callback never fires.
	/// </summary>
	public interface IBFHttpTask : IDisposable
	{
		void Abort();
	}
}
