/*
 * Talks to the chat endpoints of the game session. Every call sends a request through
 * RPGSession.UserRequest and answers through the success or error callback. Two pieces of state
 * are shared by the methods. _lastMessage stores the highest message id seen per channel, and
 * PollChannel sends it so only newer messages come back. _outstanding holds the channels with a
 * poll in flight: PollChannel adds to it, CancelChannelQuery removes from it, and a reply for a
 * channel that is no longer there is dropped.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Session;

namespace EVVONEX.Chat
{
    /// <summary>
    /// The chat client over the game session: a channel per language ("/game/chat/channel"), its messages polled after the
    /// last one received ("/game/chat/poll"), a message sent to it ("/game/chat/send"), the languages ("/game/chat/languages").
    /// One query per channel at a time.
    /// </summary>
    public class SessionChatClient : IChatClient
    {
        readonly RPGSession _session;
        /// <summary>
        /// Highest message id received per channel id, updated by Query from every reply.
        /// </summary>
        readonly Dictionary<string, long> _lastMessage = new Dictionary<string, long>();
        /// <summary>
        /// Channel ids whose poll has been sent and has not yet been answered or cancelled.
        /// </summary>
        readonly HashSet<string> _outstanding = new HashSet<string>();

        public SessionChatClient(RPGSession session_)
        {
            _session = session_;
        }

        public void SendMessage(ChannelDescriptor channelDesc, Dictionary<string, object> msgData, Action<ChannelDescriptor> onSuccess, Action<string> onError)
        {
            _session.UserRequest(RPGSession.UserRequestType.Send, "/game/chat/send", res =>
            {
                if (res.IsError) onError.SafeInvoke(res.ErrorMessage);
                else onSuccess.SafeInvoke(channelDesc);
            }, "channel", channelDesc.ChannelID, "message", msgData.GetOrDefaultAs<string>("message"));
        }

        /// <summary>The server's chat languages ("/game/chat/languages"), each with its number of channels.</summary>
        public void RequestLanguages(Action<Dictionary<string, int>> onSuccess, Action<string> onError)
        {
            _session.UserRequest(RPGSession.UserRequestType.Send, "/game/chat/languages", res =>
            {
                // A reply without a "languages" map is treated as an error, just as a failed
                // request is.
                var languages = res.IsError || res.JSONObject == null ? null : res.JSONObject.GetOrDefaultAs<Dictionary<string, int>>("languages");
                if (languages == null) onError.SafeInvoke(res.IsError ? res.ErrorMessage : "chat: unexpected response");
                else onSuccess.SafeInvoke(languages);
            });
        }

        public void RequestChannel(string language, Action<ChannelPollResult> onSuccess, Action<string> onError)
        {
            // No channel id is passed, so a channel request is never tracked as outstanding and
            // its reply can't be cancelled.
            Query("/game/chat/channel", language, null, onSuccess, onError, "language", language);
        }

        public void PollChannel(ChannelDescriptor channelDesc, TimeSpan delay, Action<ChannelPollResult> onSuccess, Action<string> onError)
        {
            long after;
            // A channel with no messages seen yet sends after = 0.
            _lastMessage.TryGetValue(channelDesc.ChannelID, out after);
            // Marking the channel before the request lets Query drop the reply if it is cancelled
            // in the meantime.
            _outstanding.Add(channelDesc.ChannelID);
            Query("/game/chat/poll", channelDesc.Language, channelDesc.ChannelID, onSuccess, onError, "channel", channelDesc.ChannelID, "after", after.ToString());
        }

        public bool HasOutstandingChannelQuery(ChannelDescriptor channelDesc)
        {
            return _outstanding.Contains(channelDesc.ChannelID);
        }

        public void CancelChannelQuery(ChannelDescriptor channelDesc)
        {
            _outstanding.Remove(channelDesc.ChannelID);
        }

        void Query(string path_, string language_, string channel_, Action<ChannelPollResult> onSuccess_, Action<string> onError_, params string[] fields_)
        {
            _session.UserRequest(RPGSession.UserRequestType.Send, path_, res =>
            {
                // Remove succeeds only while the poll is still outstanding and also clears it, so
                // each poll's reply is handled at most once.
                if (channel_ != null && !_outstanding.Remove(channel_))
                {
                    return; // cancelled
                }
                if (res.IsError || res.JSONObject == null)
                {
                    onError_.SafeInvoke(res.IsError ? res.ErrorMessage : "chat: unexpected response");
                    return;
                }
                // The channel id is taken from the reply, which is how RequestChannel learns the
                // id it was given.
                var channel = res.JSONObject.GetOrDefaultAs<string>("channel");
                var messages = new List<Dictionary<string, object>>();
                foreach (var message in res.JSONObject.GetOrDefaultAs<List<object>>("messages") ?? new List<object>())
                {
                    var data = message as Dictionary<string, object>;
                    messages.Add(data);
                    // The stored id only ever goes up. E.g. a batch with ids 5, 7 and 6 leaves 7,
                    // whatever the order of the messages.
                    _lastMessage[channel] = Math.Max(_lastMessage.GetOrDefault(channel, 0L), data.GetOrDefaultAs<long>("id"));
                }
                // The descriptor is built with the id from the reply and the language passed in by
                // the caller.
                onSuccess_.SafeInvoke(new ChannelPollResult { ChannelDesc = new ChannelDescriptor { ChannelID = channel, Language = language_ }, Messages = messages });
            }, fields_);
        }
    }
}
