/*
 * Defines the data for one RPG hero type and builds the live RPGCharacter from it. The fields are
 * filled from schema data or from a binary stream. Serialize writes only members that differ from
 * their defaults. Deserialize matches members by name, and the three int arrays go through
 * MemberDeserialize so that version 0 payloads are converted rather than cast. Scripts reach the
 * same data, plus several computed properties, through a string switch that is repeated in
 * ScriptGet, ScriptIsSet and ScriptTryGet, and falls back to _scriptDefault for unknown keys. The
 * rest derives values from the stage lists and the XP table: skin lookup, level limits and a
 * fractional level that converts to and from raw XP.
 */
namespace EVVONEX.PELMEVEL.RPG
{
    using EVVONEX.Core;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Localization;
    using EVVONEX.Core.Serialization;
    using EVVONEX.PELMEVEL.ProtoData;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    [ProtoName("rpg_character")]
    public class ProtoRPGCharacter : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        [ProtoSchema("hero_rarity", Parse.As.Type)]
        public HeroRarity HeroRarity;
        [ProtoSchema("@element", Parse.As.Type)]
        public ProtoElement[] Element;
        [ProtoSchema("@class", Parse.As.Type)]
        public ProtoCharacterClass[] Class;
        [ProtoSchema("@family", Parse.As.Type)]
        public ProtoCharacterFamily[] Family;
        /// <summary>
        /// Read as cumulative XP thresholds in ascending order, one per level. With [100, 250,
        /// 500], MaxLevel is 3 and MaxXP is 500, and GetLevelFromXP turns 250 XP into level 2.
        /// Several methods below index this array without a null check.
        /// </summary>
        [ProtoSchema("level_progression", Parse.As.Type)]
        public int[] LevelProgression;
        /// <summary>
        /// Indexed by MinTier in SummonTierPoints, so it needs at least MinTier + 1 entries for
        /// that property to return a real value instead of -1.
        /// </summary>
        [ProtoSchema("summon_unlock_points_per_tier", Parse.As.Type)]
        public int[] SummonUnlockPointsPerTier;
        [ProtoSchema("tier_progression_points", Parse.As.Type)]
        public int[] TierProgressionPoints;
        /// <summary>
        /// The list index is the stage number. Entry 0 supplies FirstStageCharacter and the last
        /// entry supplies LastStageCharacter, and GetProtoCharacter searches from a requested stage
        /// down to 0.
        /// </summary>
        [ProtoSchema("promotions.*", Parse.As.Type)]
        public List<ProtoPromotionStage> PromotionStages;
        /// <summary>
        /// Searched before PromotionStages in GetProtoCharacter, using the epic index, so a skin
        /// found here overrides the same skin in any promotion stage.
        /// </summary>
        [ProtoSchema("epic_stages.*", Parse.As.Type)]
        public List<ProtoPromotionStage> EpicStages;
        /// <summary>
        /// Also used as the index into SummonUnlockPointsPerTier. Serialize skips a value of 0, so
        /// after a round trip a 0 comes back only as the field's default.
        /// </summary>
        [ProtoSchema("min_tier", Parse.As.Type)]
        public int MinTier;
        [ProtoSchema("max_tier", Parse.As.Type)]
        public int MaxTier;
        [ProtoSchema("is_collectable", Parse.As.Type, Import=false)]
        public bool IsCollectable;
        [ProtoSchema("epic_available", Parse.As.Type, Import=false)]
        public bool EpicAvailable;
        [ProtoSchema("show_in_collection", Parse.As.Type)]
        public Requirement ShowInCollection;
        [ProtoSchema("portrait_texture", Parse.As.Type)]
        public string PortraitTexture;
        [ProtoSchema("portrait_side", Parse.As.Type)]
        public string PortraitSide;
        [ProtoSchema("portrait_focal_point", Parse.As.Type)]
        public float PortraitFocalPoint;
        [ProtoSchema("token_source_string", Parse.As.Type)]
        public LocalizedString TokenSourceString;
        [ProtoSchema("@rune_slots", Parse.As.Type)]
        public RuneSlot[] RuneSlots;
        /// <summary>
        /// Unlike the fields above, these two carry no ProtoSchema attribute, but Serialize still
        /// writes them and Deserialize still restores them by name.
        /// </summary>
        public List<ProtoDungeon> TokenDungeons;
        public string[] CharacterSkins;
        /// <summary>
        /// Static, so the MethodInfo is looked up once and then shared by every instance;
        /// ScriptMethod_GetProtoCharacter fills it on first use.
        /// </summary>
        private static MethodInfo _ScriptMethod_GetProtoCharacter_info_;

