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
using EVVONEX.Auth;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  // What the tests share: the frame loop, a server on loopback, effects that count or record, the game started and ended.
  static class TestGame
  {
    // A server on a free loopback port: each request is recorded as "path body" and answered by reply(path).
    internal sealed class LoopbackServer : IDisposable
    {
      public readonly string Url;
      public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
      readonly HttpListener _listener = new HttpListener();

      public LoopbackServer(Func<string, string> reply)
      {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(async () =>
        {
          while (true)
          {
            HttpListenerContext c;
            try { c = await _listener.GetContextAsync(); } catch { return; }
            var path = c.Request.Url.AbsolutePath;
            Requests.Enqueue(path + " " + new StreamReader(c.Request.InputStream).ReadToEnd());
            var bytes = Encoding.UTF8.GetBytes(reply(path));
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
          }
        });
      }

      public void Dispose() { _listener.Close(); }
    }

    // The engine's frames (each followed by pump) until done, for 30 s at the most (a loaded machine is slow); failing, it says what failure tells.
    internal static void RunFramesUntil(Func<bool> done, System.Action pump = null, Func<string> failure = null)
    {
      var clock = Stopwatch.StartNew();
      while (!done() && clock.Elapsed.TotalSeconds < 30)
      {
        PlayerLoop.RunFrame();
        pump?.Invoke();
        Thread.Sleep(5);
      }
      Assert.True(done(), failure?.Invoke());
    }

    internal static void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoop.RunFrame(); }

    // The start: Hammer on the game server at url, as a new process of the program (its managers made anew), in the
    // example's scene (its main camera). Unless returning, a new game: the device's prefs (saved games, the Rave user) and its
    // social login go (its guest login stays; a new server refuses it, and a new guest is made).
    internal static GameObject StartOn(string url, bool returning = false)
    {
      End(); // what a failed test left
      if (!returning)
      {
        BFAuth.SetCachedAuthData("rave", null);
        EVVONEX.Core.BFPlayerPrefs.DeleteAll();
      }
      if (Camera.main == null) new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
      FriendDataManager.Instance = null;
      EVVONEX.Guilds.GuildManager.Instance = null;
      var root = new GameObject("Hammer");
      root.AddComponent<EVVONEX.Hammer.Hammer>().ServerUrl = url;
      return root;
    }

    static GameServer.LocalGameServer server;

    // The start on a stand-in server of the tests' own, the title tapped, the town on top.
    internal static GameObject StartPlaying() => StartTown(server ??= new GameServer.LocalGameServer());

    // A tap on the visible control at path, then frames.
    internal static void Tap(string path, int frames = 3)
    {
      Assert.True(dfGUIManager.Find(path)?.DoClick() == true, path + "\n" + dfGUIManager.RenderText());
      for (int i = 0; i < frames; i++) PlayerLoop.RunFrame();
    }

    // The start on the server's stand-in, the title tapped, the town on top and taking taps.
    internal static GameObject StartTown(GameServer.LocalGameServer server, bool returning = false)
    {
      var root = StartOn(server.Url, returning);
      RunFramesUntil(() => dfGUIManager.Find("TitleDialog/TapToPlayLabel") != null);
      Assert.True(dfGUIManager.Find("TitleDialog/TapToPlayLabel").DoClick());
      RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt && UIManager.Instance.TopDialog.IsFocused);
      return root;
    }

    // A player on this device: Hammer signs in as the device's guest (a new guest on a new device), a tap on the title opens the town.
    internal static GameObject Play(GameServer.LocalGameServer server, BFLocalAuthData device = null)
    {
      if (EVVONEX.Hammer.Hammer.Instance != null) Quit(EVVONEX.Hammer.Hammer.Instance.gameObject); // a failed test's player
      BFAuth.DeleteCachedAuthData();
      if (device != null) BFAuth.SetCachedAuthData("bfguest", device);
      EVVONEX.Hammer.Hammer.Sim = null;
      var root = StartOn(server.Url);
      RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim != null);
      Click("TitleDialog/TapToPlayLabel");
      Shows("TownDialogAlt");
      RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.Player.BFID == EVVONEX.Hammer.Hammer.Session.BFID && Name != null
        && FriendDataManager.Instance.GetExtendedProfileDataImmediate(EVVONEX.Hammer.Hammer.Session.BFID) != null);
      return root;
    }

    internal static BFLocalAuthData Quit(GameObject root)
    {
      RunFramesUntil(Sent); // the game's commands reach the stand-in before it quits
      while (UIManager.Instance.TopDialog != null) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      UIManager.Instance.HideConnectingPopUp();
      RunFramesUntil(() => UnityEngine.Object.FindObjectOfType<TownDialogAlt>() == null); // its hide runs while the game does
      End(root);
      return BFAuth.GetCachedAuthData("bfguest");
    }

    // The session's queued requests (the game's commands) all sent and answered.
    internal static bool Sent()
    {
      var session = EVVONEX.Hammer.Hammer.Session;
      var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
      return session == null || ((System.Collections.ICollection)typeof(EVVONEX.Session.RPGSession).GetField("_queued", flags).GetValue(session)).Count == 0
        && !(bool)typeof(EVVONEX.Session.RPGSession).GetField("_queueBusy", flags).GetValue(session);
    }

    internal static void Click(string path)
    {
      RunFramesUntil(() => dfGUIManager.Find(path) != null, failure: () => path + " not in:\n" + dfGUIManager.RenderText());
      Assert.True(dfGUIManager.Find(path).DoClick());
      PlayerLoop.RunFrame();
    }

    internal static void Type(string path, string text)
    {
      RunFramesUntil(() => dfGUIManager.Find(path) != null);
      ((dfTextbox)dfGUIManager.Find(path)).EnterText(text);
      PlayerLoop.RunFrame();
    }

    internal static string Shows(string text)
    {
      RunFramesUntil(() => dfGUIManager.RenderText().Contains(text), failure: () => text + " not in:\n" + dfGUIManager.RenderText());
      return dfGUIManager.RenderText();
    }

    internal static string Name => EVVONEX.Hammer.Hammer.Sim.Player.Name;

    // Guild -> Create, short of gold: the mini shop's gold pack; bought, Create pays, makes the guild and opens it to be named.
    internal static void CreateGuild(string name)
    {
      FoundGuild();
      Type("GenericInputDialogWide/TextBox", name);
      Shows("GuildName (dfLabel) \"" + name + "\"");
    }

    // CreateGuild up to the name input, which it leaves open.
    internal static void FoundGuild()
    {
      Click("TownDialogAlt/GuildButton");
      Click("GuildCreateOrSearchDialog/CreateButton");
      Click("GuildCreateDialog/CreateButton");
      Click("MiniShopDialog/MiniShopItem(Clone)");
      Click("ShopConfirmationDialog/OkButton");
      Shows("CreateLabel (dfLabel) \"Create for [sprite gold] [color gold]150[/color]\"");
      Click("GuildCreateDialog/CreateButton");
    }

    // Two new players on their devices: B plays and leaves; A plays, opens the invite box (open) and invites B by name.
    internal static void Invite(GameServer.LocalGameServer server, out string aName, out BFLocalAuthData aDevice, out string bName, out BFLocalAuthData bDevice, System.Action open)
    {
      var b = Play(server);
      bName = Name;
      bDevice = Quit(b);
      var a = Play(server);
      aName = Name;
      open();
      Type("GenericInputDialog/TextBox", bName);
      Shows("FlashyPopup (dfLabel) \"Invite sent\"");
      aDevice = Quit(a);
    }

    // Leaves nothing for the next test: every dialog popped, the title put away, Hammer and any town gone (a town left would poll its server,
    // a sign-in left would go on against it), a frame run.
    internal static void End(GameObject root = null)
    {
      while (UIManager.Instance.TopDialog != null) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      UIManager.Instance.HideConnectingPopUp();
      UIManager.Instance.HideAndUnloadTitleDialog(); // a title left would answer the next game's tap for a game gone
      foreach (var town in UnityEngine.Object.FindObjectsOfType<TownDialogAlt>()) UnityEngine.Object.Destroy(town.gameObject);
      if (root != null) UnityEngine.Object.Destroy(root);
      if (EVVONEX.Hammer.Hammer.Instance != null) UnityEngine.Object.Destroy(EVVONEX.Hammer.Hammer.Instance.gameObject);
      PlayerLoop.RunFrame();
      EVVONEX.Hammer.Hammer.Session = null;
    }
  }
}
