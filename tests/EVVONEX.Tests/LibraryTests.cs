using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using EVVONEX.Chat;
using EVVONEX.Networking;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class LibraryTests
  {
    // A chat server answering at once: each call hands out the next batch of n messages numbered on from the last.
    sealed class BatchChatClient : IChatClient
    {
      public int Sent, Polls;
      public bool Outstanding;
      ChannelPollResult Batch(int n)
      {
        var msgs = Enumerable.Range(Sent, n).Select(i => new Dictionary<string, object> { { "text", "m" + i } }).ToList();
        Sent += n;
        return new ChannelPollResult { ChannelDesc = new ChannelDescriptor { ChannelID = "c1", Language = "en" }, Messages = msgs };
      }
      public void SendMessage(ChannelDescriptor d, Dictionary<string, object> m, Action<ChannelDescriptor> ok, Action<string> err) { }
      public void RequestLanguages(Action<Dictionary<string, int>> ok, Action<string> err) { }
      public void RequestChannel(string language, Action<ChannelPollResult> ok, Action<string> err) { ok(Batch(30)); }
      public void PollChannel(ChannelDescriptor d, TimeSpan delay, Action<ChannelPollResult> ok, Action<string> err) { Polls++; ok(Batch(15)); }
      public bool HasOutstandingChannelQuery(ChannelDescriptor d) { return Outstanding; }
      public void CancelChannelQuery(ChannelDescriptor d) { }
    }

    // Chat: the first check joins the channel, the next polls it; only the newest 40 messages stay, a pending poll is not doubled.
    [Fact]
    public void ChatJoinsPollsAndKeepsTheNewestForty()
    {
      var chat = ChatManager.Instance;
      var client = new BatchChatClient();
      chat.Client = client;
      chat.Primary.Reset(ChannelDescriptor.MakeInvalid()); // a started game's channel may be left over
      try
      {
        chat.CheckForNewChatMessages();
        Assert.Equal("c1/en", chat.Primary.ChannelDesc.ToString());
        Assert.False(chat.Primary.IsInitial);
        chat.CheckForNewChatMessages();
        client.Outstanding = true;
        chat.CheckForNewChatMessages();
        Assert.Equal(1, client.Polls);
        Assert.Equal(40, chat.Primary.History.Count);
        Assert.Equal("m5", chat.Primary.History[0].Data["text"]);
      }
      finally
      {
        chat.Client = null;
        chat.Primary.Reset(ChannelDescriptor.MakeInvalid());
      }
    }

    // HTTP: a server that answers after the client's time-out gives a "Request timeout" error, not the late body.
    [Fact]
    public void HttpRequestTimesOutWhenTheServerIsTooSlow()
    {
      using (var server = new TestGame.LoopbackServer(p => { Thread.Sleep(2500); return "late"; }))
      {
        BFHttpResponse got = null;
        new BFHttpClient_TimeOut(1).StartRequest(new BFHttpRequest { Url = server.Url + "/slow", Method = "GET" }, (q, r) => got = r);
        TestGame.RunFramesUntil(() => got != null);
        Assert.Equal("Request timeout", got.Error?.Message);
      }
    }
  }
}
