/*
 * Declares three data prototypes (a quest, a radial sprite control and a rank) whose fields are
 * filled from data via ProtoSchema attributes, then written, read back and queried by scripts.
 * Serialize writes the base members first, then each own field whose value differs from its
 * default, under the C# field name. Deserialize receives those same names one at a time and hands
 * any it does not recognise to the base, so a field left out on write keeps its initializer value
 * on read. Script access uses separate snake_case keys, and the three lookup methods in each class
 * must list the same keys.
 */
#pragma warning disable 0162
using System;
using System.Collections.Generic;
using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.Core;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;
using EVVONEX.Core.Math;


namespace EVVONEX.PELMEVEL.ProtoData
{
	[ProtoName("quest")] [RecursiveImport(true)]
	public class ProtoQuest: EVVONEX.PELMEVEL.RPG.ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@client_update", Parse.As.Type)]
		public bool ClientUpdate;

		[ProtoSchema("@objective_count", Parse.As.Type)]
		public int ObjectiveCount;

		[ProtoSchema("@categories", Parse.As.Type)]
		public string[] QuestCategories;

		/// <summary>
		/// Starts at -1 instead of 0, and Serialize omits it only when it is -1, so 0 is a real
		/// value that gets written.
		/// </summary>
		[ProtoSchema("@tutorial_step", Parse.As.Type)]
		public int TutorialStep = -1;

		[ProtoSchema("@daily", Parse.As.Type)]
		public bool Daily;

		[ProtoSchema("@hidden", Parse.As.Type)]
		public bool Hidden;

		[ProtoSchema("@sort_priority", Parse.As.Type)]
		public int SortPriority;

		[ProtoSchema("@version", Parse.As.Type)]
		public int QuestVersion;

		[ProtoSchema("@score", Parse.As.Type)]
		public int Score;

		#region SERIALIZATION
		
		/// <summary>
		/// Format version handed to the serializer; Deserialize gets it back as version_ but only
		/// forwards it to the base.
		/// </summary>
		public byte VERSION => 0;

		string IBFSerializablePackageID.PackageID => null;
		
		/// <summary>
		/// Declared with new, so it hides the base method; a call through a base-typed reference
		/// runs only the base member list.
		/// </summary>
		public new void Serialize( IBFMemberSerializer serializer_ )
		{
			// The base members go first, so the stream holds inherited members ahead of the quest
			// fields; Deserialize does not rely on that order because it dispatches by name.
			base.Serialize( serializer_ );
			
			// Each field is written only when it differs from its default, which keeps the output
			// small. On read, a missing name means the field stays at its initializer value:
			// false, 0, null, or -1 for TutorialStep.
			if( ClientUpdate )
			{
				serializer_.SerializeMember( "ClientUpdate", ClientUpdate, default, false );
			}
			if( ObjectiveCount != 0 )
			{
				serializer_.SerializeMember( "ObjectiveCount", ObjectiveCount, default, false );
			}
			if( QuestCategories != null )
			{
				serializer_.SerializeMember( "QuestCategories", QuestCategories, default, false );
			}
			// Example: a TutorialStep of 3 is written and read back as 3, while -1 is skipped and
			// comes back as -1 from the field initializer.
			if( TutorialStep != -1 )
			{
				serializer_.SerializeMember( "TutorialStep", TutorialStep, default, false );
			}
			if( Daily )
			{
				serializer_.SerializeMember( "Daily", Daily, default, false );
			}
			if( Hidden )
			{
				serializer_.SerializeMember( "Hidden", Hidden, default, false );
			}
			if( SortPriority != 0 )
			{
				serializer_.SerializeMember( "SortPriority", SortPriority, default, false );
			}
			if( QuestVersion != 0 )
			{
				serializer_.SerializeMember( "QuestVersion", QuestVersion, default, false );
			}
			if( Score != 0 )
			{
				serializer_.SerializeMember( "Score", Score, default, false );
			}
		}

		/// <summary>
		/// Called once per stored member with the name Serialize used. The case labels must match
		/// those strings exactly, or the value falls through to the base.
		/// </summary>
		public new void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				case "ClientUpdate":
					// Unboxing needs a boxed bool: any other boxed type throws
					// InvalidCastException, and null throws NullReferenceException.
					ClientUpdate = (bool)value_;
					break;
				