        /// <summary>The player's hero made from this proto.</summary>
        public override EVVONEX.PELMEVEL.Sim.SimObject Instantiate(EVVONEX.PELMEVEL.Sim.SimObject parent_, EVVONEX.PELMEVEL.Sim.Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
        {
            // Only this proto and the parent are passed on; sim_, params_ and lifetime_ are not
            // used here.
            return new RPGCharacter(this, parent_);
        }
        /// <summary>
        /// Per-instance cache of the script wrapper around GetProtoCharacter, created on first
        /// access so that each wrapper is bound to its own proto.
        /// </summary>
        private ScriptFunction _ScriptMethod_GetProtoCharacter;

        /// <summary>
        /// Each member is written only when it is not at its default: null for references, 0 for
        /// the ints, false for the bools and 0f for the float. A default member therefore never
        /// appears in the stream, and on reading it keeps whatever value the field already holds.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            // The base members are written first, before this type's own members.
            base.Serialize(serializer_);
            if (this.HeroRarity != null)
            {
                serializer_.SerializeMember("HeroRarity", this.HeroRarity, null, false);
            }
            if (this.Element != null)
            {
                serializer_.SerializeMember("Element", this.Element, null, false);
            }
            if (this.Class != null)
            {
                serializer_.SerializeMember("Class", this.Class, null, false);
            }
            if (this.Family != null)
            {
                serializer_.SerializeMember("Family", this.Family, null, false);
            }
            if (this.LevelProgression != null)
            {
                serializer_.SerializeMember("LevelProgression", this.LevelProgression, null, false);
            }
            if (this.SummonUnlockPointsPerTier != null)
            {
                serializer_.SerializeMember("SummonUnlockPointsPerTier", this.SummonUnlockPointsPerTier, null, false);
            }
            if (this.TierProgressionPoints != null)
            {
                serializer_.SerializeMember("TierProgressionPoints", this.TierProgressionPoints, null, false);
            }
            if (this.PromotionStages != null)
            {
                serializer_.SerializeMember("PromotionStages", this.PromotionStages, null, false);
            }
            if (this.EpicStages != null)
            {
                serializer_.SerializeMember("EpicStages", this.EpicStages, null, false);
            }
            if (this.MinTier != 0)
            {
                serializer_.SerializeMember("MinTier", this.MinTier, null, false);
            }
            if (this.MaxTier != 0)
            {
                serializer_.SerializeMember("MaxTier", this.MaxTier, null, false);
            }
            if (this.IsCollectable)
            {
                serializer_.SerializeMember("IsCollectable", this.IsCollectable, null, false);
            }
            if (this.EpicAvailable)
            {
                serializer_.SerializeMember("EpicAvailable", this.EpicAvailable, null, false);
            }
            if (this.ShowInCollection != null)
            {
                serializer_.SerializeMember("ShowInCollection", this.ShowInCollection, null, false);
            }
            if (this.PortraitTexture != null)
            {
                serializer_.SerializeMember("PortraitTexture", this.PortraitTexture, null, false);
            }
            if (this.PortraitSide != null)
            {
                serializer_.SerializeMember("PortraitSide", this.PortraitSide, null, false);
            }
            // Compared exactly with 0f, so only a focal point of exactly zero is left out of the
            // stream.
            if (this.PortraitFocalPoint != 0f)
            {
                serializer_.SerializeMember("PortraitFocalPoint", this.PortraitFocalPoint, null, false);
            }
            if (this.TokenSourceString != null)
            {
                serializer_.SerializeMember("TokenSourceString", this.TokenSourceString, null, false);
            }
            if (this.RuneSlots != null)
            {
                serializer_.SerializeMember("RuneSlots", this.RuneSlots, null, false);
            }
            if (this.TokenDungeons != null)
            {
                serializer_.SerializeMember("TokenDungeons", this.TokenDungeons, null, false);
            }
            if (this.CharacterSkins != null)
            {
                serializer_.SerializeMember("CharacterSkins", this.CharacterSkins, null, false);
            }
        }

