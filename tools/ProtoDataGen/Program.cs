// The minimal proto data for the start: the player (with the values and functions the town reads), the commands the town runs,
// the strings the town shows and the built-in strings (the title's among them), written as the BF binary the game loads.
// Usage: dotnet run --project tools/ProtoDataGen [Resources folder, default 001_EVVONEX/src/Resources]
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.Tools
{
    public static partial class ProtoDataGen
    {
        // Script pieces every area writes: a literal, a path, a call of the function at a path.
        static Expression L(object value_) { return new LiteralExpression(value_); }
        static Expression P(string path_) { return new PropertyExpression(path_); }
        static Expression F(string function_, params Expression[] args_) { return new FunctionExpression(P(function_), args_); }

        // A value collection of the values, each under its name.
        static ProtoValueCollection Values(params ProtoValue[] values)
        {
            var all = new Dictionary<string, IProtoValue>();
            foreach (var value in values) all[value.Name] = value;
            return new ProtoValueCollection { Values = all };
        }

        // Each area's content, in a file of its own (Program.AREA.cs).
        static partial void Screens(RPGData data);
        static partial void Shop(RPGData data); // the player's currencies and the shop, which the other areas sell through
        static partial void Guilds(RPGData data);
        static partial void Heroes(RPGData data);
        static partial void Dungeons(RPGData data);

        public static void Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : "001_EVVONEX/src/Resources";
            var data = new RPGData
            {
                Strings = new Dictionary<string, LocalizedString> {
                    { "quit_confirmation_title", new LocalizedString("Quit") },
                    { "quit_confirmation_body", new LocalizedString("Leave the game?") },
                    { "yes", new LocalizedString("Yes") },
                    { "downloading_content", new LocalizedString("Downloading content...") } }, // the town's content check
                PlayerRanks = new List<ProtoRank> { new ProtoRank() },
                // Commands the town runs when it shows; nothing to do in this data.
                RPGSimCommands = new Dictionary<string, ProtoCommand> {
                    { "update_player_rewards", new ProtoCommand { Name = "update_player_rewards" } },
                    { "check_daily_rewards", new ProtoCommand { Name = "check_daily_rewards" } } },
                GlobalFunctions = Values(new ProtoFunc { Name = "show_aether_store_button", Exp = new LiteralExpression(false) },
                    new ProtoFunc { Name = "get_town_ad_offer_item", Exp = new LiteralExpression(null) }, // no ad offer in this data
                    // The quests screen from the town: opens on the campaign quests, all categories shown.
                    new ProtoFunc { Name = "get_quest_start_category_for_entry", Exp = new LiteralExpression("campaign") },
                    new ProtoFunc { Name = "get_quest_categories_for_entry", Exp = new LiteralExpression(null) }),
                ProtoSimObjects = new Dictionary<int, ProtoSimObject> { { 1, new ProtoPlayer {
                    Name = "player", ProtoID = 1,
                    Values = Values(new ProtoBoolValue { Name = "rpg_dungeon_enabled", Value = new LiteralExpression(true) },
                        new ProtoBoolValue { Name = "can_join_guild", Value = new LiteralExpression(true) },
                        new ProtoIntValue { Name = "active_offers", Value = new LiteralExpression(0L) }),
                    UX = new ProtoUX { Name = "player", Values = Values(new ProtoFunc { Name = "determine_town_visible_offers", Exp = new ArrayExpression() }) } } } },
            };
            Screens(data);
            Shop(data);
            Guilds(data);
            Heroes(data);
            Dungeons(data);
            var strings = new BuiltInStrings { APP_NAME = new LocalizedString("EVVONEX"), TAP_TO_PLAY = new LocalizedString("Tap to play"), EMPTY_STRING = new LocalizedString(""),
                BUTTON_OK = new LocalizedString("OK"), CONNECTING = new LocalizedString("Connecting...") };
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "ProtoData.bytes"), BFSerializer.Serialize(SerializableTypes.Instance, data));
            File.WriteAllBytes(Path.Combine(folder, "BuiltInStrings.bytes"), BFSerializer.Serialize(SerializableTypes.Instance, strings));
        }
    }
}
