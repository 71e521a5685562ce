/*
 * Turns one table entry into result dictionaries. Roll is the entry point: it returns the
 * ParseTime cache when filled, otherwise DoRoll builds one dictionary from the caller's params,
 * this entry's Params and ParamsExp and a default item's Params, then adds name and proto. Tables
 * use GetItemsToRoll to follow Ref and Include to filter entries, with a default item filling
 * unset conditions; Merge builds such a combined entry ahead of time. ScriptRoll and
 * ScriptPotential expose rolling to scripts, while the serializer and script accessors mirror the
 * schema fields, with the cache saved alongside them.
 */
namespace EVVONEX.PELMEVEL.ProtoData
{
    using System.Collections.Generic;
    using EVVONEX.Core;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;

    /// <summary>
    /// One entry of a random table. Rolled, it gives one result: its params evaluated, with "name"
    /// and "proto". Weight, Min and Max are read by the table that holds it.
    /// </summary>
    [ProtoName("item")]
    public class RandomItem : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Key of a result's chance (percent) when listing what could drop.
        /// </summary>
        public const string CHANCE = "chance";

        [ProtoSchema("@name", Parse.As.String)]
        public string Name;
        [ProtoSchema("@weight", Parse.As.Type)]
        public Expression Weight;
        [ProtoSchema("@min", Parse.As.Type)]
        public Expression Min;
        [ProtoSchema("@max", Parse.As.Type)]
        public Expression Max;
        [ProtoSchema("@include_if", Parse.As.Type)]
        public Expression IncludeIf;
        [ProtoSchema("@exclude_if", Parse.As.Type)]
        public Expression ExcludeIf;
        [ProtoSchema(".params@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;
        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExp;
        /// <summary>
        /// An item or list of items rolled in place of this one.
        /// </summary>
        [ProtoSchema("@ref", Parse.As.Type)]
        public Expression Ref;
        [ProtoSchema("@proto", Parse.As.Type)]
        public ProtoObject Proto;
        /// <summary>
        /// Rolled once; later rolls give the same results.
        /// </summary>
        [ProtoSchema("@parse_time", Parse.As.Type)]
        public bool ParseTime;

        /// <summary>
        /// Filled by the first roll with a real Random when ParseTime is set, then returned by
        /// every later Roll; it is also serialized, so a loaded item keeps it.
        /// </summary>
        protected List<Dictionary<string, object>> _parseTimeResults;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>
        /// A null random_ lists what could drop instead of rolling.
        /// </summary>
        public List<Dictionary<string, object>> Roll(EVVONEX.Core.Random random_, IScriptInspectable context_, RandomItem defaultItem_ = null, Dictionary<string, object> params_ = null)
        {
            // Returns the cached list itself, not a copy, so a caller that changes it changes what
            // later rolls get; this holds for listings with a null random_ as well.
            if (ParseTime && _parseTimeResults != null) return _parseTimeResults;
            var results = DoRoll(random_, context_, null, defaultItem_, params_);
            // Only real rolls fill the cache: a listing made with a null random_ before any roll
            // leaves it empty, so the first true roll still decides the fixed result.
            if (ParseTime && random_ != null) _parseTimeResults = results;
            return results;
        }

        public virtual bool Include(IScriptInspectable context_, RandomItem defaultItem_ = null)
        {
            return CheckIncludeExpressions(context_, defaultItem_);
        }

        /// <summary>
        /// IncludeIf must hold and ExcludeIf must not, each taken from the default item when unset.
        /// </summary>
        protected bool CheckIncludeExpressions(IScriptInspectable context_, RandomItem defaultItem_)
        {
            // Each condition comes from the default item only when this entry leaves it null; for
            // example, an entry with its own include_if but no exclude_if uses its own include and
            // the default's exclude.
            var include = IncludeIf ?? (defaultItem_ != null ? defaultItem_.IncludeIf : null);
            var exclude = ExcludeIf ?? (defaultItem_ != null ? defaultItem_.ExcludeIf : null);
            return include.EvaluateAs(context_, true) && !exclude.EvaluateAs(context_, false);
        }

        /// <summary>
        /// What a table rolls for this entry: the referenced item(s) when Ref is set, else itself.
        /// </summary>
        public IEnumerable<RandomItem> GetItemsToRoll(IScriptInspectable context_)
        {
            if (Ref == null) return new[] { this };
            var target = Ref.Evaluate(context_);
            // Ref may evaluate to a sequence of items or to one item, which is wrapped in an
            // array; any other value, including null, makes this return null, so callers must
            // allow for it.
            return target as IEnumerable<RandomItem> ?? (target is RandomItem ? new[] { (RandomItem)target } : null);
        }

        protected virtual List<Dictionary<string, object>> DoRoll(EVVONEX.Core.Random random_, IScriptInspectable context_, List<Dictionary<string, object>> results_, RandomItem defaultItem_ = null, Dictionary<string, object> params_ = null)
        {
            // The param expressions below are evaluated in this Context, which wraps the caller's
            // context and sets item to this entry.
            var context = new Context(context_);
            context.Set("item", this);
            // Sources are merged in a fixed order: the caller's params_, then Params, then
            // ParamsExp, and at the next step the default item's Params; which value wins on a
            // shared key depends on Merge.
            var result = new Dictionary<string, object>().Merge(params_).Merge(Params, context).Merge(ParamsExp, context);
            if (defaultItem_ != null) result.Merge(defaultItem_.Params, context);
            // Name and Proto are written only when no merged param already supplied that key, so a
            // params entry called name overrides Name.
            if (Name != null && !result.ContainsKey("name")) result["name"] = Name;
            if (Proto != null && !result.ContainsKey("proto")) result["proto"] = Proto;
            // Roll always passes null, so this base version makes a one-slot list; a non-null
            // results_ is appended to and returned.
            results_ = results_ ?? new List<Dictionary<string, object>>(1);
            results_.Add(result);
            return results_;
        }

        /// <summary>
        /// An item whose unset parts come from default_; either alone when the other is null.
        /// </summary>
        public static RandomItem Merge(RandomItem item_, RandomItem default_)
        {
            // When either is null the other is returned as the same instance, and both null gives
            // null.
            if (item_ == null || default_ == null) return item_ ?? default_;
            // Ref and ParseTime are not copied, so the merged item always rolls as itself and
            // never caches.
            return new RandomItem
            {
                Name = item_.Name ?? default_.Name,
                Weight = item_.Weight ?? default_.Weight,
                Min = item_.Min ?? default_.Min,
                Max = item_.Max ?? default_.Max,
                IncludeIf = item_.IncludeIf ?? default_.IncludeIf,
                ExcludeIf = item_.ExcludeIf ?? default_.ExcludeIf,
                Params = item_.Params.Merged(default_.Params),
                ParamsExp = item_.ParamsExp ?? default_.ParamsExp,
                Proto = item_.Proto ?? default_.Proto
            };
        }

        /// <summary>
        /// Script "roll": the first argument, if any, gives the params.
        /// </summary>
        public List<Dictionary<string, object>> ScriptRoll(IScriptInspectable context_, Expression[] args_)
        {
            var random = context_.ScriptGetOrDefault<EVVONEX.Core.Random>("rand");
            // Only the first argument is read, evaluated to a dictionary; with no arguments
            // params_ stays null.
            var params_ = args_ != null && args_.Length > 0 ? args_[0].EvaluateAs<Dictionary<string, object>>(context_) : null;
            return Roll(random, context_, null, params_);
        }

        public List<Dictionary<string, object>> ScriptPotential(IScriptInspectable context_, Expression params_ = null)
        {
            // A null random_ makes this a listing rather than a roll; it never fills the ParseTime
            // cache, though it returns that cache when one exists.
            return Roll(null, context_, null, params_.EvaluateAs<Dictionary<string, object>>(context_));
        }

        /// <summary>
        /// Base members are written first, then only the members that are set; ParseTime is written
        /// only when true, so an unwritten flag reads back as false.
        /// </summary>
        public override void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null) serializer_.SerializeMember("Name", Name);
            if (Weight != null) serializer_.SerializeMember("Weight", Weight);
            if (Min != null) serializer_.SerializeMember("Min", Min);
            if (Max != null) serializer_.SerializeMember("Max", Max);
            if (IncludeIf != null) serializer_.SerializeMember("IncludeIf", IncludeIf);
            if (ExcludeIf != null) serializer_.SerializeMember("ExcludeIf", ExcludeIf);
            if (Params != null) serializer_.SerializeMember("Params", Params);
            if (ParamsExp != null) serializer_.SerializeMember("ParamsExp", ParamsExp);
            if (Ref != null) serializer_.SerializeMember("Ref", Ref);
            if (Proto != null) serializer_.SerializeMember("Proto", Proto);
            if (ParseTime) serializer_.SerializeMember("ParseTime", ParseTime);
            // The cached results travel with the item, so a saved and reloaded parse-time item
            // keeps returning the same results.
            if (_parseTimeResults != null) serializer_.SerializeMember("ParseTimeResults", _parseTimeResults);
        }

