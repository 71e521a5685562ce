using System;
using System.Collections.Generic;
using EVVONEX.Networking;
using EVVONEX.Server;

namespace EVVONEX.Session
{
	/// <summary>
	/// The client's session with the game server: every request is a form-encoded POST to
	/// ServerUrl + path carrying "sid" once the session is open, answered with JSON (see Response).
	/// Send requests go out at once; Queued requests go out one at a time, in order, from
	/// FlushQueuedCommands (called every frame by Hammer).
	/// </summary>
	public partial class RPGSession
	{
		public enum UserRequestType
		{
			Send,
			Queued,
		}

		private class PendingRequest
		{
			public string Path;
			public string[] Fields;
			public Action<Response> Callback;
		}

		private readonly IBFHttpClient _http;
		private readonly Queue<PendingRequest> _queued = new Queue<PendingRequest>();
		private bool _queueBusy;
		private TimeSpan _clockOffset;

		public string ServerUrl { get; private set; }
		public string SessionID { get; private set; }
		/// <summary>The signed-in account whose session this is.</summary>
		public long BFID { get; private set; }
		public long CachedUnreadMailCount { get; private set; }
		public DateTime LastTimeCachedUnreadMailCount { get; private set; }
		/// <summary>The server no longer knows this session: a new one must be opened.</summary>
		public bool NewSessionRequested { get; set; }

		public RPGSession(string serverUrl_, IBFHttpClient http_ = null)
		{
			ServerUrl = serverUrl_.TrimEnd('/');
			_http = http_ ?? BFNetworking.CreateHttpClient();
			LastTimeCachedUnreadMailCount = DateTime.MinValue;
		}

		/// <summary>The server's clock, as last reported in a reply's "server_time" (ms since the epoch).</summary>
		public DateTime Now()
		{
			return DateTime.UtcNow + _clockOffset;
		}

		/// <summary>Opens the session for an authenticated account; the reply's "sid" is sent with every later request.</summary>
		public void Start(string bfid_, string token_, Action onSuccess_, Action<Error> onError_)
		{
			UserRequest(UserRequestType.Send, "/game/session/start", res =>
			{
				string sid = res.IsError ? null : Core.HelperExtensions.GetOrDefaultAs<string>(res.JSONObject, "sid");
				if (string.IsNullOrEmpty(sid))
				{
					Fail(res, "Start", onError_);
					return;
				}
				SessionID = sid;
				BFID = long.Parse(bfid_);
				Stats.BFStats.RPGSessionID = sid;
				onSuccess_?.Invoke();
			}, "bfid", bfid_, "token", token_);
		}

		/// <summary>fields_ are name/value pairs; a null array sends only the session id.</summary>
		public void UserRequest(UserRequestType type_, string path_, Action<Response> callback_, params string[] fields_)
		{
			var req = new PendingRequest { Path = path_, Fields = fields_, Callback = callback_ };
			if (type_ == UserRequestType.Queued)
			{
				_queued.Enqueue(req);
			}
			else
			{
				Post(req, null);
			}
		}

		/// <summary>Starts sending the queued requests now; each one goes out after the previous has answered.</summary>
		public void FlushQueuedCommands()
		{
			if (_queueBusy || _queued.Count == 0)
			{
				return;
			}
			_queueBusy = true;
			Post(_queued.Dequeue(), () =>
			{
				_queueBusy = false;
				FlushQueuedCommands();
			});
		}

		private void Post(PendingRequest req_, Action done_)
		{
			var form = new Dictionary<string, string>();
			if (SessionID != null)
			{
				form["sid"] = SessionID;
			}
			for (int i = 0; req_.Fields != null && i + 1 < req_.Fields.Length; i += 2)
			{
				form[req_.Fields[i]] = req_.Fields[i + 1];
			}
			var http = new BFHttpRequest { Url = ServerUrl + req_.Path, Method = "POST", Content = BFHttpRequest.BuildFormURLEncodedContent(form) };
			http.Headers["Content-Type"] = "application/x-www-form-urlencoded";
			_http.StartRequest(http, (rq, rs) =>
			{
				var res = Response.FromHttp(rs);
				if (res.IsError && res.ErrorMessage == "invalid_session")
				{
					NewSessionRequested = true;
				}
				long serverTime = Core.HelperExtensions.GetOrDefaultAs<long>(res.JSONObject, "server_time");
				if (serverTime > 0)
				{
					_clockOffset = Core.Time.TimeUtils.FromMillisecondsSinceUnixEpoch(serverTime) - DateTime.UtcNow;
				}
				try
				{
					req_.Callback?.Invoke(res);
				}
				finally
				{
					done_?.Invoke();
				}
			});
		}

