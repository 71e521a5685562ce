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
			[ProtoSchema(".*", Parse.As.Type)]
			public List<ProtoControl> Controls;
			[ProtoSchema("defaults@*", Parse.As.Type)]
			public Dictionary<string, Expression> Defaults;
			[ProtoSchema("styles.*", Parse.As.Type)]
			public Dictionary<string, ProtoStyle> Styles;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }
			public override void Serialize(IBFMemberSerializer serializer_) { ProtoMembers.Serialize(this, typeof(ProtoControlList), serializer_); }
			public override void Deserialize(byte version_, string member_, object value_) { ProtoMembers.Deserialize(this, typeof(ProtoControlList), member_, value_); }
			public override bool ScriptTryGet(object key_, out object result_) { return ProtoMembers.TryGet(this, key_, out result_); }
			public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
			public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
		}

		/// <summary>
		/// Defaults applied to the controls that name this style.
		/// </summary>
		public class ProtoStyle : ProtoObject, IBFSerializable, IBFSerializablePackageID
		{
			[ProtoSchema("@*", Parse.As.Type)]
			public Dictionary<string, Expression> Defaults;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }
			public override void Serialize(IBFMemberSerializer serializer_) { if (Defaults != null) serializer_.SerializeMember("Defaults", Defaults); }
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
			if (!IncludeIf.EvaluateAs(context_, true) || ExcludeIf.EvaluateAs(context_, false))
			{
				callback_.SafeInvoke(null);
				return;
			}
			dfControl control;
			var prefab = Prefab.Evaluate(context_);
			var prefabObject = prefab as GameObject ?? (prefab is string ? Resources.Load<GameObject>((string)prefab) : null);
			if (prefabObject != null)
			{
				control = UnityEngine.Object.Instantiate(prefabObject).GetComponent<dfControl>();
				parent_.AddControl(control);
			}
			else
			{
				control = parent_.AddControl(ControlType);
			}
			var context = new Context(context_);
			context.Set("control", control);
			if (NamedEffects != null)
			{
				foreach (var pair in NamedEffects) context.Set(pair.Key, pair.Value);
			}
			if (Name != null && context_ is Context) ((Context)context_).Set(Name, control);
			var defaults = styles_ != null ? styles_.GetDefaults(Style.EvaluateAs<string>(context_)) : null;
			Init(control, context, defaults);
			foreach (var component in control.GetComponents<IInitFromProtoControl>())
			{
				component.InitFromProtoControl(this, context);
			}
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
			return exp_ ?? (defaults_ != null ? defaults_.GetOrDefault(key_) : null);
		}

		/// <summary>
		/// Hands exp_'s value as T to set_; an unset exp_ sets nothing.
		/// </summary>
		protected void Set<T>(IScriptInspectable context_, Action<T> set_, Expression exp_)
		{
			if (exp_ != null) set_(exp_.EvaluateAs<T>(context_));
		}

		protected virtual void Init(dfControl control_, IScriptInspectable context_, Dictionary<string, Expression> defaults_)
		{
			Set<string>(context_, n => control_.gameObject.name = n, Get(ControlName, defaults_, "control_name") ?? (Name != null ? new LiteralExpression(Name) : null));
			Set<float>(context_, w => control_.Width = w, Get(Width, defaults_, "width"));
			Set<float>(context_, h => control_.Height = h, Get(Height, defaults_, "height"));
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
			if (panel != null) Set<bool>(context_, c => panel.ClipChildren = c, Get(ClipChildren, defaults_, "clip_children"));
			// Members marked [DFGUIMember] go to the control property of that name.
			foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				var member = (DFGUIMemberAttribute)Attribute.GetCustomAttribute(field, typeof(DFGUIMemberAttribute));
				var property = member != null ? control_.GetType().GetProperty(member.MemberName) : null;
				var exp = property != null ? Get(field.GetValue(this) as Expression, defaults_, field.Name.Scriptify()) : null;
				if (exp != null) property.SetValue(control_, exp.Evaluate(context_).CastToType(property.PropertyType));
			}
			if (ClickEffects != null)
			{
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
			base.Serialize(serializer_);
			ProtoMembers.Serialize(this, typeof(ProtoControl), serializer_);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			if (!ProtoMembers.Deserialize(this, typeof(ProtoControl), member_, value_)) base.Deserialize(version_, member_, value_);
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			return ProtoMembers.TryGet(this, key_, out result_);
		}

		public override bool ScriptIsSet(object key_)
		{
			object result;
			return ScriptTryGet(key_, out result);
		}

		public override object ScriptGet(object key_)
		{
			object result;
			return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_);
		}
	}
}
