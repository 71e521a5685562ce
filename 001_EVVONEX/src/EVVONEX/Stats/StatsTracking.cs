/*
 * Wraps BFStats.LogEvent. Each named helper fixes an event name, a value and up to three detail
 * strings, and tags the event with the categories "basic" and "player". The level is derived from
 * the current player's rank. LogEvent works on a copy of the caller's extras, so adding the
 * categories never changes the caller's dictionary. Any exception from BFStats is caught and
 * turned into a Unity warning.
 */
using System;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

namespace EVVONEX.Stats
{
    /// <summary>
    /// The game's stats events, sent through BFStats with the player's rank (1-based) as level. A
    /// failure to log (stats not started, queue full) is reported to the log and never reaches the
    /// screen that logged.
    /// </summary>
    public static class StatsTracking
    {
        /// <summary>
        /// This one array is shared by every Log call. It is only read here, copied into a new list
        /// for each event.
        /// </summary>
        private static readonly string[] Basic = { "basic", "player" };

        /// <summary>categories_ go out as the extra detail "categories".</summary>
        public static void LogEvent(string name_, int value_, int level_, string details1_, string details2_, string details3_,
            string[] categories_, Dictionary<string, object> extra_ = null)
        {
            // When categories_ is given, it replaces any "categories" key that extra_ already had,
            // in the copy only.
            var extra = extra_ != null ? new Dictionary<string, object>(extra_) : new Dictionary<string, object>();
            if (categories_ != null)
            {
                extra["categories"] = new List<object>(categories_);
            }
            try
            {
                BFStats.LogEvent(name_, value_, level_, details1_, details2_, details3_, extra);
            }
            catch (Exception e)
            {
                Debug.LogWarning("StatsTracking: " + name_ + " not logged: " + e.Message);
            }
        }

        private static int Level
        {
            get
            {
                // Rank.Index is shifted by one, so index 0 logs as level 1. Level is 0 when there
                // is no simulation or no player.
                var sim = Hammer.Hammer.Sim;
                return sim != null && sim.Player != null ? sim.Player.Rank.Index + 1 : 0;
            }
        }

        private static void Log(string name_, int value_, string details1_, string details2_ = null, string details3_ = null)
        {
            LogEvent(name_, value_, Level, details1_, details2_, details3_, Basic);
        }

        public static void LogGuildCreateBegin() { Log("guild_create", 0, "ui", "guild", "begin"); }
        /// <summary>
        /// Begin logs value 0 and complete logs value 1 under the same event name. The screen open
        /// and close events follow the same 1/0 pattern.
        /// </summary>
        public static void LogGuildCreateComplete() { Log("guild_create", 1, "ui", "guild", "complete"); }
        public static void LogGuildCreateCostSpent(int amount_) { Log("guild_create_cost", amount_, "economy", "guild", "spent"); }
        public static void LogGuildJoin(long guildId_) { Log("guild_join", 1, "social", "guild", guildId_.ToString()); }
        /// <summary>
        /// Here details2 holds the guild ID and details3 holds the kicked member's bfid, unlike
        /// join, which puts "guild" in details2.
        /// </summary>
        public static void LogGuildKick(long bfid_, long guildId_) { Log("guild_kick", 1, "social", guildId_.ToString(), bfid_.ToString()); }
        public static void LogGuildScreenOpened() { Log("guild_screen", 1, "ui", "guild", "open"); }
        public static void LogGuildScreenClosed() { Log("guild_screen", 0, "ui", "guild", "close"); }
        public static void LogAetherUI(string action_, int sum_) { Log("aether_ui", sum_, "ui", "aether", action_); }
        public static void LogInsufficientResourceDialogAction(string resource_, string action_) { Log("insufficient_resource", 1, "ui", resource_, action_); }
        public static void LogMainMenuShown() { Log("main_menu", 1, "ui", "town", "shown"); }
        public static void LogQuestComplete(ProtoQuest quest_) { Log("quest_complete", 1, "quest", quest_.Name); }

        public static void LogQuestStep(Quest quest_, int step_, bool shown_)
        {
            // The value is the step number. Without a quest or proto, details2 is null and the
            // event is still logged.
            Log("quest_step", step_, "quest", quest_ != null && quest_.Proto != null ? quest_.Proto.Name : null, shown_ ? "shown" : "closed");
        }
    }
}
