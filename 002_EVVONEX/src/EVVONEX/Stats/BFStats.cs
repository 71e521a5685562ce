/*
 * Provides a static entry point for stats. Initialize sets one IBFStatsProvider, which then
 * receives session calls and logged events, and its session start results are re-raised through
 * static events. Cleanup releases the provider so that Initialize can run again.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.Stats
{
    /// <summary>
    /// Plain data passed to the provider for each logged event; additionalDetailsJSON holds the
    /// extra details already serialized to JSON.
    /// </summary>
    public class BFStatsEvent
    {
        public string name;
        public int value;
        public int level;
        public string details1;
        public string details2;
        public string details3;

        public string additionalDetailsJSON;

        public BFStatsEvent()
        {
        }
    }

    public class BFStats
    {
        public static event Action SessionStartSuccessEvent;
        public static event Action<string> SessionStartFailedEvent;

        private static IBFStatsProvider _provider = null;

        public static string RPGSessionID
        {
            get;
            set;
        }

        /// <summary>
        /// A second call throws until Cleanup resets _provider.
        /// </summary>
        public static void Initialize(IBFStatsProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (_provider != null)
            {
                throw new InvalidOperationException("BFStats is already initialized");
            }

            _provider = provider;

            _provider.SessionStartSuccessEvent += HandleSessionStartSuccessEvent;
            _provider.SessionStartFailedEvent += HandleSessionStartFailedEvent;
        }

        /// <summary>
        /// Detaches the handlers before the provider's own Cleanup, then clears _provider so
        /// Initialize can run again.
        /// </summary>
        public static void Cleanup()
        {
            if (_provider != null)
            {
                _provider.SessionStartSuccessEvent -= HandleSessionStartSuccessEvent;
                _provider.SessionStartFailedEvent -= HandleSessionStartFailedEvent;

                _provider.Cleanup();
                _provider = null;
            }
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription per handler whether or not
        /// StopSession ran before, since removing a handler that is not attached does nothing.
        /// </summary>
        public static void StartSession()
        {
            if (_provider == null)
            {
                throw new InvalidOperationException("BFStats.Initialize must be called with a provider before calling BFStats.StartSession");
            }

            _provider.SessionStartSuccessEvent -= HandleSessionStartSuccessEvent;
            _provider.SessionStartFailedEvent -= HandleSessionStartFailedEvent;
            _provider.SessionStartSuccessEvent += HandleSessionStartSuccessEvent;
            _provider.SessionStartFailedEvent += HandleSessionStartFailedEvent;
            _provider.StartSession();
        }

        public static void StopSession()
        {
            if (_provider == null)
            {
                throw new InvalidOperationException("BFStats.Initialize must be called with a provider before calling BFStats.StopSession");
            }

            // Session event handlers are removed on stop and attached again by a later
            // StartSession.
            _provider.SessionStartSuccessEvent -= HandleSessionStartSuccessEvent;
            _provider.SessionStartFailedEvent -= HandleSessionStartFailedEvent;
            _provider.StopSession();
        }

        /// <summary>
        /// Throws before Initialize even when the name is empty; after Initialize, a null or empty
        /// name drops the event silently. Null additionalDetails is sent as an empty JSON object,
        /// so additionalDetailsJSON is never null.
        /// </summary>
        public static void LogEvent(string name, int value, int level, string details1, string details2, string details3, Dictionary<string, object> additionalDetails)
        {
            if (_provider == null)
            {
                throw new InvalidOperationException("BFStats.Initialize must be called with a provider before calling BFStats.LogEvent");
            }

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            _provider.LogEvent(new BFStatsEvent()
            {
                name = name,
                value = value,
                level = level,
                details1 = details1,
                details2 = details2,
                details3 = details3,
                additionalDetailsJSON = additionalDetails != null? MiniJSON.Json.Serialize(additionalDetails) : "{}"
            });
        }

        /// <summary>
        /// Unlike the other calls, does nothing before Initialize, so callers need no
        /// initialization check.
        /// </summary>
        public static void Update()
        {
            if (_provider == null)
            {
                return;
            }

            _provider.Update();
        }

        /// <summary>
        /// Checks for subscribers, since raising an event with none would throw.
        /// </summary>
        private static void HandleSessionStartSuccessEvent()
        {
            if (SessionStartSuccessEvent != null)
            {
                SessionStartSuccessEvent();
            }
        }

        private static void HandleSessionStartFailedEvent(string error)
        {
            if (SessionStartFailedEvent != null)
            {
                SessionStartFailedEvent(error);
            }
        }
    }
}
