using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Server;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  // The town as a user reaches it: the start on the game server's stand-in, the shipped data and the shipped views.
  [Collection("frame loop")]
  public class TownStartTests
  {
    // Town hub: each button opens its screen under its title, and back leaves the town taking taps again; the ad
    // offer shows in its box, with its button and label; the events button hides with no event to show.
    [Fact]
    public void EachTownButtonOpensItsScreenAndTheTownTakesTheNext()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("AdOfferButton"));
        var town = dfGUIManager.RenderText();
        var seen = new System.Collections.Generic.List<string>();
        foreach (var button in new[] { "ShopButton", "MailButton", "DailyRewardsButton", "FriendsButton", "PVEButton", "CraftButton", "CollectionButton", "TowerButton" })
        {
          Assert.True(dfGUIManager.Find("TownDialogAlt/" + button).DoClick());
          TestGame.RunFramesUntil(() => !(UIManager.Instance.TopDialog is TownDialogAlt) && UIManager.Instance.TopDialog.IsShowing);
          seen.Add(dfGUIManager.RenderText().Split('\n').First(l => l.StartsWith("  TitleLabel")).Trim());
          UIManager.Instance.TopDialog.OnHardwareBackButtonClicked();
          TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt);
        }
        TestGame.End(root);

        Assert.Contains("  PlayerPanel (dfPanel)", town);
        Assert.Contains("  AdOfferIconBox (dfPanel)\n    AdOfferIcon (dfTextureSprite) []\n    AdOfferButton (dfButton)\n    AdOfferLabel (dfLabel) \"50 free gold\"", town);
        Assert.DoesNotContain("EventsButton", town);
        Assert.Equal(new[] { "Shop", "Mail", "Daily rewards", "Friends", "Campaign", "Crafting", "Collection", "Tower" }.Select(t => "TitleLabel (dfLabel) \"" + t + "\""), seen);
      }
    }

    // A dead game server: the sign-in failure shows the game's error message instead of a blank screen.
    [Fact]
    public void AFailedSignInShowsTheErrorMessage()
    {
      string url;
      using (var server = new GameServer.LocalGameServer()) url = server.Url;
      EVVONEX.Auth.BFAuth.DeleteCachedAuthData();
      var root = TestGame.StartOn(url);
      TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is MessageBox && UIManager.Instance.TopDialog.IsShowing);
      var screen = dfGUIManager.RenderText();
      TestGame.End(root);

      Assert.Contains("TitleLabel (dfLabel) \"Error\"", screen);
      Assert.Contains("MessageLabel (dfLabel) \"Could not reach the game server.", screen);
    }

    // The server dropped the session: the town, back on top, signs in again and opens a new one; the reply that
    // tells of it is what raises the request.
    [Fact]
    public void TheTownOpensANewSessionWhenTheServerDroppedIt()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        var session = EVVONEX.Hammer.Hammer.Session;
        var old = session.SessionID;
        var stranger = new EVVONEX.Session.RPGSession(server.Url);
        bool answered = false;
        stranger.UserRequest(EVVONEX.Session.RPGSession.UserRequestType.Send, "/game/mail/unread_count", r => answered = true);
        TestGame.RunFramesUntil(() => answered);
        session.NewSessionRequested = true;
        Assert.True(dfGUIManager.Find("TownDialogAlt/MailButton").DoClick());
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is MailDialog);
        UIManager.Instance.TopDialog.OnHardwareBackButtonClicked();
        TestGame.RunFramesUntil(() => session.SessionID != old);
        TestGame.End(root);

        Assert.True(stranger.NewSessionRequested);
        Assert.False(session.NewSessionRequested);
      }
    }

    // A server-first command that the simulation refuses before it is sent is answered with the client error at once.
    [Fact]
    public void AServerFirstCommandRefusedBeforeSendingIsAnsweredAtOnce()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        Response answer = null;
        EVVONEX.Hammer.Hammer.UX.ProcessUserCommand(new NamedCommand("no_such_command") { ServerFirst = true }, null, r => answer = r);
        TestGame.End(root);

        Assert.Equal(Response.ErrorType.ClientError, answer.Error);
      }
    }

    // Specials: the data's timed offer shows under Specials with its count and time left; the accordion lists it, and a
    // tap on it displays it (display_offer), whose OK opens the shop.
    [Fact]
    public void SpecialsShowTheTimedOfferAndATapDisplaysIt()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        var town = dfGUIManager.RenderText();
        TestGame.Click("TownDialogAlt/SpecialsButton");
        TestGame.Click("LeftAccordionScroll/SpecialOfferIcon/Button");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Text (dfLabel) \"Stamina at a weekend price"));
        TestGame.Click("TutorialPopUp/Button");
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is ShopDialog);
        TestGame.End(root);

        Assert.Contains("SpecialsButton (dfButton)\n    SpecialsCountLabel (dfLabel) \"1\"\n    SpecialsTimerLabel (dfLabel) \"1h59m\"", town);
      }
    }

    // The day's three ads watched from the town's ad offer, just before midnight: each purchase's end reaches the town,
    // which then hides the offer; the new day's ad, watched in the shop, brings it back to the town.
    [Fact]
    public void TheAdOfferHidesAfterTheDaysAds()
    {
      using (var server = new GameServer.LocalGameServer { ClockOffset = System.DateTime.UtcNow.Date.AddDays(1) - System.DateTime.UtcNow - System.TimeSpan.FromSeconds(15) })
      {
        var root = TestGame.StartTown(server);
        for (long ads = 1; ads <= 3; ads++)
        {
          TestGame.Click("TownDialogAlt/AdOfferButton");
          TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.Player.ScriptGetAs("ads_watched_today", 0L) == ads);
        }
        TestGame.RunFramesUntil(() => !dfGUIManager.RenderText().Contains("AdOfferIconBox"));
        TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.Player.ScriptGetAs("ads_watched_today", 3L) == 0);
        TestGame.Click("TownDialogAlt/ShopButton");
        TestGame.Click("ShopDialog/ad_gold");
        TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.Player.ScriptGetAs("ads_watched_today", 0L) == 1);
        UIManager.Instance.TopDialog.OnHardwareBackButtonClicked();
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt && dfGUIManager.RenderText().Contains("AdOfferIcon (dfTextureSprite) [ad_gold]"));
        TestGame.End(root);
      }
    }

    // A tip shows no account button unless asked to: the button sits in its sprite, hidden with it.
    [Fact]
    public void ATipHasNoDeadAccountButton()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        TestGame.Click("TownDialogAlt/GuideButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("Title (dfLabel) \"Welcome to town\""));
        var tip = dfGUIManager.RenderText();
        TestGame.End(root);

        Assert.DoesNotContain("I have an account", tip);
      }
    }

    // Inspectors: a script reads a label's text, its dialog, a progress bar's value and a sprite's sprite on the
    // hero card (its title, the data's tier bar, its element); in the name input it writes the text box's text, which the wide
    // box clips to its 20 letters; the name confirmed is the player's.
    [Fact]
    public void ScriptsReadAndWriteTheControlsOfTheHeroCardAndTheNameInput()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        TestGame.Click("TownDialogAlt/CollectionButton");
        TestGame.Click("RPGCharacterCollection/ItemsPanel/Hero");
        TestGame.RunFramesUntil(() => dfGUIManager.Find("RPGCharacterCard/FrontBar") != null);
        var context = new Context();
        context.Set("label", dfGUIManager.Find("RPGCharacterCard/TitleLabel"));
        context.Set("bar", dfGUIManager.Find("RPGCharacterCard/FrontBar"));
        context.Set("sprite", dfGUIManager.Find("RPGCharacterCard/Element/AtlasSprite"));
        var card = new[] { "label.text", "bar.value", "sprite.sprite" }.Select(k => new PropertyExpression(k).Evaluate(context))
          .Select(v => v is EVVONEX.Core.Values.IGettable g ? g.Get() : v).ToList();
        var dialog = new PropertyExpression("label.dialog").Evaluate(context) == UIManager.Instance.TopDialog;
        Input.PressKey(KeyCode.Escape);
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is RPGCharacterCollection);
        Input.PressKey(KeyCode.Escape);
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is TownDialogAlt && UIManager.Instance.TopDialog.IsFocused);
        TestGame.Click("TownDialogAlt/GuideButton");
        TestGame.Click("TutorialPopUp/Button");
        TestGame.RunFramesUntil(() => dfGUIManager.Find("GenericInputDialogWide/TextBox") != null);
        context.Set("box", dfGUIManager.Find("GenericInputDialogWide/TextBox"));
        new PropertyExpression("box.text").EvaluateAs<EVVONEX.Core.Values.IValue<string>>(context).Set("Bartholomew the Bold Knight");
        TestGame.Click("GenericInputDialogWide/ConfirmButton");
        TestGame.RunFramesUntil(() => Hammer.Hammer.Sim.Player.HasName);
        var name = Hammer.Hammer.Sim.Player.Name;
        TestGame.End(root);

        Assert.Equal(new object[] { "Knight", 60f, "fire" }, card);
        Assert.True(dialog);
        Assert.Equal("Bartholomew the Bold", name);
      }
    }

    // Achievements: claiming the Guild Hall's welcome gift unlocks "Town visitor" (its points and toaster); a card of the
    // profile's awards (Town visitor's) opens the list of the data's achievements, that one marked and dated.
    [Fact]
    public void AnActionUnlocksAnAchievementThatTheProfileLists()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartTown(server);
        TestGame.Click("TownDialogAlt/GuideButton");
        TestGame.Click("TutorialPopUp/Button");
        TestGame.RunFramesUntil(() => dfGUIManager.Find("GenericInputDialogWide/TextBox") != null);
        ((dfTextbox)dfGUIManager.Find("GenericInputDialogWide/TextBox")).EnterText("Ann");
        TestGame.Click("guild_hall_welcome/OkButton");
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("AchievementNameLabel (dfLabel) \"Town visitor\""));
        var points = Hammer.Hammer.Sim.Player.ScriptGetAs("achievement_points", 0L);
        TestGame.Click("TownDialogAlt/PlayerPanel");
        TestGame.Click("PlayerProfileDialog/Achievement1");
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is AchievementsDialog && UIManager.Instance.TopDialog.IsShowing);
        var list = dfGUIManager.RenderText();
        TestGame.End(root);

        Assert.Equal(10L, points);
        Assert.Contains("Achievement4200 (dfButton) \"> Town visitor " + System.DateTime.UtcNow.ToShortDateString() + "\"", list); // its card's, done that day
      }
    }

    // The heroes the player gains as a game starts each show their token toaster.
    [Fact]
    public void AGainedHeroShowsItsTokenToaster()
    {
      using (var server = new GameServer.LocalGameServer())
      {
        var root = TestGame.StartOn(server.Url);
        TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains("TokenToaster"));
        var screen = dfGUIManager.RenderText();
        TestGame.End(root);

        Assert.Contains("NameLabel (dfLabel) \"Knight\"", screen);
        Assert.Contains("NameLabel (dfLabel) \"Mage\"", screen);
      }
    }
  }
}
