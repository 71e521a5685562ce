/*
 * Lists the player's quests grouped by category. Fill sorts the player's Quest children into
 * _categories, each category kept only when it passes the optional restriction. SelectCategory
 * then redraws the list: one row per category, which selects that category when tapped, followed
 * by the selected category's quests and their progress.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

/// <summary>
/// The player's quests by category: a row per category, then the chosen category's quests with
/// their progress.
/// </summary>
public class QuestsDialog : ListDialog
{
    protected override string TitleKey { get { return "quests"; } }

    public class SetupState
    {
        public string startingCategory;
        public string[] restrictToCategories;
        public bool suppressTravel;
        public Action closeCallback;

        public static SetupState CreateDefault()
        {
            // Default setup opens on "campaign" if the player has a quest in it.
            return new SetupState { startingCategory = "campaign" };
        }
    }

    /// <summary>
    /// Holds only categories with at least one quest, so an empty category never gets a row.
    /// </summary>
    readonly Dictionary<string, List<Quest>> _categories = new Dictionary<string, List<Quest>>();
    public string SelectedCategory { get; private set; }

    protected override void Fill(object state_)
    {
        var state = (SetupState)state_;
        // The close callback is handed to the dialog's OnClosed.
        OnClosed = state.closeCallback;
        _categories.Clear();
        foreach (var child in EVVONEX.Hammer.Hammer.Sim.Player.Children)
        {
            var quest = child as Quest;
            var proto = quest != null ? quest.Proto as ProtoQuest : null;
            // Children that are not Quests, have no ProtoQuest, or have no categories are skipped.
            if (proto == null || proto.QuestCategories == null)
                continue;
            foreach (var category in proto.QuestCategories)
            {
                // With restrictToCategories set, categories not in that array are dropped, and a
                // quest with no remaining category is not listed.
                if (state.restrictToCategories != null && Array.IndexOf(state.restrictToCategories, category) < 0)
                    continue;
                if (!_categories.ContainsKey(category))
                    _categories[category] = new List<Quest>();
                // A quest in several categories is added to each of them.
                _categories[category].Add(quest);
            }
        }
        // A starting category with no quests falls back to null, which shows the category rows
        // only.
        SelectCategory(HasCategory(state.startingCategory) ? state.startingCategory : null);
    }

    public bool HasCategory(string category_)
    {
        return category_ != null && _categories.ContainsKey(category_);
    }

    public void SelectCategory(string category_)
    {
        SelectedCategory = category_;
        ClearItems();
        foreach (var category in _categories.Keys)
        {
            // The copy gives each row's callback its own category rather than the loop variable.
            var c = category;
            var name = (string)RPGData.LocString(c);
            // The selected category's row is prefixed with "> ".
            AddItem("Category_" + c, c == category_ ? "> " + name : name, () => SelectCategory(c));
        }
        // For null or unknown categories the list stops after the category rows.
        if (!HasCategory(category_))
            return;
        foreach (var quest in _categories[category_])
            AddItem("Quest" + quest.QuestID, quest.Proto.GetDisplayName() + " " + quest.ObjectiveProgress + "/" + quest.ProgressDenominator);
    }
}
