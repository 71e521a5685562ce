using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Ads;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.Guilds;
using EVVONEX.Hammer;
using EVVONEX.PELMEVEL.Mail;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Purchase;
using Xunit;
using Record = EVVONEX.Tests.TestGame.Record;

namespace EVVONEX.Tests
{
  [Collection("frame loop")]
  public class RulesTests
  {
    static Expression L(object v) => new LiteralExpression(v);
    static Expression P(string path) => new PropertyExpression(path);

    static RPGSim NewSim(RPGData data)
    {
      data.ProtoSimObjects = new Dictionary<int, ProtoSimObject> { { 1, new ProtoPlayer { Name = "player", ProtoID = 1 } } };
      return RPGSim.Create(data, DateTime.UtcNow);
    }

    // An action found by ID runs with its params or is refused; sent by the UX, a server-first one runs once the server accepts it.
    [Fact]
    public void AnonymousActionRunsByIdWithItsParamsOrThrows()
    {
      var seen = new List<object>();
      var act = new ProtoCommand { Name = "gift", ServerFirst = P("first"), ActionRequirement = new Requirement { Expression = P("ok") }, Effects = new List<Effect> { new Record { Seen = seen, What = P("n") } } };
      var sim = NewSim(new RPGData { AnonymousSimActions = new Dictionary<int, ProtoCommand> { { 7, act } } });
      sim.ProcessCommand(new AnonymousActionCommand(7, new Dictionary<string, object> { { "ok", true }, { "n", 3 }, { "first", false } }));
      Assert.Equal(new object[] { 3 }, seen);
      Assert.Throws<InvalidOperationException>(() => sim.ProcessCommand(new AnonymousActionCommand(7, new Dictionary<string, object> { { "ok", false }, { "n", 4 } })));
      Assert.Throws<InvalidOperationException>(() => sim.ProcessCommand(new AnonymousActionCommand(8)));
      Assert.Single(seen);

      using (var server = new TestGame.LoopbackServer(path => "{}"))
      {
        var ux = new RPGUX(sim, new EVVONEX.Session.RPGSession(server.Url));
        new SimActionEffect { ID = 7, Params = new Dictionary<string, Expression> { { "ok", L(true) }, { "n", L(5) }, { "first", L(true) } } }.Execute(ux.Context);
        ux.Manager.Update();
        Assert.Single(seen);
        ux.Session.FlushQueuedCommands();
        TestGame.RunFramesUntil(() => seen.Count == 2);
      }
    }


    // The client decodes "modify_shared_values" into the locked key, then the operation runs on the stored base64 record:
    // it writes the record back when its requirement holds, and reports the requirement's message when it does not.
    [Fact]
    public void SharedValueOperationDecodesItsLockAndRunsOnTheStoredRecord()
    {
      var schema = new ProtoValueCollection { SharedSchemaID = 5, SharedKey = L("bank_1"), SharedLifetime = L(TimeSpan.FromSeconds(90)),
        Values = new Dictionary<string, IProtoValue> { { "gold", new ProtoIntValue { Name = "gold", Value = L(0L) } } } };
      var op = new ProtoSharedValueOperation { ID = 1, Name = "withdraw", Lock = new Dictionary<string, Expression> { { "bank", P("bank") } },
        Requirements = new List<Requirement> { new Requirement { Expression = new FunctionExpression(P("greater_than_or_equal_to"), new[] { P("bank.gold"), P("amount") }), Message = new EVVONEX.Core.Localization.LocalizedString("short") } },
        Effects = new List<Effect> { new AddEffect { Value = P("bank.gold"), Amount = new FunctionExpression(P("neg"), new[] { P("amount") }) } } };
      var sim = NewSim(new RPGData { SharedValueCollections = new ProtoValueCollectionsByID { { 5, schema } } });
      var bank = new ValueCollection();
      bank.Initialize(schema, sim.Context);
      sim.Context.Set("bank", bank);
      var loaded = RPGData.LoadedData;
      RPGData.LoadedData = sim.ProtoData;
      try
      {
        Dictionary<string, object> decoded = null;
        sim.AddSubscriber("modify_shared_state", new EventAction(sim, (s, e) => decoded = ((NamedEvent)e).Params));
        new ModifySharedValuesEffect { Operation = op, Params = new Dictionary<string, Expression> { { "amount", L(3) } } }.Execute(sim.Context);
        Assert.Equal(90, ((Dictionary<string, int>)decoded["lock"])["bank_1"]);
        Assert.Equal("bank", ((Dictionary<string, string>)decoded["names"])["bank_1"]);

        var record = BFSerializer.SerializeAndBase64Encode(SerializableTypes.Instance, new Dictionary<string, object> { { "gold", 5L } });
        var result = op.Execute(decoded, new Dictionary<string, object> { { "bank_1", record } }, new Dictionary<string, object>());
        Assert.False((bool)result["failed"]);
        record = (string)((Dictionary<string, object>)result["modified"])["bank_1"];
        Assert.Equal(2L, Convert.ToInt64(BFDeserializer.Base64DecodeAndDeserialize<Dictionary<string, object>>(SerializableTypes.Instance, record)["gold"]));
        result = op.Execute(decoded, new Dictionary<string, object> { { "bank_1", record } }, new Dictionary<string, object>());
        Assert.True((bool)result["failed"]);
        Assert.False(result.ContainsKey("modified"));
        Assert.Equal("{\"shared_value_error\": {\"op\": \"withdraw\", \"errors\": [\"short\"]}}", LiteralExpression.Print(result["results"]));
      }
      finally
      {
        RPGData.LoadedData = loaded;
      }
    }
  
