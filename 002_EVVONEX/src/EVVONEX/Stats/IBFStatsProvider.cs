/*
 * Stats sessions: start and stop, event logging, Update and Cleanup; the outcome of a session
 * start arrives by event, a failure with a string.
 */
using System;

namespace EVVONEX.Stats
{
    public interface IBFStatsProvider
    {
        event Action SessionStartSuccessEvent;
        event Action<string> SessionStartFailedEvent;

        void StartSession();
        void StopSession();
        void LogEvent(BFStatsEvent evt);
        void Update();
        void Cleanup();
    }
}
