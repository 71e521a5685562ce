/*
 * Implements ILogger with a Log method whose switch matches Verbose, Debug and Info, but every
 * case only breaks, so no message is written anywhere.
 */
using EVVONEX;
using EVVONEX.Purchase;

namespace EVVONEX.Hammer
{
    internal class BFDebugWrapper : ILogger
    {
        public void Log(int channel, LogSeverity severity, string message)
        {
            switch (severity)
            {
                case LogSeverity.Verbose:
                    break;
                case LogSeverity.Debug:
                    break;
                case LogSeverity.Info:
                    break;
            }
        }
    }
}
