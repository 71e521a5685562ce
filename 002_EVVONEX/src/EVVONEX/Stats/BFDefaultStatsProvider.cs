/*
 * Collects stat events, opens a session with a stats server and uploads the events to it in
 * batches. Initialize reads the server URL and tuning limits from a config dictionary.
 * StartSession creates a StatsSession, which POSTs to the create-session endpoint and retries on
 * error with exponential backoff. LogEvent stamps each event and puts it in _queue. Update, which
 * the caller must call repeatedly, drives the session's retry timer and, once the session has
 * started, moves batches from _queue into HTTP uploads tracked in _uploads. Replies from the
 * server can change the tuning limits, and Cleanup cancels uploads and stops all further queueing
 * and pumping.
 */
using EVVONEX;
using System;
using System.Collections.Generic;
using MiniJSON;
using System.Linq;
using UnityEngine;
using EVVONEX.Config;
using EVVONEX.Networking;

namespace EVVONEX.Stats {
	public class BFDefaultStatsProvider : IBFStatsProvider {
        public BFDefaultStatsProvider() {

        }

		private static readonly DateTime UnixEpoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );

        public event Action SessionStartSuccessEvent;
        public event Action<string> SessionStartFailedEvent;

        /// <summary>
        /// Only used to pick the Unity log call in StatsSession.Log; the outer Log ignores it.
        /// </summary>
        private enum LogLevel {
            Normal,
            Warning,
            Error,
        }

        public enum SessionState {
            Created,
            Starting,
            Started,
            Failed,
        }

        /// <summary>
        /// One session with the stats server. It holds the sid and token that each upload sends,
        /// and the HTTP client that both session creation and stat uploads go through. Each queued
        /// stat keeps a reference to its own session, so PumpQueue can check that session's state
        /// when it dequeues the stat.
        /// </summary>
        private class StatsSession {
            public SessionState state = SessionState.Created;
            public string sid;
            public string token;
            public int nextStatId;
            public IBFHttpClient client;
            
            /// <summary>
            /// Caps the backoff exponent and is the point after which a failure is reported;
            /// retries continue past it.
            /// </summary>
            public static int MaxStartRetryCount = 5;
            private int _currStartRetryCount;
            private bool _hasSentStartSessionFailure = false;
            private float _nextStartRetryTime = 0;
            private bool _retryStartSession = false;
            private int _timeOut = 60;

            private string _url = string.Empty;

            /// <summary>
            /// The timeout is handed to every HTTP client this session creates; the
            /// CreateSessionTimeOut setter keeps it at 0 or more.
            /// </summary>
            public StatsSession(int timeOut)
            {
                _timeOut = timeOut;
            }

            public event Action<BFHttpResponse> SessionStartSuccessEvent;
            public event Action<string> SessionStartFailedEvent;

            /// <summary>
            /// Each call, including each retry from Update, creates a new HTTP client and resets
            /// state to Starting.
            /// </summary>
            public void Start(string url) {
                _url = url;
                state = SessionState.Starting;

                client = BFNetworking.CreateHttpClient_TimeOut(_timeOut);
                var request = new BFHttpRequest();
                request.Url = url + "/auth/create_session";
                request.Method = "POST";
                client.StartRequest(request, OnCreateSessionComplete);
            }

            public void Cleanup() {
                if(client != null) {
                    client.CancelAllTasks();
                    client = null;
                }
            }

            /// <summary>
            /// Must be called repeatedly; it is the only place a scheduled retry actually runs, and
            /// it compares against Unity's real time, so the backoff still counts down while the
            /// game is paused.
            /// </summary>
            public void Update() 
            {
                if(_retryStartSession && Time.realtimeSinceStartup > _nextStartRetryTime)
                {
                    _retryStartSession = false;
                    Log(LogLevel.Warning, "BFDefaultStatsProvider update session failed, retry: " + _currStartRetryCount);
                    Start(_url);
                }
            }