    static ProtoFunc Func(Expression exp, params string[] args) => new ProtoFunc { Exp = exp, Args = args.ToDictionary(a => a, a => (Expression)null) };

    // A server's guild tournament mail: read, formatted and its loot listed by its tournament's scripts; claimed through
    // "process_mail" (the command then goes to the server as BF base64: its JSON payload's lists must serialize).
    [Fact]
    public void TournamentMailIsFormattedListsItsLootAndIsClaimedOnce()
    {
      var seen = new List<object>();
      var tournament = new ProtoGuildTournament { Name = "t1", Icon = "cup", GetMessageSubjectFunc = Func(P("payload.rank"), "payload", "tournament"),
        PositionRewards = new Dictionary<string, ProtoGuildPositionReward> { { "top", new ProtoGuildPositionReward { Rewards = new RandomTable { Items = new List<RandomItem> { new RandomItem { Name = "gem" } } } } } },
        GetRewardRewardsFunc = Func(new FunctionExpression(P("tournament.position_rewards.top.rewards.potential"), new Expression[0]), "payload", "tournament") };
      var sim = NewSim(new RPGData { PvpGuildTournaments = new Dictionary<string, ProtoGuildTournament> { { "t1", tournament } },
        RPGSimCommands = new Dictionary<string, ProtoCommand> { { "process_mail", new ProtoCommand { Name = "process_mail", Effects = new List<Effect> { new Record { Seen = seen, What = P("message.gifts") } } } } } });
      sim.Context.Set("should_process_mail", Func(new FunctionExpression(P("not"), new[] { P("mail.read") }), "mail").CreateValueInstance(sim.Context, null, null));
      var loaded = RPGData.LoadedData;
      RPGData.LoadedData = sim.ProtoData;
      try
      {
        var mail = MailMessage.LoadFromJson("{\"msgid\":\"m1\",\"type\":\"guild_tournament\",\"sent\":1000,\"to\":\"7\",\"from\":{\"bfid\":0,\"user\":\"x\"},\"id\":\"t1\",\"rank\":2,\"gifts\":[{\"gold\":5}]}");
        mail.Format(sim.Context);
        Assert.Equal(new[] { "2", "cup" }, new[] { mail.Subject, mail.From.Icon });
        Assert.Equal("gem", mail.GetGuildTournamentLoot(sim.Context).Single()["name"]);
        Assert.True(mail.ShouldProcess(sim.Context));

        Hammer.Hammer.UX = new RPGUX(sim, null);
        var context = new Context(Hammer.Hammer.UX.Context);
        context.Set("mail", mail);
        context.Set("event_dispatcher", sim);
        int consumed = 0;
        sim.AddSubscriber("internal_mail_consumed", new EventAction(sim, (s, e) => consumed++));
        new ConsumeInternalMailEffect { MessageExpression = P("mail") }.Execute(context);
        Hammer.Hammer.UX.Manager.Update();
        Assert.Equal(1, consumed);
        Assert.Equal(mail.Gifts, seen.Single());
        Assert.False(mail.ShouldProcess(sim.Context));
        var sent = BFDeserializer.Base64DecodeAndDeserialize<NamedCommand>(SerializableTypes.Instance, BFSerializer.SerializeAndBase64Encode(SerializableTypes.Instance, new NamedCommand("process_mail", "message", mail)));
        Assert.Equal(5L, ((List<object>)((MailMessage)sent.Params["message"]).Payload["gifts"]).Cast<Dictionary<string, object>>().Single()["gold"]);
      }
      finally
      {
        RPGData.LoadedData = loaded;
        Hammer.Hammer.UX = null;
      }
    }
  
