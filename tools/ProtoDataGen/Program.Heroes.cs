// The heroes' area: the player's heroes (with their power and rune slots), runes and their commands, the evos and their
// combine commands, the tower's floors (with their enemies) and the strings these screens show. ProtoIDs 2000-2999.
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Effects;

namespace EVVONEX.Tools
{
    public static partial class ProtoDataGen
    {
        /// <summary>
        /// Unlike GuildUX, a null description stays null rather than copying the display name.
        /// Model, Values and Icon are left for callers to set.
        /// </summary>
        static ProtoUX UX(string name_, string friendlyName_, string description_ = null)
        {
            return new ProtoUX { Name = name_, FriendlyName = new LocalizedString(friendlyName_), Description = description_ != null ? new LocalizedString(description_) : null };
        }
        /// <summary>
        /// Sets the icon on the same object and returns it, so it chains onto a UX(...) call
        /// without making a copy.
        /// </summary>
        static ProtoUX Icon(ProtoUX ux_, string icon_) { ux_.Icon = icon_; return ux_; }
        /// <summary>
        /// Each call builds a new dictionary, so characters never share params. The single
        /// "element" key is what the hero card's Element widget reads.
        /// </summary>
        static Dictionary<string, Expression> Element(string element_) { return new Dictionary<string, Expression> { { "element", L(element_) } }; }
        /// <summary>
        /// Turns a property path and amount into a Cost. The optional message, such as "Not enough
        /// gold.", stays null when omitted, as in the heroes' recipe costs.
        /// </summary>
        static Cost Cost(string resource_, long amount_, string message_ = null)
        {
            return new Cost { Resource = P(resource_), Amount = L(amount_), Message = message_ != null ? new LocalizedString(message_) : null };
        }

