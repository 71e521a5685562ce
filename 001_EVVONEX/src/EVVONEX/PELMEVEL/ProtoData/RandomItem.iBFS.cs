/*
 * Gives RandomTable and Requirement their binary serialization and their member lookup from
 * scripts. Serialize writes the base members first and then each own member under a fixed string
 * name. Deserialize switches on those same names and hands any other name to the base class, so a
 * name changed on one side must change on the other. ScriptGet, ScriptIsSet and ScriptTryGet map
 * script keys to fields, and to lazily built ScriptFunction wrappers for the methods scripts can
 * call. RandomTable passes keys it does not know on to its Params, while Requirement rejects them.
 */
namespace EVVONEX.PELMEVEL.ProtoData
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using EVVONEX.Core;
    using EVVONEX.Core.Localization;
    using EVVONEX.Core.Math;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.BFScript;
    using EVVONEX.PELMEVEL.RPG;

    public partial class RandomTable : RandomItem, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Static cache, so it is shared by every instance; it is filled by the first instance that
        /// reads ScriptMethod_ScriptPotential and reused after that.
        /// </summary>
        private static MethodInfo _ScriptMethod_ScriptPotential_info_;
        /// <summary>
        /// Per-instance wrapper bound to this table, created on the first read of
        /// ScriptMethod_ScriptPotential and then kept.
        /// </summary>
        private ScriptFunction _ScriptMethod_ScriptPotential;
        private static MethodInfo _ScriptMethod_ScriptRoll_info_;
        private ScriptFunction _ScriptMethod_ScriptRoll;
        /// <summary>
        /// One-slot array given to ScriptFunction.Create as default parameter values; the signature
        /// used to find ScriptPotential has one Expression parameter after the context.
        /// </summary>
        private static object[] _ScriptMethod_ScriptPotential_default_params_ = new object[1];

        /// <summary>
        /// Upper bound of the roll; when set on a table that is not ParseTime, DoRoll picks items
        /// whose [min, max) window holds the roll instead of picking by weight.
        /// </summary>
        [ProtoSchema("@range", Parse.As.Type)]
        public Expression Range;

        /// <summary>
        /// When it evaluates to true, DoRoll draws a fresh roll for each item instead of one shared
        /// roll per pass.
        /// </summary>
        [ProtoSchema("@independent", Parse.As.Type)]
        public Expression Independent;

        /// <summary>
        /// Number of roll passes; DoRoll evaluates it with fallback 1, and only when a random
        /// source is given.
        /// </summary>
        [ProtoSchema("@count", Parse.As.Type)]
        public Expression Count;

        /// <summary>
        /// Evaluated after rolling; its entries are appended to the results and are not filtered by
        /// chance.
        /// </summary>
        [ProtoSchema("@results", Parse.As.Type)]
        public Expression Results;

        /// <summary>
        /// Merged by DoRoll with the caller's default item and used as the fallback for each item's
        /// Min, Max and Weight.
        /// </summary>
        [ProtoSchema(".default_params", Parse.As.Type)]
        public RandomItem DefaultItem;

        /// <summary>
        /// When non-null, DoRoll collects item results into a separate list and returns one
        /// dictionary evaluated from these expressions in their place.
        /// </summary>
        [ProtoSchema(".group@*", Parse.As.Type)]
        public Dictionary<string, Expression> GroupParams;

        /// <summary>
        /// Format version; Deserialize here ignores the version it receives and only forwards it to
        /// the base class.
        /// </summary>
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Null package ID for both partial classes.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Base members go first, then this table's members, each under the name Deserialize
        /// switches on.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            // Each own member is written only when ParseTime is false, so a parse-time table
            // serializes just its base members and these fields stay at their defaults after
            // loading.
            if (!ParseTime)
            {
                serializer_.SerializeMember("Range", Range);
            }
            if (!ParseTime)
            {
                serializer_.SerializeMember("Independent", Independent);
            }
            if (!ParseTime)
            {
                serializer_.SerializeMember("Count", Count);
            }
            if (!ParseTime)
            {
                serializer_.SerializeMember("Results", Results);
            }
            if (!ParseTime)
            {
                serializer_.SerializeMember("Items", Items);
            }
            if (!ParseTime)
            {
                serializer_.SerializeMember("DefaultItem", DefaultItem);
            }
            if (!ParseTime)
            {
                serializer_.SerializeMember("GroupParams", GroupParams);
            }
        }

        /// <summary>
        /// Called once per stored member; the casts throw InvalidCastException on a non-null value
        /// of the wrong type, and a null value sets the field to null.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Range":
                    Range = (Expression)value_;
                    break;
                case "Independent":
                    Independent = (Expression)value_;
                    break;
                case "Count":
                    Count = (Expression)value_;
                    break;
                case "Results":
                    Results = (Expression)value_;
                    break;
                case "Items":
                    Items = (List<RandomItem>)value_;
                    break;
                case "DefaultItem":
                    DefaultItem = (RandomItem)value_;
                    break;
                case "GroupParams":
                    GroupParams = (Dictionary<string, Expression>)value_;
                    break;
                default:
                    // Names not handled here, such as those written by base.Serialize, go to the
                    // base class.
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        private ScriptFunction ScriptMethod_ScriptPotential
        {
            get
            {
                // The ?? means the reflection lookup runs only while the static field is still
                // null.
                _ScriptMethod_ScriptPotential_info_ = _ScriptMethod_ScriptPotential_info_ ?? MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression, List<Dictionary<string, object>>>>(GetType(), "ScriptPotential", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                // The ScriptFunction is bound to this instance, so each table hands scripts its
                // own callable.
                _ScriptMethod_ScriptPotential = _ScriptMethod_ScriptPotential ?? ScriptFunction.Create(this, _ScriptMethod_ScriptPotential_info_, _ScriptMethod_ScriptPotential_default_params_, false, false);
                return _ScriptMethod_ScriptPotential;
            }
        }

        private ScriptFunction ScriptMethod_ScriptRoll
        {
            get
            {
                // ScriptRoll is found through a signature with an Expression array, and its
                // wrapper below is created without default parameters.
                _ScriptMethod_ScriptRoll_info_ = _ScriptMethod_ScriptRoll_info_ ?? MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression[], List<Dictionary<string, object>>>>(GetType(), "ScriptRoll", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                _ScriptMethod_ScriptRoll = _ScriptMethod_ScriptRoll ?? ScriptFunction.Create(this, _ScriptMethod_ScriptRoll_info_, false, false);
                return _ScriptMethod_ScriptRoll;
            }
        }

        /// <summary>
        /// Matches on key_.ToString(), so a non-string key works if its text matches; a null key
        /// matches nothing. Unmatched keys go to the inspectable view of Params, and the result is
        /// null if that view is null.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_?.ToString())
            {
                case "count":
                    return Count;
                case "default_params":
                    return DefaultItem;
                case "exclude_if":
                    return ExcludeIf;
                case "group":
                    return GroupParams;
                case "include_if":
                    return IncludeIf;
                case "independent":
                    return Independent;
                case "item_map":
                    return ItemMap;
                case "items":
                    return Items;
                case "max":
                    return Max;
                case "min":
                    return Min;
                case "name":
                    return Name;
                case "params":
                    return Params;
                case "parse_time":
                    return ParseTime;
                case "parse_time_results":
                    return _parseTimeResults;
                case "potential":
                    // Returns the callable wrapper, not a computed value; scripts call it to run
                    // ScriptPotential.
                    return ScriptMethod_ScriptPotential;
                case "proto":
                    return Proto;
                case "range":
                    return Range;
                case "ref":
                    return Ref;
                case "results":
                    return Results;
                case "roll":
                    // Likewise returns the wrapper for ScriptRoll.
                    return ScriptMethod_ScriptRoll;
                case "weight":
                    return Weight;
            }
            return Params.AsScriptInspectable()?.ScriptGet(key_);
        }

        /// <summary>
        /// Each listed key reports true even when its field holds null; any other key is true only
        /// when Params is non-null and its inspectable view has the key.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "count":
                case "default_params":
                case "exclude_if":
                case "group":
                case "include_if":
                case "independent":
                case "item_map":
                case "items":
                case "max":
                case "min":
                case "name":
                case "params":
                case "parse_time":
                case "parse_time_results":
                case "potential":
                case "proto":
                case "range":
                case "ref":
                case "results":
                case "roll":
                case "weight":
                    return true;
            }
            return Params != null && Params.AsScriptInspectable().ScriptIsSet(key_);
        }

        /// <summary>
        /// Keeps the same key list and fallback as ScriptGet; a key added to one of the three
        /// lookup methods needs adding to all of them.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "count":
                    result_ = Count;
                    return true;
                case "default_params":
                    result_ = DefaultItem;
                    return true;
                case "exclude_if":
                    result_ = ExcludeIf;
                    return true;
                case "group":
                    result_ = GroupParams;
                    return true;
                case "include_if":
                    result_ = IncludeIf;
                    return true;
                case "independent":
                    result_ = Independent;
                    return true;
                case "item_map":
                    result_ = ItemMap;
                    return true;
                case "items":
                    result_ = Items;
                    return true;
                case "max":
                    result_ = Max;
                    return true;
                case "min":
                    result_ = Min;
                    return true;
                case "name":
                    result_ = Name;
                    return true;
                case "params":
                    result_ = Params;
                    return true;
                case "parse_time":
                    result_ = ParseTime;
                    return true;
                case "parse_time_results":
                    result_ = _parseTimeResults;
                    return true;
                case "potential":
                    result_ = ScriptMethod_ScriptPotential;
                    return true;
                case "proto":
                    result_ = Proto;
                    return true;
                case "range":
                    result_ = Range;
                    return true;
                case "ref":
                    result_ = Ref;
                    return true;
                case "results":
                    result_ = Results;
                    return true;
                case "roll":
                    result_ = ScriptMethod_ScriptRoll;
                    return true;
                case "weight":
                    result_ = Weight;
                    return true;
            }
            // Unlisted keys are looked up in Params; without an inspectable view the lookup fails.
            IScriptInspectable inspectable = Params.AsScriptInspectable();
            if (inspectable != null)
            {
                return inspectable.ScriptTryGet(key_, out result_);
            }
            // The out value must be assigned before returning false.
            result_ = null;
            return false;
        }
    }

    public partial class Requirement : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Static cache shared by all instances, filled on the first read of
        /// ScriptMethod_ScriptEvaluate.
        /// </summary>
        private static MethodInfo _ScriptMethod_ScriptEvaluate_info_;
        private ScriptFunction _ScriptMethod_ScriptEvaluate;
        /// <summary>
        /// One default slot, matching the optional params expression of ScriptEvaluate.
        /// </summary>
        private static object[] _ScriptMethod_ScriptEvaluate_default_params_ = new object[1];

        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Writes only members that differ from their defaults; a skipped member is simply never
        /// passed to Deserialize, so the field keeps its default on load.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Ref != null)
            {
                serializer_.SerializeMember("Ref", Ref);
            }
            if (Expression != null)
            {
                serializer_.SerializeMember("Expression", Expression);
            }
            if (Message != null)
            {
                serializer_.SerializeMember("Message", Message);
            }
            // ReqOp is skipped when it is And, the enum's first value, so a loaded requirement
            // gets And back from the field's default.
            if (ReqOp != Op.And)
            {
                serializer_.SerializeMember("ReqOp", ReqOp);
            }
            if (Params != null)
            {
                serializer_.SerializeMember("Params", Params);
            }
            if (Requirements != null)
            {
                serializer_.SerializeMember("Requirements", Requirements);
            }
        }

        /// <summary>
        /// Names must match those used in Serialize; any other name goes to the base class.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Ref":
                    Ref = (Expression)value_;
                    break;
                case "Expression":
                    Expression = (Expression)value_;
                    break;
                case "Message":
                    Message = (LocalizedString)value_;
                    break;
                case "ReqOp":
                    ReqOp = (Op)value_;
                    break;
                case "Params":
                    Params = (Dictionary<string, Expression>)value_;
                    break;
                case "Requirements":
                    Requirements = (List< Requirement>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        private ScriptFunction ScriptMethod_ScriptEvaluate
        {
            get
            {
                // The ?? keeps the reflection lookup to the first read, as in RandomTable.
                _ScriptMethod_ScriptEvaluate_info_ = _ScriptMethod_ScriptEvaluate_info_ ?? MemberReferenceExtensions.GetMethod<Func<IScriptInspectable, Expression, ReqEval>>(GetType(), "ScriptEvaluate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
                _ScriptMethod_ScriptEvaluate = _ScriptMethod_ScriptEvaluate ?? ScriptFunction.Create(this, _ScriptMethod_ScriptEvaluate_info_, _ScriptMethod_ScriptEvaluate_default_params_, false, false);
                return _ScriptMethod_ScriptEvaluate;
            }
        }

        /// <summary>
        /// Unlike RandomTable, there is no fallback to Params; an unknown or null key throws
        /// ArgumentException carrying the key text or "&lt;null&gt;".
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_?.ToString())
            {
                case "eval":
                    return ScriptMethod_ScriptEvaluate;
                case "exp":
                    return Expression;
                case "message":
                    return Message;
                case "op":
                    return ReqOp;
                case "params":
                    return Params;
                case "ref":
                    return Ref;
                case "requirements":
                    return Requirements;
            }
            throw new ArgumentException(key_?.ToString() ?? "<null>");
        }

        /// <summary>
        /// True for each listed key whatever its value, false for all others, including null.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "eval":
                case "exp":
                case "message":
                case "op":
                case "params":
                case "ref":
                case "requirements":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Non-throwing form of ScriptGet, for probing keys from scripts.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "eval":
                    result_ = ScriptMethod_ScriptEvaluate;
                    return true;
                case "exp":
                    result_ = Expression;
                    return true;
                case "message":
                    result_ = Message;
                    return true;
                case "op":
                    result_ = ReqOp;
                    return true;
                case "params":
                    result_ = Params;
                    return true;
                case "ref":
                    result_ = Ref;
                    return true;
                case "requirements":
                    result_ = Requirements;
                    return true;
            }
            result_ = null;
            return false;
        }
    }

}
