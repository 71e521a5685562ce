using System;
using System.Collections.Generic;

namespace EVVONEX.Chat
{
    /// <summary>
    /// Keeps the primary chat channel: joins it through the chat client, polls it for new
    /// messages and tells the subscribers. Without a client there is no chat.
    /// </summary>
    public class ChatManager
    {
        static readonly ChatManager _instance = new ChatManager();
        public static ChatManager Instance { get { return _instance; } }

        public IChatClient Client;
        public string Language = "en";
        public readonly ChatChannel Primary = new ChatChannel( ChatChannelType.Primary );

        readonly List<IChatSubscriber> _subscribers = new List<IChatSubscriber>();

        public void Subscribe( IChatSubscriber subscriber )
        {
            if( !_subscribers.Contains( subscriber ) ) _subscribers.Add( subscriber );
        }

        public void Unsubscribe( IChatSubscriber subscriber )
        {
            _subscribers.Remove( subscriber );
        }

        /// <summary>
        /// Joins the channel on the first call, polls it afterwards; a poll already under way is
        /// not doubled.
        /// </summary>
        public void CheckForNewChatMessages()
        {
            if( Client == null )
            {
                return;
            }
            if( !Primary.ChannelDesc.IsValid )
            {
                Client.RequestChannel( Language, OnJoined, e => { } );
            }
            else if( !Client.HasOutstandingChannelQuery( Primary.ChannelDesc ) )
            {
                Client.PollChannel( Primary.ChannelDesc, TimeSpan.Zero, OnPolled, e => { } );
            }
        }

        void OnJoined( ChannelPollResult result )
        {
            Primary.Reset( result.ChannelDesc );
            foreach( var s in _subscribers.ToArray() ) s.OnChannelJoin( Primary );
            OnPolled( result );
        }

        void OnPolled( ChannelPollResult result )
        {
            var messages = new List<ChatMessage>();
            if( result.Messages != null )
            {
                foreach( var data in result.Messages ) messages.Add( new ChatMessage( Primary, data ) );
            }
            Primary.Update( result.ChannelDesc, messages );
            if( messages.Count > 0 )
            {
                foreach( var s in _subscribers.ToArray() ) s.OnNewMessages( Primary, messages );
            }
        }
    }
}