            /// <summary>
            /// On a transport error, schedules a retry rather than failing at once. Example: the
            /// first error sets the count to 1 and waits 2 s. The sixth error sets it to 6, which
            /// is over 5, so the failure event fires once and the wait is 2^5 = 32 s. Every later
            /// error also waits 32 s and keeps retrying.
            /// </summary>
            void OnCreateSessionComplete(BFHttpRequest req, BFHttpResponse res) {
                if(res.Error != null) {
                    Log(LogLevel.Warning, "BFDefaultStatsProvider.OnCreateSessionComplete res.Error: " + res.Error);
					_currStartRetryCount++;
					if( _currStartRetryCount > MaxStartRetryCount && !_hasSentStartSessionFailure)
                    {
                        _hasSentStartSessionFailure = true;
                        OnCreateSessionFailed( string.Format( "BFStats create session fail error: {0}", res.Error ) );
                    }
                    
					// The exponent is capped at MaxStartRetryCount, so waits grow 2, 4, 8, 16, 32
					// seconds and then stay at 32.
					float waitTime = GetWaitTimeExp( _currStartRetryCount > MaxStartRetryCount ? MaxStartRetryCount : _currStartRetryCount );
                     _nextStartRetryTime = Time.realtimeSinceStartup + waitTime;
                     _retryStartSession = true;
                     return;
				}

				// Any reply without a transport error resets the retry counter and allows a future
				// failure report. The data checks below then fail the session without scheduling a
				// retry.
				_currStartRetryCount = 0;
                _hasSentStartSessionFailure = false;
				object response = Json.Deserialize( res.Content );
				if( response == null )
				{
					Log( LogLevel.Error, "BFDefaultStatsProvider.OnCreateSessionComplete data null" );
					OnCreateSessionFailed( string.Format( "BFStats create session fail; server did not return session data" ) );
					return;
				}

				var sid = Json.GetValue<string>( response, "sid", null );
				var token = Json.GetValue<string>( response, "token", null );

				// Both sid and token must be non-empty, because every upload batch sends them.
				if( string.IsNullOrEmpty( sid ) || string.IsNullOrEmpty( token ) )
				{
					OnCreateSessionFailed( string.Format( "BFStats create session fail; server did not return valid session data" ) );
					return;
				}

                Log(LogLevel.Normal, "BFDefaultStatsProvider.OnCreateSessionComplete session successful" );
                
				this.sid = sid;
				this.token = token;
				// State becomes Started before the event fires, so handlers already see the
				// session as usable.
				state = SessionState.Started;
				OnSessionStartSuccessEvent(res);
			}
			
			/// <summary>
			/// Returns 2 raised to retryCount, cut to a whole number through the long cast.
			/// </summary>
			public float GetWaitTimeExp(int retryCount)
			{
				return (long)Mathf.Pow( 2f, retryCount );
			}

            /// <summary>
            /// Sets state to Failed. Stats still queued for this session are then dropped by
            /// PumpQueue instead of being sent.
            /// </summary>
            void OnCreateSessionFailed(string message) {
                state = SessionState.Failed;
                Console.Write(message + "\n");
                Log(LogLevel.Error, "BFDefaultStatsProvider.OnCreateSessionFailed - " + message);
                OnSessionStartFailedEvent(message);
            }

            void OnSessionStartSuccessEvent(BFHttpResponse response)
            {
                Log(LogLevel.Normal, "BFDefaultStatsProvider.OnSessionStartSuccessEvent");
                if(SessionStartSuccessEvent != null)
                {
                    SessionStartSuccessEvent(response);
                }
            }

            void OnSessionStartFailedEvent(string error)
            {
                if(SessionStartFailedEvent != null)
                {
                    SessionStartFailedEvent(error);
                }
            }

            void Log(LogLevel level, string msg) {
                switch (level) {
                    case LogLevel.Error:
                        Debug.LogError(msg);
                        break;
                    case LogLevel.Warning:
                        Debug.LogWarning(msg);
                        break;
                    default:
                        Debug.Log(msg);
                        break;
                }
            }
        }

        /// <summary>
        /// A stat waiting in _queue. statId is the session's running sequence number, and timestamp
        /// is milliseconds since the Unix epoch, both set by LogEvent.
        /// </summary>
        class PendingStatUpload {
            public long statId;
            public long timestamp;
            public StatsSession session;
            public BFStatsEvent evt;
        }

        /// <summary>
        /// A batch in flight. UploadTask is kept so Cleanup can abort it, and the batch is also
        /// attached to the request's UserData so OnUploadStatComplete can find it.
        /// </summary>
        class PendingBatchStatUpload {
            public List<PendingStatUpload> Stats;
            public IBFHttpTask UploadTask;
        }