        /// <summary>
        /// Handles one member per call. The name picks the field, the boxed value is cast to that
        /// field's type, and the method returns at once. A value of the wrong type throws
        /// InvalidCastException, and names this type does not own go to the base class at the end.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            if (member_ == "HeroRarity")
            {
                this.HeroRarity = (HeroRarity) value_;
                return;
            }
            if (member_ == "Element")
            {
                this.Element = (ProtoElement[]) value_;
                return;
            }
            if (member_ == "Class")
            {
                this.Class = (ProtoCharacterClass[]) value_;
                return;
            }
            if (member_ == "Family")
            {
                this.Family = (ProtoCharacterFamily[]) value_;
                return;
            }
            if (member_ == "PromotionStages")
            {
                this.PromotionStages = (List<ProtoPromotionStage>) value_;
                return;
            }
            if (member_ == "EpicStages")
            {
                this.EpicStages = (List<ProtoPromotionStage>) value_;
                return;
            }
            if (member_ == "MinTier")
            {
                // Convert.ToInt32 accepts any boxed numeric type, so a stored long or short of 3
                // still becomes the int 3.
                this.MinTier = Convert.ToInt32(value_);
                return;
            }
            if (member_ == "MaxTier")
            {
                this.MaxTier = Convert.ToInt32(value_);
                return;
            }
            if (member_ == "IsCollectable")
            {
                this.IsCollectable = (bool) value_;
                return;
            }
            if (member_ == "EpicAvailable")
            {
                this.EpicAvailable = (bool) value_;
                return;
            }
            if (member_ == "ShowInCollection")
            {
                this.ShowInCollection = (Requirement) value_;
                return;
            }
            if (member_ == "PortraitTexture")
            {
                this.PortraitTexture = (string) value_;
                return;
            }
            if (member_ == "PortraitSide")
            {
                this.PortraitSide = (string) value_;
                return;
            }
            if (member_ == "PortraitFocalPoint")
            {
                // This is an unbox rather than a conversion, so the value must arrive as a boxed
                // float; a boxed double here throws InvalidCastException.
                this.PortraitFocalPoint = (float) value_;
                return;
            }
            if (member_ == "TokenSourceString")
            {
                this.TokenSourceString = (LocalizedString) value_;
                return;
            }
            if (member_ == "RuneSlots")
            {
                this.RuneSlots = (RuneSlot[]) value_;
                return;
            }
            if (member_ == "TokenDungeons")
            {
                this.TokenDungeons = (List<ProtoDungeon>) value_;
                return;
            }
            if (member_ == "CharacterSkins")
            {
                this.CharacterSkins = (string[]) value_;
                return;
            }
            // The three int arrays skip the plain cast and go to MemberDeserialize, which picks
            // how to convert the value from version_.
            if (member_ == "LevelProgression")
            {
                this.MemberDeserialize(version_, member_, value_);
                return;
            }
            if (member_ == "SummonUnlockPointsPerTier")
            {
                this.MemberDeserialize(version_, member_, value_);
                return;
            }
            if (member_ == "TierProgressionPoints")
            {
                this.MemberDeserialize(version_, member_, value_);
                return;
            }
            // Reached only by names not matched above, which lets the base class restore its own
            // members.
            base.Deserialize(version_, member_, value_);
        }

        /// <summary>
        /// Converts one of the three int-array members. With version 0 the value goes through the
        /// CastAsArray&lt;int&gt; extension; any other version casts it straight to int[]. A null
        /// name or any other name leaves every field untouched.
        /// </summary>
        public void MemberDeserialize(byte version_, string name_, object value_)
        {
            if (name_ != null)
            {
                // The negated test sends LevelProgression to the else branch, and the two other
                // array names are tested inside this branch.
                if (!(name_ == "LevelProgression"))
                {
                    if (name_ == "SummonUnlockPointsPerTier")
                    {
                        int[] values;
                        if (version_ == 0)
                        {
                            // Same version rule as in the other two branches: version 0 converts
                            // through CastAsArray, and every other version expects a real int[].
                            values = value_.CastAsArray<int>();
                        }
                        else
                        {
                            values = (int[]) value_;
                        }
                        this.SummonUnlockPointsPerTier = values;
                        return;
                    }
                    if (name_ == "TierProgressionPoints")
                    {
                        int[] values;
                        if (version_ == 0)
                        {
                            values = value_.CastAsArray<int>();
                        }
                        else
                        {
                            values = (int[]) value_;
                        }
                        this.TierProgressionPoints = values;
                    }
                }
                else
                {
                    int[] values;
                    if (version_ == 0)
                    {
                        values = value_.CastAsArray<int>();
                    }
                    else
                    {
                        values = (int[]) value_;
                    }
                    this.LevelProgression = values;
                }
            }
        }

        /// <summary>
        /// Looks up GetProtoCharacter by name as a Func&lt;string, int, int, ProtoCharacter&gt; on
        /// the runtime type and wraps it in a ScriptFunction bound to this instance. Both results
        /// are cached with ??, so later reads return the same wrapper.
        /// </summary>
        private ScriptFunction ScriptMethod_GetProtoCharacter
        {
            get
            {
                // Uses the runtime type of the first instance that reaches this line; because the
                // field is static, every later instance reuses that MethodInfo.
                _ScriptMethod_GetProtoCharacter_info_ = _ScriptMethod_GetProtoCharacter_info_ ?? MemberReferenceExtensions.GetMethod<Func<string, int, int, ProtoCharacter>>(this.GetType(), "GetProtoCharacter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
                this._ScriptMethod_GetProtoCharacter = this._ScriptMethod_GetProtoCharacter ?? ScriptFunction.Create(this, _ScriptMethod_GetProtoCharacter_info_, true, false);
                return this._ScriptMethod_GetProtoCharacter;
            }
        }

        /// <summary>
        /// Keys are matched by their ToString() form against the snake_case script names. A null
        /// key, or any unknown key, is passed to _scriptDefault, and gives null when there is none. This key list must stay in step
        /// with ScriptIsSet and ScriptTryGet.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch ((key_ != null) ? key_.ToString() : null)
            {
                case "abilities":
                    return this.Abilities;
                case "actions":
                    return this.Actions;
                case "character_skins":
                    return this.CharacterSkins;
                case "child_added":
                    return this.ChildAdded;
                case "child_removed":
                    return this.ChildRemoved;
                case "children":
                    return this.Children;
                case "class":
                    return this.Class;
                case "components":
                    return this.Components;
                case "create":
                    return this.Create;
                case "default_action_handler":
                    return this.DefaultActionHandler;
                case "dispatch_parent_actions":
                    return this.DispatchParentActions;
                case "element":
                    return this.Element;
                case "epic_available":
                    return this.EpicAvailable;
                case "epic_stages":
                    return this.EpicStages;
                case "events":
                    return this.EventHandlers;
                case "family":
                    return this.Family;
                case "first_stage_character":
                    return this.FirstStageCharacter;
                case "get_proto_character":
                    // Returns the callable wrapper rather than calling it, so a script calls it
                    // itself with a skin name, a stage and an epic index.
                    return this.ScriptMethod_GetProtoCharacter;
                case "hero_rarity":
                    return this.HeroRarity;
                case "is_collectable":
                    return this.IsCollectable;
                case "last_stage_character":
                    return this.LastStageCharacter;
                case "level_progression":
                    return this.LevelProgression;
                // max_level, max_xp, summon_tier_points, first_stage_character and
                // last_stage_character read computed properties, so they are worked out again on
                // each get instead of being stored.
                case "max_level":
                    return this.MaxLevel;
                case "max_tier":
                    return this.MaxTier;
                case "max_xp":
                    return this.MaxXP;
                case "min_tier":
                    return this.MinTier;
                case "name":
                    return this.Name;
                case "named_effects":
                    return this.NamedEffects;
                case "params":
                    return this.Params;
                case "persisted_params":
                    return this.PersistedParams;
                case "portrait_focal_point":
                    return this.PortraitFocalPoint;
                case "portrait_side":
                    return this.PortraitSide;
                case "portrait_texture":
                    return this.PortraitTexture;
                // Script key names do not always match member names: "promotions" reads
                // PromotionStages and "events" reads EventHandlers.
                case "promotions":
                    return this.PromotionStages;
                case "proto_id":
                    return this.ProtoID;
                case "proto_values":
                    return this.ProtoValues;
                case "remove":
                    return this.Remove;
                case "requirements":
                    return this.Requirements;
                case "rune_slots":
                    return this.RuneSlots;
                case "script_name":
                    return this.ScriptName;
                case "show_in_collection":
                    return this.ShowInCollection;
                case "summon_tier_points":
                    return this.SummonTierPoints;
                case "summon_unlock_points_per_tier":
                    return this.SummonUnlockPointsPerTier;
                case "tables":
                    return this.Tables;
                case "tags":
                    return this.Tags;
                case "tier_progression_points":
                    return this.TierProgressionPoints;
                case "token_dungeons":
                    return this.TokenDungeons;
                case "token_source_string":
                    return this.TokenSourceString;
                case "ux":
                    return this.UX;
                case "values":
                    return this.Values;
                default:
                    return (this._scriptDefault != null) ? BFScriptInspectableExtensions.AsScriptInspectable(this._scriptDefault).ScriptGet(key_) : null;
            }
        }

        /// <summary>
        /// Returns true for every key the switch knows, even when the value behind it is null.
        /// "Set" here means the name is known, not that it has a value. So "portrait_texture" gives
        /// true even with no texture.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch ((key_ != null) ? key_.ToString() : null)
            {
                case "abilities":
                case "actions":
                case "character_skins":
                case "child_added":
                case "child_removed":
                case "children":
                case "class":
                case "components":
                case "create":
                case "default_action_handler":
                case "dispatch_parent_actions":
                case "element":
                case "epic_available":
                case "epic_stages":
                case "events":
                case "family":
                case "first_stage_character":
                case "get_proto_character":
                case "hero_rarity":
                case "is_collectable":
                case "last_stage_character":
                case "level_progression":
                case "max_level":
                case "max_tier":
                case "max_xp":
                case "min_tier":
                case "name":
                case "named_effects":
                case "params":
                case "persisted_params":
                case "portrait_focal_point":
                case "portrait_side":
                case "portrait_texture":
                case "promotions":
                case "proto_id":
                case "proto_values":
                case "remove":
                case "requirements":
                case "rune_slots":
                case "script_name":
                case "show_in_collection":
                case "summon_tier_points":
                case "summon_unlock_points_per_tier":
                case "tables":
                case "tags":
                case "tier_progression_points":
                case "token_dungeons":
                case "token_source_string":
                case "ux":
                case "values":
                    return true;
                default:
                    return ((this._scriptDefault != null) && BFScriptInspectableExtensions.AsScriptInspectable(this._scriptDefault).ScriptIsSet(key_));
            }
        }

        /// <summary>
        /// Same key list as ScriptGet, but returns true as well, even when the value it hands back
        /// is null. Unknown or null keys go to the default inspectable, and when there is none,
        /// result_ is null and the method returns false.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch ((key_ != null) ? key_.ToString() : null)
            {
                case "abilities":
                    result_ = this.Abilities;
                    return true;
                case "actions":
                    result_ = this.Actions;
                    return true;
                case "character_skins":
                    result_ = this.CharacterSkins;
                    return true;
                case "child_added":
                    result_ = this.ChildAdded;
                    return true;
                case "child_removed":
                    result_ = this.ChildRemoved;
                    return true;
                case "children":
                    result_ = this.Children;
                    return true;
                case "class":
                    result_ = this.Class;
                    return true;
                case "components":
                    result_ = this.Components;
                    return true;
                case "create":
                    result_ = this.Create;
                    return true;
                case "default_action_handler":
                    result_ = this.DefaultActionHandler;
                    return true;
                case "dispatch_parent_actions":
                    result_ = this.DispatchParentActions;
                    return true;
                case "element":
                    result_ = this.Element;
                    return true;
                case "epic_available":
                    result_ = this.EpicAvailable;
                    return true;
                case "epic_stages":
                    result_ = this.EpicStages;
                    return true;
                case "events":
                    result_ = this.EventHandlers;
                    return true;
                case "family":
                    result_ = this.Family;
                    return true;
                case "first_stage_character":
                    result_ = this.FirstStageCharacter;
                    return true;
                case "get_proto_character":
                    result_ = this.ScriptMethod_GetProtoCharacter;
                    return true;
                case "hero_rarity":
                    result_ = this.HeroRarity;
                    return true;
                case "is_collectable":
                    result_ = this.IsCollectable;
                    return true;
                case "last_stage_character":
                    result_ = this.LastStageCharacter;
                    return true;
                case "level_progression":
                    result_ = this.LevelProgression;
                    return true;
                case "max_level":
                    result_ = this.MaxLevel;
                    return true;
                case "max_tier":
                    result_ = this.MaxTier;
                    return true;
                case "max_xp":
                    result_ = this.MaxXP;
                    return true;
                case "min_tier":
                    result_ = this.MinTier;
                    return true;
                case "name":
                    result_ = this.Name;
                    return true;
                case "named_effects":
                    result_ = this.NamedEffects;
                    return true;
                case "params":
                    result_ = this.Params;
                    return true;
                case "persisted_params":
                    result_ = this.PersistedParams;
                    return true;
                case "portrait_focal_point":
                    result_ = this.PortraitFocalPoint;
                    return true;
                case "portrait_side":
                    result_ = this.PortraitSide;
                    return true;
                case "portrait_texture":
                    result_ = this.PortraitTexture;
                    return true;
                case "promotions":
                    result_ = this.PromotionStages;
                    return true;
                case "proto_id":
                    result_ = this.ProtoID;
                    return true;
                case "proto_values":
                    result_ = this.ProtoValues;
                    return true;
                case "remove":
                    result_ = this.Remove;
                    return true;
                case "requirements":
                    result_ = this.Requirements;
                    return true;
                case "rune_slots":
                    result_ = this.RuneSlots;
                    return true;
                case "script_name":
                    result_ = this.ScriptName;
                    return true;
                case "show_in_collection":
                    result_ = this.ShowInCollection;
                    return true;
                case "summon_tier_points":
                    result_ = this.SummonTierPoints;
                    return true;
                case "summon_unlock_points_per_tier":
                    result_ = this.SummonUnlockPointsPerTier;
                    return true;
                case "tables":
                    result_ = this.Tables;
                    return true;
                case "tags":
                    result_ = this.Tags;
                    return true;
                case "tier_progression_points":
                    result_ = this.TierProgressionPoints;
                    return true;
                case "token_dungeons":
                    result_ = this.TokenDungeons;
                    return true;
                case "token_source_string":
                    result_ = this.TokenSourceString;
                    return true;
                case "ux":
                    result_ = this.UX;
                    return true;
                case "values":
                    result_ = this.Values;
                    return true;
            }
            // The conversion is called even when _scriptDefault is null, so the null test on its
            // result is what separates "no fallback" from a real lookup.
            IScriptInspectable inspectable = BFScriptInspectableExtensions.AsScriptInspectable(this._scriptDefault);
            if (inspectable != null)
            {
                return inspectable.ScriptTryGet(key_, out result_);
            }
            result_ = null;
            return false;
        }

        /// <summary>
        /// Returns the entry at MinTier, or -1 when the array is missing or MinTier is outside it.
        /// With [0, 10, 30], a MinTier of 1 gives 10, while a MinTier of 3 or -1 gives -1.
        /// </summary>
        public int SummonTierPoints
        {
            get
            {
                return ((((this.SummonUnlockPointsPerTier == null) || (this.MinTier < 0)) || (this.MinTier >= this.SummonUnlockPointsPerTier.Length)) ? -1 : this.SummonUnlockPointsPerTier[this.MinTier]);
            }
        }

        /// <summary>
        /// The BaseSkin of stage 0, or null when PromotionStages is null or empty. The cast to
        /// IList is there so the IsNullOrEmpty extension can be used.
        /// </summary>
        public ProtoCharacter FirstStageCharacter
        {
            get
            {
                return (!((IList) this.PromotionStages).IsNullOrEmpty() ? this.PromotionStages[0].BaseSkin : null);
            }
        }

        public ProtoCharacter LastStageCharacter
        {
            get
            {
                // Reads the last stage with Count - 1, which is safe only because the emptiness
                // check above runs first.
                return (!((IList) this.PromotionStages).IsNullOrEmpty() ? this.PromotionStages[this.PromotionStages.Count - 1].BaseSkin : null);
            }
        }

        /// <summary>
        /// Finds the character for a skin at a given stage and epic level, falling back to lower
        /// levels. A null skin becomes "base". Epic stages are searched from epic down to 0, then
        /// promotion stages from stage down to 0, and the first non-null Skins entry wins. If the
        /// index is not below the list's Count, that list is skipped entirely rather than clamped,
        /// and a negative index checks nothing. For example, "gold" at stage 2 with "gold" only in
        /// stage 0 returns stage 0's gold.
        /// </summary>
        public ProtoCharacter GetProtoCharacter(string skin, int stage, int epic)
        {
            ProtoCharacter defaultValue = null;
            if (skin == null)
            {
                skin = "base";
            }
            // The Count > epic test guards the first read, EpicStages[epic]. An epic of 5 with
            // three epic stages skips the epic search completely.
            if ((this.EpicStages != null) && (this.EpicStages.Count > epic))
            {
                for (int i = epic; i >= 0; i--)
                {
                    defaultValue = this.EpicStages[i].Skins.GetOrDefault<string, ProtoCharacter>(skin, null);
                    if (defaultValue != null)
                    {
                        return defaultValue;
                    }
                }
            }
            if ((this.PromotionStages != null) && (this.PromotionStages.Count > stage))
            {
                for (int j = stage; j >= 0; j--)
                {
                    defaultValue = this.PromotionStages[j].Skins.GetOrDefault<string, ProtoCharacter>(skin, null);
                    if (defaultValue != null)
                    {
                        return defaultValue;
                    }
                }
            }
            // Reached only when nothing matched. The lookup is retried once under "base", and that
            // call cannot recurse again because its skin already equals "base".
            if ((defaultValue == null) && !skin.Equals("base"))
            {
                return this.GetProtoCharacter("base", stage, epic);
            }
            // The last fallback is the first stage's BaseSkin, which can differ from a "base"
            // entry in Skins, and it is null when there are no promotion stages.
            return this.FirstStageCharacter;
        }

        public int MaxLevel
        {
            get
            {
                // The level count equals the number of thresholds, and is 0 when there is no
                // table.
                return ((this.LevelProgression != null) ? this.LevelProgression.Length : 0);
            }
        }

        public int MaxXP
        {
            get
            {
                // The XP needed for the top level, which is the last threshold; it is 0 for a
                // missing or empty table.
                return (((this.LevelProgression != null) && (this.LevelProgression.Length > 0)) ? this.LevelProgression[this.LevelProgression.Length - 1] : 0);
            }
        }

        /// <summary>
        /// Counts how many thresholds xp has reached, stopping at the first one above it. With
        /// [100, 250, 500]: 0 XP gives 0, 100 gives 1, 249 gives 1, and 500 or more gives 3.
        /// LevelProgression must not be null here, and the early stop relies on the table being in
        /// ascending order.
        /// </summary>
        public int GetLevelFromXP(int xp)
        {
            int index = 0;
            while ((index < this.LevelProgression.Length) && (xp >= this.LevelProgression[index]))
            {
                index++;
            }
            return index;
        }

        /// <summary>
        /// Gives the XP span of one level. Level 0 runs from 0 to the first threshold, and level n
        /// from threshold n-1 to threshold n. With [100, 250, 500], level 1 gives 100 and 250. A
        /// missing table or a level outside 0..Length-1 gives -1 for both values, and this includes
        /// level 3, which GetLevelFromXP can return.
        /// </summary>
        public void GetLevelProgress(int level_, out int minXp_, out int maxXp_)
        {
            if (((this.LevelProgression != null) && (level_ >= 0)) && (level_ < this.LevelProgression.Length))
            {
                if (level_ == 0)
                {
                    minXp_ = 0;
                    maxXp_ = this.LevelProgression[0];
                }
                else
                {
                    minXp_ = this.LevelProgression[level_ - 1];
                    maxXp_ = this.LevelProgression[level_];
                }
            }
            else
            {
                minXp_ = maxXp_ = -1;
            }
        }

        /// <summary>
        /// Turns raw XP into a level with a fractional part for how far it is through the current
        /// level. With [100, 250, 500], 175 XP is level 1, start 100, next 250, so 1 + 75/150 =
        /// 1.5. At the top level the next threshold equals the start, so 600 XP gives exactly 3.0
        /// and XP above 500 is not kept.
        /// </summary>
        public double MigrationLevelFromXp(int xp_)
        {
            int levelFromXP = this.GetLevelFromXP(xp_);
            int levelStartXp = (levelFromXP > 0) ? this.LevelProgression[levelFromXP - 1] : 0;
            int nextLevelXp = (levelFromXP < this.LevelProgression.Length) ? this.LevelProgression[levelFromXP] : levelStartXp;
            double migrationLevel = levelFromXP;
            // Skips the division when a level has zero width, which happens at the top level and
            // wherever two thresholds are equal.
            if (levelStartXp < nextLevelXp)
            {
                migrationLevel += ((double) (xp_ - levelStartXp)) / ((double) (nextLevelXp - levelStartXp));
            }
            return migrationLevel;
        }

        /// <summary>
        /// Reverses MigrationLevelFromXp. Values above the level count are clamped to it. The whole
        /// part then picks the level's start and next thresholds, and the fraction interpolates
        /// between them, cut toward zero by the int cast. With [100, 250, 500], 1.5 gives 100 + 0.5
        /// * 150 = 175, and 3.7 is clamped to 3.0, which gives 500. Values below zero are not
        /// clamped.
        /// </summary>
        public int GetXpFromMigrationLevel(double migrationLevel_)
        {
            migrationLevel_ = (migrationLevel_ > this.LevelProgression.Length) ? ((double) this.LevelProgression.Length) : migrationLevel_;
            int wholeLevel = (int) migrationLevel_;
            double fraction = migrationLevel_ - wholeLevel;
            int levelStartXp = (wholeLevel > 0) ? this.LevelProgression[wholeLevel - 1] : 0;
            int nextLevelXp = (wholeLevel < this.LevelProgression.Length) ? this.LevelProgression[wholeLevel] : levelStartXp;
            return (int) (levelStartXp + (fraction * (nextLevelXp - levelStartXp)));
        }

        /// <summary>
        /// Payloads marked version 0 take the CastAsArray path in MemberDeserialize, while any
        /// other version, including this 1, takes the direct int[] cast.
        /// </summary>
        public byte VERSION
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Always null for this type.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }
    }
}
