using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Values;
using EVVONEX.Guilds;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Session;
using UnityEngine;
using Xunit;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class GuildScreenTests
  {
    static Expression L(object v) => new LiteralExpression(v);
    static KeyValuePair<string, IProtoValue> F(string name, Expression exp) => new KeyValuePair<string, IProtoValue>(name, new ProtoFunc { Name = name, Exp = exp });
    static ProtoAbility Ability(string name) => new ProtoAbility { Name = name, UX = new ProtoUX { Name = name, FriendlyName = new LocalizedString(name), Description = new LocalizedString(name) } };

    // A started game on the server at url, run by Hammer's frame (Pump); the player (bfid 0) has the gold, guild_create costs 100,
    // the crown scoreboard event is on.
    static GameObject StartGame(string url, long gold)
    {
      while (UIManager.Instance.TopDialog != null) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog); // another test's town would poll this server
      foreach (var town in Object.FindObjectsOfType<TownDialogAlt>()) Object.Destroy(town.gameObject);
      PlayerLoop.RunFrame();
      RPGData.LoadedData = new RPGData { ProtoSimObjects = new Dictionary<int, ProtoSimObject>(), PlayerRanks = new List<ProtoRank> { new ProtoRank() },
        Strings = new Dictionary<string, LocalizedString> { { "guild_create_with_price", new LocalizedString("Create for {0}") }, { "guild_sort_by", new LocalizedString("By {0}") } },
        GlobalFunctions = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue>(new[] { F("elapsed_string", L(new LocalizedString("1h"))) }) },
        RPGSimCommands = new Dictionary<string, ProtoCommand> { { "guild_create", new ProtoCommand { Name = "guild_create", Costs = new List<Cost> { new Cost { Resource = new PropertyExpression("gold"), Amount = L(100L) } } } } },
        Guilds = new Dictionary<string, ProtoGuild> { { "guild_base", new ProtoGuild { Name = "guild_base", Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue>(new[] {
          F("name", new PropertyExpression("guild.external_values.name")), F("guild_id", new PropertyExpression("guild.external_values.gid")), F("guild_capacity", L(30)) }) } } } },
        Abilities = new Dictionary<string, ProtoAbility> { { "thunder_shout_1", Ability("thunder_shout_1") }, { "thunder_shout_2", Ability("thunder_shout_2") } } };
      var sim = new RPGSim();
      new Player(new ProtoPlayer { Name = "player", UX = new ProtoUX { Name = "player", Values = new ProtoValueCollection() } }, sim);
      var value = new VarValue<long>(gold);
      value.Init(new ProtoIntValue { Name = "gold", Params = new Dictionary<string, Expression> { { "shop_items", L(new List<ProtoShopItem> { new ProtoShopItem { Name = "gold_pack", FriendlyNameDirect = new LocalizedString("Gold pack"), PurchaseAction = new ProtoAction() } }) } } }, sim.Context);
      sim.Context.Set("gold", value);
      var crowns = new ProtoScheduledEvent { Name = "guild_crown_scoreboard", Duration = System.TimeSpan.FromDays(1),
        Scoreboards = new Dictionary<string, ProtoScoreboard> { { "group_board", new ProtoScoreboard { Name = "group_board", GroupLeaderboard = new ProtoLeaderboard() } } } };
      sim.Context.Set("get_event", new FuncValue(L(new ScheduledEvent(crowns, sim, new Dictionary<string, object> { { "scheduler_instance_id", "ev1" } })), null, null, null, sim.Context));
      EVVONEX.Hammer.Hammer.Session = new RPGSession(url);
      GuildManager.Instance = new OnlineGuildManager();
      FriendDataManager.Instance = new OnlineFriendDataManager();
      EVVONEX.Hammer.Hammer.StartGame(sim);
      EVVONEX.Hammer.Hammer.UX.PlayerUX.Values.Add("filter_cost_shop_items", new FuncValue(new PropertyExpression("items"), new Dictionary<string, Expression> { { "items", null } }, null, null, sim.Context));
      return new GameObject("Game", typeof(Pump));
    }

    class Pump : MonoBehaviour
    {
      void Update() { EVVONEX.Hammer.Hammer.Session.FlushQueuedCommands(); EVVONEX.Hammer.Hammer.UX.Update(); }
    }

    static void EndGame(GameObject game)
    {
      while (UIManager.Instance.TopDialog != null) UIManager.Instance.PopDialog(UIManager.Instance.TopDialog);
      UIManager.Instance.HideConnectingPopUp();
      Object.Destroy(game);
      PlayerLoop.RunFrame();
      EVVONEX.Hammer.Hammer.Session = null;
    }

    static void Click(string path) { Assert.True(dfGUIManager.Find(path).DoClick()); PlayerLoop.RunFrame(); }
    static void Shows(string text) { SessionTests.RunFramesUntil(() => dfGUIManager.RenderText().Contains(text)); }

    // The player's unnamed guild: the player leads it, Al is an officer, Bo a member, Cy is invited.
    const string Guild = "{\"gid\":5,\"name\":\"NAME\",\"members\":{\"0\":{\"rank\":0},\"2\":{\"rank\":2},\"3\":{\"rank\":1}},\"invites\":{\"4\":{\"fromBfid\":0,\"sent\":1000}},"
      + "\"social\":{\"2\":{\"bfid\":2,\"user\":{\"name\":\"Bo\"}},\"3\":{\"bfid\":3,\"user\":{\"name\":\"Al\"}},\"4\":{\"bfid\":4,\"user\":{\"name\":\"Cy\"}}}}";

    // No guild yet: the entry screen says so and routes to the search (and back).
    [Fact]
    public void CreateOrSearchOffersBothWays()
    {
      UIManager.Instance.PushDialog<GuildCreateOrSearchDialog>();
      PlayerLoop.RunFrame();
      var screen = dfGUIManager.RenderText();
      Click("GuildCreateOrSearchDialog/SearchButton");
      var top = UIManager.Instance.TopDialog;
      Click("GuildSearchDialog/CloseButton");
      Click("GuildCreateOrSearchDialog/CloseButton");

      Assert.Contains("TitleLabel (dfLabel) \"guild_not_in\"", screen);
      Assert.DoesNotContain("PendingLabel", screen);
      Assert.IsType<GuildSearchDialog>(top);
      Assert.Null(UIManager.Instance.GetTopDialog<GuildCreateOrSearchDialog>());
    }

    // Short of gold, Create offers the mini shop (closing it is an error); with the gold it pays, creates, syncs and opens the guild.
    [Fact]
    public void CreateOffersTheShopWhenShortThenPaysCreatesAndOpensTheGuild()
    {
      var seen = new ConcurrentQueue<string>();
      string url;
      using (SessionTests.Serve(seen, path => path == "/game/guild/load" && seen.Count > 2 ? Guild.Replace("NAME", "") : path == "/game/guild/load" ? "{\"error\":\"notfound\"}" : "{}", out url))
      {
        var game = StartGame(url, 50);
        UIManager.Instance.PushDialog<GuildCreateOrSearchDialog>();
        PlayerLoop.RunFrame();
        Click("GuildCreateOrSearchDialog/CreateButton");
        Click("GuildCreateDialog/CreateButton");
        var shop = dfGUIManager.RenderText();
        Click("MiniShopDialog/CloseButton");
        var error = dfGUIManager.RenderText();
        EVVONEX.Hammer.Hammer.Sim.Context.ScriptGetAs<VarValue<long>>("gold").Set(150);
        Click("GuildCreateDialog/CreateButton");
        SessionTests.RunFramesUntil(() => UIManager.Instance.GetTopDialog<GuildDialog>()?.IsShowing == true);
        var gold = EVVONEX.Hammer.Hammer.Sim.Context.ScriptGetAs<VarValue<long>>("gold").Get();
        var created = UIManager.Instance.GetTopDialog<GuildCreateOrSearchDialog>();
        EndGame(game);

        Assert.Contains("CreateLabel (dfLabel) \"Create for [sprite ] [color red]100[/color]\"", shop);
        Assert.Contains("ResourceLabel (dfLabel) \"50\"", shop);
        Assert.Contains("(dfButton) \"Gold pack  \"", shop);
        Assert.Contains("ErrorLabel (dfLabel) \"guild_error_creating\"", error);
        Assert.Equal(50L, gold);
        Assert.Null(created);
        var paths = seen.Select(s => s.Split(' ')[0]).Where(s => !s.StartsWith("/game/friends") && s != "/game/profile").ToList();
        paths.Remove("/game/guild/load"); // the start's
        Assert.Equal(new[] { "/game/command", "/game/guild/load", "/game/event-group-leaderboard/players" }, paths);
      }
    }

    // The guild: the leader names the unnamed guild, sees the bonus ability, the roster with the crown board's scores, sorts it
    // by name, kicks, invites, mails the guild and cancels an invite; each reply shows.
    [Fact]
    public void GuildDialogRenamesListsSortsKicksInvitesMailsAndCancels()
    {
      var seen = new ConcurrentQueue<string>();
      string url;
      var name = "";
      using (SessionTests.Serve(seen, path => path == "/game/guild/options" && (name = "Knights") == null ? null : path.StartsWith("/game/guild/") ? Guild.Replace("NAME", name)
        : path == "/game/event-group-leaderboard/players" ? "{\"board\":[{\"id\":2,\"score\":7},{\"id\":3,\"score\":9}]}" : path == "/game/friends/data" || path == "/game/profile" ? "{\"error\":\"notfound\"}" : "{}", out url))
      {
        var game = StartGame(url, 0);
        SessionTests.RunFramesUntil(() => GuildManager.Instance.Guild != null);
        GuildDialog.InspectGuild(5);
        SessionTests.RunFramesUntil(() => UIManager.Instance.TopDialog is GenericInputDialogWide w && w.IsShowing);
        ((dfTextbox)dfGUIManager.Find("GenericInputDialogWide/TextBox")).EnterText("Knights");
        Shows("GuildName (dfLabel) \"Knights\"");
        var bonus = dfGUIManager.RenderText();
        Click("GuildDialog/RosterButton");
        Click("GuildDialog/SortButton");
        var roster = dfGUIManager.RenderText();
        Click("GuildDialog/KickButton");
        Click("MessageBox/OkButton");
        Shows("\"guild_kick_confirm\"");
        Click("GuildDialog/InviteButton");
        ((dfTextbox)dfGUIManager.Find("GenericInputDialog/TextBox")).EnterText("Dee");
        Shows("\"invite_sent\"");
        Click("GuildDialog/SendMailButton");
        ((dfTextbox)dfGUIManager.Find("SendMessageDialog/MessageTextBox")).Text = "Hi all";
        Click("SendMessageDialog/SendButton");
        Shows("\"send_message_sent\"");
        Click("GuildDialog/PendingButton");
        var pending = dfGUIManager.RenderText();
        Click("GuildDialog/CancelButton");
        Click("MessageBox/OkButton");
        Shows("\"guild_invite_cancel\"");
        EndGame(game);

        Assert.Contains("NameLabel (dfLabel) \"thunder_shout_1\"", bonus);
        Assert.Matches("SortButtonLabel \\(dfLabel\\) \"By guild_sort_name\"[^$]*\"Al\"[^$]*CrownsLabel \\(dfLabel\\) \"9\"[^$]*\"Bo\"[^$]*CrownsLabel \\(dfLabel\\) \"7\"", roster);
        Assert.Contains("NameLabel (dfLabel) \"Cy\"", pending);
        Assert.Equal(new[] { "/game/event-group-leaderboard/players event_id=ev1&sb_id=group_board&group_id=5", "/game/guild/options name=Knights", "/game/guild/remove bfid=3",
          "/game/guild/invite player=Dee", "/game/mail/send_guild subject=send_message_input_subject&body=Hi%20all", "/game/guild/uninvite bfid=4" },
          seen.Where(s => !s.StartsWith("/game/friends") && !s.StartsWith("/game/profile")).Skip(1));
      }
    }

    // Friends: a player's data is fetched once (then cached); the friend card invites them and closes; the friend button offers
    // removal for a friend and shows the invite as pending.
    [Fact]
    public void FriendCardInvitesAndTheFriendButtonFollowsTheStatus()
    {
      var seen = new ConcurrentQueue<string>();
      string url;
      using (SessionTests.Serve(seen, path => path == "/game/friends/data" ? "{\"bfid\":2,\"user\":{\"name\":\"Bo\",\"rank\":9}}"
        : path == "/game/friends/list" ? "{\"friends\":[{\"bfid\":3,\"user\":{\"name\":\"Al\"}}]}" : "{}", out url))
      {
        var game = StartGame(url, 0);
        var sim = EVVONEX.Hammer.Hammer.Sim;
        sim.Player.Values.Add("total_friend_capacity", new VarValue<int>(10));
        PlayerFriendData bo = null, again = null;
        FriendDataManager.Instance.GetFriendData(2, d => bo = d, null);
        SessionTests.RunFramesUntil(() => bo != null && sim.PlayerFriendList.Friends.Count == 1);
        FriendDataManager.Instance.GetFriendData(2, d => again = d, null);
        var social = new SocialMediator(sim.Player, sim.PlayerFriendList, sim.IgnoreList, EVVONEX.Hammer.Hammer.Session);
        UIManager.Instance.PushDialog<FriendItemDialog>(new FriendItemDialog.SetupState { Sim = sim, FriendResolver = social, FriendData = bo });
        PlayerLoop.RunFrame();
        Click("FriendItemDialog/InviteButton");
        Shows("\"invite_sent\"");
        var closed = UIManager.Instance.TopDialog;
        var button = new GameObject("FriendButton", typeof(dfPanel)).GetComponent<dfPanel>().AddControl<dfButton>();
        new FriendButtonViewController(button, button.AddControl<dfLabel>(), 3, social, sim);
        new FriendButtonViewController(button, button.AddControl<dfLabel>(), 2, social, sim);
        var labels = button.Controls.ConvertAll(c => ((dfLabel)c).Text);
        Object.Destroy(button.Parent.gameObject);
        EndGame(game);

        Assert.Same(bo, again);
        Assert.Equal("Bo", bo.Name);
        Assert.Null(closed);
        Assert.Equal(new[] { "remove_friend_button", "dialog_friends_already_invited" }, labels);
        Assert.Equal(new[] { "/game/friends/data bfid=2", "/game/friends/invite bfid=2" }, seen.Where(s => !s.StartsWith("/game/guild") && !s.StartsWith("/game/friends/list") && !s.EndsWith("bfid=0")));
      }
    }
  }
}
