/*
 * RPGCharacter is a simulation object whose gameplay stats, such as xp, level, tier, skin and
 * promotion stages, are read by key through the ScriptGetAs helpers rather than kept in fields.
 * Only LastUsed and _migrationLevel are persisted here, each written only when it differs from its
 * default, and every other member is left to the SimObject base. Scripts reach the object through
 * ScriptGet, ScriptIsSet and ScriptTryGet. These map a fixed set of keys to members and pass any
 * other key to the Values container. GetGeneratedCharacter combines the proto for the selected
 * skin with the parameters built by GetCharacterParams.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG.Generated;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.PELMEVEL.Sim;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG
{
	[BFSer2(MultiFile = true)]
	public class RPGCharacter : SimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// AbilityLevel uses these names to build lookup keys, so renaming a member changes which
		/// script value it reads.
		/// </summary>
		public enum AbilityType
			{
				basic,
				active,
				passive
			}
		
		public DateTime LastUsed;
		/// <summary>
		/// -1 means unset, so Serialize leaves this member out until some other value is assigned.
		/// </summary>
		private double _migrationLevel = -1;
		
		public RPGCharacter()
		{}

		public RPGCharacter(ProtoRPGCharacter proto_, SimObject parent_) : base(null, proto_, parent_)
		{}

		/// <summary>
		/// Always 0, and Deserialize accepts version_ without branching on it, so every stored
		/// version is read the same way.
		/// </summary>
		public byte VERSION
		{
			get { return 0; }
		}

		string IBFSerializablePackageID.PackageID { get { return null; } }

		public void Serialize(IBFMemberSerializer serializer_)
		{
			// Inherited members are written first, and members this class adds are written only
			// when they hold a non-default value.
			base.Serialize(serializer_);
			
			// A default LastUsed is not written, so on load it simply keeps its default.
			if (LastUsed != default(DateTime)) serializer_.SerializeMember("LastUsed", LastUsed);
			if (_migrationLevel != -1) serializer_.SerializeMember("_migrationLevel", _migrationLevel);
		}

		/// <summary>
		/// The casts unbox, so the stored value must be exactly a DateTime or a double, or an
		/// InvalidCastException is thrown. Any member name not matched here goes to the base class.
		/// </summary>
		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
			case "LastUsed":
				LastUsed = (DateTime)value_;
				break;
			
			case "_migrationLevel":
				_migrationLevel = (double)value_;
				break;
			
			default:
				base.Deserialize(version_, member_, value_);
				break;
			}
		}

		/// <summary>
		/// Forwards to PreSerialize, which is empty in this class.
		/// </summary>
		public override void PreObjectSerialize()
		{
			PreSerialize();
		}

		// ScriptInspectable implementation

		#region Script_wrapper_methods_fix

		// Targeting method GetGeneratedCharacter(bool, EVVONEX.Core.BFScript.IScriptInspectable)
		private EVVONEX.Core.BFScript.ScriptFunction _ScriptMethod_GetGeneratedCharacter;
		/// <summary>
		/// This field is static but is filled using GetType(), so the runtime type of the first
		/// instance to use it decides the MethodInfo cached for every instance.
		/// </summary>
		private static MethodInfo _ScriptMethod_GetGeneratedCharacter_info_;
		// Method invocation arguments template
		private static object[] _ScriptMethod_GetGeneratedCharacter_default_params_ = new object[]{false, null};

		private ScriptFunction ScriptMethod_GetGeneratedCharacter
		{
			get
			{
				// The lookup uses the delegate signature to pick the overload that takes (bool,
				// IScriptInspectable) and returns GeneratedCharacter.
				_ScriptMethod_GetGeneratedCharacter_info_ = _ScriptMethod_GetGeneratedCharacter_info_ ?? GetType().GetMethod<Func<bool, IScriptInspectable, GeneratedCharacter>>("GetGeneratedCharacter", BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
				// The ScriptFunction is bound to this instance and built once, on first access,
				// then reused.
				_ScriptMethod_GetGeneratedCharacter = _ScriptMethod_GetGeneratedCharacter ?? ScriptFunction.Create(this, _ScriptMethod_GetGeneratedCharacter_info_, _ScriptMethod_GetGeneratedCharacter_default_params_, true, false);
				return _ScriptMethod_GetGeneratedCharacter;
			}
		}

		// Targeting method EvaluateRequirement(System.String, System.Collections.Generic.Dictionary`2<System.String,System.Object>)
		private EVVONEX.Core.BFScript.ScriptFunction _ScriptMethod_EvaluateRequirement;
		private static MethodInfo _ScriptMethod_EvaluateRequirement_info_;
		// Method invocation arguments template
		private static object[] _ScriptMethod_EvaluateRequirement_default_params_ = new object[1]{null};

		private ScriptFunction ScriptMethod_EvaluateRequirement
		{
			get
			{
				_ScriptMethod_EvaluateRequirement_info_ = _ScriptMethod_EvaluateRequirement_info_ ?? GetType().GetMethod<Func<string, Dictionary<string, object>, bool>>("EvaluateRequirement", BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
				_ScriptMethod_EvaluateRequirement = _ScriptMethod_EvaluateRequirement ?? ScriptFunction.Create(this, _ScriptMethod_EvaluateRequirement_info_, _ScriptMethod_EvaluateRequirement_default_params_, true, false);
				return _ScriptMethod_EvaluateRequirement;
			}
		}

		private EVVONEX.Core.Values.GetterSetter<System.Nullable<System.TimeSpan>> _RemainingTime_GetterSetter;

		private EVVONEX.Core.Values.GetterSetter<System.Nullable<System.TimeSpan>> RemainingTime_GetterSetter
		{
			get
			{
				// Built on first access and cached. The setter passes the incoming value through
				// CastToType before assigning it to RemainingTime, and the wrapper is tied to the
				// simulation's ValueScope.
				return _RemainingTime_GetterSetter ?? (_RemainingTime_GetterSetter = new EVVONEX.Core.Values.GetterSetter<System.Nullable<System.TimeSpan>>(() => { return RemainingTime; }, new Action<System.Nullable<System.TimeSpan>>((v) => { RemainingTime = v.CastToType<System.Nullable<System.TimeSpan>>(); }), Sim.ValueScope, true));
			}
		}

		private EVVONEX.Core.Values.GetterSetter<System.Nullable<System.DateTime>> _RemoveTime_GetterSetter;

		private EVVONEX.Core.Values.GetterSetter<System.Nullable<System.DateTime>> RemoveTime_GetterSetter
		{
			get
			{
				// Same lazy pattern as RemainingTime_GetterSetter, here wrapping RemoveTime.
				return _RemoveTime_GetterSetter ?? (_RemoveTime_GetterSetter = new EVVONEX.Core.Values.GetterSetter<System.Nullable<System.DateTime>>(() => { return RemoveTime; }, new Action<System.Nullable<System.DateTime>>((v) => { RemoveTime = v.CastToType<System.Nullable<System.DateTime>>(); }), Sim.ValueScope, true));
			}
		}

		#endregion

		/// <summary>
		/// The key is compared by its ToString form, and a null key goes to the default branch.
		/// Keys not listed here are looked up in Values, and the result is null when Values cannot
		/// be inspected.
		/// </summary>
		public object ScriptGet(object key_)
		{
			switch (key_?.ToString())
			{
				case "abilities": return Abilities;
				case "children": return Children;
				case "class_name": return ClassName;
				case "components": return Components;
				case "context": return Context;
				// Script names differ from C# names: "eval_req" and "generate" return callable
				// ScriptFunction wrappers, not the results of those methods.
				case "eval_req": return ScriptMethod_EvaluateRequirement;
				case "generate": return ScriptMethod_GetGeneratedCharacter;
				case "generated": return _generated;
				case "id": return InstanceID;
				case "last_used": return LastUsed;
				case "params": return Params;
				case "parent": return Parent;
				case "proto": return Proto;
				case "queued_actions": return QueuedActions;
				case "remaining_time": return RemainingTime_GetterSetter;
				case "remove_time": return RemoveTime_GetterSetter;
				case "removing": return Removing;
				case "script_name": return ScriptName;
				case "sim": return Sim;
				case "tags": return Tags;
				case "token": return Token;
				case "values": return Values;
				default: return Values.AsScriptInspectable()?.ScriptGet(key_);
			}
		}

		/// <summary>
		/// Every fixed key reports true even when its member is null. Other keys are set only if
		/// Values exists and its inspectable reports them. This key list must stay in step with
		/// ScriptGet and ScriptTryGet.
		/// </summary>
		public bool ScriptIsSet(object key_)
		{
			switch (key_?.ToString())
			{
				case "abilities": return true;
				case "children": return true;
				case "class_name": return true;
				case "components": return true;
				case "context": return true;
				case "eval_req": return true;
				case "generate": return true;
				case "generated": return true;
				case "id": return true;
				case "last_used": return true;
				case "params": return true;
				case "parent": return true;
				case "proto": return true;
				case "queued_actions": return true;
				case "remaining_time": return true;
				case "remove_time": return true;
				case "removing": return true;
				case "script_name": return true;
				case "sim": return true;
				case "tags": return true;
				case "token": return true;
				case "values": return true;
				default: return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
			}
		}

		/// <summary>
		/// Returns the same values as ScriptGet for fixed keys. For an unknown key, false is
		/// returned only when Values offers no inspectable.
		/// </summary>
		public bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_?.ToString())
			{
				case "abilities": result_ = Abilities; return true;
				case "children": result_ = Children; return true;
				case "class_name": result_ = ClassName; return true;
				case "components": result_ = Components; return true;
				case "context": result_ = Context; return true;
				case "eval_req": result_ = ScriptMethod_EvaluateRequirement; return true;
				case "generate": result_ = ScriptMethod_GetGeneratedCharacter; return true;
				case "generated": result_ = _generated; return true;
				case "id": result_ = InstanceID; return true;
				case "last_used": result_ = LastUsed; return true;
				case "params": result_ = Params; return true;
				case "parent": result_ = Parent; return true;
				case "proto": result_ = Proto; return true;
				case "queued_actions": result_ = QueuedActions; return true;
				case "remaining_time": result_ = RemainingTime_GetterSetter; return true;
				case "remove_time": result_ = RemoveTime_GetterSetter; return true;
				case "removing": result_ = Removing; return true;
				case "script_name": result_ = ScriptName; return true;
				case "sim": result_ = Sim; return true;
				case "tags": result_ = Tags; return true;
				case "token": result_ = Token; return true;
				case "values": result_ = Values; return true;
				default:
					var inspectable = Values.AsScriptInspectable();
					if (inspectable != null)
						return inspectable.ScriptTryGet(key_, out result_);
					result_ = null;
					return false;
			}
		}
		
		/// <summary>
		/// This is the name scripts use to identify this object type.
		/// </summary>
		public override string ScriptName { get { return "rpg_char"; } }
		
		/// <summary>
		/// Reads 0 when "xp" is missing. The setter needs an existing "xp" entry that is an IValue,
		/// because the null default leaves nothing to call Set on.
		/// </summary>
		public int XP
		{
			get { return this.ScriptGetAs("xp", 0); }
			set { this.ScriptGetAs<IValue>("xp", null).Set(value); }
		}
		
		public int Power
		{
			get { return this.ScriptGetAs("power", 0); }
		}
		
		public int Level
		{
			get { return this.ScriptGetAs("level", 0); }
		}
		
		public int Tier
		{
			get { return this.ScriptGetAs("tier", 0); }
		}
		
		public int TierPoints
		{
			get { return this.ScriptGetAs("tier_points", 0); }
		}
		
		public bool Summoned
		{
			get { return this.ScriptGetAs("summoned", false); }
		}

		public bool HasBeenInspected
		{
			get { return this.ScriptGetAs("has_been_inspected", false); }
		}
		
		public bool CanSummon
		{
			get { return this.ScriptGetAs("can_summon", false); }
		}
		
		public string SelectedSkin
		{
			get { return this.ScriptGetAs<string>("selected_skin", null); }
		}
		
		/// <summary>
		/// Resolved on every read from the selected skin together with the current promotion and
		/// epic stages, so changing any of the three changes the result.
		/// </summary>
		public ProtoCharacter CurrentProto
		{
			get { return GetSkin(SelectedSkin); }
		}

		public ProtoPromotionStage CurrentStage
		{
			get { return this.ScriptGetAs<ProtoPromotionStage>("current_stage", null); }
		}
		
		public ProtoPromotionStage NextStage
		{
			get { return this.ScriptGetAs<ProtoPromotionStage>("next_stage", null); }
		}
		
		public int PromotionStage
		{
			get { return this.ScriptGetOrDefault("promotion_stage", 0); }
		}
		
		public int EpicStage
		{
			get { return this.ScriptGetOrDefault("epic_stage", 0); }
		}
		
		/// <summary>
		/// This is a direct cast, so it throws when Proto is not a ProtoRPGCharacter.
		/// </summary>
		public ProtoRPGCharacter ProtoRPGCharacter
		{
			get { return (ProtoRPGCharacter)Proto; }
		}

		public List<Rune> Runes
		{
			get { return this.ScriptGetAs<List<Rune>>("runes", null); }
		}
		
		/// <summary>
		/// When full_ is true, the proto really runs generation, using context_ or else Context,
		/// with loot generation turned off. The result is converted with "as", so it is null when
		/// generation returns another type. When full_ is false, a lightweight GeneratedCharacter
		/// is returned that only carries the proto and its parameters.
		/// </summary>
		public GeneratedCharacter GetGeneratedCharacter(bool full_ = false, IScriptInspectable context_ = null)
		{
			if (full_)
			{
				return CurrentProto.Generate(context_ ?? Context, null, GetCharacterParams(true).Merge(NamedValues.Create("generate_loot", false, "proto_rpg_character", ProtoRPGCharacter))) as GeneratedCharacter;
			}
			
			return new GeneratedCharacter
				   {
					Proto = CurrentProto,
					ProtoRPGCharacter = (ProtoRPGCharacter)Proto,
					InitParams = GetCharacterParams(true),
				};
		}
		
		/// <summary>
		/// Copies the script-provided dictionary with its keys turned to strings, then sets
		/// is_ally, which overwrites any copied entry of that name. For example,
		/// {"level":5,"is_ally":false} with isAlly_ true becomes {"level":5,"is_ally":true} before
		/// SanitizeParams edits it in place. The capacity leaves room for the one extra key.
		/// </summary>
		public Dictionary<string, object> GetCharacterParams(bool isAlly_)
		{
			var existingParams = this.ScriptGetAs<IDictionary>("get_character_params", null);
			var result = new Dictionary<string, object>(1 + (existingParams?.Count ?? 0));
			if (existingParams != null)
			 	foreach (DictionaryEntry kvp in existingParams)
					 	result[kvp.Key.ToString()] = kvp.Value;
			result["is_ally"] = isAlly_;
			Simulation.SanitizeParams(result, true);
			return result;
		}

		public int AbilityLevel(AbilityType type_, int index_ = 0)
		{
			// Basic ignores index_: basic gives "basic_level", while active with index 2 gives
			// "active_2_level" and passive with index 0 gives "passive_0_level".
			var lvlString = (type_ == AbilityType.basic ? type_.ToString() : type_ + "_" + index_) + "_level";
			return this.ScriptGetAs<int>(lvlString, 0);
		}

		public bool HasSkin(string name)
		{
			// The check runs through the script "has_skin" call, not through GetSkin.
			return this.ScriptInvoke<bool>("has_skin", name);
		}
		
		public ProtoCharacter GetSkin(string name)
		{
			// The stage numbers are passed in, so one skin name can resolve to a different proto
			// as the character is promoted.
			return ProtoRPGCharacter.GetProtoCharacter(name, PromotionStage, EpicStage);
		}
		
		/// <summary>
		/// This is an empty hook, reached through PreObjectSerialize before the object is
		/// serialized.
		/// </summary>
		public void PreSerialize()
		{}

		/// <summary>
		/// No extra state is rebuilt after loading. This override only defers to the base.
		/// </summary>
		public override void PostDeserialize()
		{
			base.PostDeserialize();
		}
	}
}
