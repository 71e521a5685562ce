/*
 * Contracts for a callback-based chat service and for objects told about channel changes. Requests
 * report results through onSuccess or onError callbacks instead of return values. A poll result
 * pairs a channel descriptor with its messages. HasOutstandingChannelQuery and CancelChannelQuery
 * let a caller check for and drop a pending query on one channel descriptor.
 */
using System;
using System.Collections.Generic;

namespace EVVONEX.Chat{
  public struct ChannelPollResult{
    public ChannelDescriptor ChannelDesc;
    /// <summary>
    /// Messages here are untyped key-to-value dictionaries, unlike the ChatMessage lists that
    /// subscribers receive.
    /// </summary>
    public List<Dictionary<string, object> > Messages;
  }

  public enum ChatChannelType{
    Primary,
    Guild
  }

  public interface IChatClient{
    void SendMessage(ChannelDescriptor channelDesc, Dictionary<string, object> msgData, Action<ChannelDescriptor> onSuccess, Action<string> onError);

    void RequestLanguages(Action<Dictionary<string, int> > onSuccess, Action<string> onError);

    void RequestChannel(string language, Action<ChannelPollResult> onSuccess, Action<string> onError);

    void PollChannel(ChannelDescriptor channelDesc, TimeSpan delay, Action<ChannelPollResult> onSuccess, Action<string> onError);

    bool HasOutstandingChannelQuery(ChannelDescriptor channelDesc);

    void CancelChannelQuery(ChannelDescriptor channelDesc);
  }

  public interface IChatSubscriber{
    void OnChannelLeave(ChatChannel channel);
    void OnChannelJoin(ChatChannel channel);
    void OnNewMessages(ChatChannel channel, List<ChatMessage> newMessages);
  }
}
