/*
 * Describes a widget control read from data: a name, named parameter expressions, named effects
 * and a UX block, on top of what ProtoControl carries. The same members travel three paths.
 * Serialize and Deserialize write and read them by member name and hand inherited members to the
 * base class. ScriptGet, ScriptIsSet and ScriptTryGet expose them to scripts under snake_case keys
 * and fall back to the Params dictionary for any other key. The nested Initializer pairs a widget
 * with a script context, so callers can evaluate parameters and turn effects into delegates.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.RPG;
using Action = System.Action;

namespace EVVONEX.PELMEVEL.ProtoData
{
    /// <summary>
    /// Extends ProtoControl, and each script-inspection method below also answers the inherited
    /// control members, so a script sees one flat set of keys.
    /// </summary>
    [ProtoName("widget")]
    [ProtoDefault(typeof(ProtoControl))]
    public class ProtoWidget
        : ProtoControl, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        //BEGIN-GENERATED-CONTENT

        [XMLName]
        public string WidgetName;
        
        /// <summary>
        /// Named parameter expressions. Any script key that no fixed case matches in the Script
        /// methods is looked up here. A parameter whose name equals a fixed key, such as "width",
        /// is therefore hidden from scripts behind the control member.
        /// </summary>
        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        /// <summary>
        /// Named effects, read by the Initializer's HasEffect and Effect methods; a name with no
        /// entry yields a null delegate there rather than an empty action.
        /// </summary>
        [ProtoSchema(".effects.*", Parse.As.Type)]
        public Dictionary<string, ProtoEffect> Effects;

        [ProtoSchema(".ux", Parse.As.Type)]
        public ProtoUX UX;

        /// <summary>
        /// Always 0 for this type; Deserialize passes the version it receives on to the base class
        /// but does not branch on it itself.
        /// </summary>
        public byte VERSION { get { return 0; } }

        /// <summary>
        /// Explicit interface member, reachable only through an IBFSerializablePackageID reference;
        /// it returns null for every widget.
        /// </summary>
        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Base members are written first. Each member below is passed to the serializer only
            // when it is non-null.
            base.Serialize(serializer_);
            
            if (WidgetName != null)
                serializer_.SerializeMember("WidgetName", WidgetName, null, false);
            
            if (Params != null)
                serializer_.SerializeMember("Params", Params, null, false);

            if (Effects != null)
                serializer_.SerializeMember("Effects", Effects, null, false);

            if (UX != null)
                serializer_.SerializeMember("UX", UX, null, false);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            // Member names match those written by Serialize, and any other name, including every
            // inherited member, goes to base.Deserialize. A value of another type makes the cast
            // throw InvalidCastException, while null passes through.
            switch (member_)
            {
                case "WidgetName": WidgetName = (string)value_; break;
                case "Params": Params = (Dictionary<string, Expression>)value_; break;
                case "Effects": Effects = (Dictionary<string, ProtoEffect>)value_; break;
                case "UX": UX = (ProtoUX)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public object ScriptGet(object key_)
        {
            // The key is matched by its ToString text, so a non-string key whose text equals a
            // case label matches it; a null key falls through to the default Params lookup.
            switch (key_ != null ? key_.ToString() : null)
            {
            // Keys mostly mirror field names in snake_case, but some differ: controls returns
            // Children, init returns InitEffects, on_click returns ClickEffects and tooltip
            // returns ToolTip.
            case "widget_name":
                return WidgetName;
            case "params":
                return Params;
            case "effects":
                return Effects;
            case "ux":
                return UX;
            case "anchor":
                return Anchor;
            case "aspect_ratio":
                return AspectRatio;
            case "click_sound":
                return ClickSound;
            case "clip_children":
                return ClipChildren;
            case "control_name":
                return ControlName;
            case "controls":
                return Children;
            case "enabled":
                return Enabled;
            case "exclude_if":
                return ExcludeIf;
            case "height":
                return Height;
            case "hot_zone_scale":
                return HotZoneScale;
            case "include_if":
                return IncludeIf;
            case "init":
                return InitEffects;
            case "interactive":
                return Interactive;
            case "left":
                return Left;
            case "max_height":
                return MaxHeight;
            case "max_size":
                return MaxSize;
            case "max_width":
                return MaxWidth;
            case "min_height":
                return MinHeight;
            case "min_size":
                return MinSize;
            case "min_width":
                return MinWidth;
            case "name":
                return Name;
            case "on_click":
                return ClickEffects;
            case "opacity":
                return Opacity;
            case "pivot":
                return Pivot;
            case "position":
                return Position;
            case "prefab":
                return Prefab;
            case "rotation":
                return Rotation;
            case "scale":
                return Scale;
            case "size":
                return Size;
            case "style":
                return Style;
            case "tooltip":
                return ToolTip;
            case "top":
                return Top;
            case "visible":
                return Visible;
            case "width":
                return Width;
            case "z_order":
                return ZOrder;
            default:
                // Unmatched keys go to the Params dictionary's inspectable view; the
                // null-conditional makes the result null when AsScriptInspectable returns null.
                return Params.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public bool ScriptIsSet(object key_)
        {
            // A fixed key counts as set even when its field is null, so this reports which keys
            // exist rather than which hold values.
            switch (key_ != null ? key_.ToString() : null)
            {
            case "widget_name":
            case "params":
            case "effects":
            case "ux":
            case "anchor":
            case "aspect_ratio":
            case "click_sound":
            case "clip_children":
            case "control_name":
            case "controls":
            case "enabled":
            case "exclude_if":
            case "height":
            case "hot_zone_scale":
            case "include_if":
            case "init":
            case "interactive":
            case "left":
            case "max_height":
            case "max_size":
            case "max_width":
            case "min_height":
            case "min_size":
            case "min_width":
            case "name":
            case "on_click":
            case "opacity":
            case "pivot":
            case "position":
            case "prefab":
            case "rotation":
            case "scale":
            case "size":
            case "style":
            case "tooltip":
            case "top":
            case "visible":
            case "width":
            case "z_order":
                return true;
            default:
                // For any other key the answer is false when Params is null, and otherwise
                // whatever the Params view reports.
                return Params != null && Params.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            // Same key mapping as ScriptGet, but the bool says whether the key was resolved. Every
            // fixed key returns true even when its value is null, so true does not mean non-null.
            switch (key_ != null ? key_.ToString() : null)
            {
            case "widget_name":
                result_ = WidgetName;
                return true;
            case "params":
                result_ = Params;
                return true;
            case "effects":
                result_ = Effects;
                return true;
            case "ux":
                result_ = UX;
                return true;
            case "anchor":
                result_ = Anchor;
                return true;
            case "aspect_ratio":
                result_ = AspectRatio;
                return true;
            case "click_sound":
                result_ = ClickSound;
                return true;
            case "clip_children":
                result_ = ClipChildren;
                return true;
            case "control_name":
                result_ = ControlName;
                return true;
            case "controls":
                result_ = Children;
                return true;
            case "enabled":
                result_ = Enabled;
                return true;
            case "exclude_if":
                result_ = ExcludeIf;
                return true;
            case "height":
                result_ = Height;
                return true;
            case "hot_zone_scale":
                result_ = HotZoneScale;
                return true;
            case "include_if":
                result_ = IncludeIf;
                return true;
            case "init":
                result_ = InitEffects;
                return true;
            case "interactive":
                result_ = Interactive;
                return true;
            case "left":
                result_ = Left;
                return true;
            case "max_height":
                result_ = MaxHeight;
                return true;
            case "max_size":
                result_ = MaxSize;
                return true;
            case "max_width":
                result_ = MaxWidth;
                return true;
            case "min_height":
                result_ = MinHeight;
                return true;
            case "min_size":
                result_ = MinSize;
                return true;
            case "min_width":
                result_ = MinWidth;
                return true;
            case "name":
                result_ = Name;
                return true;
            case "on_click":
                result_ = ClickEffects;
                return true;
            case "opacity":
                result_ = Opacity;
                return true;
            case "pivot":
                result_ = Pivot;
                return true;
            case "position":
                result_ = Position;
                return true;
            case "prefab":
                result_ = Prefab;
                return true;
            case "rotation":
                result_ = Rotation;
                return true;
            case "scale":
                result_ = Scale;
                return true;
            case "size":
                result_ = Size;
                return true;
            case "style":
                result_ = Style;
                return true;
            case "tooltip":
                result_ = ToolTip;
                return true;
            case "top":
                result_ = Top;
                return true;
            case "visible":
                result_ = Visible;
                return true;
            case "width":
                result_ = Width;
                return true;
            case "z_order":
                result_ = ZOrder;
                return true;
            default:
                // Other keys resolve through Params when it has an inspectable view; otherwise the
                // out value is set to null and false marks the key as unknown.
                IScriptInspectable inspectable = Params.AsScriptInspectable();
                if (inspectable != null)
                    return inspectable.ScriptTryGet(key_, out result_);
                result_ = null;
                return false;
            }
        }

        /// <summary>
        /// Each call returns a new Initializer value and nothing is stored on the widget, so one
        /// widget can be initialized against different contexts.
        /// </summary>
        public Initializer GetInitializer(IScriptInspectable context_)
        {
            return new Initializer(this, context_);
        }

        // Helper to simplify stuff.
        public struct Initializer
        {
            /// <summary>
            /// Methods dereference _widget without a check, so an Initializer must come from
            /// GetInitializer or this constructor, not from default(Initializer).
            /// </summary>
            private ProtoWidget _widget;
            private IScriptInspectable _context;

            public Initializer(ProtoWidget widget_, IScriptInspectable context_)
            {
                _widget = widget_;
                _context = context_;
            }

            public T Param<T>(string name_, T default_ = default(T))
            {
                // Finds the named expression and evaluates it as T against the stored context,
                // giving default_ to EvaluateAs; HasParam tells an absent parameter apart from one
                // that yields the default.
                return _widget.Params.GetOrDefault(name_).EvaluateAs<T>(_context, default_);
            }

            public bool HasParam(string name_)
            {
                // Reports presence only; the expression is not evaluated here.
                return _widget.Params != null && _widget.Params.ContainsKey(name_);
            }

            public bool HasEffect(string name_)
            {
                return _widget.Effects != null && _widget.Effects.ContainsKey(name_);
            }

            public Action Effect(string name_)
            {
                // The context is copied into a local because a lambda inside a struct instance
                // member cannot capture this or its fields; the delegate keeps the context
                // reference taken when Effect was called.
                IScriptInspectable ctx = _context;
                ProtoEffect effects = _widget.Effects.GetOrDefault(name_);
                
                // Yields null when no effect has this name, so callers should use ?.Invoke or
                // check HasEffect first. This parameterless form runs the effect in the stored
                // context itself, without wrapping it in a new Context.
                return effects != null
                    ? () => 
                        {
                            effects.Execute(ctx);
                        }
                    : null
                    ;
            }

            public Action<A1> Effect<A1>(string name_, string a1_)
            {
                // Same lookup, but the delegate takes one argument whose script name is a1_. For
                // example, Effect<int>("select", "index") returns a delegate that, called with 3,
                // builds a Context from the stored one, sets "index" to 3 and executes the effect
                // with it.
                ProtoEffect effects = _widget.Effects.GetOrDefault(name_);

                if (effects != null)
                {
                    IScriptInspectable ctx = _context;
                    return a1 =>
                    {
                        // A new Context is made on every invocation, so each call sets its
                        // argument on its own object.
                        Context c = new Context(ctx);
                        c.Set(a1_, a1);
                        effects.Execute(c);
                    };
                }
                else
                    return null;
            }

            public Action<A1, A2> Effect<A1, A2>(string name_, string a1_, string a2_)
            {
                // Two-argument form of the same pattern; a1_ is set before a2_, then the effect
                // executes with the new Context.
                ProtoEffect effects = _widget.Effects.GetOrDefault(name_);

                if (effects != null)
                {
                    IScriptInspectable ctx = _context;
                    return (a1, a2) =>
                    {
                        Context c = new Context(ctx);
                        c.Set(a1_, a1);
                        c.Set(a2_, a2);
                        effects.Execute(c);
                    };
                }
                else
                    return null;
            }

            public Action<A1, A2, A3> Effect<A1, A2, A3>(string name_, string a1_, string a2_, string a3_)
            {
                // Three-argument form; as in the other overloads, the delegate is null when the
                // named effect is missing.
                ProtoEffect effects = _widget.Effects.GetOrDefault(name_);

                if (effects != null)
                {
                    IScriptInspectable ctx = _context;
                    return (a1, a2, a3) =>
                    {
                        Context c = new Context(ctx);
                        c.Set(a1_, a1);
                        c.Set(a2_, a2);
                        c.Set(a3_, a3);
                        effects.Execute(c);
                    };
                }
                else
                    return null;
            }
        }

        //END-GENERATED-CONTENT
    }
}
