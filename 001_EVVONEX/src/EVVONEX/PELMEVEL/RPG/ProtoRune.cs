/*
 * Holds the data for one rune prototype: its cost lists, slot, category, craftable flag, tier and
 * stats id, filled from prototype definitions through the ProtoSchema paths on each field.
 * Serialize writes the base members first and then only the rune members that differ from their
 * defaults. Deserialize is its counterpart: it matches member names exactly and passes any other
 * name to the base class. The three script methods share one key table that mixes these fields
 * with members not declared here, and keys outside that table go to the _scriptDefault object.
 */
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;

namespace EVVONEX.PELMEVEL.RPG
{
    public class ProtoRune : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Serialize skips a null list, so a rune saved with no craft costs still has null here
        /// after loading, not an empty list; the same holds for the other two cost lists.
        /// </summary>
        [ProtoSchema(".craft_costs.*", As.Type)]
        public List<Cost> CraftCosts;

        [ProtoSchema(".reroll_cost", As.Type)]
        public List<Cost> ReRollCost;

        [ProtoSchema(".upgrade_level_cost", As.Type)]
        public List<Cost> UpgradeLevelCost;

        [ProtoSchema("@slot", As.Type)]
        public RuneSlot Slot;

        [ProtoSchema("@category", As.Type)]
        public ProtoUX Category;

        [ProtoSchema("@craftable", As.Type)]
        public bool Craftable;

        [ProtoSchema("@tier", As.Type)]
        public int Tier;

        [ProtoSchema("stats_id", As.Type)]
        public string StatsId;

