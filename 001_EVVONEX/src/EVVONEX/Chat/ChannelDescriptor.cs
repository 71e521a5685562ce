using System;
using System.Collections.Generic;

namespace EVVONEX.Chat
{
    /// <summary>
    /// Names a chat channel on the chat server: its ID and language. An invalid one has no ID.
    /// </summary>
    public class ChannelDescriptor
    {
        public string ChannelID;
        public string Language;

        public bool IsValid => !string.IsNullOrEmpty( ChannelID );

        public static ChannelDescriptor MakeInvalid()
        {
            return new ChannelDescriptor();
        }

        public override string ToString()
        {
            return IsValid ? ChannelID + "/" + Language : "<invalid>";
        }
    }

    /// <summary>
    /// One message as received, with the channel it belongs to.
    /// </summary>
    public class ChatMessage
    {
        public ChatChannel Channel;
        public Dictionary<string, object> Data;

        public ChatMessage( ChatChannel channel, Dictionary<string, object> data )
        {
            Channel = channel;
            Data = data;
        }
    }
}