        /// <summary>
        /// Defaults, used until Initialize or a server reply changes them; the wait times are in
        /// seconds.
        /// </summary>
        private int _batchUploadsMaxSize = 5;
        private double _batchUploadsMaxWaitTime = 5;
        private double _batchUploadsFloorWaitTime = 1;
        private int _maxQueuedStats = 100;
        private int _createSessionTimeOut = 60;
        
		/// <summary>
		/// Clamped to at least 1, so every pump moves at least one stat.
		/// </summary>
		public int BatchUploadsMaxSize
		{
			get { return _batchUploadsMaxSize; }
			set 
			{ 
				_batchUploadsMaxSize = value; 
				if (_batchUploadsMaxSize < 1) {
					_batchUploadsMaxSize = 1;
				}
			}
		}
    
		/// <summary>
		/// Clamped against the floor as it is at the moment of setting. A floor raised later does
		/// not re-clamp this value.
		/// </summary>
		public double BatchUploadsMaxWaitTime
		{
			get { return _batchUploadsMaxWaitTime; }
			set 
			{ 
				_batchUploadsMaxWaitTime = value; 
				if (_batchUploadsMaxWaitTime < BatchUploadsFloorWaitTime) {
					_batchUploadsMaxWaitTime = BatchUploadsFloorWaitTime;
				}
			}
		}	
		
		public double BatchUploadsFloorWaitTime
		{
			get { return _batchUploadsFloorWaitTime; }
			set 
			{ 
				_batchUploadsFloorWaitTime = value; 
				// Keeps the floor above zero, so Update's strict greater-than test always needs
				// some time to have passed.
				if (_batchUploadsFloorWaitTime < double.Epsilon) {
					_batchUploadsFloorWaitTime = double.Epsilon;
				}
			}
		}	

		/// <summary>
		/// LogEvent throws once this many stats are waiting.
		/// </summary>
		public int MaxQueuedStats
		{
			get { return _maxQueuedStats; }
			set 
			{ 
				_maxQueuedStats = value;
				if (_maxQueuedStats < 1) {
					_maxQueuedStats = 1;
				}
			}
		}	
    
		public int CreateSessionTimeOut
		{
			get { return _createSessionTimeOut; }
			set 
			{ 
				_createSessionTimeOut = value; 
				if (_createSessionTimeOut < 0) {
					_createSessionTimeOut = 0;
				}
			}
		}	
		
        Queue<PendingStatUpload> _queue = new Queue<PendingStatUpload>();
        List<PendingBatchStatUpload> _uploads = new List<PendingBatchStatUpload>();

        double _timeElapsedLastPump;
        DateTime _datetimeLastPump;
        bool _paused;
        bool _destroyed;

        bool _enableDebugLogging;

        BuildConfig _config;
        string _serverUrl;

        StatsSession _currentSession;

        /// <summary>
        /// A null config leaves everything at its defaults, including a null _serverUrl. Max wait
        /// is set before the floor, so it is only clamped against the old floor. Both integer
        /// limits are read as long and then cast to int.
        /// </summary>
        public void Initialize(Dictionary<string, object> config) {
            if (config == null) {
                return;
            }

            _config = new BuildConfig(config);

            _serverUrl = _config.GetValue<string>("serverUrl", null);
            _enableDebugLogging = _config.GetValue<bool>("debug", false);

            MaxQueuedStats = (int)_config.GetValue<long>("maxQueuedStats", 100L);
            BatchUploadsMaxWaitTime = _config.GetValue<double>("batchStatUploadsMaxWaitTime", BatchUploadsMaxWaitTime);
            BatchUploadsMaxSize = _config.GetValue<int>("batchUploadsMaxSize", BatchUploadsMaxSize);
            BatchUploadsFloorWaitTime = _config.GetValue<double>("batchStatUploadsFloorWaitTime", BatchUploadsFloorWaitTime);
            CreateSessionTimeOut = (int)_config.GetValue<long>("createSessionTimeOut", CreateSessionTimeOut);
        }

        /// <summary>
        /// Pausing only stops PumpQueue from taking stats off the queue. LogEvent keeps queueing,
        /// up to MaxQueuedStats.
        /// </summary>
        public void Pause() {
            _paused = true;
        }

        public void Resume() {
            _paused = false;
        }