        /// <summary>
        /// Fixed at 0. Deserialize never branches on version_ and only forwards it to the base
        /// class, so a change to the member layout needs version handling added there.
        /// </summary>
        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Explicit interface implementation, reachable only through an IBFSerializablePackageID
        /// reference; it yields null for every rune.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Base members are written before rune members. Each name string written here must match a
        /// case in Deserialize, or that value goes to the base class on load.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (CraftCosts != null)
            {
                serializer_.SerializeMember("CraftCosts", CraftCosts, null, false);
            }
            if (ReRollCost != null)
            {
                serializer_.SerializeMember("ReRollCost", ReRollCost, null, false);
            }
            if (UpgradeLevelCost != null)
            {
                serializer_.SerializeMember("UpgradeLevelCost", UpgradeLevelCost, null, false);
            }
            if (Slot != null)
            {
                serializer_.SerializeMember("Slot", Slot, null, false);
            }
            if (Category != null)
            {
                serializer_.SerializeMember("Category", Category, null, false);
            }
            // A false flag is not written. On load the field keeps its default of false, so the
            // round trip still gives the same value.
            if (Craftable)
            {
                serializer_.SerializeMember("Craftable", Craftable, null, false);
            }
            // A zero tier is omitted for the same reason: the int default of 0 restores it on
            // load.
            if (Tier != 0)
            {
                serializer_.SerializeMember("Tier", Tier, null, false);
            }
            if (StatsId != null)
            {
                serializer_.SerializeMember("StatsId", StatsId, null, false);
            }
        }

        /// <summary>
        /// Called once for each stored member. The casts throw InvalidCastException if a stored
        /// value has a different runtime type, for example a string where a List&lt;Cost&gt; is
        /// expected.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "CraftCosts":
                    CraftCosts = (List<Cost>)value_;
                    break;
                case "ReRollCost":
                    ReRollCost = (List<Cost>)value_;
                    break;
                case "UpgradeLevelCost":
                    UpgradeLevelCost = (List<Cost>)value_;
                    break;
                case "Slot":
                    Slot = (RuneSlot)value_;
                    break;
                case "Category":
                    Category = (ProtoUX)value_;
                    break;
                case "Craftable":
                    Craftable = (bool)value_;
                    break;
                case "Tier":
                    // Convert.ToInt32 accepts any convertible number rather than only a boxed int.
                    // A stored long 3 becomes 3, a double 2.6 rounds to 3, a 2.5 rounds to even
                    // and gives 2, null gives 0, and a value beyond the int range throws
                    // OverflowException.
                    Tier = System.Convert.ToInt32(value_);
                    break;
                case "StatsId":
                    StatsId = (string)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        /// <summary>
        /// The key is matched by its ToString text, so any object whose text equals a listed name
        /// works. A null key matches no case and goes to the default branch, which receives the
        /// original key_ object.
        /// </summary>
        public object ScriptGet(object key_)
        {
            string key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                // The keys are in alphabetical order, and most read members not declared in this
                // class. The same key set appears in ScriptIsSet and ScriptTryGet, and all three
                // lists must change together.
                case "abilities": return Abilities;
                case "actions": return Actions;
                case "category": return Category;
                case "child_added": return ChildAdded;
                case "child_removed": return ChildRemoved;
                case "children": return Children;
                case "components": return Components;
                case "craft_costs": return CraftCosts;
                case "craftable": return Craftable;
                case "create": return Create;
                case "default_action_handler": return DefaultActionHandler;
                case "dispatch_parent_actions": return DispatchParentActions;
                case "events": return EventHandlers;
                case "name": return Name;
                case "named_effects": return NamedEffects;
                case "params": return Params;
                case "persisted_params": return PersistedParams;
                case "proto_id": return ProtoID;
                case "proto_values": return ProtoValues;
                case "remove": return Remove;
                case "requirements": return Requirements;
                case "reroll_cost": return ReRollCost;
                case "script_name": return ScriptName;
                case "slot": return Slot;
                case "stats_id": return StatsId;
                case "tables": return Tables;
                case "tags": return Tags;
                case "tier": return Tier;
                case "upgrade_level_cost": return UpgradeLevelCost;
                case "ux": return this.UX;
                case "values": return Values;
                default:
                    // If AsScriptInspectable yields null, the null-conditional call makes the
                    // result null instead of throwing.
                    return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        /// <summary>
        /// Every listed key reports true whatever its value, so a null StatsId or empty cost list
        /// still counts as set.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            string key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "abilities":
                case "actions":
                case "category":
                case "child_added":
                case "child_removed":
                case "children":
                case "components":
                case "craft_costs":
                case "craftable":
                case "create":
                case "default_action_handler":
                case "dispatch_parent_actions":
                case "events":
                case "name":
                case "named_effects":
                case "params":
                case "persisted_params":
                case "proto_id":
                case "proto_values":
                case "remove":
                case "requirements":
                case "reroll_cost":
                case "script_name":
                case "slot":
                case "stats_id":
                case "tables":
                case "tags":
                case "tier":
                case "upgrade_level_cost":
                case "ux":
                case "values":
                    return true;
                default:
                    // Returns false when there is no default object; otherwise the default
                    // object's inspectable view decides.
                    return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        /// <summary>
        /// Unlike ScriptGet, this lets a caller tell a known key whose value is null (returns true,
        /// result null) from an unknown key (returns false).
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            string key = key_ != null ? key_.ToString() : null;
            switch (key)
            {
                case "abilities": result_ = Abilities; return true;
                case "actions": result_ = Actions; return true;
                case "category": result_ = Category; return true;
                case "child_added": result_ = ChildAdded; return true;
                case "child_removed": result_ = ChildRemoved; return true;
                case "children": result_ = Children; return true;
                case "components": result_ = Components; return true;
                case "craft_costs": result_ = CraftCosts; return true;
                case "craftable": result_ = Craftable; return true;
                case "create": result_ = Create; return true;
                case "default_action_handler": result_ = DefaultActionHandler; return true;
                case "dispatch_parent_actions": result_ = DispatchParentActions; return true;
                case "events": result_ = EventHandlers; return true;
                case "name": result_ = Name; return true;
                case "named_effects": result_ = NamedEffects; return true;
                case "params": result_ = Params; return true;
                case "persisted_params": result_ = PersistedParams; return true;
                case "proto_id": result_ = ProtoID; return true;
                case "proto_values": result_ = ProtoValues; return true;
                case "remove": result_ = Remove; return true;
                case "requirements": result_ = Requirements; return true;
                case "reroll_cost": result_ = ReRollCost; return true;
                case "script_name": result_ = ScriptName; return true;
                case "slot": result_ = Slot; return true;
                case "stats_id": result_ = StatsId; return true;
                case "tables": result_ = Tables; return true;
                case "tags": result_ = Tags; return true;
                case "tier": result_ = Tier; return true;
                case "upgrade_level_cost": result_ = UpgradeLevelCost; return true;
                case "ux": result_ = this.UX; return true;
                case "values": result_ = Values; return true;
                default:
                    // With no inspectable default, the out value is set to null and false is
                    // returned, as C# requires every path to assign result_.
                    IScriptInspectable inspectable = _scriptDefault.AsScriptInspectable();
                    if (inspectable != null)
                    {
                        return inspectable.ScriptTryGet(key_, out result_);
                    }
                    result_ = null;
                    return false;
            }
        }
    }
}
