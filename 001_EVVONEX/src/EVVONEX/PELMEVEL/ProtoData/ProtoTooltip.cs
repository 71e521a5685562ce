/*
 * Describes a tooltip whose fields are script expressions filled from schema attributes and a
 * child control list. The fields are saved and restored by member name, and scripts can read them
 * by lowercase key. AddTooltip evaluates the expressions against a context and attaches one kind
 * of tooltip to a control: a control list, a value's proto, a character card, or plain title and
 * text. Serialization writes only non-null fields. Deserialize hands any member name it does not
 * handle to the base class.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.RPG;
using UnityEngine;

namespace EVVONEX.PELMEVEL.ProtoData
{
	public class ProtoTooltip : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@title", Parse.As.Type)]
		public Expression Title;

		[ProtoSchema("@text", Parse.As.Type)]
		public Expression Text;

		[ProtoSchema("@align", Parse.As.Type)]
		public Expression Align;

		[ProtoSchema("@value", Parse.As.Type)]
		public Expression Value;

		[ProtoSchema("@char", Parse.As.Type)]
		public Expression Char;

		[ProtoSchema("@type", Parse.As.Type)]
		public Expression Type;

		[ProtoSchema("@include_if", Parse.As.Type)]
		public Expression IncludeIf;

		[ProtoSchema("@exclude_if", Parse.As.Type)]
		public Expression ExcludeIf;

		[ProtoSchema(".controls", Parse.As.Type)]
		public ProtoControl.ProtoControlList Controls;

		public ProtoTooltip()
		{
		}

		public byte VERSION
		{
			get 
			{ 
				return 0; 
			}
		}

		string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID
		{
			get 
			{
				return null;
			}
		}

		/// <summary>
		/// The base members are written first, then each non-null field under its PascalCase name.
		/// These names must match the cases in Deserialize. A null field is omitted, so after
		/// loading it keeps its default of null.
		/// </summary>
		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Title != null)
			{
				serializer_.SerializeMember("Title", Title, null, false);
			}
			if (Text != null)
			{
				serializer_.SerializeMember("Text", Text, null, false);
			}
			if (Align != null)
			{
				serializer_.SerializeMember("Align", Align, null, false);
			}
			if (Value != null)
			{
				serializer_.SerializeMember("Value", Value, null, false);
			}
			if (Char != null)
			{
				serializer_.SerializeMember("Char", Char, null, false);
			}
			if (Type != null)
			{
				serializer_.SerializeMember("Type", Type, null, false);
			}
			if (IncludeIf != null)
			{
				serializer_.SerializeMember("IncludeIf", IncludeIf, null, false);
			}
			if (ExcludeIf != null)
			{
				serializer_.SerializeMember("ExcludeIf", ExcludeIf, null, false);
			}
			if (Controls != null)
			{
				serializer_.SerializeMember("Controls", Controls, null, false);
			}
		}

		/// <summary>
		/// A matched name sets its field through a cast, so a value of another type throws
		/// InvalidCastException. A null or unknown member_ falls through to base.Deserialize, which
		/// also receives version_; this class only passes the version on.
		/// </summary>
		public void Deserialize(byte version_, string member_, object value_)
		{
			string member = member_;
			if (member != null)
			{
				switch (member)
				{
					case "Title":
					{
						this.Title = (Expression)value_;
						return;
					}
					case "Text":
					{
						this.Text = (Expression)value_;
						return;
					}
					case "Align":
					{
						this.Align = (Expression)value_;
						return;
					}
					case "Value":
					{
						this.Value = (Expression)value_;
						return;
					}
					case "Char":
					{
						this.Char = (Expression)value_;
						return;
					}
					case "Type":
					{
						this.Type = (Expression)value_;
						return;
					}
					case "IncludeIf":
					{
						this.IncludeIf = (Expression)value_;
						return;
					}
					case "ExcludeIf":
					{
						this.ExcludeIf = (Expression)value_;
						return;
					}
					case "Controls":
					{
						this.Controls = (ProtoControl.ProtoControlList)value_;
						return;
					}
				}
			}
			base.Deserialize(version_, member_, value_);
		}

		/// <summary>
		/// Keys are compared through ToString against the schema names without their '@' or '.'
		/// prefix. For example, "include_if" returns IncludeIf. A null or unknown key throws
		/// ArgumentException, while a known key whose field is null returns null.
		/// </summary>
		public object ScriptGet(object key_)
		{
			string str = (key_ != null ? key_.ToString() : null);
			string key = str;
			if (str == null)
			{
				throw new ArgumentException((key_ != null ? key_.ToString() : "<null>"));
			}
			object result;
			switch (key)
			{
				case "title":
				{
					result = Title;
					return result;
				}
				case "text":
				{
					result = Text;
					return result;
				}
				case "align":
				{
					result = Align;
					return result;
				}
				case "value":
				{
					result = Value;
					return result;
				}
				case "char":
				{
					result = Char;
					return result;
				}
				case "type":
				{
					result = Type;
					return result;
				}
				case "include_if":
				{
					result = IncludeIf;
					return result;
				}
				case "exclude_if":
				{
					result = ExcludeIf;
					return result;
				}
				case "controls":
				{
					result = Controls;
					return result;
				}
			}
			throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
		}

		/// <summary>
		/// Reports whether the key is one of the known names, not whether the field holds a value.
		/// "title" gives true even when Title is null.
		/// </summary>
		public bool ScriptIsSet(object key_)
		{
			string str = (key_ != null ? key_.ToString() : null);
			string key = str;
			if (str != null)
			{
				switch (key)
				{
					case "title":
					case "text":
					case "align":
					case "value":
					case "char":
					case "type":
					case "include_if":
					case "exclude_if":
					case "controls":
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts the same keys as ScriptGet, but returns false with a null result instead of
		/// throwing for a null or unknown key.
		/// </summary>
		public bool ScriptTryGet(object key_, out object result_)
		{
			string str = (key_ != null ? key_.ToString() : null);
			string key = str;
			if (str != null)
			{
				switch (key)
				{
					case "title":
					{
						result_ = Title;
						return true;
					}
					case "text":
					{
						result_ = Text;
						return true;
					}
					case "align":
					{
						result_ = Align;
						return true;
					}
					case "value":
					{
						result_ = Value;
						return true;
					}
					case "char":
					{
						result_ = Char;
						return true;
					}
					case "type":
					{
						result_ = Type;
						return true;
					}
					case "include_if":
					{
						result_ = IncludeIf;
						return true;
					}
					case "exclude_if":
					{
						result_ = ExcludeIf;
						return true;
					}
					case "controls":
					{
						result_ = Controls;
						return true;
					}
				}
			}
			result_ = null;
			return false;
		}
		
		/// <summary>
		/// The order of the checks sets the priority: Controls, then Value, then Char, then title
		/// and text. Only the first of these that is non-null is used.
		/// </summary>
		public void AddTooltip(dfControl control_, IScriptInspectable context_)
		{
			// With the defaults passed here, the tooltip is skipped only when IncludeIf yields
			// false or ExcludeIf yields true.
			if (!IncludeIf.EvaluateAs<bool>(context_, true) || ExcludeIf.EvaluateAs<bool>(context_, false))
			{
				return;
			}
			// The alignment falls back to Left and is shared by every tooltip kind below.
			ToolTip.Align align = Align.EvaluateAs<ToolTip.Align>(context_, ToolTip.Align.Left);
			if (Controls != null)
			{
				control_.AddTooltip(Controls, align, context_);
				return;
			}
			if (Value != null)
			{
				// Value may evaluate either to a ProtoValue directly or to a BaseValue, in which
				// case that BaseValue's Proto is used.
				object evaluated = Value.EvaluateAs<object>(context_, null);
				ProtoValue proto = evaluated as ProtoValue;
				if (proto == null)
				{
					BaseValue baseValue = evaluated as BaseValue;
					if (baseValue != null)
					{
						proto = baseValue.Proto;
					}
				}
				ProtoValue protoValue = proto;
				if (protoValue != null)
				{
					control_.AddTooltip(protoValue, align);
					return;
				}
				else if (!(Value is OptionalExpression))
				{
					// This is reached only when Value is not an OptionalExpression. An optional
					// Value that resolves to nothing leaves the control without a tooltip.
					throw new InvalidOperationException("Unable to find 'value' ({0})".Fmt((object)Value));
				}
				return;
			}
			else if (Char != null)
			{
				ProtoCharacter protoCharacter = Char.EvaluateAs<ProtoCharacter>(context_, null);
				if (protoCharacter != null)
				{
					// In the character branch, Type falls back to TooltipType.Default and Text
					// becomes the additional description. Title is not used here.
					control_.AddTooltip(new RPGHeroTooltipData()
					{
						ProtoChar = protoCharacter,
						TooltipType = Type.EvaluateAs<RPGHeroTooltip.TooltipType>(context_, RPGHeroTooltip.TooltipType.Default),
						AdditionalDescriptionText = Text.EvaluateAs<string>(context_, null)
					}, align);
					return;
				}
				else if (!(Char is OptionalExpression))
				{
					// As with Value, a Char that resolves to nothing throws unless it is an
					// OptionalExpression, which returns quietly instead.
					throw new InvalidOperationException("Unable to find 'char' ({0})".Fmt((object)Char));
				}
				return;
			}
			// This fallback runs when Controls, Value and Char are all null. Title and Text are
			// passed as strings, each null if its expression yields nothing.
			control_.AddTooltip(Title.EvaluateAs<string>(context_, null), Text.EvaluateAs<string>(context_, null), align);
		}
	}
}
