using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EVVONEX.Server;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class SessionTests
  {
    // A game server on a free loopback port: records "path body" per request, answers reply(path).
    internal static HttpListener Serve(ConcurrentQueue<string> seen, Func<string, string> reply, out string url)
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      var listener = new HttpListener();
      listener.Prefixes.Add(url + "/");
      listener.Start();
      Task.Run(async () =>
      {
        while (true)
        {
          HttpListenerContext c;
          try { c = await listener.GetContextAsync(); } catch { return; }
          var path = c.Request.Url.AbsolutePath;
          seen.Enqueue(path + " " + new StreamReader(c.Request.InputStream).ReadToEnd());
          var bytes = Encoding.UTF8.GetBytes(reply(path));
          c.Response.OutputStream.Write(bytes, 0, bytes.Length);
          c.Response.Close();
        }
      });
      return listener;
    }

    internal static void RunFramesUntil(Func<bool> done)
    {
      var clock = Stopwatch.StartNew();
      while (!done() && clock.Elapsed.TotalSeconds < 10)
      {
        PlayerLoop.RunFrame();
        Thread.Sleep(5);
      }
      Assert.True(done());
    }

    // Start: Hammer with a server URL signs in as the device's guest (new or cached) and opens the session with that account.
    [Fact]
    public void HammerSignsInAsGuestAndOpensTheSession()
    {
      var seen = new ConcurrentQueue<string>();
      string url;
      using (Serve(seen, path => path.StartsWith("/account/") ? "{\"bfid\":\"7\",\"token\":\"t7\"}" : "{\"sid\":\"s9\"}", out url))
      {
        Hammer.Hammer.Session = null;
        var root = new GameObject("Hammer");
        root.AddComponent<Hammer.Hammer>().ServerUrl = url;
        RunFramesUntil(() => Hammer.Hammer.Session != null && Hammer.Hammer.Session.SessionID != null);
        UnityEngine.Object.Destroy(root);
        PlayerLoop.RunFrame();

        Assert.Equal("s9", Hammer.Hammer.Session.SessionID);
        var guest = EVVONEX.Auth.BFAuth.GetCachedAuthData("bfguest");
        Assert.Contains("/game/session/start bfid=" + guest.bfid + "&token=" + guest.token, seen);
        Hammer.Hammer.Session = null;
      }
    }

    // Start as run: Hammer on the game server's stand-in makes this device's guest, opens the session and is answered for that account.
    [Fact]
    public void HammerOpensTheSessionOnTheServerStandIn()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        EVVONEX.Auth.BFAuth.DeleteCachedAuthData();
        Hammer.Hammer.Session = null;
        var root = new GameObject("Hammer");
        root.AddComponent<Hammer.Hammer>().ServerUrl = server.Url;
        RunFramesUntil(() => Hammer.Hammer.Session != null && Hammer.Hammer.Session.SessionID != null);
        bool counted = false;
        Hammer.Hammer.Session.GetInboxUnreadSize(() => counted = true);
        RunFramesUntil(() => counted);
        UnityEngine.Object.Destroy(root);
        PlayerLoop.RunFrame();

        Assert.Equal(0, Hammer.Hammer.Session.CachedUnreadMailCount); // a new player has no mail yet
        Assert.Equal("bfguest", EVVONEX.Auth.BFAuth.GetCachedAuthData("bfguest").provider);
        Hammer.Hammer.Session = null;
      }
    }

    // Queued requests wait for the flush and go out one after another with the session id; an {"error"} reply is an error.
    [Fact]
    public void OpenedSessionSendsQueuedRequestsInOrderOnFlushAndReportsServerErrors()
    {
      var seen = new ConcurrentQueue<string>();
      string url;
      using (var server = Serve(seen, path => path == "/game/session/start" ? "{\"sid\":\"s1\"}"
        : path == "/game/a" ? "{\"n\":1}" : "{\"error\":\"notfound\",\"code\":404}", out url))
      {
        var session = new RPGSession(url);
        bool open = false;
        session.Start("42", "tok", () => open = true, e => Assert.Fail(e));
        RunFramesUntil(() => open);
        Assert.Equal("s1", session.SessionID);

        var answers = new List<Response>();
        session.UserRequest(RPGSession.UserRequestType.Queued, "/game/a", answers.Add, "k", "v w");
        session.UserRequest(RPGSession.UserRequestType.Queued, "/game/b", answers.Add);
        PlayerLoop.RunFrame();
        Assert.Single(seen);
        session.FlushQueuedCommands();
        RunFramesUntil(() => answers.Count == 2);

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