		private static void Fail(Response res_, string method_, Action<Error> onError_)
		{
			onError_?.Invoke(res_.IsError ? new Error(res_, method_) : new Error("unexpected response", method_));
		}

		/// <summary>Sends a request whose reply carries nothing the caller needs: success or an Error.</summary>
		private void Request(string path_, string method_, Action onSuccess_, Action<Error> onError_, params string[] fields_)
		{
			UserRequest(UserRequestType.Send, path_, res =>
			{
				if (res.IsError)
				{
					Fail(res, method_, onError_);
				}
				else
				{
					onSuccess_?.Invoke();
				}
			}, fields_);
		}

		public void CreateGuildRequest(string op_, Action<Response> callback_)
		{
			CreateGuildRequest(op_, null, callback_);
		}

		public void CreateGuildRequest(string op_, Dictionary<string, string> args_, Action<Response> callback_)
		{
			var fields = new List<string>();
			if (args_ != null)
			{
				foreach (var pair in args_)
				{
					fields.Add(pair.Key);
					fields.Add(pair.Value);
				}
			}
			UserRequest(UserRequestType.Send, "/game/guild/" + op_, callback_, fields.ToArray());
		}

		public void SendGuildMessage(string subject_, string message_, Action onSuccess_, Action<Error> onError_)
		{
			Request("/game/mail/send_guild", "SendGuildMessage", onSuccess_, onError_, "subject", subject_, "body", message_);
		}

		/// <summary>Refreshes CachedUnreadMailCount from the reply's "count"; done_ runs either way.</summary>
		public void GetInboxUnreadSize(Action done_)
		{
			UserRequest(UserRequestType.Send, "/game/mail/unread_count", res =>
			{
				if (!res.IsError)
				{
					CachedUnreadMailCount = Core.HelperExtensions.GetOrDefaultAs<long>(res.JSONObject, "count");
					LastTimeCachedUnreadMailCount = DateTime.UtcNow;
				}
				done_?.Invoke();
			});
		}

		public void SendFriendInvite(long bfid_, Action onSuccess_, Action<Error> onError_)
		{
			Request("/game/friends/invite", "SendFriendInvite", onSuccess_, onError_, "bfid", bfid_.ToString());
		}

		public void SendFriendInvite(string name_, Action onSuccess_, Action<Error> onError_)
		{
			Request("/game/friends/invite", "SendFriendInvite", onSuccess_, onError_, "name", name_);
		}

		/// <summary>Once the server has removed the friend, so does the player's local friend list (the player can be invited again).</summary>
		public void RemoveFriend(long bfid_, Action onSuccess_, Action<Error> onError_)
		{
			Request("/game/friends/remove", "RemoveFriend", () =>
			{
				var friends = EVVONEX.Hammer.Hammer.Sim?.PlayerFriendList;
				if (friends != null) friends.Friends.Remove(bfid_);
				onSuccess_?.Invoke();
			}, onError_, "bfid", bfid_.ToString());
		}

		/// <summary>Another player's public profile, as the parsed JSON object. Queued, so it answers after the commands sent before it.</summary>
		public void RequestPlayerProfile(long bfid_, Action<object> onSuccess_, Action<Error> onError_)
		{
			UserRequest(UserRequestType.Queued, "/game/profile", res =>
			{
				if (res.IsError || res.JSONObject == null)
				{
					Fail(res, "RequestPlayerProfile", onError_);
				}
				else
				{
					onSuccess_?.Invoke(res.JSONObject);
				}
			}, "bfid", bfid_.ToString());
		}

		/// <summary>Runs on the server a shared-value operation the sim decoded; the reply is its result ("modified": the records it changed, by shared key).</summary>
		public void ExecuteSharedValueOperation(Dictionary<string, object> operation_, Action<Response> callback_)
		{
			UserRequest(UserRequestType.Queued, "/game/shared/execute", callback_, "payload", MiniJSON.Json.Serialize(operation_, PELMEVEL.RPG.RPGJson.CustomSerializer), "user", "true");
		}

		/// <summary>Which of the given battle replays the server still holds, by key.</summary>
		public void CheckForReplays(List<string> keys_, Action<Dictionary<string, bool>> onDone_)
		{
			keys_ = keys_ ?? new List<string>();
			UserRequest(UserRequestType.Send, "/game/replays/check", res =>
			{
				var status = new Dictionary<string, bool>();
				foreach (var key in keys_)
				{
					status[key] = !res.IsError && Core.HelperExtensions.GetOrDefaultAs<bool>(res.JSONObject, key);
				}
				onDone_?.Invoke(status);
			}, "keys", MiniJSON.Json.Serialize(keys_));
		}
	}
}