        /// <summary>
        /// Sets _destroyed and never clears it. After this, LogEvent drops events, PumpQueue stops
        /// taking stats, and upload callbacks are ignored. The session itself is not stopped here;
        /// only its event handlers are detached.
        /// </summary>
        public void Cleanup() {
            if(_currentSession != null) {
                _currentSession.SessionStartSuccessEvent -= HandleSessionStartSuccessEvent;
                _currentSession.SessionStartFailedEvent -= HandleSessionStartFailedEvent;
            }

            _destroyed = true;

            // The queue and the upload list each have their own lock, the same ones LogEvent,
            // PumpQueue and the upload paths take.
            lock(_queue) {
                _queue.Clear();
            }

            lock(_uploads) {
                for(var i = 0; i < _uploads.Count; i++) {
                    var upload = _uploads[i];
                    if(upload.UploadTask != null) {
                        upload.UploadTask.Abort();
                        upload.UploadTask = null;
                    }
                }
                _uploads.Clear();
            }
        }

        /// <summary>
        /// Only one session at a time; StopSession must run before another StartSession.
        /// </summary>
        public void StartSession() {
            if (_currentSession != null) {
                throw new InvalidOperationException("Stat session is already started");
            }

            _currentSession = new StatsSession(CreateSessionTimeOut);
            _currentSession.SessionStartSuccessEvent += HandleSessionStartSuccessEvent;
            _currentSession.SessionStartFailedEvent += HandleSessionStartFailedEvent;
            _currentSession.Start(_serverUrl);
        }

        /// <summary>
        /// Cancelling the client also cancels uploads already in flight, since they use this
        /// client. A session that never started is marked Failed, so its stats still in the queue
        /// are dropped instead of waiting forever.
        /// </summary>
        public void StopSession() {
            if(_currentSession != null) {
                _currentSession.SessionStartSuccessEvent -= HandleSessionStartSuccessEvent;
                _currentSession.SessionStartFailedEvent -= HandleSessionStartFailedEvent;
                _currentSession.Cleanup();
                if(_currentSession.state != SessionState.Started) {
                    _currentSession.state = SessionState.Failed;
                }
                _currentSession = null;
            }
        }

        /// <summary>
        /// Events logged while there is no session are dropped without notice. Sequence numbers
        /// start at 0 in each session and go up by one for each event, including events that are
        /// later rejected.
        /// </summary>
        public void LogEvent(BFStatsEvent evt) {
            if(_currentSession == null) {
                return;
            }
            
            var outstat = new PendingStatUpload();
            outstat.statId = _currentSession.nextStatId++;
            outstat.session = _currentSession;
            outstat.timestamp = (long) (System.DateTime.UtcNow - UnixEpoch).TotalMilliseconds; 
            outstat.evt = evt;
            
            lock(_queue)
            {
                if(_destroyed) {
                    return;
                }

                // Throws to the caller rather than discarding old stats when the queue is full.
                if(_queue.Count >= MaxQueuedStats) {
                    throw new InvalidOperationException("max_stats_queue_size_exceeded");
                }
                Log(LogLevel.Normal, "BFDefaultStatsProvider enqueue = " + outstat.evt.name + " id: " + outstat.statId);
                _queue.Enqueue(outstat);
            }
        }

        /// <summary>
        /// Pumps only when the session has started, the queue is not empty and more than the floor
        /// time has passed since the last pump. It then needs either a backlog bigger than one
        /// batch or the max wait to have passed. Example with the defaults (size 5, wait 5, floor
        /// 1): 7 stats after 1.5 s sends 5 at once, while 3 stats wait until 5 s have passed.
        /// _datetimeLastPump starts at DateTime.MinValue, so the first pump happens as soon as a
        /// stat is waiting.
        /// </summary>
        public void Update() {
            if(_currentSession == null) {
                return;
            }
            
            _currentSession.Update();
            if(_currentSession.state == SessionState.Started) {
                _timeElapsedLastPump = (System.DateTime.UtcNow - _datetimeLastPump).TotalSeconds;
                if(_queue.Count > 0 && _timeElapsedLastPump > _batchUploadsFloorWaitTime) {
                    if(_queue.Count > BatchUploadsMaxSize || _timeElapsedLastPump >= BatchUploadsMaxWaitTime)  {
                        PumpQueue(Mathf.Min(_queue.Count, BatchUploadsMaxSize));
                    }
                }
            }
        }

