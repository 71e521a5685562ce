using System.Collections.Generic;
using EVVONEX.Server;
using EVVONEX.Session;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class SessionTests
  {
    // The session the start opens on the stand-in: queued requests go out on the frame's flush and are answered in order;
    // an {"error"} reply is an error carrying the server's message.
    [Fact]
    public void QueuedRequestsAreAnsweredInOrderAndAServerErrorIsReported()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        var answers = new List<Response>();
        Hammer.Hammer.Session.UserRequest(RPGSession.UserRequestType.Queued, "/game/mail/unread_count", answers.Add);
        Hammer.Hammer.Session.UserRequest(RPGSession.UserRequestType.Queued, "/game/no_such_request", answers.Add);
        TestGame.RunFramesUntil(() => answers.Count == 2);
        TestGame.End(root);

        Assert.True(answers[0].JSONObject.ContainsKey("count"));
        Assert.True(answers[1].IsError);
        Assert.Equal("Error (ServerError)  B: notfound", (string)new Error(answers[1], "B"));
      }
    }
  }
}
