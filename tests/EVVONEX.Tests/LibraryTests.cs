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
    // Chat (job 37), from the start on the stand-in: the town joins the channel; of 45 lines said in the town's chat box
    // only the newest 40 stay.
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
        TestGame.RunFramesUntil(() => chat.History.Count > 0 && (string)chat.History[chat.History.Count - 1].Data["message"] == "m44");
        TestGame.End(root);

        Assert.Equal(40, chat.History.Count);
        Assert.Equal("m5", chat.History[0].Data["message"]);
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