				case "ObjectiveCount":
					// Convert.ToInt32 accepts any boxed numeric or numeric string, so a stored
					// long 5 becomes 5. A value outside the int range throws OverflowException,
					// and null gives 0.
					ObjectiveCount = Convert.ToInt32(value_);
					break;
				
				case "QuestCategories":
					// A reference cast, so null passes through as null; any other array type
					// throws InvalidCastException.
					QuestCategories = (string[])value_;
					break;
				
				case "TutorialStep":
					TutorialStep = Convert.ToInt32(value_);
					break;
				
				case "Daily":
					Daily = (bool)value_;
					break;
				
				case "Hidden":
					Hidden = (bool)value_;
					break;
				
				case "SortPriority":
					SortPriority = Convert.ToInt32(value_);
					break;
				
				case "QuestVersion":
					QuestVersion = Convert.ToInt32(value_);
					break;
				
				case "Score":
					Score = Convert.ToInt32(value_);
					break;
				
				// Names not declared here, including all inherited members, are resolved by the
				// base class.
				default:
					base.Deserialize( version_, member_, value_ );
					break;
			}
		}
		#endregion
		
		#region SCRIPT INSPECTABLE
		
		static Dictionary<string, int> _scriptKeys;
		
		static Dictionary<string, int> _scriptGetKeys;
		
		static Dictionary<string, int> _scriptIsSetKeys;
		
		static Dictionary<string, int> _scriptTryGetKeys;

		/// <summary>
		/// Maps a script key to a field value. Inherited members come first, then the quest's own
		/// fields. The quest keys differ from the serialized names: "categories" reads
		/// QuestCategories and "version" reads QuestVersion.
		/// </summary>
		public override object ScriptGet( object key_ )
		{
			// The key is compared as text, so any object whose ToString matches a label works. A
			// null key matches no case and goes to the fallback.
			switch( key_?.ToString() )
			{
				case "actions":
					return Actions;
				
				case "events":
					return EventHandlers;
				
				case "child_added":
					return ChildAdded;
				
				case "child_removed":
					return ChildRemoved;
				
				case "remove":
					return Remove;
				
				
				case "score":
					return Score;
				
				case "create":
					return Create;
				
				case "proto_id":
					return ProtoID;
				
				case "script_name":
					return ScriptName;
				
				case "requirements":
					return Requirements;
				
				case "name":
					return Name;
				
				case "abilities":
					return Abilities;
				
				case "named_effects":
					return NamedEffects;
				
				case "components":
					return Components;
				
				case "children":
					return Children;
				
				case "tags":
					return Tags;
				
				case "values":
					return Values;
				
				case "ux":
					return this.UX;
				
				case "tables":
					return Tables;
				
				case "params":
					return Params;
				
				case "persisted_params":
					return PersistedParams;
				
				case "proto_values":
					return ProtoValues;
				
				case "default_action_handler":
					return DefaultActionHandler;
				
				case "dispatch_parent_actions":
					return DispatchParentActions;
				
				case "categories":
					return QuestCategories;
				
				case "client_update":
					return ClientUpdate;
				
				case "objective_count":
					return ObjectiveCount;
				
				case "tutorial_step":
					return TutorialStep;
				
				case "daily":
					return Daily;
				
				case "hidden":
					return Hidden;
				
				case "sort_priority":
					return SortPriority;
				
				case "version":
					return QuestVersion;
				
				default:
					// Unknown keys are passed to _scriptDefault seen as an inspectable; when that
					// yields null, the result is null and no exception is thrown.
					return _scriptDefault.AsScriptInspectable()?.ScriptGet( key_ );
			}
		}

		/// <summary>
		/// Returns true for every listed key whatever its current value, so a null QuestCategories
		/// still counts as set. Keep this list identical to the cases in ScriptGet and
		/// ScriptTryGet.
		/// </summary>
		public override bool ScriptIsSet( object key_ )
		{
			switch( key_?.ToString() )
			{
				case "actions":
				case "events":
				case "child_added":
				case "child_removed":
				case "remove":
				case "score":
				case "create":
				case "proto_id":
				case "script_name":
				case "requirements":
				case "name":
				case "abilities":
				case "named_effects":
				case "components":
				case "children":
				case "tags":
				case "values":
				case "ux":
				case "tables":
				case "params":
				case "persisted_params":
				case "proto_values":
				case "default_action_handler":
				case "dispatch_parent_actions":
				case "categories":
				case "client_update":
				case "objective_count":
				case "tutorial_step":
				case "daily":
				case "hidden":
				case "sort_priority":
				case "version":
					return true;
				
				default:
					// The null check guards only _scriptDefault itself. After it, the result of
					// AsScriptInspectable is used without a check, unlike in ScriptGet.
					return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet( key_ );
			}
		}

		/// <summary>
		/// Same key table as ScriptGet, but it reports success: every listed key returns true, even
		/// when the value is null.
		/// </summary>
		public override bool ScriptTryGet( object key_, out object result_ )
		{
			switch( key_?.ToString() )
			{
				case "actions":
					result_ = Actions;
					return true;
				
				case "events":
					result_ = EventHandlers;
					return true;
				
				case "child_added":
					result_ = ChildAdded;
					return true;
				
				case "child_removed":
					result_ = ChildRemoved;
					return true;
				
				case "remove":
					result_ = Remove;
					return true;
				
				case "score":
					result_ = Score;
					return true;
				
				case "create":
					result_ = Create;
					return true;
				
				case "proto_id":
					result_ = ProtoID;
					return true;
				
				case "script_name":
					result_ = ScriptName;
					return true;
				
				case "requirements":
					result_ = Requirements;
					return true;
				
				case "name":
					result_ = Name;
					return true;
				
				case "abilities":
					result_ = Abilities;
					return true;
				
				case "named_effects":
					result_ = NamedEffects;
					return true;
				
				case "components":
					result_ = Components;
					return true;
				
				case "children":
					result_ = Children;
					return true;
				
				case "tags":
					result_ = Tags;
					return true;
				
				case "values":
					result_ = Values;
					return true;
				
				case "ux":
					result_ = this.UX;
					return true;
				
				case "tables":
					result_ = Tables;
					return true;
				
				case "params":
					result_ = Params;
					return true;
				
				case "persisted_params":
					result_ = PersistedParams;
					return true;
				
				case "proto_values":
					result_ = ProtoValues;
					return true;
				
				case "default_action_handler":
					result_ = DefaultActionHandler;
					return true;
				
				case "dispatch_parent_actions":
					result_ = DispatchParentActions;
					return true;
				
				case "categories":
					result_ = QuestCategories;
					return true;
				
				case "client_update":
					result_ = ClientUpdate;
					return true;
				
				case "objective_count":
					result_ = ObjectiveCount;
					return true;
				
				case "tutorial_step":
					result_ = TutorialStep;
					return true;
				
				case "daily":
					result_ = Daily;
					return true;
				
				case "hidden":
					result_ = Hidden;
					return true;
				
				case "sort_priority":
					result_ = SortPriority;
					return true;
				
				case "version":
					result_ = QuestVersion;
					return true;
				
				default:
					// An unknown key with no inspectable fallback sets result_ to null and returns
					// false.
					IScriptInspectable defaultInspectable = _scriptDefault.AsScriptInspectable();
					if( defaultInspectable != null )
						return defaultInspectable.ScriptTryGet( key_, out result_ );
					result_ = null;
					return false;
			}
		}
		#endregion
	}
	

	/// <summary>
	/// Radial sprite control prototype. It adds no fields of its own, and its script methods expose
	/// inherited members under script keys.
	/// </summary>
	[ProtoName("radial_sprite")]
	public class ProtoRadialSprite: ProtoSprite, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		#region SERIALIZATION
		
		/// <summary>
		/// Hides the base VERSION with new, so the value seen depends on the static type of the
		/// reference.
		/// </summary>
		public new byte VERSION => 0;

		string IBFSerializablePackageID.PackageID => null;
		

		#endregion
		
		#region SCRIPT INSPECTABLE
		
		static Dictionary<string, int> _scriptGetKeys;
		
		static Dictionary<string, int> _scriptIsSetKeys;
		
		static Dictionary<string, int> _scriptTryGetKeys;

		/// <summary>
		/// Because the class lists IScriptInspectable again, interface calls on this type reach
		/// these new methods, while a ProtoSprite-typed reference reaches the base versions.
		/// Several keys are renamed: "controls" reads Children, "effects" reads NamedEffects,
		/// "init" reads InitEffects and "on_click" reads ClickEffects.
		/// </summary>
		public new object ScriptGet( object key_ )
		{
			switch( key_?.ToString() )
			{
				case "name":
					return Name;
				
				case "control_name":
					return ControlName;
				
				case "visible":
					return Visible;
				
				case "width":
					return Width;
				
				case "height":
					return Height;
				
				case "aspect_ratio":
					return AspectRatio;
				
				case "left":
					return Left;
				
				case "top":
					return Top;
				
				case "style":
					return Style;
				
				case "position":
					return Position;
				
				case "size":
					return Size;
				
				case "max_size":
					return MaxSize;
				
				case "min_size":
					return MinSize;
				
				case "scale":
					return Scale;
				
				case "rotation":
					return Rotation;
				
				case "anchor":
					return Anchor;
				
				case "pivot":
					return Pivot;
				
				case "color":
					return Color;
				
				case "opacity":
					return Opacity;
				
				case "z_order":
					return ZOrder;
				
				case "max_width":
					return MaxWidth;
				
				case "max_height":
					return MaxHeight;
				
				case "min_width":
					return MinWidth;
				
				case "min_height":
					return MinHeight;
				
				case "interactive":
					return Interactive;
				
				case "disabled":
					return Disabled;
				
				case "enabled":
					return Enabled;
				
				case "tooltip":
					return ToolTip;
				
				case "clip_children":
					return ClipChildren;
				
				case "hot_zone_scale":
					return HotZoneScale;
				
				case "sprite":
					return Sprite;
				
				case "atlas":
					return Atlas;
				
				case "click_sound":
					return ClickSound;
				
				// The fill keys "fillamount" and "filldirection" have no underscore, unlike
				// "fill_invert".
				case "fillamount":
					return FillAmount;
				
				case "filldirection":
					return FillDirection;
				
				case "fill_invert":
					return FillInvert;
				
				case "v_flip":
					return VFlip;
				
				case "h_flip":
					return HFlip;
				
				case "init":
					return InitEffects;
				
				case "controls":
					return Children;
				
				case "effects":
					return NamedEffects;
				
				case "on_click":
					return ClickEffects;
				
				case "prefab":
					return Prefab;
				
				case "exclude_if":
					return ExcludeIf;
				
				case "include_if":
					return IncludeIf;
				
				default:
					// There is no fallback here: an unknown key throws, and the message is the key
					// text or "<null>". Callers that may pass unknown keys should use ScriptIsSet
					// or ScriptTryGet.
					throw new ArgumentException(key_?.ToString() ?? "<null>");
			}
		}

		public new bool ScriptIsSet( object key_ )
		{
			switch( key_?.ToString() )
			{
				case "name":
				case "control_name":
				case "visible":
				case "width":
				case "height":
				case "aspect_ratio":
				case "left":
				case "top":
				case "style":
				case "position":
				case "size":
				case "max_size":
				case "min_size":
				case "scale":
				case "rotation":
				case "anchor":
				case "pivot":
				case "color":
				case "opacity":
				case "z_order":
				case "max_width":
				case "max_height":
				case "min_width":
				case "min_height":
				case "interactive":
				case "disabled":
				case "enabled":
				case "tooltip":
				case "clip_children":
				case "hot_zone_scale":
				case "sprite":
				case "atlas":
				case "click_sound":
				case "fillamount":
				case "filldirection":
				case "fill_invert":
				case "v_flip":
				case "h_flip":
				case "init":
				case "controls":
				case "effects":
				case "on_click":
				case "prefab":
				case "exclude_if":
				case "include_if":
					return true;
				
				default:
					// Unknown and null keys report false rather than throwing as ScriptGet does.
					return false;
			}
		}

		public new bool ScriptTryGet( object key_, out object result_ )
		{
			switch( key_?.ToString() )
			{
				case "name":
					result_ = Name;
					return true;
				
				case "control_name":
					result_ = ControlName;
					return true;
				
				case "visible":
					result_ = Visible;
					return true;
				
				case "width":
					result_ = Width;
					return true;
				
				case "height":
					result_ = Height;
					return true;
				
				case "aspect_ratio":
					result_ = AspectRatio;
					return true;
				
				case "left":
					result_ = Left;
					return true;
				
				case "top":
					result_ = Top;
					return true;
				
				case "style":
					result_ = Style;
					return true;
				
				case "position":
					result_ = Position;
					return true;
				
				case "size":
					result_ = Size;
					return true;
				
				case "max_size":
					result_ = MaxSize;
					return true;
				
				case "min_size":
					result_ = MinSize;
					return true;
				
				case "scale":
					result_ = Scale;
					return true;
				
				case "rotation":
					result_ = Rotation;
					return true;
				
				case "anchor":
					result_ = Anchor;
					return true;
				
				case "pivot":
					result_ = Pivot;
					return true;
				
				case "color":
					result_ = Color;
					return true;
				
				case "opacity":
					result_ = Opacity;
					return true;
				
				case "z_order":
					result_ = ZOrder;
					return true;
				
				case "max_width":
					result_ = MaxWidth;
					return true;
				
				case "max_height":
					result_ = MaxHeight;
					return true;
				
				case "min_width":
					result_ = MinWidth;
					return true;
				
				case "min_height":
					result_ = MinHeight;
					return true;
				
				case "interactive":
					result_ = Interactive;
					return true;
				
				case "disabled":
					result_ = Disabled;
					return true;
				
				case "enabled":
					result_ = Enabled;
					return true;
				
				case "tooltip":
					result_ = ToolTip;
					return true;
				
				case "clip_children":
					result_ = ClipChildren;
					return true;
				
				case "hot_zone_scale":
					result_ = HotZoneScale;
					return true;
				
				case "sprite":
					result_ = Sprite;
					return true;
				
				case "atlas":
					result_ = Atlas;
					return true;
				
				case "click_sound":
					result_ = ClickSound;
					return true;
				
				case "fillamount":
					result_ = FillAmount;
					return true;
				
				case "filldirection":
					result_ = FillDirection;
					return true;
				
				case "fill_invert":
					result_ = FillInvert;
					return true;
				
				case "v_flip":
					result_ = VFlip;
					return true;
				
				case "h_flip":
					result_ = HFlip;
					return true;
				
				case "init":
					result_ = InitEffects;
					return true;
				
				case "controls":
					result_ = Children;
					return true;
				
				case "effects":
					result_ = NamedEffects;
					return true;
				
				case "on_click":
					result_ = ClickEffects;
					return true;
				
				case "prefab":
					result_ = Prefab;
					return true;
				
				case "exclude_if":
					result_ = ExcludeIf;
					return true;
				
				case "include_if":
					result_ = IncludeIf;
					return true;
				
				default:
					// Unknown keys fail quietly with a null result, so this is the non-throwing
					// form of ScriptGet.
					result_ = null;
					return false;
			}
		}
		#endregion
		/// <summary>
		/// Ties this prototype to the dfRadialSprite control type.
		/// </summary>
		protected override Type ControlType => typeof( dfRadialSprite );
	}

	/// <summary>
	/// Rank prototype with stamina, experience, PvP unlock, a loot table and open-ended parameters.
	/// Its script lookups fall back to Params instead of a default object.
	/// </summary>
	public class ProtoRank: ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Marked ProtoIndex; it is serialized only when non-zero, so a rank at index 0 reads back
		/// as 0 from the default.
		/// </summary>
		[ProtoIndex]
		public int Index;

		[ProtoSchema("name", Parse.As.Type)]
		public string Name;

		[ProtoSchema("max_stamina", Parse.As.Type)]
		public FixedPointNumber MaxStamina;

		[ProtoSchema("rank_xp", Parse.As.Type)]
		public FixedPointNumber RankXp;

		[ProtoSchema("pvp_unlocked", Parse.As.Type)]
		public bool PvpUnlocked;

		[ProtoSchema(".loot", Parse.As.Type)]
		public RandomTable Loot;

		/// <summary>
		/// Holds the entries matched by "@*". It also serves as the script fallback for keys that
		/// are not named fields.
		/// </summary>
		[ProtoSchema("@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;

		#region SERIALIZATION
		
		public byte VERSION => 0;

		string IBFSerializablePackageID.PackageID => null;
		
		public new void Serialize( IBFMemberSerializer serializer_ )
		{
			base.Serialize( serializer_ );
			
			if( Index != 0 )
			{
				serializer_.SerializeMember( "Index", Index, default, false );
			}
			if( Name != null )
			{
				serializer_.SerializeMember( "Name", Name, default, false );
			}
			// Compared against default(FixedPointNumber), so a zero stamina or XP value is never
			// written and reads back as that default.
			if( MaxStamina != default(FixedPointNumber) )
			{
				serializer_.SerializeMember( "MaxStamina", MaxStamina, default, false );
			}
			if( RankXp != default(FixedPointNumber) )
			{
				serializer_.SerializeMember( "RankXp", RankXp, default, false );
			}
			if( PvpUnlocked )
			{
				serializer_.SerializeMember( "PvpUnlocked", PvpUnlocked, default, false );
			}
			if( Loot != null )
			{
				serializer_.SerializeMember( "Loot", Loot, default, false );
			}
			if( Params != null )
			{
				serializer_.SerializeMember( "Params", Params, default, false );
			}
		}

		public new void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				case "Index":
					Index = Convert.ToInt32(value_);
					break;
				
				case "Name":
					Name = (string)value_;
					break;
				
				case "MaxStamina":
					// Unboxing needs exactly a boxed FixedPointNumber. A boxed int or float throws
					// InvalidCastException, because user-defined conversions do not apply when
					// casting from object.
					MaxStamina = (FixedPointNumber)value_;
					break;
				
				case "RankXp":
					RankXp = (FixedPointNumber)value_;
					break;
				
				case "PvpUnlocked":
					PvpUnlocked = (bool)value_;
					break;
				
				case "Loot":
					Loot = (RandomTable)value_;
					break;
				
				case "Params":
					Params = (Dictionary<string, Expression>)value_;
					break;
				
				default:
					base.Deserialize( version_, member_, value_ );
					break;
			}
		}
		#endregion
		
		#region SCRIPT INSPECTABLE
		
		static Dictionary<string, int> _scriptKeys;
		
		static Dictionary<string, int> _scriptGetKeys;
		
		static Dictionary<string, int> _scriptIsSetKeys;
		
		static Dictionary<string, int> _scriptTryGetKeys;
		

		/// <summary>
		/// Named fields are matched first. Any other key is looked up in Params through its
		/// inspectable view, so a data parameter can be read under its own name. Example: with
		/// Params holding "bonus", ScriptGet("bonus") returns that entry's value.
		/// </summary>
		public override object ScriptGet( object key_ )
		{
			switch( key_?.ToString() )
			{
				case "index":
					return Index;
				
				case "name":
					return Name;
				
				case "max_stamina":
					return MaxStamina;
				
				case "rank_xp":
					return RankXp;
				
				case "pvp_unlocked":
					return PvpUnlocked;
				
				case "loot":
					return Loot;
				
				case "params":
					return Params;
				
				default:
					// When Params yields no inspectable (for example when it is null), the result
					// is null rather than an exception.
					return Params.AsScriptInspectable()?.ScriptGet( key_ );
			}
		}

		public override bool ScriptIsSet( object key_ )
		{
			switch( key_?.ToString() )
			{
				case "index":
					return true;
				
				case "name":
					return true;
				
				case "max_stamina":
					return true;
				
				case "rank_xp":
					return true;
				
				case "pvp_unlocked":
					return true;
				
				case "loot":
					return true;
				
				case "params":
					return true;
				
				default:
					// The named fields always count as set. For other keys, a null Params gives
					// false before any lookup is tried.
					return Params != null && Params.AsScriptInspectable().ScriptIsSet( key_ );
			}
		}

		public override bool ScriptTryGet( object key_, out object result_ )
		{
			switch( key_?.ToString() )
			{
				case "index":
					result_ = Index;
					return true;
				
				case "name":
					result_ = Name;
					return true;
				
				case "max_stamina":
					result_ = MaxStamina;
					return true;
				
				case "rank_xp":
					result_ = RankXp;
					return true;
				
				case "pvp_unlocked":
					result_ = PvpUnlocked;
					return true;
				
				case "loot":
					result_ = Loot;
					return true;
				
				case "params":
					result_ = Params;
					return true;
				
				default:
					// Same Params fallback as ScriptGet. Without an inspectable Params, result_ is
					// null and the method returns false.
					IScriptInspectable defaultInspectable = Params.AsScriptInspectable();
					if( defaultInspectable != null )
						return defaultInspectable.ScriptTryGet( key_, out result_ );
					result_ = null;
					return false;
			}
		}
		#endregion
	}
}