        /// <summary>
        /// Builds the runes, evos, heroes, the player's starting runes and values, the rune and evo
        /// commands, aether conversion, the hero card and the tower. It replaces data.Runes,
        /// data.Characters and the player's Create effect rather than merging them, and needs the
        /// player already at ProtoID 1.
        /// </summary>
        static partial void Heroes(RPGData data)
        {
            // Each slot's name, slot icon and icon share one string. The slot object itself is
            // shared by every rune and hero that uses it.
            var fire = new RuneSlot { Name = "fire", FriendlyName = new LocalizedString("Fire"), SlotIcon = "fire_slot", Icon = "fire_slot" };
            var water = new RuneSlot { Name = "water", FriendlyName = new LocalizedString("Water"), SlotIcon = "water_slot", Icon = "water_slot" };
            // Order matters, because player.Create grants runes[0], [1] and [2] by index.
            var runes = new[] {
                new ProtoRune { Name = "ember", ProtoID = 2100, Slot = fire, Tier = 1, UX = UX("ember", "Ember Rune") },
                new ProtoRune { Name = "blaze", ProtoID = 2101, Slot = fire, Tier = 2, UX = UX("blaze", "Blaze Rune") },
                new ProtoRune { Name = "tide", ProtoID = 2102, Slot = water, Tier = 1, UX = UX("tide", "Tide Rune") } };
            // Replaced outright, so runes set elsewhere are dropped.
            data.Runes = new Dictionary<string, ProtoRune>();
            // Each rune is registered twice: by name in data.Runes and by ID in ProtoSimObjects.
            foreach (var rune in runes) { data.Runes[rune.Name] = rune; data.ProtoSimObjects[rune.ProtoID] = rune; }

            // The evos: materials combined into greater evos, which the heroes' promotions cost; each has its model, which the combine screen shows.
            ProtoUX Evo(string name_, string friendlyName_)
            {
                // The model's prefab path is "Models/" plus the name, for example
                // "Models/fire_evo", and the value collection starts empty.
                var look = UX(name_, friendlyName_);
                look.Model = new ProtoModel { Prefab = "Models/" + name_ };
                look.Values = new ProtoValueCollection();
                return look;
            }
            // The keys match the names under player.evos and the combine commands; Celestial_Evo,
            // for example, appears in all three. Celestial_Evo carries tags but no element param.
            data.Characters = new Dictionary<string, ProtoCharacter> {
                { "fire_larva", new ProtoCharacter { Name = "fire_larva", UX = Evo("fire_larva", "Fire Larva"), Params = Element("fire") } },
                { "fire_evo", new ProtoCharacter { Name = "fire_evo", UX = Evo("fire_evo", "Fire Evo"), Params = Element("fire") } },
                { "water_evo", new ProtoCharacter { Name = "water_evo", UX = Evo("water_evo", "Water Evo"), Params = Element("water") } },
                { "water_larva", new ProtoCharacter { Name = "water_larva", UX = Evo("water_larva", "Water Larva"), Params = Element("water") } },
                // The celestial evo (the combine screen's Celestials: a name holding "Celestial"), which the heroes' epic stages cost.
                { "Celestial_Evo", new ProtoCharacter { Name = "Celestial_Evo", UX = Evo("Celestial_Evo", "Celestial Evo"), Tags = new TagCollection { "evolve_material", "celestial_material" } } } };

            // The heroes, each with its power (the skin's first active ability) and its rune slots.
            ProtoRPGCharacter Hero(int id_, string name_, string friendlyName_, string power_, string powerText_, string evo_, params RuneSlot[] slots_)
            {
                // The skin's look carries the model. The hero's own UX is built again below and
                // has no model.
                var look = UX(name_, friendlyName_);
                look.Model = new ProtoModel { Prefab = "Models/" + name_ }; // its model in the town square and on screens
                look.Values = new ProtoValueCollection();
                // The element is the evo name up to its first underscore, so "fire_evo" gives
                // "fire". An evo name without an underscore makes IndexOf return −1, and Substring
                // then throws. Only flame_strike gets the display name "Flame Strike"; any other
                // power gets "Tidal Wave". The power's icon is its own name.
                var skin = new ProtoCharacter { Name = name_, UX = look, Params = Element(evo_.Substring(0, evo_.IndexOf('_'))),
                    ActiveAbilities = new List<ProtoAbility> { new ProtoAbility { Name = power_, UX = Icon(UX(power_, power_ == "flame_strike" ? "Flame Strike" : "Tidal Wave", powerText_), power_) } } };
                // RuneSlots takes the params array as given, so the knight gets fire and water and
                // the mage water only. tier_points is 60 for ProtoID 2000 and 25 for any other
                // hero. Create runs the rune "slots" op.
                return new ProtoRPGCharacter { Name = name_, ProtoID = id_, RuneSlots = slots_, UX = UX(name_, friendlyName_),
                    PromotionStages = new List<ProtoPromotionStage> { new ProtoPromotionStage {
                        // The single promotion stage uses the skin above as its base. Its recipe
                        // takes one of the hero's own evo, such as player.evos.fire_evo for the
                        // knight.
                        Skins = new Dictionary<string, ProtoCharacter> { { "base", skin } },
                        RecipeCosts = new List<Cost> { Cost("player.evos." + evo_, 1L) } } },
                    EpicStages = new List<ProtoPromotionStage> { new ProtoPromotionStage { RecipeCosts = new List<Cost> { Cost("player.evos.Celestial_Evo", 1L) } } }, // it ascends with the celestial
                    Params = Element(evo_.Substring(0, evo_.IndexOf('_'))),
                    Values = Values(new ProtoBoolValue { Name = "summoned", Value = L(true) }, new ProtoIntValue { Name = "tier_points", Value = L(id_ == 2000 ? 60L : 25L) }),
                    Create = new ProtoEffect { Effects = new List<Effect> { new RuneEffect { Op = "slots" } } } };
            }
            // Typed as ProtoSimObject so the list can serve directly as the player's heroes child
            // list; the foreach below casts each element back.
            var heroes = new List<ProtoSimObject> {
                Hero(2000, "knight", "Knight", "flame_strike", "Strikes one enemy with fire.", "fire_evo", fire, water),
                Hero(2001, "mage", "Mage", "tidal_wave", "Washes over all enemies.", "water_evo", water) };
            foreach (ProtoRPGCharacter hero in heroes) data.ProtoSimObjects[hero.ProtoID] = hero;
            // A profile counts the heroes by colour (a hero's "type_" tag) out of all of that colour (get_all_characters_for_color, their skins).
            Expression ofColor = new ArrayExpression();
            // Heroes are paired with colours by position: heroes[0], the knight, is red and
            // heroes[1], the mage, is blue.
            foreach (var (hero, color) in new[] { ((ProtoRPGCharacter)heroes[0], "red"), ((ProtoRPGCharacter)heroes[1], "blue") })
            {
                // Replaces any tags the hero had with the single type_ tag.
                hero.Tags = new TagCollection { "type_" + color };
                // Each pass wraps the chain, so the finished function tests blue first and then
                // red. Any other colour, such as "green", yields the empty array the chain started
                // from, and each matching colour lists only its hero's base skin.
                ofColor = F("if", F("equal_to", P("color"), L(color)), new ArrayExpression(L(hero.PromotionStages[0].Skins["base"])), ofColor);
            }
            // The color argument has no default value.
            data.GlobalFunctions.Values["get_all_characters_for_color"] = new ProtoFunc { Name = "get_all_characters_for_color", Exp = ofColor,
                Args = new Dictionary<string, Expression> { { "color", null } } };

            // This is the same player object that the guild area reads at ProtoID 1, and the cast
            // fails if that object is not a ProtoPlayer.
            var player = (ProtoPlayer)data.ProtoSimObjects[1];
            // Children is created only when absent, so assigning heroes replaces only that one
            // key.
            player.Children = player.Children ?? new Dictionary<string, ProtoSimObject.ProtoChildList>();
            player.Children["heroes"] = new ProtoSimObject.ProtoChildList { Children = heroes };
            // The runes the player starts with.
            var common = new RuneRarity { Name = "common", ProtoID = 2200, Value = 1, LevelMax = 5, FriendlyName = new LocalizedString("Common") };
            var rare = new RuneRarity { Name = "rare", ProtoID = 2201, Value = 2, LevelMax = 10, FriendlyName = new LocalizedString("Rare") };
            data.ProtoSimObjects[common.ProtoID] = common;
            data.ProtoSimObjects[rare.ProtoID] = rare;
            // Replaces player.Create entirely. A new player gets Ember as common, Blaze as rare
            // and Tide as common.
            player.Create = new ProtoEffect { Effects = new List<Effect> { new RuneEffect { Op = "grant", Proto = L(runes[0]), Rarity = L(common) },
                new RuneEffect { Op = "grant", Proto = L(runes[1]), Rarity = L(rare) }, new RuneEffect { Op = "grant", Proto = L(runes[2]), Rarity = L(common) } } };
            // Each value is stored under its own Name, overwriting any value of the same name. The
            // excess_tier_points names must equal the hero names, because aether conversion reads
            // player.excess_tier_points.<hero name>.
            foreach (var value in new ProtoValue[] {
                new ProtoBoolValue { Name = "can_combine_evos", Value = L(true) },
                new ProtoBoolValue { Name = "can_equip_runes", Value = L(true) },
                new ProtoBoolValue { Name = "can_start_tower", Value = L(true) },
                new ProtoIntValue { Name = "aether", Value = L(0L) },
                new ProtoValueCollection { Name = "excess_tier_points", Values = Values(
                    new ProtoIntValue { Name = "knight", Value = L(30L) }, new ProtoIntValue { Name = "mage", Value = L(12L) }).Values },
                new ProtoValueCollection { Name = "evos", Values = Values( // each with its icon, which a cost's card shows
                    new ProtoIntValue { Name = "fire_evo", Value = L(0L), Icon = "fire_evo" },
                    new ProtoIntValue { Name = "fire_larva", Value = L(6L), Icon = "fire_larva" },
                    new ProtoIntValue { Name = "water_evo", Value = L(1L), Icon = "water_evo" },
                    new ProtoIntValue { Name = "water_larva", Value = L(3L), Icon = "water_larva" },
                    new ProtoIntValue { Name = "Celestial_Evo", Value = L(0L), Icon = "Celestial_Evo" }).Values } })
                player.Values.Values[value.Name] = value;

            // The rune commands the hero card runs, and the evos' combine commands, each named after the evo it makes.
            ProtoCommand Command(string name_, List<Cost> costs_, params Effect[] effects_)
            {
                // Copies the effects array into a new list and passes costs through as given,
                // which is null for the free rune commands.
                return new ProtoCommand { Name = name_, Costs = costs_, Effects = new List<Effect>(effects_) };
            }
            // Each command is stored under its name. With the starting 6 fire larvae, fire_evo can
            // run twice (3 larvae and 50 gold each), leaving 0 larvae and 2 fire evos for 100
            // gold. The one starting water_evo allows one Celestial_Evo combine.
            foreach (var command in new[] {
                Command("equip_rune", null, new RuneEffect { Op = "equip" }),
                Command("unequip_rune", null, new RuneEffect { Op = "unequip" }),
                Command("break_rune", null, new RuneEffect { Op = "break" }),
                Command("upgrade_rune_level", new List<Cost> { Cost("player.gold", 50L, "Not enough gold.") }, new RuneEffect { Op = "upgrade" }),
                Command("fire_evo", new List<Cost> { Cost("player.evos.fire_larva", 3L, "Not enough Fire Larvae."), Cost("player.gold", 50L, "Not enough gold.") },
                    new AddEffect { Value = P("player.evos.fire_evo"), Amount = L(1L) }),
                Command("water_evo", new List<Cost> { Cost("player.evos.water_larva", 3L, "Not enough Water Larvae."), Cost("player.gold", 50L, "Not enough gold.") },
                    new AddEffect { Value = P("player.evos.water_evo"), Amount = L(1L) }),
                Command("Celestial_Evo", new List<Cost> { Cost("player.evos.water_evo", 1L, "Not enough Water Evos."), Cost("player.gold", 50L, "Not enough gold.") },
                    new AddEffect { Value = P("player.evos.Celestial_Evo"), Amount = L(1L) }) })
                data.RPGSimCommands[command.Name] = command;
            // Uses the same format as ratio_no_space in the guild area.
            data.Strings["ratio"] = new LocalizedString("{0}/{1}"); // a cost's card: held/needed
            // Held, the combine button combines again and again.
            data.RPGSimCommands["fire_evo"].UX = new ProtoUX { Name = "fire_evo", Params = new Dictionary<string, Expression> { { "repeat", L(true) } } };

            // Aether conversion: each hero's excess tier points, worth 40 aether each (by hero ProtoID: points, aether), and the
            // command that converts them all.
            Expression Points(string hero_) { return P("player.excess_tier_points." + hero_); }
            // Aether per hero is points × 40, evaluated at run time. The knight's starting 30
            // points give 1200, and the mage's 12 give 480.
            Expression Aether(string hero_) { return new FunctionExpression(P("mul"), Points(hero_), L(40L)); }
            // The map starts empty, and each hero adds a one-entry map only when its points exceed
            // 0; the if has no else branch.
            Expression excess = new MapExpression(new Dictionary<Expression, Expression>()); // only the heroes with points
            var convert = new List<Effect>();
            foreach (ProtoRPGCharacter hero in heroes)
            {
                // With the starting values the result is {2000: [30, 1200], 2001: [12, 480]}.
                excess = new FunctionExpression(P("add"), excess, new FunctionExpression(P("if"), new FunctionExpression(P("greater_than"), Points(hero.Name), L(0L)),
                    new MapExpression(new Dictionary<Expression, Expression> { { L(hero.ProtoID), new ArrayExpression(Points(hero.Name), Aether(hero.Name)) } })));
                // The aether effect is listed before the one that negates the points, and both
                // read the same player.excess_tier_points.<hero> value.
                convert.Add(new AddEffect { Value = P("player.aether"), Amount = Aether(hero.Name) });
                // Adding the negated points brings them to zero: 30 + (−30) = 0.
                convert.Add(new AddEffect { Value = Points(hero.Name), Amount = new FunctionExpression(P("neg"), Points(hero.Name)) });
            }
            data.GlobalFunctions.Values["excess_tier_points"] = new ProtoFunc { Name = "excess_tier_points", Exp = excess };
            // convert holds two effects per hero, so one command covers every hero in the list.
            data.RPGSimCommands["aether_conversion"] = new ProtoCommand { Name = "aether_conversion", Effects = convert };

            // The hero card's own controls: the hero's tier progress and its element.
            ProtoWidget Widget(string name_, string prefab_, Dictionary<string, Expression> params_)
            {
                // The prefab path is "UI/Prefabs/" plus the given name, for example
                // "UI/Prefabs/BFProgressBar".
                return new ProtoWidget { Name = name_, Prefab = L("UI/Prefabs/" + prefab_), Params = params_ };
            }
            data.Dialogs = data.Dialogs ?? new Dictionary<string, ProtoDialog>();
            // Replaces any earlier rpg_character_card. The bar runs from 0 to 100 and reads the
            // shown hero's tier_points, so the knight's 60 fills 60% and the mage's 25 a quarter.
            data.Dialogs["rpg_character_card"] = new ProtoDialog { Name = "rpg_character_card", Controls = new ProtoControl.ProtoControlList { Controls = new List<ProtoControl> {
                Widget("TierProgress", "BFProgressBar", new Dictionary<string, Expression> { { "min", L(0f) }, { "max", L(100f) }, { "value", P("this.params.hero.tier_points") } }),
                Widget("Element", "DynamicSprite", new Dictionary<string, Expression> { { "sprite", P("this.params.hero.params.element") } }) } } };

            // The tower's floors, bottom first: each one's chest and its loot.
            ArrayExpression Loot(params (string name, long value)[] items_)
            {
                // Each item becomes a map {type: "item", name, value}; for example, ("Gold", 50)
                // gives name Gold and value 50.
                var items = new List<Expression>();
                foreach (var item in items_)
                    items.Add(new MapExpression(new Dictionary<Expression, Expression> { { L("type"), L("item") }, { L("name"), L(item.name) }, { L("value"), L(item.value) } }));
                return new ArrayExpression(items.ToArray());
            }
            // A floor's enemies: characters with their power (the tower's enemy slots show them, the power in their tip).
            ProtoCharacter Enemy(int id_, string name_, string friendlyName_, string element_, string power_, string powerText_)
            {
                // The ability's name is the power text lowercased with spaces turned to
                // underscores: "Bone Toss" becomes "bone_toss". The enemy's icon is its own name,
                // and every enemy is tagged undead.
                var enemy = new ProtoCharacter { Name = name_, ProtoID = id_, UX = Icon(UX(name_, friendlyName_), name_), Params = Element(element_), Tags = new TagCollection { "undead" },
                    ActiveAbilities = new List<ProtoAbility> { new ProtoAbility { Name = power_.ToLower().Replace(' ', '_'), UX = UX(power_.ToLower().Replace(' ', '_'), power_, powerText_) } } };
                // Registers the enemy as a side effect, so each Enemy call needs a distinct ID
                // (2300–2302 here).
                data.ProtoSimObjects[id_] = enemy;
                return enemy;
            }
            var skeleton = Enemy(2300, "skeleton", "Skeleton", "fire", "Bone Toss", "Throws a bone at one hero.");
            var wraith = Enemy(2301, "wraith", "Wraith", "water", "Chill", "Slows all heroes.");
            var lich = Enemy(2302, "lich", "Lich", "water", "Frost Nova", "Freezes all heroes.");
            MapExpression Floor(string chest_, ArrayExpression loot_, params ProtoCharacter[] enemies_)
            {
                var enemies = new List<Expression>();
                foreach (var enemy in enemies_) enemies.Add(L(enemy));
                // Each floor is a map with chest, loot and enemies keys. An enemy passed twice
                // appears twice, as with the Wood floor's two skeletons.
                return new MapExpression(new Dictionary<Expression, Expression> { { L("chest"), L(chest_) }, { L("loot"), loot_ }, { L("enemies"), new ArrayExpression(enemies.ToArray()) } });
            }
            // A character's element, by which its name is coloured: its "element" param.
            data.GlobalFunctions.Values["element_name"] = new ProtoFunc { Name = "element_name", Args = new Dictionary<string, Expression> { { "character", null } }, Exp = P("character.element") };
            // Floors run bottom first. Wood gives 50 gold against two skeletons, Silver gives 100
            // gold and a Fire Larva against a skeleton and a wraith, and Gold gives 250 gold and
            // an Ember Rune against the lich.
            data.GlobalFunctions.Values["tower_floors"] = new ProtoFunc { Name = "tower_floors", Exp = new ArrayExpression(
                Floor("Wood", Loot(("Gold", 50L)), skeleton, skeleton), Floor("Silver", Loot(("Gold", 100L), ("Fire Larva", 1L)), skeleton, wraith),
                Floor("Gold", Loot(("Gold", 250L), ("Ember Rune", 1L)), lich)) };

            // Each text overwrites any string of the same key; ability_level is also set in the
            // guild area.
            foreach (var text in new Dictionary<string, string> {
                { "tower_floor", "Floor {0}" }, { "tower_level", "{0}" },
                { "equipped", "Equipped" }, { "remove", "Remove" }, { "equip", "Equip" }, { "unequip", "Unequip" }, { "lvl", "Lvl {0}" },
                { "equip_rune_title", "Equip Rune" }, { "equip_rune_description", "Equip {0}?" },
                { "unequip_salvage_rune_title", "Remove Rune" }, { "unequip_salvage_rune_description", "Remove {0} from {1}, or break it?" },
                { "break_rune_title", "Break Rune" }, { "break_rune_description", "Break {0}? It is lost for good." },
                { "upgrade", "Upgrade" }, { "ability_level", "Level {0}" },
                { "aether_conversion_title", "Aether Conversion" }, { "aether_conversion_blurb", "Your heroes' excess tier points can become Aether." },
                { "aether_conversion_notokens", "No excess tier points to convert." }, { "aether_convert_ok", "Convert all" },
                { "aether_total_quantity", "{0} Aether" }, { "aether_card_quantity", "{0} Aether" }, { "tower", "Tower" }, { "crafting", "Crafting" }, { "collection", "Collection" }, { "craft_rune_slot", "Craft {0} rune" }, { "shop_inventory", "You have {0}" } })
                data.Strings[text.Key] = new LocalizedString(text.Value);
        }
    }
}
