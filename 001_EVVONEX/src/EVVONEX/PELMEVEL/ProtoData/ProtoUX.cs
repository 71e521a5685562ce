/*
 * Defines the data records for how things are presented. They cover a general UX record with
 * names, icon, model, lights, sounds, effects and camera, a dialog built on it, and smaller
 * records for models, attachments, animation clips and sets, lights, camera placements, languages,
 * player tips and benefit lines. Each record gets its fields from the ProtoSchema attributes and
 * then moves them through three parallel paths that must stay in step. Serialize writes each
 * member under a fixed name. Deserialize reads those same names back and passes unknown ones to
 * the base class. ScriptTryGet exposes the fields to scripts under lowercase keys. Reference
 * fields are written only when non-null, and value-type fields are always written.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// How something looks and sounds on screen: names and icon, model, lights, sounds, effects,
	/// camera, with its own values and event handlers.
	/// </summary>
	[ProtoName("ux")]
	[RecursiveImport(true)]
	public class ProtoUX : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Each ProtoSchema attribute ties the field below it to a key in the source data and says
		/// whether it is read as a plain string or as a parsed type. That key need not match the
		/// member name Serialize uses or the key ScriptTryGet answers to. For example,
		/// EventHandlers is ".events" in the schema, "EventHandlers" in Serialize and "events" for
		/// scripts, so renaming a field means checking all three places.
		/// </summary>
		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@icon", Parse.As.String)]
		public string Icon;
		[ProtoSchema("friendly_name", Parse.As.Type)]
		public LocalizedString FriendlyName;
		[ProtoSchema("description", Parse.As.Type)]
		public LocalizedString Description;
		[ProtoSchema("@layer", Parse.As.String)]
		public string Layer;
		[ProtoSchema(".params@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;
		[ProtoSchema(".values", Parse.As.Type)]
		public ProtoValueCollection Values;
		[ProtoSchema(".effects.*", Parse.As.Type)]
		public Dictionary<string, ProtoEffect> Effects;
		[ProtoSchema(".events", Parse.As.Type)]
		public ProtoEffectHandlers EventHandlers;
		[ProtoSchema(".create", Parse.As.Type)]
		public ProtoEffect CreateEffect;
		[ProtoSchema(".destroy", Parse.As.Type)]
		public ProtoEffect DestroyEffect;
		[ProtoSchema(".strings@*", Parse.As.Type)]
		public Dictionary<string, LocalizedString> Strings;
		[ProtoSchema(".sounds@*", Parse.As.String)]
		public Dictionary<string, string> Sounds;
		[ProtoSchema(".fx@*", Parse.As.String)]
		public Dictionary<string, string> FX;
		[ProtoSchema(".model", Parse.As.Type)]
		public ProtoModel Model;
		[ProtoSchema(".lights.*", Parse.As.Type)]
		public Dictionary<string, ProtoLight> Lights;
		[ProtoSchema(".camera", Parse.As.Type)]
		public ProtoCameraTransform Camera;

		/// <summary>
		/// Always 0. Deserialize receives a version but only passes it on to the base, so no member
		/// here is read differently by version.
		/// </summary>
		public byte VERSION { get { return 0; } }
		/// <summary>
		/// Implemented explicitly, so it is reached only through an IBFSerializablePackageID
		/// reference, and it returns null for this record.
		/// </summary>
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// A shallow copy, sharing the members.
		/// </summary>
		public ProtoUX Copy() { return (ProtoUX)MemberwiseClone(); }

		/// <summary>
		/// Writes each member under a PascalCase name that Deserialize must match exactly, case
		/// included. A member skipped here because it is null is absent from the output, so reading
		/// it back never assigns that field.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (Icon != null) serializer_.SerializeMember("Icon", Icon);
			if (FriendlyName != null) serializer_.SerializeMember("FriendlyName", FriendlyName);
			if (Description != null) serializer_.SerializeMember("Description", Description);
			if (Layer != null) serializer_.SerializeMember("Layer", Layer);
			if (Params != null) serializer_.SerializeMember("Params", Params);
			if (Values != null) serializer_.SerializeMember("Values", Values);
			if (Effects != null) serializer_.SerializeMember("Effects", Effects);
			if (EventHandlers != null) serializer_.SerializeMember("EventHandlers", EventHandlers);
			if (CreateEffect != null) serializer_.SerializeMember("CreateEffect", CreateEffect);
			if (DestroyEffect != null) serializer_.SerializeMember("DestroyEffect", DestroyEffect);
			if (Strings != null) serializer_.SerializeMember("Strings", Strings);
			if (Sounds != null) serializer_.SerializeMember("Sounds", Sounds);
			if (FX != null) serializer_.SerializeMember("FX", FX);
			if (Model != null) serializer_.SerializeMember("Model", Model);
			if (Lights != null) serializer_.SerializeMember("Lights", Lights);
			if (Camera != null) serializer_.SerializeMember("Camera", Camera);
		}

		/// <summary>
		/// Called once per stored member with its name and boxed value. Each case casts value_ to
		/// the field's type, so a value of the wrong type throws InvalidCastException. Names not
		/// listed fall through to ProtoObject, which keeps the base's own members working. A name
		/// spelled differently from Serialize also lands there instead of setting the field.
		/// </summary>
		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "Icon": Icon = (string)value_; break;
				case "FriendlyName": FriendlyName = (LocalizedString)value_; break;
				case "Description": Description = (LocalizedString)value_; break;
				case "Layer": Layer = (string)value_; break;
				case "Params": Params = (Dictionary<string, Expression>)value_; break;
				case "Values": Values = (ProtoValueCollection)value_; break;
				case "Effects": Effects = (Dictionary<string, ProtoEffect>)value_; break;
				case "EventHandlers": EventHandlers = (ProtoEffectHandlers)value_; break;
				case "CreateEffect": CreateEffect = (ProtoEffect)value_; break;
				case "DestroyEffect": DestroyEffect = (ProtoEffect)value_; break;
				case "Strings": Strings = (Dictionary<string, LocalizedString>)value_; break;
				case "Sounds": Sounds = (Dictionary<string, string>)value_; break;
				case "FX": FX = (Dictionary<string, string>)value_; break;
				case "Model": Model = (ProtoModel)value_; break;
				case "Lights": Lights = (Dictionary<string, ProtoLight>)value_; break;
				case "Camera": Camera = (ProtoCameraTransform)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		/// <summary>
		/// Converts the key with ToString and matches lowercase names, case-sensitively: "name"
		/// returns Name, while "Name" falls to the base. A known key returns true even when its
		/// field is null, so scripts see such a member as set, with a null value. A null key
		/// matches no case and goes straight to the base.
		/// </summary>
		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "name": result_ = Name; return true;
				case "icon": result_ = Icon; return true;
				case "friendly_name": result_ = FriendlyName; return true;
				case "description": result_ = Description; return true;
				case "layer": result_ = Layer; return true;
				case "params": result_ = Params; return true;
				case "values": result_ = Values; return true;
				case "effects": result_ = Effects; return true;
				case "events": result_ = EventHandlers; return true;
				case "create_effect": result_ = CreateEffect; return true;
				case "destroy_effect": result_ = DestroyEffect; return true;
				case "strings": result_ = Strings; return true;
				case "sounds": result_ = Sounds; return true;
				case "fx": result_ = FX; return true;
				case "model": result_ = Model; return true;
				case "lights": result_ = Lights; return true;
				case "camera": result_ = Camera; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		/// <summary>
		/// ScriptTryGet is virtual, so this also answers keys added by subclasses such as
		/// ProtoDialog, which overrides neither ScriptIsSet nor ScriptGet. It is true for every
		/// known key, whatever the field holds.
		/// </summary>
		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		/// <summary>
		/// On a miss the value comes from the base ScriptGet instead, so what an unknown key yields
		/// is decided there, not here.
		/// </summary>
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A data-driven dialog: its controls and the effects run on setup, show, hide, focus,
	/// unfocus and back.
	/// </summary>
	[ProtoName("dialog")]
	[RecursiveImport(true)]
	public class ProtoDialog : ProtoUX, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema(".controls", Parse.As.Type)]
		public ProtoControl.ProtoControlList Controls;
		[ProtoSchema(".setup", Parse.As.Type)]
		public ProtoEffect Setup;
		[ProtoSchema(".show", Parse.As.Type)]
		public ProtoEffect Show;
		[ProtoSchema(".hide", Parse.As.Type)]
		public ProtoEffect Hide;
		[ProtoSchema(".focus", Parse.As.Type)]
		public ProtoEffect Focus;
		[ProtoSchema(".unfocus", Parse.As.Type)]
		public ProtoEffect Unfocus;
		[ProtoSchema(".back", Parse.As.Type)]
		public ProtoEffect Back;

		/// <summary>
		/// Declares a new VERSION that hides ProtoUX.VERSION rather than overriding it. Which one
		/// is read depends on the static type of the reference, though both return 0.
		/// </summary>
		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			// The ProtoUX members are written first, then the dialog members. Deserialize sets
			// each field by name on its own, so this order shapes only the output, not what is
			// read back.
			base.Serialize(serializer_);
			if (Controls != null) serializer_.SerializeMember("Controls", Controls);
			if (Setup != null) serializer_.SerializeMember("Setup", Setup);
			if (Show != null) serializer_.SerializeMember("Show", Show);
			if (Hide != null) serializer_.SerializeMember("Hide", Hide);
			if (Focus != null) serializer_.SerializeMember("Focus", Focus);
			if (Unfocus != null) serializer_.SerializeMember("Unfocus", Unfocus);
			if (Back != null) serializer_.SerializeMember("Back", Back);
		}

		/// <summary>
		/// Dialog names are matched first. Everything else, including every ProtoUX name, goes to
		/// ProtoUX.Deserialize and from there to ProtoObject. A dialog member given one of
		/// ProtoUX's names would be caught here and never reach the ProtoUX case.
		/// </summary>
		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Controls": Controls = (ProtoControl.ProtoControlList)value_; break;
				case "Setup": Setup = (ProtoEffect)value_; break;
				case "Show": Show = (ProtoEffect)value_; break;
				case "Hide": Hide = (ProtoEffect)value_; break;
				case "Focus": Focus = (ProtoEffect)value_; break;
				case "Unfocus": Unfocus = (ProtoEffect)value_; break;
				case "Back": Back = (ProtoEffect)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		/// <summary>
		/// Only the seven dialog keys are handled here. Keys such as "name" or "model" reach
		/// ProtoUX through the default case, so a dialog answers to both sets. ProtoPopup adds
		/// nothing and inherits all of it.
		/// </summary>
		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "controls": result_ = Controls; return true;
				case "setup": result_ = Setup; return true;
				case "show": result_ = Show; return true;
				case "hide": result_ = Hide; return true;
				case "focus": result_ = Focus; return true;
				case "unfocus": result_ = Unfocus; return true;
				case "back": result_ = Back; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}
	}

	/// <summary>
	/// A dialog shown over the others.
	/// </summary>
	[ProtoName("popup")]
	public class ProtoPopup : ProtoDialog
	{}

	/// <summary>
	/// The 3D model: prefab, scale, radius, attachments and animations.
	/// </summary>
	public class ProtoModel : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@prefab", Parse.As.String)]
		public string Prefab;
		[ProtoSchema("@pool", Parse.As.Type)]
		public bool Pool;
		/// <summary>
		/// Kept as a plain object. Deserialize stores value_ without a cast and ScriptTryGet
		/// returns it unchanged, so whatever runtime type the parser produced is what callers get,
		/// and they must test it themselves.
		/// </summary>
		[ProtoSchema("@scale", Parse.As.Type)]
		public object Scale;
		[ProtoSchema("@radius", Parse.As.Type)]
		public FixedPointNumber Radius;
		[ProtoSchema("@lighting", Parse.As.String)]
		public string LightingMode;
		[ProtoSchema("@blend", Parse.As.Type)]
		public float DefaultBlendTime;
		[ProtoSchema(".attachments.*", Parse.As.Type)]
		public Dictionary<string, ProtoAttachment> Attachments;
		[ProtoSchema(".animations.*", Parse.As.Type)]
		public Dictionary<string, ProtoAnimInfo> Animations;
		[ProtoSchema("@animation_prefabs", Parse.As.Type)]
		public List<string> AnimationPrefabs;
		/// <summary>
		/// Bone names by the alias scripts use.
		/// </summary>
		[ProtoSchema(".bones@*", Parse.As.String)]
		public Dictionary<string, string> Bones;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// Prefab, LightingMode and the collections are written only when non-null. Pool, Radius
		/// and DefaultBlendTime are value types and are always written, so a model read back from
		/// this output always has these three assigned, even when they hold defaults such as false
		/// or 0.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Prefab != null) serializer_.SerializeMember("Prefab", Prefab);
			serializer_.SerializeMember("Pool", Pool);
			if (Scale != null) serializer_.SerializeMember("Scale", Scale);
			serializer_.SerializeMember("Radius", Radius);
			if (LightingMode != null) serializer_.SerializeMember("LightingMode", LightingMode);
			serializer_.SerializeMember("DefaultBlendTime", DefaultBlendTime);
			if (Attachments != null) serializer_.SerializeMember("Attachments", Attachments);
			if (Animations != null) serializer_.SerializeMember("Animations", Animations);
			if (AnimationPrefabs != null) serializer_.SerializeMember("AnimationPrefabs", AnimationPrefabs);
			if (Bones != null) serializer_.SerializeMember("Bones", Bones);
		}

		/// <summary>
		/// Pool, Radius and DefaultBlendTime unbox value_, which must then be a boxed bool,
		/// FixedPointNumber or float. A null value_ throws. So does a boxed double 0.5 for
		/// DefaultBlendTime, because unboxing needs the exact type.
		/// </summary>
		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Prefab": Prefab = (string)value_; break;
				case "Pool": Pool = (bool)value_; break;
				case "Scale": Scale = value_; break;
				case "Radius": Radius = (FixedPointNumber)value_; break;
				case "LightingMode": LightingMode = (string)value_; break;
				case "DefaultBlendTime": DefaultBlendTime = (float)value_; break;
				case "Attachments": Attachments = (Dictionary<string, ProtoAttachment>)value_; break;
				case "Animations": Animations = (Dictionary<string, ProtoAnimInfo>)value_; break;
				case "AnimationPrefabs": AnimationPrefabs = (List<string>)value_; break;
				case "Bones": Bones = (Dictionary<string, string>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "prefab": result_ = Prefab; return true;
				case "pool": result_ = Pool; return true;
				case "scale": result_ = Scale; return true;
				case "radius": result_ = Radius; return true;
				case "lighting_mode": result_ = LightingMode; return true;
				case "default_blend_time": result_ = DefaultBlendTime; return true;
				case "attachments": result_ = Attachments; return true;
				case "animations": result_ = Animations; return true;
				case "animation_prefabs": result_ = AnimationPrefabs; return true;
				case "bones": result_ = Bones; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// An object hung on a bone of a model.
	/// </summary>
	public class ProtoAttachment : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@prefab", Parse.As.String)]
		public string Prefab;
		[ProtoSchema("@bone", Parse.As.String)]
		public string Bone;
		[ProtoSchema("@position", Parse.As.Type)]
		public FVector3 Position;
		[ProtoSchema("@rotation", Parse.As.Type)]
		public FVector3 Rotation;
		/// <summary>
		/// Starts at FVector3.One, and Visible below starts true. A newly constructed attachment
		/// therefore has unit scale and is shown until something assigns these fields.
		/// </summary>
		[ProtoSchema("@scale", Parse.As.Type)]
		public FVector3 Scale = FVector3.One;
		[ProtoSchema("@visible", Parse.As.Type)]
		public bool Visible = true;
		[ProtoSchema("@lighting", Parse.As.String)]
		public string Lighting;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// Position, Rotation, Scale and Visible are written every time, so their starting values
		/// One and true are saved along with the object. Only Name, Prefab, Bone and Lighting are
		/// left out when null.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (Prefab != null) serializer_.SerializeMember("Prefab", Prefab);
			if (Bone != null) serializer_.SerializeMember("Bone", Bone);
			serializer_.SerializeMember("Position", Position);
			serializer_.SerializeMember("Rotation", Rotation);
			serializer_.SerializeMember("Scale", Scale);
			serializer_.SerializeMember("Visible", Visible);
			if (Lighting != null) serializer_.SerializeMember("Lighting", Lighting);
		}

		/// <summary>
		/// Position, Rotation and Scale are cast to FVector3 and Visible is unboxed to bool, so
		/// each must arrive as exactly that type. A member name in any other spelling, such as
		/// "lighting", goes to the base rather than setting Lighting.
		/// </summary>
		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "Prefab": Prefab = (string)value_; break;
				case "Bone": Bone = (string)value_; break;
				case "Position": Position = (FVector3)value_; break;
				case "Rotation": Rotation = (FVector3)value_; break;
				case "Scale": Scale = (FVector3)value_; break;
				case "Visible": Visible = (bool)value_; break;
				case "Lighting": Lighting = (string)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "name": result_ = Name; return true;
				case "prefab": result_ = Prefab; return true;
				case "bone": result_ = Bone; return true;
				case "position": result_ = Position; return true;
				case "rotation": result_ = Rotation; return true;
				case "scale": result_ = Scale; return true;
				case "visible": result_ = Visible; return true;
				case "lighting": result_ = Lighting; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// An animation clip of a model: its clip name, blend time (below zero: the model's) and
	/// timed events.
	/// </summary>
	public class ProtoAnimInfo : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		/// <summary>
		/// Starts at -1, which puts a newly constructed clip in the below-zero case until a blend
		/// is given.
		/// </summary>
		[ProtoSchema("@blend", Parse.As.Type)]
		public float Blend = -1f;
		[ProtoSchema(".events@*", Parse.As.Type)]
		public Dictionary<string, FixedPointNumber> Events;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Name != null) serializer_.SerializeMember("Name", Name);
			// Written even at -1. An unset blend therefore survives a save and load as -1 and
			// still reads as below zero, instead of depending on what a new object starts with.
			serializer_.SerializeMember("Blend", Blend);
			if (Events != null) serializer_.SerializeMember("Events", Events);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "Blend": Blend = (float)value_; break;
				// Each event name maps to a FixedPointNumber. The dictionary is stored as given,
				// and a null one is simply not written.
				case "Events": Events = (Dictionary<string, FixedPointNumber>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "name": result_ = Name; return true;
				case "blend": result_ = Blend; return true;
				case "events": result_ = Events; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A named set of animations.
	/// </summary>
	public class ProtoAnimSet : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		/// <summary>
		/// The ".*" schema key gathers every child of the set into this one dictionary, so the set
		/// has no other fields of its own. Scripts reach it only through the "animations" key, not
		/// through the individual clip names.
		/// </summary>
		[ProtoSchema(".*", Parse.As.Type)]
		public Dictionary<string, ProtoAnimInfo> Animations;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Animations != null) serializer_.SerializeMember("Animations", Animations);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Animations": Animations = (Dictionary<string, ProtoAnimInfo>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "animations": result_ = Animations; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A light placed with a model or room.
	/// </summary>
	public class ProtoLight : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@parent", Parse.As.String)]
		public string Parent;
		[ProtoSchema("@color", Parse.As.Type)]
		public BFColor Color;
		[ProtoSchema("@range", Parse.As.Type)]
		public float Range;
		/// <summary>
		/// Intensity starts at 1, Enabled at true and Range at 0. All three are written by
		/// Serialize together with Color, so these values survive a round trip even when never set.
		/// </summary>
		[ProtoSchema("@intensity", Parse.As.Type)]
		public float Intensity = 1f;
		[ProtoSchema("@enabled", Parse.As.Type)]
		public bool Enabled = true;
		[ProtoSchema("@culling", Parse.As.String)]
		public string Culling;
		/// <summary>
		/// An Expression, not a vector. It is written only when non-null and is handed to scripts
		/// under "position" as the Expression object itself. Nothing in this record evaluates it.
		/// </summary>
		[ProtoSchema("@position", Parse.As.Type)]
		public Expression Position;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (Parent != null) serializer_.SerializeMember("Parent", Parent);
			serializer_.SerializeMember("Color", Color);
			serializer_.SerializeMember("Range", Range);
			serializer_.SerializeMember("Intensity", Intensity);
			serializer_.SerializeMember("Enabled", Enabled);
			if (Culling != null) serializer_.SerializeMember("Culling", Culling);
			if (Position != null) serializer_.SerializeMember("Position", Position);
		}

		/// <summary>
		/// Range and Intensity must arrive as boxed floats and Enabled as a boxed bool. Color is
		/// cast to BFColor, and Position to Expression, which also accepts null.
		/// </summary>
		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "Parent": Parent = (string)value_; break;
				case "Color": Color = (BFColor)value_; break;
				case "Range": Range = (float)value_; break;
				case "Intensity": Intensity = (float)value_; break;
				case "Enabled": Enabled = (bool)value_; break;
				case "Culling": Culling = (string)value_; break;
				case "Position": Position = (Expression)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "name": result_ = Name; return true;
				case "parent": result_ = Parent; return true;
				case "color": result_ = Color; return true;
				case "range": result_ = Range; return true;
				case "intensity": result_ = Intensity; return true;
				case "enabled": result_ = Enabled; return true;
				case "culling": result_ = Culling; return true;
				case "position": result_ = Position; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A camera placement: position, rotation and field of view.
	/// </summary>
	public class ProtoCameraTransform : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@position", Parse.As.Type)]
		public FVector3 Position;
		[ProtoSchema("@rotation", Parse.As.Type)]
		public FVector3 Rotation;
		[ProtoSchema("@fov", Parse.As.Type)]
		public FixedPointNumber FOV;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// Every field is written on each call, so a saved camera always carries position, rotation
		/// and FOV. ProtoEncounterCamera adds nothing, so it shares this exact layout, these member
		/// names and these script keys.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			serializer_.SerializeMember("Position", Position);
			serializer_.SerializeMember("Rotation", Rotation);
			serializer_.SerializeMember("FOV", FOV);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Position": Position = (FVector3)value_; break;
				case "Rotation": Rotation = (FVector3)value_; break;
				case "FOV": FOV = (FixedPointNumber)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "position": result_ = Position; return true;
				case "rotation": result_ = Rotation; return true;
				case "fov": result_ = FOV; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// The camera of an encounter.
	/// </summary>
	public class ProtoEncounterCamera : ProtoCameraTransform
	{}

	/// <summary>
	/// A language the player can pick.
	/// </summary>
	public class ProtoLanguage : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@code", Parse.As.String)]
		public string Code;
		[ProtoSchema("name", Parse.As.Type)]
		public LocalizedString Name;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// Both fields are references written only when non-null. A language with no code is saved
		/// with its name alone, and its Code stays unassigned after reading back.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Code != null) serializer_.SerializeMember("Code", Code);
			if (Name != null) serializer_.SerializeMember("Name", Name);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Code": Code = (string)value_; break;
				case "Name": Name = (LocalizedString)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "code": result_ = Code; return true;
				case "name": result_ = Name; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// A tip shown to the player while its requirement holds.
	/// </summary>
	public class ProtoPlayerTip : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("text", Parse.As.Type)]
		public LocalizedString Text;
		/// <summary>
		/// Returned to scripts under "requirement" as the Requirement object itself. Nothing in
		/// this record checks it, and it is left out of Serialize when null.
		/// </summary>
		[ProtoSchema(".requirement", Parse.As.Type)]
		public Requirement Requirement;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Text != null) serializer_.SerializeMember("Text", Text);
			if (Requirement != null) serializer_.SerializeMember("Requirement", Requirement);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Text": Text = (LocalizedString)value_; break;
				case "Requirement": Requirement = (Requirement)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "text": result_ = Text; return true;
				case "requirement": result_ = Requirement; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}

	/// <summary>
	/// One line of an offer's list of benefits.
	/// </summary>
	public class ProtoBenefitBulletPoint : ProtoObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("text", Parse.As.Type)]
		public LocalizedString Text;
		[ProtoSchema("@icon", Parse.As.String)]
		public string Icon;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		/// <summary>
		/// Both fields are references, so when Text and Icon are both null this method writes no
		/// members at all.
		/// </summary>
		public override void Serialize(IBFMemberSerializer serializer_)
		{
			if (Text != null) serializer_.SerializeMember("Text", Text);
			if (Icon != null) serializer_.SerializeMember("Icon", Icon);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Text": Text = (LocalizedString)value_; break;
				case "Icon": Icon = (string)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "text": result_ = Text; return true;
				case "icon": result_ = Icon; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}
}
