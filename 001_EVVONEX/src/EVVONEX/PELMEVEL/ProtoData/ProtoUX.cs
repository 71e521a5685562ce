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
	public class ProtoUX : ProtoFields, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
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

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// A shallow copy, sharing the members.
		/// </summary>
		public ProtoUX Copy() { return (ProtoUX)MemberwiseClone(); }

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoUX), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoUX), member_, value_)) base.Deserialize(version_, member_, value_); }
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

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoDialog), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoDialog), member_, value_)) base.Deserialize(version_, member_, value_); }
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
	public class ProtoModel : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@prefab", Parse.As.String)]
		public string Prefab;
		[ProtoSchema("@pool", Parse.As.Type)]
		public bool Pool;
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
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoModel), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoModel), member_, value_); }
	}

	/// <summary>
	/// An object hung on a bone of a model.
	/// </summary>
	public class ProtoAttachment : ProtoFields, IBFSerializable, IBFSerializablePackageID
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
		[ProtoSchema("@scale", Parse.As.Type)]
		public FVector3 Scale = FVector3.One;
		[ProtoSchema("@visible", Parse.As.Type)]
		public bool Visible = true;
		[ProtoSchema("@lighting", Parse.As.String)]
		public string Lighting;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoAttachment), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoAttachment), member_, value_); }
	}

	/// <summary>
	/// An animation clip of a model: its clip name, blend time (below zero: the model's) and
	/// timed events.
	/// </summary>
	public class ProtoAnimInfo : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@blend", Parse.As.Type)]
		public float Blend = -1f;
		[ProtoSchema(".events@*", Parse.As.Type)]
		public Dictionary<string, FixedPointNumber> Events;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoAnimInfo), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoAnimInfo), member_, value_); }
	}

	/// <summary>
	/// A named set of animations.
	/// </summary>
	public class ProtoAnimSet : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".*", Parse.As.Type)]
		public Dictionary<string, ProtoAnimInfo> Animations;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoAnimSet), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoAnimSet), member_, value_); }
	}

	/// <summary>
	/// A light placed with a model or room.
	/// </summary>
	public class ProtoLight : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@parent", Parse.As.String)]
		public string Parent;
		[ProtoSchema("@color", Parse.As.Type)]
		public BFColor Color;
		[ProtoSchema("@range", Parse.As.Type)]
		public float Range;
		[ProtoSchema("@intensity", Parse.As.Type)]
		public float Intensity = 1f;
		[ProtoSchema("@enabled", Parse.As.Type)]
		public bool Enabled = true;
		[ProtoSchema("@culling", Parse.As.String)]
		public string Culling;
		[ProtoSchema("@position", Parse.As.Type)]
		public Expression Position;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoLight), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoLight), member_, value_); }
	}

	/// <summary>
	/// A camera placement: position, rotation and field of view.
	/// </summary>
	public class ProtoCameraTransform : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@position", Parse.As.Type)]
		public FVector3 Position;
		[ProtoSchema("@rotation", Parse.As.Type)]
		public FVector3 Rotation;
		[ProtoSchema("@fov", Parse.As.Type)]
		public FixedPointNumber FOV;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoCameraTransform), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoCameraTransform), member_, value_); }
	}

	/// <summary>
	/// The camera of an encounter.
	/// </summary>
	public class ProtoEncounterCamera : ProtoCameraTransform
	{}

	/// <summary>
	/// A language the player can pick.
	/// </summary>
	public class ProtoLanguage : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@code", Parse.As.String)]
		public string Code;
		[ProtoSchema("name", Parse.As.Type)]
		public LocalizedString Name;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoLanguage), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoLanguage), member_, value_); }
	}

	/// <summary>
	/// A tip shown to the player while its requirement holds.
	/// </summary>
	public class ProtoPlayerTip : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("text", Parse.As.Type)]
		public LocalizedString Text;
		[ProtoSchema(".requirement", Parse.As.Type)]
		public Requirement Requirement;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoPlayerTip), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoPlayerTip), member_, value_); }
	}

	/// <summary>
	/// One line of an offer's list of benefits.
	/// </summary>
	public class ProtoBenefitBulletPoint : ProtoFields, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("text", Parse.As.Type)]
		public LocalizedString Text;
		[ProtoSchema("@icon", Parse.As.String)]
		public string Icon;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }
		public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoBenefitBulletPoint), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoBenefitBulletPoint), member_, value_); }
	}
}
