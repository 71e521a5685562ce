/*
 * Static helpers that turn game data into UI markup and populate dfControl-based panels for
 * heroes, dungeons, drops, stars, runes and action costs. Most text comes from named script
 * functions invoked through Hammer.Hammer.UX, Hammer.Hammer.Sim or RPGData global functions. The
 * helpers build bracketed markup strings such as color and sprite tags rather than formatting text
 * themselves. Panel builders instantiate prefabs, configure each one with its data and often
 * attach a PopIn animation. No state is kept between calls; all context comes from arguments or
 * the static Hammer and RPGData accessors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Time;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.Hammer;
using UnityEngine;
using Hammer = EVVONEX.Hammer;

/// <summary>
/// Common RPG users interface helper methods and extensions
/// </summary>
public static class RPGUIHelpers
{
    /// <summary>
    /// Returns colored name from protoCharacter dependent on its element
    /// </summary>
    /// <returns>The fancy name.</returns>
    /// <param name="protoCharacter"></param>
    public static string GetFancyName(this ProtoCharacter protoCharacter)
    {
        // The element comes from the "element_name" UX script function, and its markup color wraps
        // the plain friendly name.
        return string.Format("[color {0}]{1}[/color]", GetElementMarkupColor(Hammer.Hammer.UX.ScriptInvoke<string>("element_name", protoCharacter)), protoCharacter.FriendlyName);
    }

    /// <summary>
    /// Returns colored name from protoCharacter dependent on its element
    /// </summary>
    /// <returns>The fancy name.</returns>
    /// <param name="protoCharacter"></param>
    public static string GetFancyNameOwnedByPlayer(this ProtoCharacter protoCharacter, string playerName)
    {
        // The possessive wording is built from the "profile_collection_hero_name" localized
        // format, with the player name and hero name as its arguments; only the color step is
        // shared with GetFancyName.
        var heroNamePossessive = (string)RPGData.LocStringFormat("profile_collection_hero_name", playerName, protoCharacter.FriendlyName);
        return string.Format("[color {0}]{1}[/color]", GetElementMarkupColor(Hammer.Hammer.UX.ScriptInvoke<string>("element_name", protoCharacter)), heroNamePossessive);
    }

    /// <summary>
    /// Wraps text in markup color tags based on the element passed in
    /// </summary>
    /// <returns>The element colored text.</returns>
    /// <param name="element">Element.</param>
    /// <param name="text">Text.</param>
    public static string GetElementColoredText(string element, string text)
    {
        // The element string is matched exactly by GetElementMarkupColor, so it must be one of the
        // lowercase names listed there.
        return string.Format("[color {0}]{1}[/color]", GetElementMarkupColor(element), text);
    }

    /// <summary>
    /// Returns colored tags from protoCharacter dependent on their tags
    /// </summary>
    /// <returns>The fancy tags.</returns>
    /// <param name="protoCharacter"></param>
    public static string GetFancyTags(this ProtoCharacter protoCharacter)
    {
        // ToLower runs on the whole formatted string, so it lowercases the tag names and also the
        // color markup and hex value around them.
        return string.Format("[color {0}]{1}[/color]", GetElementMarkupColor(Hammer.Hammer.UX.ScriptInvoke<string>("element_name", protoCharacter)), protoCharacter.Tags.CreateCharacterCardTagString()).ToLower();
    }

    /// <summary>
    /// Registers a callback but immediately calls it, effectively acting as a data binder.
    /// onChange_(owner, owner.IsVisible)
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="onChange_"></param>
    public static void LinkVisibility(dfControl owner, PropertyChangedEventHandler<bool> onChange_)
    {
        // A null handler does nothing at all: it is neither invoked nor subscribed.
        if (onChange_ != null)
        {
            // Calling the handler once before subscribing lets it see the current visibility
            // immediately, rather than waiting for the first change. Each call adds another
            // subscription and nothing here removes one.
            onChange_(owner, owner.IsVisible);
            owner.IsVisibleChanged += onChange_;
        }
    }

    /// <summary>
    /// Mirrors the owner's visibility to the child when it changes.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="child"></param>
    public static void LinkVisibility(dfControl owner, dfControl child)
    {
        if (owner == null || child == null)
        {
            return;
        }

        // The child's visibility is set right away to match the owner and then follows every later
        // IsVisibleChanged event.
        LinkVisibility(owner, (control, value) => GuiHelper.SetVisible(child, value));
    }

    /// <summary>
    /// Mirrors the owner's enabled state to the child's visibility when it changes.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="child"></param>
    public static void LinkVisibilityToEnabled(dfControl owner, dfControl child)
    {
        if (owner == null || child == null)
        {
            return;
        }

        // The handler is subscribed before the initial SetVisible, so the child starts matching
        // owner.IsEnabled and then follows every later enabled change.
        owner.IsEnabledChanged += (control, value) => GuiHelper.SetVisible(child, value);
        GuiHelper.SetVisible(child, owner.IsEnabled);
    }

    /// <summary>
    /// Registers a callback but immediately calls it, effectively acting as a data binder.
    /// onChange_(owner, owner.IsEnabled)
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="onChange_"></param>
    public static void LinkEnabled(dfControl owner, PropertyChangedEventHandler<bool> onChange_)
    {
        if (onChange_ != null)
        {
            // As in LinkVisibility, the current enabled state is pushed to the handler once before
            // subscribing, so the bound target starts in sync.
            onChange_(owner, owner.IsEnabled);
            owner.IsEnabledChanged += onChange_;
        }
    }

    /// <summary>
    /// Mirrors the owner's enabled state to the child when it changes.
    /// </summary>
    /// <param name="owner"></param>
    /// <param name="child"></param>
    public static void LinkEnabled(dfControl owner, dfControl child)
    {
        if (owner == null || child == null)
        {
            return;
        }

        // The child's enabled state is set immediately and then tracks the owner through the
        // handler registered by the overload above.
        LinkEnabled(owner, (control, value) => GuiHelper.SetEnabled(child, value));
    }

    #region Time
    /// <summary>
    /// Returns a friendly string representing the elapsed time since the passed DateTime value.
    /// </summary>
    /// <param name="since_">The elapsed time since this moment. Can be <see cref="DateTime.MinValue"/> to represent "never".</param>
    /// <param name="coarse">If true uses coarse time resolution (hours, minutes), otherwise uses a more verbose format (days, weeks, months).</param>
    /// <returns>A friendly display string of the elapsed time.</returns>
    public static string ElapsedTime(DateTime since_, bool coarse = false)
    {
        // Any moment at or before the Unix epoch, including DateTime.MinValue, is treated as
        // "never" and no elapsed span is computed.
        if (since_ <= TimeUtils.UnixEpoch)
        {
            return (string)RPGData.LocString("time_since_never");
        }

        // The elapsed span is measured against the simulation clock, Hammer.Hammer.Sim.Now, not
        // the system clock. A since_ later than Sim.Now gives a negative span, which is passed to
        // the script as it is.
        var elapsed = Hammer.Hammer.Sim.Now - since_;
        // Both branches pass the UX context and the span to a global script function, differing
        // only in the function name; the localized result is flattened to a plain string.
        return coarse
            ? RPGData.LoadedData.GlobalFunctions.ScriptInvoke<LocalizedString>("elapsed_string_course", Hammer.Hammer.UX.Context, elapsed).ToString()
            : RPGData.LoadedData.GlobalFunctions.ScriptInvoke<LocalizedString>("elapsed_string", Hammer.Hammer.UX.Context, elapsed).ToString();
    }

	/// <summary>
	/// Returns a string representing a timespan (ex: 1:10:35)
	/// </summary>
	/// <param name="timespan">Timespan.</param>
	public static string RemainingTime(TimeSpan timespan)
	{
			// Formatting of the span is done entirely by the "format_timespan" UX script function.
			return Hammer.Hammer.UX.ScriptInvoke<LocalizedString>("format_timespan", timespan).ToString();
	}

    /// <summary>
    /// Returns a displayable string representing the ordinal position of an integer value, eg: 1st, 2nd, 3rd, etc.
    /// </summary>
    public static string Ordinal(int rank)
    {
        // The suffix rules for the rank come from the "format_ordinal" UX script function.
        return Hammer.Hammer.UX.ScriptInvoke<LocalizedString>("format_ordinal", rank).ToString();
    }
    #endregion Time

    #region Tags
    /// <summary>
    /// Gets the element as markup hex hodename.
    /// </summary>
    /// <returns>The element as markup colors.</returns>
    /// <param name="element">Element.</param>
    public static string GetElementMarkupColor(string element)
	{
		// Matching is exact and case sensitive, so "Water" or an unknown element falls through to
		// the default branch.
		switch (element)
		{
			case "water":
				return "#64b2f3";
			case "fire":
				return "#fb5353";
			case "nature":
				return "#73e75d";
			case "light":
				return "#ffec58";
			case "dark":
				return "#b064f3";
			default:
				// An unmatched element yields an empty string, which callers then place inside
				// their color tag.
				return string.Empty;
		}
	}

	/// <summary>
	/// Gets the element icon name.
	/// </summary>
	/// <returns>The element as icon name.</returns>
	/// <param name="proto_">Proto.</param>
	public static string GetElementIcon(ProtoCharacter proto_)
	{
		// The tags are tested in a fixed order and the first match wins; a character tagged both
		// type_blue and type_red gets the water icon.
		var tags = proto_.Tags;
		if (tags.Contains("type_blue"))
		{
			return "element_water";
		}
		if (tags.Contains("type_red"))
		{
			return "element_fire";
		}
		if (tags.Contains("type_yellow"))
		{
			return "element_light";
		}
		if (tags.Contains("type_green"))
		{
			return "element_nature";
		}
		if (tags.Contains("type_purple"))
		{
			return "element_dark";
		}
		// A character with none of the five type tags gets an empty icon name.
		return string.Empty;
	}

    /// <summary>
    /// Gets a list of names of all tags on this tag collection, producing a string of localized friendly tag names separated by two spaces.
    /// For example: "Knight  Beast  Fire"
    /// </summary>
    public static string CreateCharacterCardTagString(this TagCollection tags_)
    {
        // A null collection gives an empty string instead of throwing.
        if (tags_ == null)
        {
            return string.Empty;
        }

        var taglist = tags_.GetTags();
        var result = new List<LocalizedString>(taglist.Count);
        // Each tag is looked up under the key "tag_" plus the tag name; for example the tags
        // knight and fire are looked up as "tag_knight" and "tag_fire".
        for (int i = 0; i < taglist.Count; i++)
        {
            var localizedString = RPGData.LoadedData.Strings.GetOrDefault("tag_" + taglist[i]);
            // Tags that have no localized string are left out silently, so the result can have
            // fewer names than the collection has tags.
            if (localizedString != null)
            {
                result.Add(localizedString);
            }
        }

        // The localized names are joined with two spaces in the order GetTags returns them.
        return (string)result.Join("  ");
    }
    #endregion Tags
    
    /// <summary>
    /// Returns a markup Text string representing a number of stars up to a maximum of 'maxStars_'
    /// </summary>
    /// <param name="stars_">Number of full stars to display, numbered 0+.</param>
    /// <param name="maxStars_">Maximum number of stars (full stars + off stars) to display.</param>
    public static string BuildStarsText(int stars_, int maxStars_ = -1, bool showOffStars = true)
    {
        var stringBuilder = new StringBuilder();

        // The counter is declared outside both loops so that the off-star loop continues from
        // where the on-star loop stopped. For example, stars_ 3 and maxStars_ 5 give three Star_on
        // sprites followed by two Star_off sprites.
        int i = 0;
        for (; i < stars_; i++)
        {
            stringBuilder.Append("[sprite \"Star_on\"]");
        }

        if (showOffStars)
        {
            // With the default maxStars_ of -1, or when stars_ is already at or above maxStars_,
            // this loop adds nothing and only full stars are shown.
            for (; i < maxStars_; i++)
            {
                stringBuilder.Append("[sprite \"Star_off\"]");
            }
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Determines whether a dungeon minicard should be shown.
    /// </summary>
    public static bool IsDungeonMinicardVisible(ProtoDungeon dungeonProto, IScriptInspectable context, bool showHiddenDungeons = false)
    {
        // Because of short-circuit evaluation, the Hidden expression is not evaluated when
        // showHiddenDungeons is true.
        return showHiddenDungeons || !dungeonProto.Hidden.EvaluateAs<bool>(context);
    }

    /// <summary>
    /// Fills a scroll panel with one minicard for each visible dungeon. Each card is marked Unlock
    /// or Lock by evaluating that dungeon's Unlocked expression in the same context used for the
    /// visibility filter.
    /// </summary>
    public static void SetupDungeonMiniCards(List<ProtoDungeon> dungeons, IScriptInspectable context, GameObject miniCardPrefab, BFScrollPanel scrollPanel, bool showHiddenDungeons = false)
    {
        scrollPanel.Init(miniCardPrefab, dungeons.BFWhere(dungeon => IsDungeonMinicardVisible(dungeon, context, showHiddenDungeons)), (o, dungeon) =>
        {
            var miniCard = o.GetComponent<DungeonMiniCard>();
            var isDungeonUnlocked = dungeon.Unlocked.EvaluateAs<bool>(context);
            miniCard.Setup(dungeon, isDungeonUnlocked ? DungeonMiniCard.DungeonState.Unlock : DungeonMiniCard.DungeonState.Lock);
        });
    }

    /// <summary>
    /// Keeps only the token dungeons whose Unlocked expression is true in the player's own
    /// simulation context.
    /// </summary>
    public static List<ProtoDungeon> GetTokenDropDungeons(Player player_, ProtoRPGCharacter protoRpgCharacter)
    {
        return player_.GetCharacterTokenDungeons(protoRpgCharacter).BFWhere(d => d.Unlocked.EvaluateAs<bool>(player_.Sim.Context));
    }

    /// <summary>
    /// Returns a lazy query, so the filters run again each time the result is enumerated. A dungeon
    /// qualifies when it has an environment param, its name has no "FTUE", it is not PvP, it has a
    /// positive stats_id, and at least one non-null enemy carries every required tag. If
    /// requiredTags is empty, any non-null enemy is enough.
    /// </summary>
    public static IEnumerable<ProtoDungeon> GetTaggedEnemyDungeons(RPGData rpgData, IEnumerable<string> requiredTags)
    {
        return rpgData.Dungeons.Values
                  .Where(dungeon => dungeon.Params.ContainsKey("environment") &&
                                    !dungeon.Name.Contains("FTUE") &&
                                    !dungeon.Params.GetOrDefaultAs("is_pvp", false) &&
                                    dungeon.Params.GetOrDefaultAs("stats_id", 0) > 0 &&
                                    GetDungeonEnemies(dungeon).Any(enemy => enemy != null && requiredTags.All(tag => enemy.Tags.Contains(tag))));
    }

    /// <summary>
    /// Like GetTaggedEnemyDungeons, but it requires the dungeon to be unlocked in the given context
    /// instead of having a stats_id, and it looks for one specific enemy proto instead of a tag
    /// set. It is also lazy.
    /// </summary>
    public static IEnumerable<ProtoDungeon> GetEnemyDungeons(RPGData rpgData, Context context, ProtoCharacter requiredEnemy)
    {
        return rpgData.Dungeons.Values
                  .Where(dungeon => dungeon.Params.ContainsKey("environment") &&
                                    !dungeon.Name.Contains("FTUE") &&
                                    !dungeon.Params.GetOrDefaultAs("is_pvp", false) &&
                                    dungeon.Unlocked.EvaluateAs<bool>(context) &&
                                    GetDungeonEnemies(dungeon).Contains(requiredEnemy));
    }

    /// <summary>
    /// Collects the dungeon-level "potential_enemies" table first, then the optional
    /// "potential_evos" table, then each encounter's "potential_enemies" table. Items whose Proto
    /// is not a ProtoCharacter become null entries, which is why GetTaggedEnemyDungeons checks
    /// enemies for null.
    /// </summary>
    public static List<ProtoCharacter> GetDungeonEnemies(ProtoDungeon dungeon)
    {
        var dungeonEnemies = dungeon.Tables.GetOrDefaultAs<RandomTable>("potential_enemies").Items.Select(item => item.Proto as ProtoCharacter).ToList();
        // The evo table is optional, and its items are appended without checking for duplicates.
        var extraEnemies = dungeon.Tables.GetOrDefaultAs<RandomTable>("potential_evos")?.Items;
        if (extraEnemies != null)
        {
            dungeonEnemies.AddRange(extraEnemies.Select(item => item.Proto as ProtoCharacter));
        }
        foreach (var encounter in dungeon.Encounters)
        {
            var encounterEnemies = encounter.Tables.GetOrDefaultAs<RandomTable>("potential_enemies");
            if (encounterEnemies != null && encounterEnemies.Items != null)
            {
                // Encounter enemies that are already in the list are skipped, so an enemy shared
                // by the dungeon table and an encounter appears only once.
                dungeonEnemies.AddRange(encounterEnemies.Items.Where(item => !dungeonEnemies.Contains(item.Proto as ProtoCharacter)).Select(item => item.Proto as ProtoCharacter));
            }
        }

        return dungeonEnemies;
    }

    public static string GetEnemyIconFromParams(Dictionary<string, object> enemyParams)
    {
        // A missing "enemy_type" key gives null, which leads to the early null return below.
        var enemyType = enemyParams.ScriptGetOrDefault<string>("enemy_type", null);
        
        if (enemyParams == null || enemyType == null)
        {
            return null;
        }

        // The order of checks matters. "mini_boss" is tested first, so it is never treated as a
        // boss. "heroic_champion" contains "champion" but is excluded here and reaches the next
        // check. Only the exact string "boss" matches the epic boss icon, not any type that merely
        // contains it.
        if (enemyType.Contains("mini_boss"))
        {
            return "Skull_MiniBoss";
        }
        if (enemyType.Contains("champion") && !enemyType.Contains("heroic_champion"))
        {
            return "Skull_Champion";
        }
        if (enemyType.Contains("heroic_champion") || enemyType == "boss")
        {
            return "Skull_EpicBoss";
        }
        return null;
    }

    /// <summary>
    /// Resolves the shop items that can supply a cost, then lets the player UX script filter them
    /// for the purchase mode.
    /// </summary>
    public static IList<ProtoShopItem> GetShopItems(this Cost cost, IScriptInspectable context, bool isInstantPurchase = false)
    {
        if (cost == null)
        {
            throw new ArgumentNullException("cost");
        }

        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        // An explicit "shop_items" param on the cost takes precedence. Only when it is absent is
        // the resource's own proto consulted.
        var shopItemsExp = cost.Params.GetOrDefault("shop_items");
        if (shopItemsExp == null)
        {
            // The resource is evaluated in the given context to reach its proto, and that proto's
            // params may hold the fallback "shop_items" expression.
            var costValue = cost.Resource.EvaluateAs<BaseValue>(context);
            if (costValue != null && costValue.Proto != null)
            {
                shopItemsExp = costValue.Proto.Params.GetOrDefault("shop_items");
            }
        }

        var shopItems = shopItemsExp.EvaluateAs<List<ProtoShopItem>>(context);
        // Only a non-empty list is sent through the "filter_cost_shop_items" script; a null or
        // empty list is returned unchanged.
        if (shopItems != null && shopItems.Count > 0)
        {
            shopItems = Hammer.Hammer.UX.PlayerUX.ScriptInvoke<List<ProtoShopItem>>("filter_cost_shop_items", shopItems, isInstantPurchase);
        }

        return shopItems;
    }

    public static List<ProtoDungeon> GetEvoDropDungeons(ProtoCharacter evo)
    {
        // Hidden dungeons are removed first. OrderByDescending on the Unlocked bool puts unlocked
        // dungeons (true) before locked ones. The LINQ sort is stable, so the script's order is
        // kept within each group.
        return Hammer.Hammer.Sim.Player.ScriptInvoke<List<ProtoDungeon>>("get_evo_drop_dungeons", evo).BFWhere(d => !d.Hidden.EvaluateAs<bool>(Hammer.Hammer.Sim.Context)).OrderByDescending(d => d.Unlocked.EvaluateAs<bool>(Hammer.Hammer.Sim.Context)).ToList();
    }

    public static List<ProtoDungeon> GetMaterialDropDungeons(string material)
    {
        // Same unlocked-first ordering as GetEvoDropDungeons, but hidden dungeons are not filtered
        // out here.
        return Hammer.Hammer.Sim.Player.ScriptInvoke<List<ProtoDungeon>>("get_material_drop_dungeons", material).OrderByDescending(d => d.Unlocked.EvaluateAs<bool>(Hammer.Hammer.Sim.Context)).ToList();
    }

    public static RewardSubItem AddDungeonDropToPanel(dfScrollPanel scrollPanel, ProtoDungeon protoDungeon, UnityEngine.GameObject prefab, IDictionary data, float popInDelay)
    {
        // Instantiates one reward prefab, initialises it with the drop data and dungeon, and
        // schedules its appear effects.
        var uiItem = scrollPanel.AddPrefab(prefab);
        var rewardItem = uiItem.GetComponent<RewardSubItem>();
        rewardItem.Init(data, protoDungeon, true);

        // The stamp sound uses the same delay as the PopIn, so sound and animation start together
        // for each item.
        BFAudioManager.PlaySound("ui_rewards_stamp_character_found", popInDelay);
        var popIn = rewardItem.gameObject.AddComponent<PopIn>();
        popIn.delay = popInDelay;
        // The PopIn targets Vector3.one over 0.4 seconds, starting after popInDelay.
        popIn.ScaleTo = Vector3.one;
        popIn.length = 0.4f;
        popIn.Play();

        return rewardItem;
    }

    public static dfControl AddDungeonDropToPanel(dfScrollPanel scrollPanel, UnityEngine.GameObject prefab, Action<dfControl> init_, float popInDelay, Vector3? scale_ = null)
    {
        // This overload leaves the setup to init_, which runs synchronously on the new control
        // before any scaling or animation is applied.
        var control = scrollPanel.AddPrefab(prefab);
        if (init_ != null)
        {
            init_(control);
        }
        // When scale_ is given it becomes the control's local scale before the PopIn starts, and
        // the PopIn then animates toward Vector3.one.
        if (scale_ != null)
        {
            control.gameObject.transform.localScale = Vector3.one;
            control.transform.localScale = scale_.Value;
        }
        var popIn = control.gameObject.AddComponent<PopIn>();
        popIn.delay = popInDelay;
        popIn.ScaleTo = Vector3.one;
        popIn.length = 0.4f;
        popIn.Play();

        return control;
    }

    /// <summary>
    /// Sorts the dungeon's loot map into four groups, aggregates tokens and loot through script,
    /// rebuilds the drops panel, and refills dungeonTokens_ so callers can map each token widget
    /// back to its aggregated entry.
    /// </summary>
    public static void SetupDrops(GeneratedDungeon potentialDungeon_, dfScrollPanel dropsScrollPanel_, UnityEngine.GameObject rewardSubItemPrefab_, Dictionary<RewardSubItem, IDictionary> dungeonTokens_)
    {
        // The capacities use the loot map size because each group can hold at most one entry per
        // loot map item.
        Dictionary<string, Dictionary<string, object>> evos = new Dictionary<string, Dictionary<string, object>>(potentialDungeon_.LootMap.Count); // up to param count entries can come back
        List<Dictionary<string, object>> tokens = new List<Dictionary<string, object>>(potentialDungeon_.LootMap.Count);
        Dictionary<ProtoRune, IDictionary> runes = new Dictionary<ProtoRune, IDictionary>();
        List<Dictionary<string, object>> loot = new List<Dictionary<string, object>>(potentialDungeon_.LootMap.Count);

        foreach (var lootMap in potentialDungeon_.LootMap)
        {
            var entry = lootMap.Value;
            var lootType = entry.GetOrDefaultAs<string>("type", null);
            // Entries are routed by their "type" value: figurines become tokens, evos are keyed by
            // name, rune displays are keyed by rune proto, and anything else counts only when
            // marked preview.
            if (lootType == "figurine")
            {
                tokens.Add(entry);
            }
            else if (lootType == "evo")
            {
                string evoName = entry.GetOrDefaultAs<string>("value", null);
                evos[evoName] = entry; // is guaranteed unique
            }
            else if (lootType == "rune_disp")
            {
                var rune = entry.GetOrDefaultAs<ProtoRune>("value", null);
                // Only the first entry for each rune proto is kept, and entries with a null rune
                // are dropped.
                if (rune != null && !runes.ContainsKey(rune))
                {
                    runes.Add(rune, entry);
                }
            }
            else
            {
                // Loot of any other type is shown only if its "preview" flag is true; a missing
                // flag counts as false.
                var preview = entry.GetOrDefaultAs("preview", false);
                if (preview)
                {
                    loot.Add(entry);
                }
            }
        }

        // Tokens and loot are merged by simulation scripts before display, so the panel can show
        // fewer items than there were raw entries.
        var tokenEntries = Hammer.Hammer.Sim.ScriptInvoke<List<IDictionary>>("aggregate_tokens", tokens);
        var lootEntries = Hammer.Hammer.Sim.ScriptInvoke<List<IDictionary>>("aggregate_loot", loot);

        float popInDelay = 0.5f;
        // The old drop widgets and the token map are cleared before repopulating, so stale widgets
        // and keys from an earlier dungeon do not remain.
        dropsScrollPanel_.DestroyAllChildren(1);
        dungeonTokens_.Clear();
        foreach (var entry in tokenEntries)
        {
            // popInDelay is increased before each use, so the items animate one after another at
            // 0.6, 0.7, 0.8 seconds and so on, in the order tokens, evos, runes, loot.
            var tokenDataItem = AddDungeonDropToPanel(dropsScrollPanel_, potentialDungeon_.Proto as ProtoDungeon, rewardSubItemPrefab_, entry, popInDelay += 0.1f);
            dungeonTokens_.Add(tokenDataItem, entry);
        }
        foreach (var evo in evos.Values)
        {
            AddDungeonDropToPanel(dropsScrollPanel_, potentialDungeon_.Proto as ProtoDungeon, rewardSubItemPrefab_, evo, popInDelay += 0.1f);
        }
        foreach (var runeEntry in runes)
        {
            var rune1 = runeEntry;
            // Runes use the init-callback overload, which shows the rune proto through
            // DisplayProtoRune instead of the data-and-dungeon Init.
            AddDungeonDropToPanel(dropsScrollPanel_, rewardSubItemPrefab_, control =>
            {
                var rewardSubItem = control.GetComponent<RewardSubItem>();
                if (rewardSubItem != null)
                {
                    rewardSubItem.DisplayProtoRune(rune1.Value);
                }
            }, popInDelay += 0.1f);
        }

        foreach (var entry in lootEntries)
        {
            // Aggregated loot is initialised without a dungeon, and the final false argument
            // differs from the true used for tokens and evos.
            AddDungeonDropToPanel(dropsScrollPanel_, rewardSubItemPrefab_, control =>
            {
                var rewardSubItem = control.GetComponent<RewardSubItem>();
                if (rewardSubItem != null)
                {
                    rewardSubItem.Init(entry, null, false);
                }
            }, popInDelay += 0.1f);
        }
        // The dark container background appears only once the panel holds six or more controls;
        // below that the sprite is cleared.
        dropsScrollPanel_.BackgroundSprite = dropsScrollPanel_.Controls.Count >= 6 ? "Content_ContainerDark" : string.Empty;
    }

    public static List<Dictionary<string, object>> AggregateLoot(List<Dictionary<string, object>> lootList)
    {
        // If the "aggregate_loot" UX script returns null, the caller gets back its own input list
        // unaggregated.
        var result = Hammer.Hammer.UX.ScriptInvoke<List<Dictionary<string, object>>>("aggregate_loot", lootList);
        if (result == null)
        {
            result = lootList;
        }
        return result;
    }

    public static void SetupStars(dfPanel panel, GameObject[] starGameObjects, Color color, int startingStars, int totalStars)
    {
        // startingStars is clamped so that no more stars are lit than the panel will hold.
        startingStars = startingStars > totalStars ? totalStars : startingStars;

        // Extra controls are removed from index 1, which keeps the first control while trimming
        // the panel down to totalStars.
        while (panel.Controls.Count > totalStars)
        {
            var control = panel.Controls[1];
            panel.RemoveControl(control);
            UnityEngine.Object.Destroy(control.gameObject);
        }

        // A middle star prefab, starGameObjects[1], is added for each star beyond three. For
        // example, totalStars 5 adds two, and each added star gets z-order 1.
        if (totalStars > 3)
        {
            for (int i = 0; i < totalStars - 3; i++)
            {
                var star = panel.AddPrefab(starGameObjects[1]);
                GuiHelper.SetZOrder(star, 1);
            }
        }

        // A control that matches starGameObjects[0] goes to z-order 0 and one that matches
        // starGameObjects[2] goes to 50; all other controls keep the order set above.
        foreach (var control in panel.Controls)
        {
            if (control == starGameObjects[0])
            {
                GuiHelper.SetZOrder(control, 0);
            }
            else if (control == starGameObjects[2])
            {
                GuiHelper.SetZOrder(control, 50);
            }
        }

        var controls = panel.Controls;
        // Controls are walked from last to first, so stars are lit from the end of the list. With
        // five controls and startingStars 2, only controls 4 and 3 show their "Star" child.
        for (int i = controls.Count - 1, count = 0; i >= 0; i--)
        {
            var control = controls[i];

            var star = control.GetNamedChild<dfSprite>("Star");
            GuiHelper.SetVisible(star, count++ < startingStars);
            // Plain sprites are tinted directly, while panel-based stars get the tint on their
            // "StarFrame" child.
            if (control is dfSprite)
            {
                GuiHelper.SetColor(control, color);
            }
            else if (control is dfPanel)
            {
                var starFrame = control.GetNamedChild<dfSprite>("StarFrame");
                GuiHelper.SetColor(starFrame, color);
            }
        }
    }

    /// <summary>
    /// Returns the primary description of the rune
    /// </summary>
    /// <param name="rune_"></param>
    public static LocalizedString GetRunePrimaryDescription(GeneratedRune rune_)
    {
        // The description text comes entirely from the "rune_primary_description" simulation
        // script.
        return Hammer.Hammer.Sim.ScriptInvoke<LocalizedString>("rune_primary_description", rune_);
    }

    /// <summary>
    /// Returns the secondary '0' description of the rune in colored markup
    /// </summary>
    /// <param name="rune_"></param>
    public static LocalizedString GetRuneSecondary0Description(GeneratedRune rune_, bool showLevelLock_ = true)
    {
        // showLevelLock_ is passed through unchanged to the script, which decides how it affects
        // the markup.
        return Hammer.Hammer.Sim.ScriptInvoke<LocalizedString>("rune_secondary_description0", rune_, showLevelLock_);
    }

    /// <summary>
    /// Returns the secondary '1' description of the rune in colored markup
    /// </summary>
    /// <param name="rune_"></param>
    public static LocalizedString GetRuneSecondary1Description(GeneratedRune rune_, bool showLevelLock_ = true)
    {
        // Same as the secondary 0 description, but it calls the "rune_secondary_description1"
        // script.
        return Hammer.Hammer.Sim.ScriptInvoke<LocalizedString>("rune_secondary_description1", rune_, showLevelLock_);
    }

    /// <summary>
    /// Returns the passive '2' description of the rune in colored markup
    /// </summary>
    /// <param name="rune_"></param>
    public static LocalizedString GetRunePassiveDescription(GeneratedRune rune_, bool showLevelLock_ = true)
    {
        // The passive text comes from "rune_passive_description", again with showLevelLock_ passed
        // through.
        return Hammer.Hammer.Sim.ScriptInvoke<LocalizedString>("rune_passive_description", rune_, showLevelLock_);
    }

    /// <summary>
    /// Builds one large category item state for each rune category of the slot. Each state carries
    /// the player's owned count, the craftable proto rune for each tier, a tint, and a notice flag
    /// for whether anything in that category can be crafted now.
    /// </summary>
    public static List<CategoryItem.State> GetRuneTypeItemStates(
        DialogBase dialog,
        RuneSlot slot,
        Action<ProtoUX, bool> onToggled,
        Action<CategoryItem> onTierSelected
        )
    {
        var categoryCount = RPGData.LoadedData.Runes.Count;
        var states = new List<CategoryItem.State>(categoryCount);

        var hasRunes = new Dictionary<ProtoUX, int>(categoryCount);
        // Counts the player's runes in this slot by category; runes with no proto are skipped.
        foreach (var rune in Hammer.Hammer.Sim.Player.Runes.Values)
        {
            if (rune.Proto != null && rune.Proto.Slot == slot)
            {
                // The count starts at 0 for a category not yet seen, so two owned runes of one
                // category give an amount of 2.
                hasRunes[rune.Proto.Category] = 1 + hasRunes.GetOrDefault(rune.Proto.Category, 0);
            }
        }

        foreach (var category in RPGData.LoadedData.GetRuneCategoriesBySlot(slot, true))
        {
            var found = category;
            // CanCraftRune evaluates the craft command for every eligible rune, so this is one
            // full rune scan per category.
            var showNotice = CanCraftRune(slot, category);

            var protoRuneTiers = new Dictionary<int, ProtoRune>();
            foreach (var rune in RPGData.LoadedData.GetProtoRunesBySlot(slot, found))
            {
                // Only craftable runes of this category are kept, and only the first one found for
                // each tier, so a later rune with the same tier is ignored.
                if (rune.Category == found && rune.Craftable && !protoRuneTiers.ContainsKey(rune.Tier))
                {
                    protoRuneTiers.Add(rune.Tier, rune);
                }
            }
            
            // Categories the player owns none of show "0" and are tinted gray instead of the slot
            // color.
            var amount = hasRunes.GetOrDefault(category, 0);
            states.Add(new CategoryItem.State
            {
                BaseDialog = dialog,
                Icon = category.Icon,
                Amount = amount.ToString(),
                Title = (string)category.FriendlyName,
                Subtitle = (string)category.Description,
                RuneCategory = category,
                HasSubSelection = true,
                Tiers = protoRuneTiers,
                Color = amount > 0 ? GuiHelper.ToColor32(slot.Color) : ColorUtils.ToColor32(Color.gray),
                OnToggled = onToggled,
                OnTierSelected = onTierSelected,
                Size = CategoryItem.Size.Large,
                ShowNoticeSprite = showNotice
            });
        }

        return states;
    }
    
    /// <summary>
    /// Returns true on the first rune, at or above the player's "rune_craftable_check_tier" and in
    /// the given slot (and category when one is given), whose "craft_rune" command evaluates to
    /// OkResult. It returns false when nothing qualifies.
    /// </summary>
    public static bool CanCraftRune(RuneSlot slot, ProtoUX category = null)
    {
        Player player = Hammer.Hammer.Sim.Player;

        int runeCraftableTier = player.ScriptGetAs("rune_craftable_check_tier", 0);
        // A single params dictionary is reused, and its "type_name" is overwritten for each rune
        // that is evaluated.
        var functionParams = new Dictionary<string, object>(1);

        foreach (var rune in RPGData.LoadedData.Runes.Values)
        {
            if (rune.Tier >= runeCraftableTier && rune.Slot == slot)
            {
                if (category == null || rune.Category == category)
                {
                    var protoCommand = RPGData.LoadedData.RPGSimCommands.GetOrDefault("craft_rune");

                    functionParams["type_name"] = rune.Name;
                    if (protoCommand.Evaluate(Hammer.Hammer.Sim.Context, functionParams) == ProtoCommand.OkResult)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Bundles the dialog, the action and the two panel and prefab pairs that PopulateActionCosts
    /// needs, plus the click handler passed to each CostItem.
    /// </summary>
    public struct ActionCostState
    {
        public DialogBase Dialog;
        public ProtoAction ProtoAction;
        public dfControl CostItemPanel;
        public GameObject CostItemGameObject;
        public dfControl ResourceItemPanel;
        public GameObject ResourceItemGameObject;
        public Action<CostItem> OnClick;
    }

    public static void PopulateActionCosts(ActionCostState state)
    {
        var player = Hammer.Hammer.Sim.Player;

        foreach (var costData in state.ProtoAction.Costs.EvaluateCosts(Hammer.Hammer.Sim.Context))
        {
            // A cost whose resource is a BaseValue that is not among the player's value keys is
            // shown as a clickable CostItem. Every other cost, including one whose player.Values
            // is null, goes to the resource label branch.
            var costValue = costData.Resource as BaseValue;
            if (player.Values != null && costValue != null && !player.Values.ContainsKey(costValue.Proto.Name))
            {
                var item = state.CostItemPanel.AddPrefab(state.CostItemGameObject);
                var costItem = item.GetComponent<CostItem>();

                costItem.Setup(state.Dialog, costData, state.OnClick, true);

                // Material costs also get a tooltip: the friendly name plus the evaluated
                // "where_to_find" text.
                if (costValue.Proto.Tags.Contains("material"))
                {
                    var whereToFind = costValue.Proto.Params.GetOrDefault("where_to_find").EvaluateAs<LocalizedString>(Hammer.Hammer.Sim.Context);
                    item.AddTooltip((string)costValue.Proto.FriendlyName, (string)whereToFind);
                }
            }
            else
            {
                int amount;
                // Resource label entries are only added for a positive integer amount, so zero
                // costs are not listed.
                costData.Amount.TryCastToType<int>(out amount);
                if (amount > 0)
                {
                    var resourceCostEntry = state.ResourceItemPanel.AddPrefab(state.ResourceItemGameObject);
                    GuiHelper.SetText(resourceCostEntry.GetComponent<dfLabel>(), costData.GetCostText());
                }
            }
        }
    }

    public static void PopulateEvoOtherHeroesPanel(BFScrollPanel scrollPanel, GameObject heroItem, ProtoCharacter evo)
    {
        // Existing entries are destroyed before Init, so repeated calls do not stack hero cards.
        scrollPanel.DestroyAllChildren();
        scrollPanel.Init(
            heroItem,
            RPGData.LoadedData.GetHeroAscensionListByEvo(evo, Hammer.Hammer.Sim),
            (o, character) => {
                o.AddTooltip(string.Empty, character.FirstStageCharacter.GetFancyName());
                var heroInfoCard = o.GetComponent<RPGCharacterInfoCard>();
                if (heroInfoCard != null)
                {
                    heroInfoCard.Init(character.FirstStageCharacter, false);
                    // The card is disabled unless the player owns this character and it is
                    // summoned; a character the player does not own gives null, which is not true.
                    heroInfoCard.SetDisabled(Hammer.Hammer.Sim.Player.GetCharacter(character)?.Summoned != true);
                }
            });
        // The panel scrolls back to the left after it is rebuilt.
        scrollPanel.ScrollToLeft();
    }
}