        /// <summary>
        /// Each pass of the loop uses up one place in the batch, even when the stat it takes is
        /// dropped or put back. So a batch can be smaller than numStatsToBatch while stats remain
        /// in the queue.
        /// </summary>
        void PumpQueue(int numStatsToBatch) {
            PendingStatUpload stat = null;
            var stats = new List<PendingStatUpload>();
            
            // The pump timer resets here, even when no stat ends up in the batch.
            _datetimeLastPump = System.DateTime.UtcNow;
            while(numStatsToBatch > 0) {
                numStatsToBatch--;

                lock(_queue)
                {
                    if(_paused || _destroyed || _queue.Count < 1) {
                        Log(LogLevel.Warning, "BFDefaultStatsProvider PumpQueue but paused = " + _paused + " destroyed = " + _destroyed + " Count = 0");
                        break;
                    }

                    stat = _queue.Dequeue();
                    if(stat.session.state == SessionState.Failed) {
                        Log(LogLevel.Warning, "BFDefaultStatsProvider stat.session.state == SessionState.Failed, dropping stat . . .");
                        continue;
                    }

                    // A stat whose session has not started yet goes to the back of the queue,
                    // behind newer stats.
                    if(stat.session.state != SessionState.Started) {
                        Log(LogLevel.Normal, "BFDefaultStatsProvider The session is still starting, so push the stat back into the queue . . .");
                        _queue.Enqueue(stat);
                        continue;
                    }

                    Log(LogLevel.Normal, "BFDefaultStatsProvider adding stat: " + stat.evt.name + " id: " + stat.statId + " to pendingUploads list");
                    stats.Add(stat);
                }
            }

            BeginStatUpload(stats);
        }

        /// <summary>
        /// The batch is registered in _uploads before the request is built, so Cleanup can see it.
        /// If building or starting the request throws, the catch removes it again.
        /// </summary>
        void BeginStatUpload(List<PendingStatUpload> stats) {
            var upload = new PendingBatchStatUpload {
                Stats = stats,
                UploadTask = null,
            };

            lock(_uploads) {
                if(_destroyed) {
                    return;
                }

                _uploads.Add(upload);
            }

            try {
                var request = new BFHttpRequest();
                request.Method = "POST";

                request.Url = _serverUrl + "/stat";

                request.Headers["Content-Type"] = "application/json";
                request.UserData = upload;
            
                PendingStatUpload evt = null;

                var jsonStats = new List<Dictionary<string, object>>();
                Log(BFDefaultStatsProvider.LogLevel.Normal, "BFDefaultStatsProvider.BeginStatUpload stats count = " + stats.Count);
                // Null entries are skipped. Keys are short wire names: seq is the statId, ts the
                // timestamp in ms, n the name, v the value as text, and l the level. The optional
                // text fields default to empty strings and the extra JSON defaults to an empty
                // object.
                for(var i = 0; i < stats.Count; i++) {
                    evt = stats[i];
                    if(evt == null){
                        continue;
                    }

                    Log(BFDefaultStatsProvider.LogLevel.Normal, "BFDefaultStatsProvider.BeginStatUpload handle stat = " + evt.evt.name + " id: " + evt.statId);
                    var jObj = new Dictionary<string, object>(16);
                    jObj["stats_sid"] = evt.session.sid;
                    // server_sid is only sent when BFStats has a session id.
                    if (!string.IsNullOrEmpty(BFStats.RPGSessionID))
                    {
                        jObj["server_sid"] = BFStats.RPGSessionID;
                    }
                    jObj["seq"] = evt.statId;
                    jObj["ts"] = evt.timestamp;
                    jObj["n"] = evt.evt.name;
                    jObj["v"] = evt.evt.value.ToString();
                    jObj["l"] = evt.evt.level;
                    jObj["st1"] = evt.evt.details1 ?? string.Empty;
                    jObj["st2"] = evt.evt.details2 ?? string.Empty;
                    jObj["st3"] = evt.evt.details3 ?? string.Empty;
                    jObj["json"] = evt.evt.additionalDetailsJSON ?? "{}";
                    jsonStats.Add(jObj);
                }

                var jData = new Dictionary<string, object>(3);
                jData["stats"] = jsonStats;
                // Token and sid for the whole batch come from the last stat the loop handled.
                jData["token"] = evt.session.token;
                jData["sid"] = evt.session.sid;

                request.Content = Json.Serialize(jData);
                Log(BFDefaultStatsProvider.LogLevel.Normal, "request.Content = " + request.Content);
                // Uses the current session's client, so StopSession or a session Cleanup cancels
                // this upload.
                upload.UploadTask = _currentSession.client.StartRequest(request, OnUploadStatComplete);
            }
            catch(Exception e) {
                if(_enableDebugLogging) {
                    Console.Write(e + "\n");
                }

                lock(_uploads) {
                    if(!_destroyed) { // upload may be destroyed already
                        _uploads.Remove(upload);
                    }
                }
            }
        }

