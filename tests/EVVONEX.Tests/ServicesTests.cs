using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AndroidJava;
using EVVONEX.Auth;
using EVVONEX.Hammer;
using EVVONEX.Purchase;
using EVVONEX.Stats;
using MiniJSON;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class ServicesTests
  {
    sealed class NoLogger : ILogger
    {
      public void Log(int channel, LogSeverity severity, string message) { }
    }

    // The game's frame loop: engine frame plus the stats pump, until done or 10 s.
    static void RunFramesUntil(Func<bool> done) { TestGame.RunFramesUntil(done, BFStats.Update); }

    static Dictionary<string, object> Config(string json)
    {
      return (Dictionary<string, object>)Json.Deserialize(json.Replace('\'', '"'));
    }

    [Fact]
    public void PurchaseWithoutStoreFailsAndGrantsNothing()
    {
      BFProductsRequestEventArgs products = null;
      BFPaymentTransaction failed = null, paid = null;
      BFPurchase.ProductsRequestCompleted += (s, e) => products = e;
      BFPurchase.PaymentTransactionSucceeded += (s, e) => paid = e.transaction;
      BFPurchase.PaymentTransactionFailed += (s, e) => failed = e.transaction;
      try
      {
        BFPurchase.Initialize(null, new NoLogger(), 11, new[] { "gems_100" });
        RunFramesUntil(() => products != null);
        Assert.Equal(new[] { "gems_100" }, products.failures);
        Assert.Null(BFPurchase.GetProduct("gems_100"));

        BFPurchase.StartPaymentTransaction("gems_100", "{\"pid\":\"ticket-1\"}");
        RunFramesUntil(() => failed != null);
        Assert.Equal("gems_100", failed.productId);
        Assert.False(failed.succeeded || failed.canceled);
        Assert.Null(failed.receipt);
        Assert.Null(paid);
      }
      finally
      {
        BFPurchase.Cleanup();
      }
    }

    [Fact]
    public void StatsGoOutInBatchesOnTheSession()
    {
      using (var server = new TestGame.LoopbackServer(path => path == "/auth/create_session" ? "{\"sid\":\"s1\",\"token\":\"t1\"}" : "{}"))
      {
        var provider = new BFDefaultStatsProvider();
        provider.Initialize(Config("{'serverUrl':'" + server.Url + "','batchStatUploadsMaxWaitTime':1}"));
        BFStats.Initialize(provider);
        try
        {
          BFStats.RPGSessionID = "rpg1";
          BFStats.StartSession();
          for (int i = 0; i < 7; i++)
            BFStats.LogEvent("quest_step", i, 3, "q1", null, null, null);
          RunFramesUntil(() => server.Requests.Count == 3);

          var batches = server.Requests.Skip(1).Select(r => (Dictionary<string, object>)Json.Deserialize(r.Substring(r.IndexOf(' ') + 1))).ToList();
          Assert.Equal(new[] { 5, 2 }, batches.Select(b => ((List<object>)b["stats"]).Count));
          var last = (Dictionary<string, object>)((List<object>)batches[1]["stats"])[1];
          Assert.Equal("t1", batches[1]["token"]);
          Assert.Equal(6L, last["seq"]);
          Assert.Equal("6", last["v"]);
          Assert.Equal("rpg1", last["server_sid"]);
        }
        finally
        {
          BFStats.Cleanup();
        }
      }
    }

    [Fact]
    public void GuestLoginMakesANewGuestWhenTheCachedOneIsRefused()
    {
      int guests = 0;
      using (var server = new TestGame.LoopbackServer(path => path == "/account/create_guest_account"
        ? "{\"bfid\":\"" + Interlocked.Increment(ref guests) + "\",\"token\":\"tok\"}"
        : "{\"error\":\"Unauthorized\"}"))
      {
        const string keys = "'serverUrl':'{0}','client':'rpg','version':'1','platform':'android'";
        var section = string.Format(keys, server.Url);
        BFAuth.Initialize(Config("{" + section + ",'providers':{'bfguest':{" + section + "}}}"));
        BFAuth.DeleteCachedAuthData();

        BFLocalAuthData auth = null;
        BFAuth.AuthenticateGuestAuth((a, e) => auth = a);
        RunFramesUntil(() => auth != null);
        Assert.Equal("1", auth.bfid);

        auth = null;
        BFAuth.AuthenticateGuestAuth((a, e) => auth = a);
        RunFramesUntil(() => auth != null);
        Assert.Equal("2", auth.bfid);
        Assert.Equal("2", BFAuth.GetCachedAuthData("bfguest").bfid);
        Assert.Equal(new[] { "/account/create_guest_account", "/account/authenticate", "/account/create_guest_account" },
          server.Requests.Select(r => r.Split(' ')[0]));
        Assert.StartsWith("/account/authenticate version=1&platform=android&auth=", server.Requests.ElementAt(1));
      }
    }

    [Fact]
    public void TwoButtonAlertAnswersOnlyTheTappedButton()
    {
      BFPluginListener.Initialize();
      var tapped = new List<string>();
      UnityPlayerActivity.ChooseButton = (title, message, buttons) => 1;
      try
      {
        BFNativeAppUtility.Show2ButtonNativeAlert("Quit?", "Leave the game?", "Stay", () => tapped.Add("stay"), "Leave", () => tapped.Add("leave"));
        RunFramesUntil(() => tapped.Count > 0);
        PlayerLoop.RunFrame();
        Assert.Equal(new[] { "leave" }, tapped);
      }
      finally
      {
        UnityPlayerActivity.ChooseButton = (title, message, buttons) => 0;
      }
    }
  }
}
