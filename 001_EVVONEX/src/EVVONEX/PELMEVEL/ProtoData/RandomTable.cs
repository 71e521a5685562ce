/*
 * Rolls a table of RandomItems against a script context. DoRoll builds a table context with the
 * parent table and merged params, filters and expands the items, then for each of Count passes
 * either rolls every item (ParseTime), picks by a range window, or picks by weight. With no random
 * source it rolls every candidate and scales each entry's CHANCE by that candidate's share, so the
 * result lists possible outcomes and their odds instead of one draw. Results are appended to the
 * caller's list, optionally replaced by one GroupParams dictionary, filtered for zero chance and
 * extended by the Results expression.
 */
namespace EVVONEX.PELMEVEL.ProtoData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVVONEX.Core;
    using EVVONEX.Core.Localization;
    using EVVONEX.Core.Math;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.BFScript;
    using EVVONEX.PELMEVEL.RPG;

    [ProtoName("table")]
    [RecursiveImport]
    public partial class RandomTable : RandomItem
    {
        /// <summary>
        /// Children may be tables or plain items, so tables nest; DoRoll reaches nested tables
        /// through each item's Roll.
        /// </summary>
        [ProtoSchema(".*", typeof(RandomTable), typeof(RandomItem))]
        public List<RandomItem> Items;

        private Dictionary<string, List<RandomItem>> _itemMap;

        /// <summary>
        /// Built once from Items on first read, grouping items by Name so duplicate names share one
        /// list; later changes to Items are not reflected. Returns null while Items is null.
        /// </summary>
        public Dictionary<string, List<RandomItem>> ItemMap
        {
            get
            {
                if (_itemMap == null && Items != null)
                {
                    _itemMap = new Dictionary<string, List<RandomItem>>(Items.Count);
                    for (var i = 0; i < Items.Count; i++)
                    {
                        var item = Items[i];
                        _itemMap.GetOrCreate(item.Name).Add(item);
                    }
                }
                return _itemMap;
            }
        }

        /// <summary>
        /// A table's own inclusion depends only on its include expressions.
        /// </summary>
        public override bool Include(IScriptInspectable context_, RandomItem defaultItem_ = null)
        {
            return CheckIncludeExpressions(context_, defaultItem_);
        }

        /// <summary>
        /// random_ null means potential mode: every candidate is rolled and weighted by CHANCE.
        /// Results are added to results_ when it is non-null, so the caller's list is changed in
        /// place.
        /// </summary>
        protected override List<Dictionary<string, object>> DoRoll(EVVONEX.Core.Random random_, IScriptInspectable context_, List<Dictionary<string, object>> results_, RandomItem defaultItem_ = null, Dictionary<string, object> params_ = null)
        {
            // Both start as the caller's list, so without GroupParams item results land straight
            // in it.
            var results = results_;
            var rollResults = results_;
            // With neither Items nor Results, results_ is returned untouched.
            if (Items != null || Results != null)
            {
                Context tableContext = new Context(this);
                // Whatever "table" the incoming context holds becomes this table's parent, which
                // chains nested tables.
                var parentTable = context_.ScriptGetOrDefault<object>("table", null);
                tableContext.Set("parent", parentTable);

                var context = new Context(context_);
                context.Set("table", tableContext);
                // Params come from the caller, this item's Params and ParamsExp, and then the
                // parent table's params, in that order of merging.
                var newParams = params_.Merge(Params, context).Merge(ParamsExp, context).Merge(parentTable.ScriptGetOrDefault<Dictionary<string, object>>("params", null));
                tableContext.Set("params", newParams);

                if (Items != null && Include(context, defaultItem_))
                {
                    // With GroupParams, item results go to a fresh list exposed as sub_results,
                    // keeping them out of the caller's list.
                    if (GroupParams != null)
                    {
                        rollResults = new List<Dictionary<string, object>>();
                        context.Set("sub_results", rollResults);
                    }
                    context.Set("roll_results", rollResults);
                    context.Set("prev_result", null);
                    var defaultItem = RandomItem.Merge(DefaultItem, defaultItem_);
                    // In potential mode there is always one pass, since Count is not evaluated.
                    var count = random_ != null ? Count.EvaluateAs(context, 1) : 1;
                    context.Set("total_rolls", count);
                    for (var i = 0; i < count; i++)
                    {
                        context.Set("roll_count", i);
                        context.Set("first_roll", i == 0);
                        context.Set("last_roll", i == count - 1);
                        var includeItems = Items;
                        // Include is checked only when rolling; in potential mode every item stays
                        // a candidate.
                        if (random_ != null)
                        {
                            includeItems = Items.BFWhere(item =>
                            {
                                context.Set("item", item);
                                return item.Include(context, defaultItem);
                            });
                        }
                        if (includeItems.Count > 0)
                        {
                            // Each candidate is replaced by the items it yields to roll; a null
                            // yield contributes none.
                            includeItems = includeItems.SelectMany(rollItem => rollItem.GetItemsToRoll(context) ?? Enumerable.Empty<RandomItem>()).ToList();
                            // At parse time every candidate is rolled, with no selection and no
                            // chance scaling.
                            if (ParseTime)
                            {
                                for (var j = 0; j < includeItems.Count; j++)
                                {
                                    var randomItem = includeItems[j];
                                    context.Set("item", randomItem);
                                    var result = randomItem.Roll(random_, context, defaultItem);
                                    if (result != null)
                                    {
                                        if (rollResults == null)
                                        {
                                            rollResults = new List<Dictionary<string, object>>();
                                            context.Set("roll_results", rollResults);
                                        }
                                        rollResults.AddRange(result);
                                        context.Set("prev_result", result);
                                    }
                                }
                            }
                            else if (Range != null)
                            {
                                // When Independent is true, each item gets its own draw inside the
                                // loop and the zero chosen below is only a placeholder. Otherwise
                                // one draw per pass is compared with every window, so items with
                                // overlapping windows can all hit.
                                var roundRange = Independent != null && Independent.Evaluate(context).CastToType<bool>();
                                var range = Range.Evaluate(context).CastToType<FixedPointNumber>();
                                // In potential mode the roll is never compared, because the check
                                // below passes whenever random_ is null.
                                var roll = random_ != null ? (roundRange ? FixedPointNumber.Zero : random_.Range(FixedPointNumber.Zero, range)) : range;
                                for (var j = 0; j < includeItems.Count; j++)
                                {
                                    var item = includeItems[j];
                                    context.Set("item", item);
                                    roll = random_ != null && roundRange ? random_.Range(FixedPointNumber.Zero, range) : roll;
                                    var minExp = item.Min ?? (defaultItem != null ? defaultItem.Min : null);
                                    // An item without Min, and without a default one, starts at
                                    // zero; without Max it ends at range.
                                    var min = minExp != null ? minExp.Evaluate(context).CastToType<FixedPointNumber>() : FixedPointNumber.Zero;
                                    var maxExp = item.Max ?? (defaultItem != null ? defaultItem.Max : null);
                                    var max = maxExp != null ? maxExp.Evaluate(context).CastToType<FixedPointNumber>() : range;
                                    // Windows are half-open. With range 100, A in [0,30) and B in
                                    // [30,100), a roll of 42 selects B only.
                                    if (random_ == null || (min <= roll && roll < max))
                                    {
                                        var result = item.Roll(random_, context, defaultItem);
                                        if (result != null)
                                        {
                                            if (random_ == null)
                                            {
                                                // Chance share is the window's width over the range:
                                                // A in [0,30) of 100 gives 0.3, so an entry with
                                                // CHANCE 100 becomes 30.
                                                var multi = (max - min).ToDouble() / range.ToDouble();
                                                foreach (var entry in result)
                                                {
                                                    // An entry without CHANCE is treated as 100 before
                                                    // scaling.
                                                    entry[CHANCE] = entry.GetOrDefaultAs(CHANCE, 100.0) * multi;
                                                }
                                            }
                                            if (rollResults == null)
                                            {
                                                rollResults = new List<Dictionary<string, object>>();
                                                context.Set("roll_results", rollResults);
                                            }
                                            rollResults.AddRange(result);
                                            context.Set("prev_result", result);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                RandomItem randomItem;
                                var weights = new FixedPointNumber[includeItems.Count];
                                for (var j = 0; j < includeItems.Count; j++)
                                {
                                    randomItem = includeItems[j];
                                    context.Set("item", randomItem);
                                    var weightExp = randomItem.Weight ?? (defaultItem != null ? defaultItem.Weight : null);
                                    // Items without a Weight, and without a default one, weigh
                                    // One.
                                    weights[j] = weightExp != null ? weightExp.Evaluate(context).CastToType<FixedPointNumber>() : FixedPointNumber.One;
                                }
                                if (random_ != null)
                                {
                                    // One index is drawn per pass; an index outside the candidate
                                    // list rolls nothing this pass.
                                    int index = random_.Weights(weights);
                                    if (index >= 0 && index < includeItems.Count)
                                    {
                                        randomItem = includeItems[index];
                                        context.Set("item", randomItem);
                                        var result = randomItem.Roll(random_, context, defaultItem);
                                        if (result != null)
                                        {
                                            // add item result to rollResults
                                            if (rollResults == null)
                                            {
                                                rollResults = new List<Dictionary<string, object>>();
                                                context.Set("roll_results", rollResults);
                                            }
                                            rollResults.AddRange(result);
                                            context.Set("prev_result", result);
                                        }
                                    }
                                }
                                else
                                {
                                    // Each candidate's share is its weight over the total: weights
                                    // 1 and 3 give 0.25 and 0.75, so CHANCE 100 becomes 25 and 75.
                                    var totalWeight = 0.0;
                                    foreach (var w in weights)
                                    {
                                        totalWeight += w.ToDouble();
                                    }
                                    for (var j = 0; j < includeItems.Count; j++)
                                    {
                                        randomItem = includeItems[j];
                                        context.Set("item", randomItem);
                                        var result = randomItem.Roll(random_, context, defaultItem);
                                        if (result != null)
                                        {
                                            var multi = weights[j].ToDouble() / totalWeight;
                                            foreach (var entry in result)
                                            {
                                                entry[CHANCE] = entry.GetOrDefaultAs(CHANCE, 100.0) * multi;
                                            }
                                            if (rollResults == null)
                                            {
                                                rollResults = new List<Dictionary<string, object>>();
                                            }
                                            rollResults.AddRange(result);
                                            context.Set("prev_result", result);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (GroupParams != null)
                    {
                        // Evaluated once after all passes, with sub_results holding the collected
                        // item results; the single dictionary is added to the caller's list or a
                        // new one.
                        var groupResults = GroupParams.Evaluate(context);
                        if (results == null)
                        {
                            results = new List<Dictionary<string, object>>(1);
                        }
                        results.Add(groupResults);
                    }
                    else
                    {
                        // May be a list created during rolling when the caller passed null.
                        results = rollResults;
                    }
                }
                // In potential mode outside parse time, entries whose CHANCE is missing or not
                // above zero are dropped; a missing CHANCE counts as 0 here.
                if (!ParseTime && random_ == null && results != null)
                {
                    results = results.BFWhere(r => r.GetOrDefaultAs(CHANCE, 0.0) > 0);
                }
                // Applied after the chance filter, so these entries are kept whatever their
                // CHANCE.
                var expResults = Results != null ? Results.Evaluate(context).CastToType<List<Dictionary<string, object>>>() : null;
                if (expResults != null)
                {
                    if (results == null)
                    {
                        results = new List<Dictionary<string, object>>(expResults.Count);
                    }
                    results.AddRange(expResults);
                }
            }
            return results;
        }
    }

}
