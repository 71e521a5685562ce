/*
 * Implements guild operations against the server: each public method builds a string-argument
 * request, mostly through Session.CreateGuildRequest with a verb such as "options", "join" or
 * "invite", and hands the response to a callback. Most callbacks first pass the response through
 * CommonResponseValidate, which reports failures through the optional onError delegate and stops
 * further handling. On success, responses about the player's own guild pass "social" entries to
 * FriendDataManager and the JSON object to UpdateGuildStatusFromValues, and only then is onSuccess
 * called. Search and FetchGuild are the exceptions: they hand GuildData to the caller and leave
 * the stored guild status alone.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;

namespace EVVONEX.Guilds
{
    public class OnlineGuildManager : GuildManager, EVVONEX.Core.BFScript.IScriptInspectable
    {
        /// <summary>
        /// Bit flags, so more checks can be combined; None (0) means only the response's error
        /// state is checked.
        /// </summary>
        [Flags]
        private enum ValidationFlags
        {
            None = 0,
            RequiresJsonObject = 1,
        }

        /// <summary>
        /// Feeds every entry of the response's "social" object to FriendDataManager, keyed by its
        /// long id. Does nothing when the response has no JSON object or GetAs yields null.
        /// </summary>
        private static void TryConsumeSocialData(EVVONEX.Server.Response res)
        {
            if (res.JSONObject != null)
            {
                Dictionary<long, Dictionary<string, object>> val = res.JSONObject.GetAs<Dictionary<long, Dictionary<string, object>>>("social");
                if (val != null)
                {
                    foreach (KeyValuePair<long, Dictionary<string, object>> kvp in val)
                    {
                        FriendDataManager.Instance.AddOrUpdateFriendData(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the response is not an error and, if RequiresJsonObject is set,
        /// carries a JSON object. Each failure calls onError once, if one is given, and returns
        /// false. Server errors keep the response inside the Error; a missing object gets a fixed
        /// message instead.
        /// </summary>
        private static bool CommonResponseValidate(string instigatingMethod, EVVONEX.Server.Response res, ValidationFlags flags, Action<EVVONEX.Session.Error> onError)
        {
            if (res.IsError)
            {
                if (onError != null)
                {
                    onError(new EVVONEX.Session.Error(res, instigatingMethod));
                }
                return false;
            }
            // Bit test: with flags None this whole check is skipped, so a successful response with
            // no JSON object still passes.
            if ((flags & ValidationFlags.RequiresJsonObject) != ValidationFlags.None && res.JSONObject == null)
            {
                if (onError != null)
                {
                    onError(new EVVONEX.Session.Error("response not valid JSON object.", instigatingMethod));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shared success path for calls that change the player's own guild. Every caller here
        /// passes RequiresJsonObject, so res.JSONObject is non-null when it reaches
        /// UpdateGuildStatusFromValues.
        /// </summary>
        private void CommonResponseHandler(EVVONEX.Server.Response res, string instigatingMethod, ValidationFlags validationFlags, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (CommonResponseValidate(instigatingMethod, res, validationFlags, onError))
            {
                // Social data is applied before the guild status update, and both run before
                // onSuccess, so the success callback sees both.
                TryConsumeSocialData(res);
                UpdateGuildStatusFromValues(res.JSONObject);
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
        }

        /// <summary>
        /// Unlike the other operations, this queues a "guild_create" NamedCommand on the UX queue
        /// instead of calling CreateGuildRequest. Its response goes through no validation, social
        /// data or guild status update. Callbacks are run through SafeInvoke rather than null
        /// checks.
        /// </summary>
        public override void Create(Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            // Queued session commands are flushed first, before the create command is built and
            // queued.
            Session.FlushQueuedCommands();
            EVVONEX.PELMEVEL.RPG.NamedCommand command = new EVVONEX.PELMEVEL.RPG.NamedCommand("guild_create");
            command.OnResponse = delegate(EVVONEX.Server.Response resp)
            {
                if (!resp.IsError)
                {
                    EVVONEX.Core.HelperExtensions.SafeInvoke(onSuccess);
                }
                else
                {
                    EVVONEX.Core.HelperExtensions.SafeInvoke(onError, new EVVONEX.Session.Error(resp, "OnlineGuildManager.Create"));
                }
            };
            EVVONEX.Hammer.Hammer.UX.QueueUserCommand(command, null, null);
        }

        /// <summary>
        /// The sync time is recorded when the request is sent, not when the response arrives, and
        /// it is recorded even if the request later fails.
        /// </summary>
        public override void SyncGuild(Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            UpdateLastSyncTime();
            Session.CreateGuildRequest("load", delegate(EVVONEX.Server.Response res)
            {
                OnSyncGuildCallback(res, onSuccess, onError);
            });
        }

        /// <summary>
        /// A "notfound" error counts as success, compared after lowercasing: "NotFound" becomes
        /// "notfound" and passes, so the guild status is updated with null and onSuccess runs.
        /// Every other error goes to onError with no state change.
        /// </summary>
        public void OnSyncGuildCallback(EVVONEX.Server.Response res, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (res.IsError && res.ErrorMessage.ToLower() != "notfound")
            {
                if (onError != null)
                {
                    onError(new EVVONEX.Session.Error(res, "SyncGuild"));
                }
                return;
            }
            TryConsumeSocialData(res);
            // On the not-found path the guild status gets null rather than whatever JSON the error
            // response carries.
            UpdateGuildStatusFromValues(res.IsError ? null : res.JSONObject);
            if (onSuccess != null)
            {
                onSuccess();
            }
        }

        public override void Quit(Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Session.CreateGuildRequest("leave", delegate(EVVONEX.Server.Response res)
            {
                OnQuitCallback(res, onSuccess, onError);
            });
        }

        /// <summary>
        /// Only the error state is checked. A successful leave always clears the guild status with
        /// null, whatever the response body holds.
        /// </summary>
        private void OnQuitCallback(EVVONEX.Server.Response res, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (CommonResponseValidate("Quit", res, ValidationFlags.None, onError))
            {
                UpdateGuildStatusFromValues(null);
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
        }

        /// <summary>
        /// The name is checked on the client first. On failure onError gets the message from
        /// ClientGuildNameCheck with no method name, and no request is sent.
        /// </summary>
        public override void ChangeName(string name, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            string text;
            if (!ClientGuildNameCheck(name, out text))
            {
                if (onError != null)
                {
                    onError(new EVVONEX.Session.Error(text, null));
                }
                return;
            }
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["name"] = name;
            Session.CreateGuildRequest("options", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "ChangeName", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        /// <summary>
        /// Motto, MOTD, nation and open-invite changes all use the "options" verb with a single key
        /// and no client-side check, then share CommonResponseHandler.
        /// </summary>
        public override void ChangeMotto(string motto, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["motto"] = motto;
            Session.CreateGuildRequest("options", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "ChangeMotto", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        public override void ChangeMOTD(string motd, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["motd"] = motd;
            Session.CreateGuildRequest("options", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "ChangeMOTD", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        public override void ChangeNation(string nation, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // The nation value is sent under the key "cc".
            args["cc"] = nation;
            Session.CreateGuildRequest("options", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "ChangeNation", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        public override void ChangeIsOpenInvite(bool isOpen, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // bool.ToString gives "True" or "False", so lowering sends "true" or "false".
            args["open"] = isOpen.ToString().ToLower();
            Session.CreateGuildRequest("options", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "ChangeIsOpenInvite", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        /// <summary>
        /// The id is sent as a decimal string, for example 42 becomes "42". The reply updates the
        /// guild status like an option change.
        /// </summary>
        public override void Join(long guildId, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["gid"] = guildId.ToString();
            Session.CreateGuildRequest("join", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "Join", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        /// <summary>
        /// The criteria dictionary is passed through to the request unchanged.
        /// </summary>
        public override void Search(Dictionary<string, string> criteria, Action<List<GuildData>> onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Session.CreateGuildRequest("find", criteria, delegate(EVVONEX.Server.Response res)
            {
                OnSearchCallback(res, onSuccess, onError);
            });
        }

        /// <summary>
        /// Static, so a search never touches the stored guild status or social data. res.Data is
        /// read as a list with one dictionary per guild. The result list is sized to the item
        /// count, and each item is cast with "as", so an item that is not a dictionary builds a
        /// GuildData from null.
        /// </summary>
        private static void OnSearchCallback(EVVONEX.Server.Response res, Action<List<GuildData>> onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (CommonResponseValidate("Search", res, ValidationFlags.None, onError))
            {
                List<object> obj = res.Data as List<object>;
                List<GuildData> list = new List<GuildData>(obj.Count);
                foreach (object item in obj)
                {
                    list.Add(new GuildData(item as Dictionary<string, object>));
                }
                if (onSuccess != null)
                {
                    onSuccess(list);
                }
            }
        }

        /// <summary>
        /// Uses the same "load" verb as SyncGuild, but adds a gid argument.
        /// </summary>
        public override void FetchGuild(long guildId, Action<GuildData> onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["gid"] = guildId.ToString();
            Session.CreateGuildRequest("load", args, delegate(EVVONEX.Server.Response res)
            {
                OnFetchCallback(res, onSuccess, onError);
            });
        }

        /// <summary>
        /// Any social data is applied, but the stored guild status is not updated. The loaded guild
        /// goes to the caller as a new GuildData.
        /// </summary>
        private static void OnFetchCallback(EVVONEX.Server.Response res, Action<GuildData> onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (CommonResponseValidate("FetchGuild", res, ValidationFlags.RequiresJsonObject, onError))
            {
                TryConsumeSocialData(res);
                if (onSuccess != null)
                {
                    onSuccess(new GuildData(res.JSONObject));
                }
            }
        }

        /// <summary>
        /// Both the member id and the rank are sent as decimal strings.
        /// </summary>
        public override void SetMemberRank(long bfid, int rank, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["bfid"] = bfid.ToString();
            args["rank"] = rank.ToString();
            Session.CreateGuildRequest("setrank", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "SetMemberRank", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        public override void KickMember(long bfid, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["bfid"] = bfid.ToString();
            Session.CreateGuildRequest("remove", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "KickMember", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        /// <summary>
        /// The invite is identified only by the mail message ID, sent as msgid.
        /// </summary>
        public override void AcceptGuildInvite(EVVONEX.PELMEVEL.Mail.MailMessage msg, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["msgid"] = msg.ID;
            Session.CreateGuildRequest("invite/accept", args, delegate(EVVONEX.Server.Response res)
            {
                CommonResponseHandler(res, "AcceptGuildInvite", ValidationFlags.RequiresJsonObject, onSuccess, onError);
            });
        }

        /// <summary>
        /// ClientGuildInvitesCheck sees the untrimmed input, and only the trimmed name is sent. For
        /// example, " abc " is checked as given and sent as "abc".
        /// </summary>
        public override void InviteToGuild(string playerInvited, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            string text;
            if (!ClientGuildInvitesCheck(playerInvited, out text))
            {
                if (onError != null)
                {
                    onError(new EVVONEX.Session.Error(text, null));
                }
                return;
            }
            playerInvited = playerInvited.Trim();
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["player"] = playerInvited;
            Session.CreateGuildRequest("invite", args, delegate(EVVONEX.Server.Response res)
            {
                OnInviteToGuildCallback(res, onSuccess, onError);
            });
        }

        /// <summary>
        /// Same steps as CommonResponseHandler, except that the guild status is updated before
        /// social data is applied.
        /// </summary>
        private void OnInviteToGuildCallback(EVVONEX.Server.Response res, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (CommonResponseValidate("InviteToGuild", res, ValidationFlags.RequiresJsonObject, onError))
            {
                UpdateGuildStatusFromValues(res.JSONObject);
                TryConsumeSocialData(res);
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
        }

        public override void RemoveFromPendingInvite(long bfid, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["bfid"] = bfid.ToString();
            Session.CreateGuildRequest("uninvite", args, delegate(EVVONEX.Server.Response res)
            {
                OnRemoveFromPendingInviteCallback(res, onSuccess, onError);
            });
        }

        /// <summary>
        /// Updates the guild status from the reply, but does not apply social data.
        /// </summary>
        private void OnRemoveFromPendingInviteCallback(EVVONEX.Server.Response res, Action onSuccess, Action<EVVONEX.Session.Error> onError)
        {
            if (CommonResponseValidate("RemoveFromPendingInvite", res, ValidationFlags.RequiresJsonObject, onError))
            {
                UpdateGuildStatusFromValues(res.JSONObject);
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
        }

        /// <summary>
        /// No script keys are exposed: every key is rejected with an ArgumentException naming it,
        /// or "&lt;null&gt;" for a null key.
        /// </summary>
        public object ScriptGet(object key_)
        {
            throw new ArgumentException((key_ != null) ? key_.ToString() : "<null>");
        }

        /// <summary>
        /// No key counts as set, which matches ScriptGet rejecting every key.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            return false;
        }

        /// <summary>
        /// Always fails with a null result rather than throwing like ScriptGet.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            result_ = null;
            return false;
        }
    }
}