        /// <summary>
        /// The batch leaves _uploads whether the request succeeded or failed. Its stats are not put
        /// back in the queue, so a failed batch is only reported when debug logging is on.
        /// </summary>
        void OnUploadStatComplete(BFHttpRequest request, BFHttpResponse response) {
            var upload = request.UserData as PendingBatchStatUpload;
            upload.UploadTask = null;

            lock(_uploads) {
                if(_destroyed) {
                    return;
                }
                _uploads.Remove(upload);
            }

            if(response != null) {
                // Runs for every reply, so the server can retune the batching limits on each
                // upload as well as on session creation.
                UpdateStatsVariablesFromServer(response);
            }

            if(_enableDebugLogging) {
                for(var i = 0; i < upload.Stats.Count; i++) {
                    Console.Write(string.Format("BFStat upload {0} for '{1}'\n", response.Error == null ? "succeeded" : "failed", upload.Stats[i].evt.name));
                    if(response.Error != null) {
                        Console.Write(response.Error + "\n");
                    }
                }
            }
        }

        /// <summary>
        /// Each value the server sends goes through the matching property setter, so the same
        /// clamps apply. Keys that are missing leave their setting unchanged, and content that is
        /// not a JSON object is ignored.
        /// </summary>
        void UpdateStatsVariablesFromServer(BFHttpResponse response) {
            if(response.Content != null) {
                var json = Json.Deserialize(response.Content) as Dictionary<string, object>;
                if(json == null) {
                    return;
                }

                object objMaxWaitTime = null;
                if (json.TryGetValue("max_wait_time", out objMaxWaitTime)) {
                    BatchUploadsMaxWaitTime = System.Convert.ToDouble(objMaxWaitTime);
                    Log(BFDefaultStatsProvider.LogLevel.Normal, "BatchUploadsMaxWaitTime updated to " + BatchUploadsMaxWaitTime);
                }

                object objFloorWaitTime = null;
                if (json.TryGetValue("floor_wait_time", out objFloorWaitTime)) {
                    BatchUploadsFloorWaitTime = System.Convert.ToDouble(objFloorWaitTime);
                    Log(BFDefaultStatsProvider.LogLevel.Normal, "BatchUploadsFloorWaitTime updated to " + BatchUploadsFloorWaitTime);
                }

                object objMaxBatchUploadSize = null;
                if(json.TryGetValue("batch_uploads_max_size", out objMaxBatchUploadSize)) {
                    BatchUploadsMaxSize = System.Convert.ToInt32(objMaxBatchUploadSize);
                    Log(BFDefaultStatsProvider.LogLevel.Normal, "BatchUploadsMaxSize updated to " + BatchUploadsMaxSize);
                }

                object objMaxQueuedStats = null;
                if(json.TryGetValue("max_queued_stats", out objMaxQueuedStats)) {
                    MaxQueuedStats = System.Convert.ToInt32(objMaxQueuedStats);
                    Log(BFDefaultStatsProvider.LogLevel.Normal, "MaxQueuedStats updated to " + MaxQueuedStats);
                }
            }
        }

        /// <summary>
        /// Has an empty body, so the Log calls in this class produce no output. StatsSession has
        /// its own Log that writes to the Unity console.
        /// </summary>
        void Log(LogLevel level, string msg) {
        }

        /// <summary>
        /// Applies any limits from the create-session reply before telling listeners the session
        /// has started.
        /// </summary>
        void HandleSessionStartSuccessEvent(BFHttpResponse response)
        {
            if(response != null) {
                UpdateStatsVariablesFromServer(response);
            }
            
            if(SessionStartSuccessEvent != null)
            {
                SessionStartSuccessEvent();
            }
        }

        /// <summary>
        /// Can fire more than once for one session: once when the retry limit is passed, and again
        /// for each later reply that lacks valid session data.
        /// </summary>
        void HandleSessionStartFailedEvent(string error)
        {
            if(SessionStartFailedEvent != null)
            {
                SessionStartFailedEvent(error);
            }
        }
    }
} // namespace EVVONEX.Stats
