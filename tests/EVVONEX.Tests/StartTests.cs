using System.Linq;
using EVVONEX.Core.BFScript;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class StartTests
  {
    // The start as run: Hammer on the game server's stand-in makes this device's guest and opens the session with it, shows the
    // title from the shipped data; a tap opens the town, whose "main menu shown" stat goes out under the game session.
    [Fact]
    public void StartSignsInAsGuestShowsTheTitleAndATapOpensTheTown()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        EVVONEX.Auth.BFAuth.DeleteCachedAuthData();
        var root = TestGame.StartOn(server.Url);
        TestGame.RunFramesUntil(() => dfGUIManager.Find("TitleDialog/TapToPlayLabel") != null);
        var title = dfGUIManager.RenderText();
        Assert.True(dfGUIManager.Find("TitleDialog/TapToPlayLabel").DoClick());
        TestGame.RunFramesUntil(() => server.Stats.Any(s => (string)s["n"] == "main_menu"));
        var screen = dfGUIManager.RenderText();
        var session = EVVONEX.Hammer.Hammer.Session.SessionID;
        var guest = EVVONEX.Auth.BFAuth.GetCachedAuthData("bfguest");
        TestGame.End(root);

        Assert.Contains("TapToPlayLabel (dfLabel) \"Tap to play\"", title);
        Assert.Contains("  ShopButton (dfButton)", screen);
        Assert.DoesNotContain("TitleDialog", screen);
        Assert.Equal("bfguest", guest.provider);
        Assert.NotNull(guest.bfid);
        Assert.NotNull(session);
        Assert.Equal(session, server.Stats.First(s => (string)s["n"] == "main_menu")["server_sid"]);
      }
    }

    // Rave login from the town: the data's Link account button binds the guest to the social account, which is the
    // account already playing: the session reopens under it, the game and its one town stay; the next start on
    // the device signs in through the social account, as the same player.
    [Fact]
    public void LinkAccountKeepsTheGameAndItsTown()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        var sim = EVVONEX.Hammer.Hammer.Sim;
        var session = EVVONEX.Hammer.Hammer.Session.SessionID;
        Assert.True(dfGUIManager.Find("TownDialogAlt/LinkAccountButton").DoClick());
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Session.SessionID != session);
        TestGame.Frames(5);
        var bfid = EVVONEX.Hammer.Hammer.Session.BFID;
        var towns = UnityEngine.Object.FindObjectsOfType<TownDialogAlt>().Length;
        var top = UIManager.Instance.TopDialog;
        var playing = EVVONEX.Hammer.Hammer.Sim;
        TestGame.End(root);
        var linked = EVVONEX.Auth.BFAuth.GetCachedAuthData("rave");
        root = TestGame.StartTown(server, returning: true);
        var next = EVVONEX.Hammer.Hammer.Session.BFID;
        TestGame.End(root);

        Assert.Equal(long.Parse(linked.bfid), bfid);
        Assert.Equal(bfid, next);
        Assert.Same(sim, playing);
        Assert.Equal(1, towns);
        Assert.IsType<TownDialogAlt>(top);
      }
    }

    // A returning player finds the game as left: the day's reward claimed (gold 125) is still claimed at the
    // next start on the same device and server.
    [Fact]
    public void AReturningPlayerFindsTheGameAsLeft()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        TestGame.RunFramesUntil(() => EVVONEX.Hammer.Hammer.Sim.Player.EligableForAnyDailyReward);
        TestGame.Click("TownDialogAlt/DailyRewardsButton");
        TestGame.Click("DailyRewardDialog/ClaimButton");
        TestGame.RunFramesUntil(() => !EVVONEX.Hammer.Hammer.Sim.Player.EligableForAnyDailyReward);
        TestGame.Quit(root);
        root = TestGame.StartTown(server, returning: true);
        var gold = EVVONEX.Hammer.Hammer.Sim.Player.ScriptGetAs<long>("gold");
        TestGame.Click("TownDialogAlt/DailyRewardsButton");
        var rewards = dfGUIManager.RenderText();
        TestGame.End(root);

        Assert.Equal(125L, gold);
        Assert.Contains("ClaimButton (dfButton) \"Claim\" disabled", rewards);
      }
    }

    // With no game server named, the start fails to sign in as against an unreachable one, and no game starts.
    [Fact]
    public void NoServerNamedShowsTheConnectionError()
    {
      EVVONEX.Auth.BFAuth.DeleteCachedAuthData();
      var root = TestGame.StartOn(null);
      TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Could not reach the game server"));
      var screen = dfGUIManager.RenderText();
      TestGame.End(root);

      Assert.DoesNotContain("TitleDialog", screen);
    }

    // Back in the town after a raid, its raid count shows the ticket spent.
    [Fact]
    public void TheTownCountsTheRaidSpentWhenBackOnTop()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        foreach (var path in new[] { "TownDialogAlt/MyDungeonButton", "RPGDungeonRoomView/RaidButton", "ChoosePvPDungeon/OpponentPanel/OpponentBanner(Clone)/ScoutButton", "ScoutPvPDungeonDialog/ItemsPanel/AttackButton" })
        {
          TestGame.RunFramesUntil(() => dfGUIManager.Find(path) != null);
          Assert.True(dfGUIManager.Find(path).DoClick());
        }
        TestGame.RunFramesUntil(() => dfGUIManager.Find("PVPResultsDialog") != null);
        while (!(UIManager.Instance.TopDialog is TownDialogAlt)) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
        UnityEngine.PlayerLoop.RunFrame();
        var town = dfGUIManager.RenderText();
        TestGame.End(root);

        Assert.Contains("MyDungeonRaidsLabel (dfLabel) \"2\"", town);
      }
    }
  }
}
