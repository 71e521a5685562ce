/*
 * Log levels, declared from Verbose (0) up to Error (5).
 */
namespace EVVONEX
{
    public enum LogSeverity
    {
        Verbose,
        Debug,
        Info,
        Normal,
        Warning,
        Error
    }
}
