namespace EVVONEX
{
    /// <summary>
    /// Sink for the services' log lines, by channel and severity.
    /// </summary>
    public interface ILogger
    {
        void Log(int channel, LogSeverity severity, string message);
    }
}