    // A quest completes at its denominator; eligible rewards expire; a daily reset defaults to the game day's end; a
    // scheduled event parsed from the server runs its start and end effects in its window; notifications in the future are kept until cancelled.
    [Fact]
    public void QuestsRewardsScheduledEventsAndNotificationsFollowTheSimClock()
    {
      var seen = new List<object>();
      var sim = NewSim(new RPGData());
      var t0 = sim.Now;
      var quest = new Quest(new ProtoQuest { Name = "q", Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue> {
        { "progress_denominator", new ProtoIntValue { Name = "progress_denominator", Value = L(3L) } }, { "complete", new ProtoBoolValue { Name = "complete", Value = L(false) } } } } }, sim.Player);
      var progress = new IncrementQuestProgressEffect { Quest = L(quest), Amount = L(2) };
      progress.Execute(sim.Context);
      Assert.False(quest.IsComplete);
      progress.Execute(sim.Context);
      Assert.Equal(3, quest.ObjectiveProgress);
      Assert.True(quest.IsComplete);

      new AddEligibleRewardEffect { Expiration = L(t0.AddHours(1)), EventName = L("a") }.Execute(sim.Context);
      new AddEligibleRewardEffect { Expiration = L(t0.AddHours(5)), EventName = L("b") }.Execute(sim.Context);
      new UpdateNextDailyResetTimeEffect().Execute(sim.Context);
      Assert.Equal(t0 + sim.GameDayRemaining, sim.Player.GetNextDailyResetTime());

      var proto = new ProtoScheduledEvent { Name = "double_xp", Effects = new Dictionary<string, ProtoEffect> {
        { "start", new ProtoEffect { Effects = new List<Effect> { new Record { Seen = seen, What = L("start") } } } }, { "end", new ProtoEffect { Effects = new List<Effect> { new Record { Seen = seen, What = L("end") } } } } } };
      var ms = (long)(t0.AddHours(1) - new DateTime(1970, 1, 1)).TotalMilliseconds;
      SchedulerEntry entry;
      Assert.True(SchedulerEntry.TryParse(new Dictionary<string, object> { { "id", "s1" }, { "absStart", ms }, { "absEnd", ms + 7200000L } }, proto, null, out entry, null));
      var live = (ScheduledEvent)proto.Instantiate(null, sim, new Dictionary<string, object> { { "start_time", entry.StartTime } }, entry.EndTime - entry.StartTime);
      sim.Update(t0.AddHours(2));
      Assert.True(live.Active);
      sim.Update(t0.AddHours(4));
      Assert.Equal(new object[] { "start", "end" }, seen);
      Assert.Null(live.Sim);
      new UpdateEligibleRewardsEffect().Execute(sim.Context);
      Assert.Equal("b", ((ScriptEligibleReward)sim.Player.EligibleRewards.Values.Single()).EventName);

