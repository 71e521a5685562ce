using System;
using Action = System.Action;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Server;

namespace EVVONEX.Session
{
	/// <summary>The session's requests whose replies become sim-side objects.</summary>
	public partial class RPGSession
	{
		public void RequestFriendData(long bfid_, Action<PlayerFriendData> onSuccess_, Action<string> onError_)
		{
			UserRequest(UserRequestType.Send, "/game/friends/data", res =>
			{
				if (res.IsError || res.JSONObject == null)
				{
					onError_?.Invoke(res.IsError ? res.ErrorMessage : "RequestFriendData: unexpected response");
				}
				else
				{
					onSuccess_?.Invoke(PlayerFriendData.CreateFromDictionary(res.JSONObject));
				}
			}, "bfid", bfid_.ToString());
		}

		/// <summary>The player's friends and suggested friends: the reply's "friends" list of social entries.</summary>
		public void RequestFriendList(Action<List<PlayerFriendData>> onSuccess_, Action<Error> onError_)
		{
			UserRequest(UserRequestType.Send, "/game/friends/list", res =>
			{
				var friends = Core.HelperExtensions.GetOrDefaultAs<List<object>>(res.JSONObject, "friends");
				if (friends == null)
				{
					Fail(res, "RequestFriendList", onError_);
				}
				else
				{
					onSuccess_?.Invoke(friends.Select(f => PlayerFriendData.CreateFromDictionary(f as Dictionary<string, object>)).ToList());
				}
			});
		}

		/// <summary>Drops the replays the server no longer holds from the battle log entries; a failed request changes nothing.</summary>
		public void UpdateReplayStatus(IEnumerable<RPGSim.BattleResult> log_, Action onDone_)
		{
			var withReplay = log_.Where(b => b.Replay != null && !string.IsNullOrEmpty(b.Replay.Key)).ToList();
			UserRequest(UserRequestType.Send, "/game/replays/check", res =>
			{
				if (!res.IsError)
				{
					foreach (var result in withReplay)
					{
						if (!Core.HelperExtensions.GetOrDefaultAs<bool>(res.JSONObject, result.Replay.Key))
						{
							result.Replay = null;
						}
					}
				}
				onDone_?.Invoke();
			}, "keys", MiniJSON.Json.Serialize(withReplay.Select(b => (object)b.Replay.Key).ToList()));
		}
	}
}
