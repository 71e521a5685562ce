/*
 * Builds a two-level set of character list filters from a dialog's "collection_filters" value
 * collection: each nested collection becomes a Category, and each script-invokable entry inside it
 * becomes an Item. One category is current at a time, and each category keeps its own current
 * item, which CurrentFilter reads through. Selection flows upward, from Item.Select to
 * Category.SetCurrent to this class's SetCurrent, which fires the constructor's callback. Filter
 * then runs the current item's script over a list of character states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.Hammer;

public class CharacterCollectionFilter
{
    /// <summary>
    /// Receives the current category and its current item each time SetCurrent accepts a category,
    /// even when nothing changed.
    /// </summary>
    private Action<CharacterCollectionFilter.Category, CharacterCollectionFilter.Item> _filterChangedCallback;

    public CharacterCollectionFilter(UXDialog uxDialog_, Action<CharacterCollectionFilter.Category, CharacterCollectionFilter.Item> filterChanged_)
    {
        this._filterChangedCallback = filterChanged_;
        this.Init(uxDialog_);
    }

    public List<CharacterCollectionFilter.Category> FilterCategories { get; private set; }

    public CharacterCollectionFilter.Category CurrentCategory { get; private set; }

    public CharacterCollectionFilter.Item CurrentFilter
    {
        get
        {
            return this.CurrentCategory == null ? (CharacterCollectionFilter.Item) null : this.CurrentCategory.CurrentFilter;
        }
    }

    /// <summary>
    /// False both when Init found no filter collection, which leaves the list null, and when no
    /// nested entry yielded a usable category.
    /// </summary>
    public bool HasFilters
    {
        get
        {
            if (this.FilterCategories != null)
                return this.FilterCategories.Count > 0;
            return false;
        }
    }

    public bool ResetToAllOnCategoryChange { get; private set; }

    private void Init(UXDialog uxDialog_)
    {
        // Returns early when the dialog or its values are missing, leaving FilterCategories null
        // and ResetToAllOnCategoryChange false.
        if (uxDialog_ == null || uxDialog_.Values == null || uxDialog_.Values.AllValues == null)
            return;
        NestedValueCollection orDefaultAs = uxDialog_.Values.GetOrDefaultAs<NestedValueCollection>("collection_filters", (NestedValueCollection) null);
        ValueCollection valueCollection = orDefaultAs == null ? (ValueCollection) null : orDefaultAs.Get();
        if (valueCollection == null)
            return;
        this.FilterCategories = new List<CharacterCollectionFilter.Category>(valueCollection.AllValues.Count);
        // Defaults to true once a collection exists; only a "reset_to_all_on_change" param that
        // evaluates to a bool in the dialog's context overrides it, so a failing or non-bool
        // expression keeps true.
        this.ResetToAllOnCategoryChange = true;
        if (valueCollection.Proto.Params != null)
        {
            Expression exp;
            if (valueCollection.Proto.Params.TryGetValue("reset_to_all_on_change", out exp) && exp != null)
            {
                bool result;
                if (exp.TryEvaluateAs<bool>(uxDialog_.Context, out result, null))
                    this.ResetToAllOnCategoryChange = result;
            }
        }
        CharacterCollectionFilter.Category category;
        // Entries that are not nested collections, or whose categories end up with no items, are
        // skipped; the first accepted category becomes current, e.g. entries A (no items), B, C
        // make B current.
        foreach (KeyValuePair<string, IGettable> allValue in valueCollection.AllValues)
        {
            if (CharacterCollectionFilter.Category.TryCreate(this, allValue.Value, out category))
            {
                this.FilterCategories.Add(category);
                if (this.CurrentCategory == null)
                    this.CurrentCategory = category;
            }
        }
    }

    /// <summary>
    /// Calls the current item's script with the whole list as its single argument and returns the
    /// list it produces. The input list comes back unchanged when no filter is current, the call
    /// fails, or the result cannot be cast to List&lt;RPGCharacterUIState&gt;.
    /// </summary>
    public List<RPGCharacterUIState> Filter(List<RPGCharacterUIState> characterStates)
    {
        if (this.CurrentFilter != null)
        {
            List<string> expressions = new List<string>();
            object obj;
            bool success = this.CurrentFilter.Func.TryInvoke(out obj, expressions, new object[] { characterStates });
            if (!success)
                return characterStates;
            List<RPGCharacterUIState> result;
            success = EVVONEX.Core.BFScript.Extensions.TryCastToType<List<RPGCharacterUIState>>(obj, out result);
            if (!success)
                return characterStates;
            return result;
        }
        return characterStates;
    }

    /// <summary>
    /// Ignores null and categories owned by another filter object; the callback fires even when the
    /// category was already current, which is how an item change within the current category is
    /// reported.
    /// </summary>
    public void SetCurrent(CharacterCollectionFilter.Category category)
    {
        if (category == null || category.Parent != this)
            return;
        this.CurrentCategory = category;
        this._filterChangedCallback.SafeInvoke<CharacterCollectionFilter.Category, CharacterCollectionFilter.Item>(this.CurrentCategory, this.CurrentFilter);
    }

    /// <summary>
    /// A result that is not a LocalizedString becomes null through the as cast, while any exception
    /// thrown during lookup or evaluation yields LocalizedString.Empty instead.
    /// </summary>
    private static LocalizedString GetLocalizedStringParam(
      string key_,
      Dictionary<string, Expression> params_)
    {
        try
        {
            return params_.GetOrDefaultAs<LocalizedStringExpression>(key_, (LocalizedStringExpression) null).Evaluate(Hammer.UX.Context) as LocalizedString;
        }
        catch
        {
            return LocalizedString.Empty;
        }
    }

    public class Category
    {
        public LocalizedString Text;

        private Category(int count)
        {
            this.Filters = new List<CharacterCollectionFilter.Item>(count);
        }

        public CharacterCollectionFilter Parent { get; private set; }

        public List<CharacterCollectionFilter.Item> Filters { get; private set; }

        public CharacterCollectionFilter.Item CurrentFilter { get; private set; }

        /// <summary>
        /// Makes one Item per entry, pairing each entry with the proto value under the same key,
        /// and the first accepted item becomes CurrentFilter. It returns true only when at least
        /// one item was accepted; a category with zero items is still assigned to the out parameter
        /// but rejected.
        /// </summary>
        public static bool TryCreate(
          CharacterCollectionFilter parent,
          IGettable valueEntry,
          out CharacterCollectionFilter.Category category)
        {
            category = (CharacterCollectionFilter.Category) null;
            NestedValueCollection valueCollection1 = valueEntry as NestedValueCollection;
            if (valueCollection1 != null && parent != null)
            {
                ValueCollection valueCollection2 = valueCollection1.Get();
                ProtoValueCollection protoValueCollection = valueCollection2.Proto;
                category = new CharacterCollectionFilter.Category(valueCollection2.AllValues.Count)
                {
                    Parent = parent,
                    Text = CharacterCollectionFilter.GetLocalizedStringParam("category_text", protoValueCollection.Params)
                };
                foreach (KeyValuePair<string, IGettable> allValue in valueCollection2.AllValues)
                {
                    ProtoValue orDefaultAs = protoValueCollection.Values.GetOrDefaultAs<ProtoValue>(allValue.Key, null);
                    CharacterCollectionFilter.Item filter;
                    if (CharacterCollectionFilter.Item.TryCreate(allValue.Value, orDefaultAs, category, out filter))
                    {
                        category.Filters.Add(filter);
                        if (category.CurrentFilter == null)
                            category.CurrentFilter = filter;
                    }
                }
            }
            if (category != null && category.Filters != null)
                return category.Filters.Count > 0;
            return false;
        }

        /// <summary>
        /// When switching in from another category with the parent's reset flag on, the selection
        /// falls back to the first item; reselecting the current category keeps its item but still
        /// fires the callback.
        /// </summary>
        public void Select()
        {
            if (this.Parent == null)
                return;
            if (this.Parent.ResetToAllOnCategoryChange && this.Parent.CurrentCategory != this)
                this.CurrentFilter = this.Filters.FirstOrDefault();
            this.Parent.SetCurrent(this);
        }

        /// <summary>
        /// Goes through the parent's SetCurrent so that picking an item in an inactive category
        /// also makes that category current and fires the callback.
        /// </summary>
        public void SetCurrent(CharacterCollectionFilter.Item filterItem)
        {
            // Rejecting items made for another category keeps CurrentFilter within this category's
            // own items.
            if (filterItem == null || filterItem.ParentCategory != this)
                return;
            this.CurrentFilter = filterItem;
            if (this.Parent != null)
                this.Parent.SetCurrent(this);
        }
    }

    public class Item
    {
        public IScriptInvokable Func;
        public LocalizedString Text;
        public string Name;

        private Item()
        {
        }

        public CharacterCollectionFilter.Category ParentCategory { get; private set; }

        /// <summary>
        /// Accepts only script-invokable values with a proto and a parent category. It returns
        /// false when item_text did not evaluate to a LocalizedString, although the out item is
        /// already built then; Category.TryCreate discards it in that case.
        /// </summary>
        public static bool TryCreate(
          IGettable value,
          ProtoValue proto,
          CharacterCollectionFilter.Category parent,
          out CharacterCollectionFilter.Item filter)
        {
            IScriptInvokable scriptInvokable = value as IScriptInvokable;
            if (scriptInvokable != null && proto != null && parent != null)
            {
                filter = new CharacterCollectionFilter.Item()
                {
                    Func = scriptInvokable,
                    Text = CharacterCollectionFilter.GetLocalizedStringParam("item_text", proto.Params),
                    Name = proto.Name,
                    ParentCategory = parent
                };
                return filter.Text != null;
            }
            filter = (CharacterCollectionFilter.Item) null;
            return false;
        }

        /// <summary>
        /// Starts the selection chain that ends in the outer filter's callback.
        /// </summary>
        public void Select()
        {
            if (this.ParentCategory == null)
                return;
            this.ParentCategory.SetCurrent(this);
        }
    }
}
