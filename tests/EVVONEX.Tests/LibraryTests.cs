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
    // Chat, from the start on the stand-in: the town joins the channel; of 45 lines said in the town's chat box
    // only the newest 40 (by the server's order) stay.
    [Fact]
    public void ChatKeepsTheNewestFortyLines()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var chat = ChatManager.Instance.Primary;
        chat.Reset(ChannelDescriptor.MakeInvalid()); // a channel of an earlier server
        var root = TestGame.StartTown(server);
        TestGame.RunFramesUntil(() => chat.ChannelDesc.IsValid);
        for (int i = 0; i < 45; i++) TestGame.Type("TownDialogAlt/InputBox", "m" + i);
        TestGame.RunFramesUntil(() => chat.History.Any(m => (long)m.Data["id"] == 45)); // the server's 45th line, sends racing
        var ids = chat.History.Select(m => (long)m.Data["id"]).OrderBy(id => id).ToList();
        TestGame.End(root);

        Assert.Equal(Enumerable.Range(6, 40).Select(id => (long)id), ids);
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
