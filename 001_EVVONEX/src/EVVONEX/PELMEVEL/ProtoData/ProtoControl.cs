/*
 * Turns parsed control data into a live GUI control tree under a host. Instantiate decides whether
 * the control is included, then creates it from a prefab or a type. It gives the control a child
 * Context holding the control and its named effects, resolves style defaults, and has Init copy
 * each set member onto the control. Children are built next, and only after they finish do
 * PostInit, the init effects and the caller's callback run. Each visual member is an Expression
 * evaluated at build time; a member left null falls back to the style's default under its script
 * name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// A component that sets itself up from the proto of the control it sits on.
	/// </summary>
	public interface IInitFromProtoControl
	{
		/// <summary>
		/// Called on each such component after Init has applied the members and before the children
		/// are built, with the control's own context.
		/// </summary>
		void InitFromProtoControl(ProtoControl proto_, IScriptInspectable context_);
	}

	/// <summary>
	/// Describes a GUI control: its place, look, children and effects. Instantiate builds it under
	/// a host. A member left unset takes the value its style gives under the member's script name.
	/// </summary>
	[ProtoName("control")]
	[RecursiveImport(true)]
	public class ProtoControl : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Child controls with the defaults and named styles they are built with.
		/// </summary>
		public class ProtoControlList : ProtoObject, IBFSerializable, IBFSerializablePackageID
		{
			/// <summary>
			/// Every child element is parsed as a control of its own kind.
			/// </summary>
			[ProtoSchema(".*", Parse.As.Type)]
			public List<ProtoControl> Controls;
			[ProtoSchema("defaults@*", Parse.As.Type)]
			public Dictionary<string, Expression> Defaults;
			[ProtoSchema("styles.*", Parse.As.Type)]
			public Dictionary<string, ProtoStyle> Styles;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }
			public override void Serialize(IBFMemberSerializer serializer_)
			{
				if (Controls != null) serializer_.SerializeMember("Controls", Controls);
				if (Defaults != null) serializer_.SerializeMember("Defaults", Defaults);
				if (Styles != null) serializer_.SerializeMember("Styles", Styles);
			}

			public override void Deserialize(byte version_, string member_, object value_)
			{
				switch (member_)
				{
					case "Controls": Controls = (List<ProtoControl>)value_; break;
					case "Defaults": Defaults = (Dictionary<string, Expression>)value_; break;
					case "Styles": Styles = (Dictionary<string, ProtoStyle>)value_; break;
					default: base.Deserialize(version_, member_, value_); break;
				}
			}

			/// <summary>
			/// Unknown keys go to the base class. A known key answers true even when its member is
			/// null.
			/// </summary>
			public override bool ScriptTryGet(object key_, out object result_)
			{
				switch (key_ != null ? key_.ToString() : null)
				{
					case "controls": result_ = Controls; return true;
					case "defaults": result_ = Defaults; return true;
					case "styles": result_ = Styles; return true;
					default: return base.ScriptTryGet(key_, out result_);
				}
			}

			/// <summary>
			/// ScriptIsSet is true exactly when ScriptTryGet finds the key, either here or in the
			/// base class.
			/// </summary>
			public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
			public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
		}

		/// <summary>
		/// Defaults applied to the controls that name this style.
		/// </summary>
		public class ProtoStyle : ProtoObject, IBFSerializable, IBFSerializablePackageID
		{
			/// <summary>
			/// Every attribute of the style element becomes a default, keyed by its name.
			/// </summary>
			[ProtoSchema("@*", Parse.As.Type)]
			public Dictionary<string, Expression> Defaults;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }
			public override void Serialize(IBFMemberSerializer serializer_) { if (Defaults != null) serializer_.SerializeMember("Defaults", Defaults); }
			/// <summary>
			/// Only Defaults is read back; other member names are ignored rather than passed to the
			/// base class.
			/// </summary>
			public override void Deserialize(byte version_, string member_, object value_) { if (member_ == "Defaults") Defaults = (Dictionary<string, Expression>)value_; }
		}

		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@control_name", Parse.As.Type)]
		public Expression ControlName;
		[ProtoSchema("@prefab", Parse.As.Type)]
		public Expression Prefab;
		[ProtoSchema("@style", Parse.As.Type)]
		public Expression Style;
		[ProtoSchema("@include_if", Parse.As.Type)]
		public Expression IncludeIf;
		[ProtoSchema("@exclude_if", Parse.As.Type)]
		public Expression ExcludeIf;
		[ProtoSchema("@left", Parse.As.Type)]
		public Expression Left;
		[ProtoSchema("@top", Parse.As.Type)]
		public Expression Top;
		[ProtoSchema("@position", Parse.As.Type)]
		public Expression Position;
		[ProtoSchema("@width", Parse.As.Type)]
		public Expression Width;
		[ProtoSchema("@height", Parse.As.Type)]
		public Expression Height;
		[ProtoSchema("@size", Parse.As.Type)]
		public Expression Size;
		[ProtoSchema("@min_width", Parse.As.Type)]
		public Expression MinWidth;
		[ProtoSchema("@min_height", Parse.As.Type)]
		public Expression MinHeight;
		[ProtoSchema("@min_size", Parse.As.Type)]
		public Expression MinSize;
		[ProtoSchema("@max_width", Parse.As.Type)]
		public Expression MaxWidth;
		[ProtoSchema("@max_height", Parse.As.Type)]
		public Expression MaxHeight;
		[ProtoSchema("@max_size", Parse.As.Type)]
		public Expression MaxSize;
		[ProtoSchema("@aspect_ratio", Parse.As.Type)]
		public Expression AspectRatio;
		[ProtoSchema("@anchor", Parse.As.Type)]
		public Expression Anchor;
		[ProtoSchema("@pivot", Parse.As.Type)]
		public Expression Pivot;
		[ProtoSchema("@rotation", Parse.As.Type)]
		public Expression Rotation;
		[ProtoSchema("@scale", Parse.As.Type)]
		public Expression Scale;
		[ProtoSchema("@visible", Parse.As.Type)]
		public Expression Visible;
		[ProtoSchema("@enabled", Parse.As.Type)]
		public Expression Enabled;
		[ProtoSchema("@interactive", Parse.As.Type)]
		public Expression Interactive;
		[ProtoSchema("@opacity", Parse.As.Type)]
		public Expression Opacity;
		[ProtoSchema("@z_order", Parse.As.Type)]
		public Expression ZOrder;
		[ProtoSchema("@clip_children", Parse.As.Type)]
		public Expression ClipChildren;
		[ProtoSchema("@click_sound", Parse.As.Type)]
		public Expression ClickSound;
		[ProtoSchema("@hot_zone_scale", Parse.As.Type)]
		public Expression HotZoneScale;
		[ProtoSchema("@tooltip", Parse.As.Type)]
		public Expression ToolTip;
		[ProtoSchema(".controls", Parse.As.Type)]
		public ProtoControlList Children;
		[ProtoSchema(".effects.*", Parse.As.Type)]
		public Dictionary<string, ProtoEffect> NamedEffects;
		[ProtoSchema(".init.*", Parse.As.Type)]
		public List<Effect> InitEffects;
		[ProtoSchema(".on_click.*", Parse.As.Type)]
		public List<Effect> ClickEffects;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// The control built when no prefab is given.
		/// </summary>
		protected virtual Type ControlType { get { return typeof(dfPanel); } }

		public void Instantiate(IDFControlHost parent_, IScriptInspectable context_, Action<dfControl> callback_)
		{
			// Passes no style map, so controls built this way use only their own members.
			Instantiate(parent_, context_, null, callback_);
		}

		/// <summary>
		/// Builds the control under parent_ (from Prefab, else a new ControlType), applies its
		/// members and style, lets IInitFromProtoControl components set up, builds the children,
		/// runs the init effects and then hands the control to callback_. An excluded control
		/// gives null. The control is known to scripts as "control" and, in context_, by Name.
		/// </summary>
		public void Instantiate(IDFControlHost parent_, IScriptInspectable context_, StyleMap styles_, Action<dfControl> callback_)
		{
			// An unset IncludeIf counts as true and an unset ExcludeIf as false, so a control with
			// neither is always built. An excluded control still calls back, with null.
			if (!IncludeIf.EvaluateAs(context_, true) || ExcludeIf.EvaluateAs(context_, false))
			{
				callback_.SafeInvoke(null);
				return;
			}
			dfControl control;
			var prefab = Prefab.Evaluate(context_);
			// Prefab may give a GameObject directly, or a string loaded as a resource path through
			// Resources.Load. Any other value, or a load that returns null, falls through to
			// creating ControlType.
			var prefabObject = prefab as GameObject ?? (prefab is string ? Resources.Load<GameObject>((string)prefab) : null);
			if (prefabObject != null)
			{
				// The dfControl is taken from the root of the prefab copy, and the control is then
				// attached to the host.
				control = UnityEngine.Object.Instantiate(prefabObject).GetComponent<dfControl>();
				parent_.AddControl(control);
			}
			else
			{
				control = parent_.AddControl(ControlType);
			}
			// Scripts of this control and its children run in this new Context over context_,
			// which holds control and the named effects.
			var context = new Context(context_);
			context.Set("control", control);
			if (NamedEffects != null)
			{
				foreach (var pair in NamedEffects) context.Set(pair.Key, pair.Value);
			}
			// Name goes into the caller's context, not the new one, so scripts outside this
			// control can reach it by name. This happens only when context_ is a Context.
			if (Name != null && context_ is Context) ((Context)context_).Set(Name, control);
			// Style is evaluated in context_. Without a style map there are no defaults at all.
			var defaults = styles_ != null ? styles_.GetDefaults(Style.EvaluateAs<string>(context_)) : null;
			// Init runs before the components and children, so they see the control with its
			// members already applied.
			Init(control, context, defaults);
			foreach (var component in control.GetComponents<IInitFromProtoControl>())
			{
				component.InitFromProtoControl(this, context);
			}
			// Children are built with the same style map. Everything else waits for their
			// callback, so PostInit and the init effects run only after every child has been
			// built.
			Children.Instantiate(control, context, styles_, () =>
			{
				PostInit(control, context, defaults);
				InitEffects.ExecuteAll(context);
				callback_.SafeInvoke(control);
			});
		}

		/// <summary>
		/// Member exp_, else the style's default under key_.
		/// </summary>
		protected static Expression Get(Expression exp_, Dictionary<string, Expression> defaults_, string key_)
		{
			// For example, if Width is unset and the defaults hold width, the style's expression
			// is used; if Width is set, it wins whatever the style says; with no defaults the
			// result is null.
			return exp_ ?? (defaults_ != null ? defaults_.GetOrDefault(key_) : null);
		}

		/// <summary>
		/// Hands exp_'s value as T to set_; an unset exp_ sets nothing.
		/// </summary>
		protected void Set<T>(IScriptInspectable context_, Action<T> set_, Expression exp_)
		{
			// When nothing is set, the control keeps its current value from the prefab or the
			// control type.
			if (exp_ != null) set_(exp_.EvaluateAs<T>(context_));
		}

		protected virtual void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			// ControlName, or its style default, names the game object. Failing both, Name is used
			// as a literal.
			Set<string>(context_, n => control_.gameObject.name = n, Get(ControlName, defaults_, "control_name") ?? (Name != null ? new LiteralExpression(Name) : null));
			Set<float>(context_, w => control_.Width = w, Get(Width, defaults_, "width"));
			Set<float>(context_, h => control_.Height = h, Get(Height, defaults_, "height"));
			// Left and Top each replace one coordinate and keep the other; the new vector's z is
			// 0.
			Set<float>(context_, x => control_.RelativePosition = new Vector3(x, control_.RelativePosition.y), Get(Left, defaults_, "left"));
			Set<float>(context_, y => control_.RelativePosition = new Vector3(control_.RelativePosition.x, y), Get(Top, defaults_, "top"));
			Set<dfAnchorStyle>(context_, a => control_.Anchor = a, Get(Anchor, defaults_, "anchor"));
			Set<bool>(context_, v => control_.IsVisible = v, Get(Visible, defaults_, "visible"));
			Set<bool>(context_, e => control_.IsEnabled = e, Get(Enabled, defaults_, "enabled"));
			Set<bool>(context_, i => control_.IsInteractive = i, Get(Interactive, defaults_, "interactive"));
			Set<float>(context_, o => control_.Opacity = o, Get(Opacity, defaults_, "opacity"));
			Set<int>(context_, z => control_.ZOrder = z, Get(ZOrder, defaults_, "z_order"));
			Set<string>(context_, s => control_.ClickSound = s, Get(ClickSound, defaults_, "click_sound"));
			var panel = control_ as dfPanel;
			// ClipChildren applies only when the built control is a dfPanel.
			if (panel != null) Set<bool>(context_, c => panel.ClipChildren = c, Get(ClipChildren, defaults_, "clip_children"));
			// Members marked [DFGUIMember] go to the control property of that name.
			foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				// GetType() is the runtime proto type, so subclass fields with the attribute are
				// included. Fields without it, or whose named property the control's type lacks,
				// are skipped.
				var member = (DFGUIMemberAttribute)Attribute.GetCustomAttribute(field, typeof(DFGUIMemberAttribute));
				var property = member != null ? control_.GetType().GetProperty(member.MemberName) : null;
				// The style key is the field name in script form from Scriptify, and the member
				// still wins over the style.
				var exp = property != null ? Get(field.GetValue(this) as Expression, defaults_, field.Name.Scriptify()) : null;
				// The value is converted to the property's type before reflection assigns it.
				if (exp != null) property.SetValue(control_, exp.Evaluate(context_).CastToType(property.PropertyType));
			}
			if (ClickEffects != null)
			{
				// Every click runs the effects in a fresh context that holds args over the
				// control's context.
				control_.Click += (source_, args_) => ClickEffects.ExecuteAll(new Context(new Dictionary<string, object> { { "args", args_ } }, context_));
			}
		}

		/// <summary>
		/// Runs once the children are built.
		/// </summary>
		protected virtual void PostInit(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			// Members are written only when set. A member that is not written stays null when read
			// back, which Init treats as unset.
			base.Serialize(serializer_);
			if (Name != null) serializer_.SerializeMember("Name", Name);
			if (ControlName != null) serializer_.SerializeMember("ControlName", ControlName);
			if (Prefab != null) serializer_.SerializeMember("Prefab", Prefab);
			if (Style != null) serializer_.SerializeMember("Style", Style);
			if (IncludeIf != null) serializer_.SerializeMember("IncludeIf", IncludeIf);
			if (ExcludeIf != null) serializer_.SerializeMember("ExcludeIf", ExcludeIf);
			if (Left != null) serializer_.SerializeMember("Left", Left);
			if (Top != null) serializer_.SerializeMember("Top", Top);
			if (Position != null) serializer_.SerializeMember("Position", Position);
			if (Width != null) serializer_.SerializeMember("Width", Width);
			if (Height != null) serializer_.SerializeMember("Height", Height);
			if (Size != null) serializer_.SerializeMember("Size", Size);
			if (MinWidth != null) serializer_.SerializeMember("MinWidth", MinWidth);
			if (MinHeight != null) serializer_.SerializeMember("MinHeight", MinHeight);
			if (MinSize != null) serializer_.SerializeMember("MinSize", MinSize);
			if (MaxWidth != null) serializer_.SerializeMember("MaxWidth", MaxWidth);
			if (MaxHeight != null) serializer_.SerializeMember("MaxHeight", MaxHeight);
			if (MaxSize != null) serializer_.SerializeMember("MaxSize", MaxSize);
			if (AspectRatio != null) serializer_.SerializeMember("AspectRatio", AspectRatio);
			if (Anchor != null) serializer_.SerializeMember("Anchor", Anchor);
			if (Pivot != null) serializer_.SerializeMember("Pivot", Pivot);
			if (Rotation != null) serializer_.SerializeMember("Rotation", Rotation);
			if (Scale != null) serializer_.SerializeMember("Scale", Scale);
			if (Visible != null) serializer_.SerializeMember("Visible", Visible);
			if (Enabled != null) serializer_.SerializeMember("Enabled", Enabled);
			if (Interactive != null) serializer_.SerializeMember("Interactive", Interactive);
			if (Opacity != null) serializer_.SerializeMember("Opacity", Opacity);
			if (ZOrder != null) serializer_.SerializeMember("ZOrder", ZOrder);
			if (ClipChildren != null) serializer_.SerializeMember("ClipChildren", ClipChildren);
			if (ClickSound != null) serializer_.SerializeMember("ClickSound", ClickSound);
			if (HotZoneScale != null) serializer_.SerializeMember("HotZoneScale", HotZoneScale);
			if (ToolTip != null) serializer_.SerializeMember("ToolTip", ToolTip);
			if (Children != null) serializer_.SerializeMember("Children", Children);
			if (NamedEffects != null) serializer_.SerializeMember("NamedEffects", NamedEffects);
			if (InitEffects != null) serializer_.SerializeMember("InitEffects", InitEffects);
			if (ClickEffects != null) serializer_.SerializeMember("ClickEffects", ClickEffects);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			// Names must match those Serialize writes; any other name goes to the base class.
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "ControlName": ControlName = (Expression)value_; break;
				case "Prefab": Prefab = (Expression)value_; break;
				case "Style": Style = (Expression)value_; break;
				case "IncludeIf": IncludeIf = (Expression)value_; break;
				case "ExcludeIf": ExcludeIf = (Expression)value_; break;
				case "Left": Left = (Expression)value_; break;
				case "Top": Top = (Expression)value_; break;
				case "Position": Position = (Expression)value_; break;
				case "Width": Width = (Expression)value_; break;
				case "Height": Height = (Expression)value_; break;
				case "Size": Size = (Expression)value_; break;
				case "MinWidth": MinWidth = (Expression)value_; break;
				case "MinHeight": MinHeight = (Expression)value_; break;
				case "MinSize": MinSize = (Expression)value_; break;
				case "MaxWidth": MaxWidth = (Expression)value_; break;
				case "MaxHeight": MaxHeight = (Expression)value_; break;
				case "MaxSize": MaxSize = (Expression)value_; break;
				case "AspectRatio": AspectRatio = (Expression)value_; break;
				case "Anchor": Anchor = (Expression)value_; break;
				case "Pivot": Pivot = (Expression)value_; break;
				case "Rotation": Rotation = (Expression)value_; break;
				case "Scale": Scale = (Expression)value_; break;
				case "Visible": Visible = (Expression)value_; break;
				case "Enabled": Enabled = (Expression)value_; break;
				case "Interactive": Interactive = (Expression)value_; break;
				case "Opacity": Opacity = (Expression)value_; break;
				case "ZOrder": ZOrder = (Expression)value_; break;
				case "ClipChildren": ClipChildren = (Expression)value_; break;
				case "ClickSound": ClickSound = (Expression)value_; break;
				case "HotZoneScale": HotZoneScale = (Expression)value_; break;
				case "ToolTip": ToolTip = (Expression)value_; break;
				case "Children": Children = (ProtoControlList)value_; break;
				case "NamedEffects": NamedEffects = (Dictionary<string, ProtoEffect>)value_; break;
				case "InitEffects": InitEffects = (List<Effect>)value_; break;
				case "ClickEffects": ClickEffects = (List<Effect>)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// Keys are the schema names: controls, effects, init and on_click map to Children,
			// NamedEffects, InitEffects and ClickEffects.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "name": result_ = Name; return true;
				case "control_name": result_ = ControlName; return true;
				case "prefab": result_ = Prefab; return true;
				case "style": result_ = Style; return true;
				case "include_if": result_ = IncludeIf; return true;
				case "exclude_if": result_ = ExcludeIf; return true;
				case "left": result_ = Left; return true;
				case "top": result_ = Top; return true;
				case "position": result_ = Position; return true;
				case "width": result_ = Width; return true;
				case "height": result_ = Height; return true;
				case "size": result_ = Size; return true;
				case "min_width": result_ = MinWidth; return true;
				case "min_height": result_ = MinHeight; return true;
				case "min_size": result_ = MinSize; return true;
				case "max_width": result_ = MaxWidth; return true;
				case "max_height": result_ = MaxHeight; return true;
				case "max_size": result_ = MaxSize; return true;
				case "aspect_ratio": result_ = AspectRatio; return true;
				case "anchor": result_ = Anchor; return true;
				case "pivot": result_ = Pivot; return true;
				case "rotation": result_ = Rotation; return true;
				case "scale": result_ = Scale; return true;
				case "visible": result_ = Visible; return true;
				case "enabled": result_ = Enabled; return true;
				case "interactive": result_ = Interactive; return true;
				case "opacity": result_ = Opacity; return true;
				case "z_order": result_ = ZOrder; return true;
				case "clip_children": result_ = ClipChildren; return true;
				case "click_sound": result_ = ClickSound; return true;
				case "hot_zone_scale": result_ = HotZoneScale; return true;
				case "tooltip": result_ = ToolTip; return true;
				case "controls": result_ = Children; return true;
				case "effects": result_ = NamedEffects; return true;
				case "init": result_ = InitEffects; return true;
				case "on_click": result_ = ClickEffects; return true;
				default: return base.ScriptTryGet(key_, out result_);
			}
		}

		public override bool ScriptIsSet(object key_)
		{
			object result;
			// True for every key that ScriptTryGet knows here or in the base class, even when the
			// member is null.
			return ScriptTryGet(key_, out result);
		}

		public override object ScriptGet(object key_)
		{
			object result;
			// Unknown keys fall back to the base class's ScriptGet.
			return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_);
		}
	}
}