      new ScheduleNotificationEffect { Key = "full", Message = L(new EVVONEX.Core.Localization.LocalizedString("x")), At = L(t0.AddHours(6)) }.Execute(sim.Context);
      new ScheduleNotificationEffect { Key = "past", Message = L(new EVVONEX.Core.Localization.LocalizedString("x")), At = L(t0) }.Execute(sim.Context);
      Assert.Contains("full", Hammer.Hammer.LocalNotifications.Keys);
      Assert.DoesNotContain("past", Hammer.Hammer.LocalNotifications.Keys);
      new CancelNotificationEffect { Key = "full" }.Execute(sim.Context);
      Assert.DoesNotContain("full", Hammer.Hammer.LocalNotifications.Keys);
    }
  
    static Expression F(string name, params Expression[] args) => new FunctionExpression(P(name), args);

    // The player's guild: its values are scripts over the server's guild record; the record's leaderboard rank picks the
    // leaderboard's payout bracket (top 3 or the rest); a scheduled event tells the scheduler its scoreboards.
    [Fact]
    public void GuildValuesRankPayoutAndScoreboardsComeFromTheData()
    {
      var guildBase = new ProtoGuild { Name = "guild_base", ProtoID = 9, Values = new ProtoValueCollection { Values = new Dictionary<string, IProtoValue> {
        { "name", new ProtoFunc { Name = "name", Exp = P("guild.external_values.name") } }, { "guild_id", new ProtoFunc { Name = "guild_id", Exp = P("guild.external_values.gid") } } } } };
      Func<string, ProtoGuildPositionReward> bracket = item => new ProtoGuildPositionReward { Rewards = new RandomTable { Items = new List<RandomItem> { new RandomItem { Name = item } } } };
      var cup = new ProtoGuildTournament { Name = "cup", PositionRewards = new Dictionary<string, ProtoGuildPositionReward> { { "top", bracket("gem") }, { "rest", bracket("gold") } },
        GetPositionRewardFunc = Func(F("if", F("less_than_or_equal_to", P("payload.rank"), L(3)), P("tournament.position_rewards.top"), P("tournament.position_rewards.rest")), "payload", "tournament"),
        GetRewardRewardsFunc = Func(new FunctionExpression(new PropertyExpression("rewards.potential", F("tournament.get_position_reward", P("payload"), P("tournament"))), new Expression[0]), "payload", "tournament") };
      var sim = NewSim(new RPGData { Guilds = new Dictionary<string, ProtoGuild> { { "guild_base", guildBase } },
        Leaderboards = new Dictionary<string, ProtoLeaderboard> { { "crowns", new ProtoLeaderboard { Name = "crowns", Payout = cup } } } });
      var loaded = RPGData.LoadedData;
      RPGData.LoadedData = sim.ProtoData;
      try
      {
        var guild = new Guild(RPGData.GetGuildBase(), sim);
        guild.ExternalValues = new Dictionary<string, object> { { "name", "Wolves" }, { "gid", 42L }, { "ranks", new Dictionary<string, object> { { "crowns", new Dictionary<string, object> { { "rank", 2L }, { "value", 900L } } } } } };
        Assert.Equal("Wolves", guild.Name);
        Assert.Equal(42L, guild.GuildID);
        var ranking = new GuildData(guild.ExternalValues).GetLeaderboardRanking("crowns");
        Assert.Equal(900, ranking.Value);
        Func<int, object> payout = rank => ranking.Leaderboard.Payout.GetRewards(sim.Context, new Dictionary<string, object> { { "rank", rank } }).Single()["name"];
        Assert.Equal(new[] { "gem", "gold" }, new[] { payout(ranking.Rank), payout(7) });
      }
      finally
      {
        RPGData.LoadedData = loaded;
      }
      var war = new ProtoScheduledEvent { Name = "war", Scoreboards = new Dictionary<string, ProtoScoreboard> { { "crowns", new ProtoScoreboard { Name = "crowns", Type = "guild", TopSize = 50, ConfigParams = new Dictionary<string, object> { { "top_size", 10 } } } } } };
      Assert.Equal("{\"crowns\": {\"name\": \"crowns\", \"type\": \"guild\", \"mail_type\": null, \"processing_type\": null, \"cfg\": {\"top_size\": 50}}}", LiteralExpression.Print(war.GetSchedulerData()["scoreboards"]));
    }
  }
}
