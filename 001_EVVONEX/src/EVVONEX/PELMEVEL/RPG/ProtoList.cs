/*
 * Defines a list-valued prototype whose contents come from an expression, and turns it into a
 * runtime ListValue on demand. CreateValueInstance evaluates the stored Value expression against
 * the caller's context, wraps the resulting IList, and initializes the wrapper with this
 * definition and that context. Serialize and Deserialize round-trip the expression under the
 * member name "Value". The script accessors expose it together with the fields inherited from
 * ProtoValue.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;
using EVVONEX.Core;

#endregion

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("list")]
	public class ProtoList : ProtoValue, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		[ProtoSchema("@value")]
		public Expression Value;

		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>
        /// Reports true unconditionally, marking list values as ones that can be serialized.
        /// </summary>
        public override bool Serializable { get { return true; } }

		public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
		{
			// EvaluateAs is asked for an IList, so the expression's result is taken as a list and
			// passed straight into the ListValue.
			IList result = Value.EvaluateAs<IList>(context_);

			ListValue listValue = new ListValue(result);
			// Init receives this definition and the same context that was used to evaluate the
			// expression.
			listValue.Init(this, context_);
			return listValue;
		}

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            // A null expression is not written, so after a load Value stays null.
            if (Value != null) { serializer_.SerializeMember("Value", Value); }
        }

		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Value":
					this.Value = (Expression)value_;
					break;
				default:
					base.Deserialize(version_, member_, value_);
					break;
			}
		}

		public object ScriptGet(object key_)
		{
			object result;
			if (ScriptTryGet(key_, out result))
			{
				return result;
			}
			throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
		}

		public bool ScriptIsSet(object key_)
		{
			// Unlike the integer value, a list has no min or max keys; any key not listed here,
			// including null, returns false.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "admin":
				case "cs_modify":
				case "depends_on":
				case "friendly_description":
				case "friendly_name":
				case "icon":
				case "lazy":
				case "name":
				case "on_change":
				case "params":
				case "shop_category":
				case "sound":
				case "tags":
				case "value":
					return true;
				default:
					return false;
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			switch (key_ != null ? key_.ToString() : null)
			{
				case "admin":
					result_ = this.Admin;
					return true;
				case "cs_modify":
					result_ = this.CsModify;
					return true;
				case "depends_on":
					result_ = this.DependsOn;
					return true;
				case "friendly_description":
					result_ = this.FriendlyDescription;
					return true;
				case "friendly_name":
					result_ = this.FriendlyName;
					return true;
				case "icon":
					result_ = this.Icon;
					return true;
				case "lazy":
					result_ = this.LazyDefault;
					return true;
				case "name":
					result_ = this.Name;
					return true;
				case "on_change":
					result_ = this.OnChange;
					return true;
				case "params":
					result_ = this.Params;
					return true;
				case "shop_category":
					result_ = this.ShopCategory;
					return true;
				case "sound":
					result_ = this.Sound;
					return true;
				case "tags":
					result_ = this.Tags;
					return true;
				case "value":
					result_ = this.Value;
					return true;
				default:
					result_ = null;
					return false;
			}
		}
	}
}
