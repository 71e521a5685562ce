using System;
using System.Collections.Generic;
using EVVONEX.Server;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class SessionTests
  {

    // Queued requests wait for the flush and go out one after another with the session id; an {"error"} reply is an error.
    [Fact]
    public void OpenedSessionSendsQueuedRequestsInOrderOnFlushAndReportsServerErrors()
    {
      using (var server = new TestGame.LoopbackServer(path => path == "/game/session/start" ? "{\"sid\":\"s1\"}"
        : path == "/game/a" ? "{\"n\":1}" : "{\"error\":\"notfound\",\"code\":404}"))
      {
        var seen = server.Requests;
        var session = new RPGSession(server.Url);
        bool open = false;
        session.Start("42", "tok", () => open = true, e => Assert.Fail(e));
        TestGame.RunFramesUntil(() => open);
        Assert.Equal("s1", session.SessionID);

        var answers = new List<Response>();
        session.UserRequest(RPGSession.UserRequestType.Queued, "/game/a", answers.Add, "k", "v w");
        session.UserRequest(RPGSession.UserRequestType.Queued, "/game/b", answers.Add);
        PlayerLoop.RunFrame();
        Assert.Single(seen);
        session.FlushQueuedCommands();
        TestGame.RunFramesUntil(() => answers.Count == 2);

        Assert.Equal(new[] { "/game/session/start bfid=42&token=tok", "/game/a sid=s1&k=v%20w", "/game/b sid=s1" }, seen.ToArray());
        Assert.Equal(1L, answers[0].JSONObject["n"]);
        Assert.True(answers[1].IsError);
        var error = new Error(answers[1], "B");
        Assert.Equal("Error (ServerError)  B: notfound", (string)error);
        Assert.Equal(404, answers[1].ErrorResponseCode);
      }
    }
  }
}
