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

    // A started game on the server at url, run by Hammer's frame (Pump); the player is bfid 0, the crown scoreboard event is on.
    static GameObject StartGame(string url)
    {
      TestGame.End();
      TestGame.StartGame(new RPGData {
        Strings = new Dictionary<string, LocalizedString> { { "guild_sort_by", new LocalizedString("By {0}") } },
        GlobalFunctions = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue>(new[] { F("elapsed_string", L(new LocalizedString("1h"))) }) },
        Guilds = new Dictionary<string, ProtoGuild> { { "guild_base", new ProtoGuild { Name = "guild_base", Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue>(new[] {
          F("name", new PropertyExpression("guild.external_values.name")), F("guild_id", new PropertyExpression("guild.external_values.gid")), F("guild_capacity", L(30)) }) } } } },
        Abilities = new Dictionary<string, ProtoAbility> { { "thunder_shout_1", Ability("thunder_shout_1") }, { "thunder_shout_2", Ability("thunder_shout_2") } } },
        before: sim =>
        {
          var crowns = new ProtoScheduledEvent { Name = "guild_crown_scoreboard", Duration = System.TimeSpan.FromDays(1),
            Scoreboards = new Dictionary<string, ProtoScoreboard> { { "group_board", new ProtoScoreboard { Name = "group_board", GroupLeaderboard = new ProtoLeaderboard() } } } };
          sim.Context.Set("get_event", new FuncValue(L(new ScheduledEvent(crowns, sim, new Dictionary<string, object> { { "scheduler_instance_id", "ev1" } })), null, null, null, sim.Context));
          EVVONEX.Hammer.Hammer.Session = new RPGSession(url);
          GuildManager.Instance = new OnlineGuildManager();
          FriendDataManager.Instance = new OnlineFriendDataManager();
        });
      return new GameObject("Game", typeof(Pump));
    }

    class Pump : MonoBehaviour
    {
      void Update() { EVVONEX.Hammer.Hammer.Session.FlushQueuedCommands(); EVVONEX.Hammer.Hammer.UX.Update(); }
    }

    static void Click(string path) { Assert.True(dfGUIManager.Find(path).DoClick()); PlayerLoop.RunFrame(); }
    static void Shows(string text) { TestGame.RunFramesUntil(() => dfGUIManager.RenderText().Contains(text)); }

    // The player's unnamed guild: the player leads it, Al is an officer, Bo a member, Cy is invited.
    const string Guild = "{\"gid\":5,\"name\":\"NAME\",\"members\":{\"0\":{\"rank\":0},\"2\":{\"rank\":2},\"3\":{\"rank\":1}},\"invites\":{\"4\":{\"fromBfid\":0,\"sent\":1000}},"
      + "\"social\":{\"2\":{\"bfid\":2,\"user\":{\"name\":\"Bo\"}},\"3\":{\"bfid\":3,\"user\":{\"name\":\"Al\"}},\"4\":{\"bfid\":4,\"user\":{\"name\":\"Cy\"}}}}";

    // The guild: the leader names the unnamed guild, sees the bonus ability, the roster with the crown board's scores, sorts it
    // by name, kicks, invites, mails the guild and cancels an invite; each reply shows.
    [Fact]
    public void GuildDialogRenamesListsSortsKicksInvitesMailsAndCancels()
    {
      var name = "";
      using (var server = new TestGame.LoopbackServer(path => path == "/game/guild/options" && (name = "Knights") == null ? null : path.StartsWith("/game/guild/") ? Guild.Replace("NAME", name)
        : path == "/game/event-group-leaderboard/players" ? "{\"board\":[{\"id\":2,\"score\":7},{\"id\":3,\"score\":9}]}" : path == "/game/friends/data" || path == "/game/profile" ? "{\"error\":\"notfound\"}" : "{}"))
      {
        var seen = server.Requests;
        var game = StartGame(server.Url);
        TestGame.RunFramesUntil(() => GuildManager.Instance.Guild != null);
        GuildDialog.InspectGuild(5);
        TestGame.RunFramesUntil(() => UIManager.Instance.TopDialog is GenericInputDialogWide w && w.IsShowing);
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
        TestGame.End(game);

        Assert.Contains("NameLabel (dfLabel) \"thunder_shout_1\"", bonus);
        Assert.Matches("SortButtonLabel \\(dfLabel\\) \"By guild_sort_name\"[^$]*\"Al\"[^$]*CrownsLabel \\(dfLabel\\) \"9\"[^$]*\"Bo\"[^$]*CrownsLabel \\(dfLabel\\) \"7\"", roster);
        Assert.Contains("NameLabel (dfLabel) \"Cy\"", pending);
        Assert.Equal(new[] { "/game/event-group-leaderboard/players event_id=ev1&sb_id=group_board&group_id=5", "/game/guild/options name=Knights", "/game/guild/remove bfid=3",
          "/game/guild/invite player=Dee", "/game/mail/send_guild subject=send_message_input_subject&body=Hi%20all", "/game/guild/uninvite bfid=4" },
          seen.Where(s => !s.StartsWith("/game/friends") && !s.StartsWith("/game/profile")).Skip(1));
      }
    }
  }
}