        /// <summary>
        /// Each name matches one written by Serialize; other names go to the base class, and a
        /// value of the wrong type throws InvalidCastException.
        /// </summary>
        public override void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Name": Name = (string)value_; break;
                case "Weight": Weight = (Expression)value_; break;
                case "Min": Min = (Expression)value_; break;
                case "Max": Max = (Expression)value_; break;
                case "IncludeIf": IncludeIf = (Expression)value_; break;
                case "ExcludeIf": ExcludeIf = (Expression)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                case "ParamsExp": ParamsExp = (Expression)value_; break;
                case "Ref": Ref = (Expression)value_; break;
                case "Proto": Proto = (ProtoObject)value_; break;
                case "ParseTime": ParseTime = (bool)value_; break;
                case "ParseTimeResults": _parseTimeResults = (List<Dictionary<string, object>>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        /// <summary>
        /// Keys are the schema attribute names; a null key yields null from the conditional call,
        /// matches no case and returns false. ParamsExp and the cached results are not exposed.
        /// </summary>
        public override bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "name": result_ = Name; return true;
                case "weight": result_ = Weight; return true;
                case "min": result_ = Min; return true;
                case "max": result_ = Max; return true;
                case "include_if": result_ = IncludeIf; return true;
                case "exclude_if": result_ = ExcludeIf; return true;
                case "params": result_ = Params; return true;
                case "ref": result_ = Ref; return true;
                case "proto": result_ = Proto; return true;
                case "parse_time": result_ = ParseTime; return true;
            }
            result_ = null;
            return false;
        }

        public override object ScriptGet(object key_)
        {
            object result;
            return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_);
        }

        /// <summary>
        /// True for the ten keys above even when their value is null; other keys are never reported
        /// as set, even when the base class would return a value for them.
        /// </summary>
        public override bool ScriptIsSet(object key_)
        {
            object result;
            return ScriptTryGet(key_, out result);
        }
    }
}
