using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;

namespace EVVONEX.Chat
{
    /// <summary>
    /// Holds one chat channel's descriptor, poll state and recent messages, and exposes a fixed set
    /// of them to scripts by string key.
    /// </summary>
    public class ChatChannel : IScriptInspectable
    {
        /// <summary>
        /// Upper bound on stored messages; TrimHistory drops the oldest ones beyond this count.
        /// </summary>
        public const int MAX_CHAT_HISTORY = 40;

        public ChannelDescriptor ChannelDesc = ChannelDescriptor.MakeInvalid();
        public DateTime LastDisplayedTimestamp;
        /// <summary>
        /// DateTime.MinValue marks a channel that has not been polled since construction or the
        /// last Reset, which is what IsInitial tests.
        /// </summary>
        public DateTime LastPollTime = DateTime.MinValue;

        /// <summary>
        /// Messages are kept oldest first, since new ones are appended and trimming removes from
        /// the front.
        /// </summary>
        private readonly List<ChatMessage> _history = new List<ChatMessage>( MAX_CHAT_HISTORY );

        public ChatChannel( ChatChannelType channelType )
        {
            ChannelType = channelType;
        }

        public ChatChannelType ChannelType { get; private set; }

        /// <summary>
        /// Returns a read-only wrapper over the live list, so callers see later additions but
        /// cannot modify it.
        /// </summary>
        public ReadOnlyCollection<ChatMessage> History => _history.AsReadOnly();
        public bool IsInitial => LastPollTime == DateTime.MinValue;

        public bool IsChannelType( ChatChannelType channelType )
        {
            return ChannelType == channelType;
        }

        /// <summary>
        /// Clears history and makes IsInitial true again; ChannelType is left unchanged.
        /// </summary>
        public void Reset( ChannelDescriptor channelDesc )
        {
            ChannelDesc = channelDesc;
            LastPollTime = DateTime.MinValue;
            _history.Clear();
        }

        public void AddMessage( ChatMessage msg )
        {
            // Class has no equality overload, so this is a reference check: a message tied to
            // another ChatChannel instance is silently ignored.
            if( msg.Channel != this )
            {
                return;
            }

            _history.Add( msg );
            TrimHistory();
        }

        public void Update( ChannelDescriptor updatedDesc, IEnumerable<ChatMessage> messages )
        {
            ChannelDesc = updatedDesc;
            // Stamps local time, so IsInitial becomes false after the first Update.
            LastPollTime = DateTime.Now;

            foreach( ChatMessage msg in messages )
            {
                if( msg.Channel == this )
                {
                    _history.Add( msg );
                }
            }

            // Trimming once after the batch means the list may briefly exceed the limit during the
            // loop.
            TrimHistory();
        }

        private void TrimHistory()
        {
            // With 45 messages, Max(0, 45 - 40) = 5 removes the five oldest; with 30, Max yields 0
            // and nothing is removed.
            _history.RemoveRange( 0, Math.Max( 0, _history.Count - MAX_CHAT_HISTORY ) );
        }

        private ScriptFunction ScriptMethod_IsChannelType
        {
            get
            {
                // The MethodInfo is cached in a static field shared by all instances, while the
                // ScriptFunction below is cached per instance and created with this instance.
                _ScriptMethod_IsChannelType_info_ = _ScriptMethod_IsChannelType_info_ ?? GetType().GetMethod< Func< ChatChannelType, bool > >( "IsChannelType", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public );
                _ScriptMethod_IsChannelType = _ScriptMethod_IsChannelType ?? ScriptFunction.Create( this, _ScriptMethod_IsChannelType_info_, true, false );

                return _ScriptMethod_IsChannelType;
            }
        }

        public object ScriptGet( object key_ )
        {
            // Keys are matched on their ToString form, so any object rendering as a listed name
            // works; null matches no case.
            switch( key_ ? .ToString() )
            {
                case "channel_desc":
                    return ChannelDesc;
                case "history":
                    // Returns the backing list itself rather than the History wrapper.
                    return _history;
                case "is_channel_type":
                    return ScriptMethod_IsChannelType;
                case "last_poll_time":
                    return LastPollTime;
                default:
                    throw new ArgumentException( key_ ? .ToString() ?? "<null>" );
            }
        }

        public bool ScriptIsSet( object key_ )
        {
            string key = key_ ? .ToString();
            // Must list the same four keys as ScriptGet and ScriptTryGet.
            return key == "channel_desc" || key == "history" || key == "is_channel_type" || key == "last_poll_time";
        }

        public bool ScriptTryGet( object key_, out object result_ )
        {
            switch( key_ ? .ToString() )
            {
                case "channel_desc":
                    result_ = ChannelDesc;
                    return true;
                case "history":
                    result_ = _history;
                    return true;
                case "is_channel_type":
                    result_ = ScriptMethod_IsChannelType;
                    return true;
                case "last_poll_time":
                    result_ = LastPollTime;
                    return true;
            }

            // Unknown or null keys yield false instead of the exception ScriptGet throws.
            result_ = null;
            return false;
        }

        //---------------------------------------------------------------
        //  static
        //---------------------------------------------------------------
        private static MethodInfo _ScriptMethod_IsChannelType_info_;

        //---------------------------------------------------------------
        //  non-static
        //---------------------------------------------------------------
        private ScriptFunction _ScriptMethod_IsChannelType;
    }
}
