/*
 * Exposes the fields of an integer-valued prototype definition (a ProtoValue over long) to script
 * code by key. ScriptGet and ScriptIsSet rest on the same fixed key set that ScriptTryGet
 * resolves, so a key added to one switch must also be added to the other, or ScriptIsSet and
 * ScriptGet will disagree.
 */
#region

using System;
using EVVONEX;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;

#endregion

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("int")]
	public class ProtoIntValue : ProtoValue<long>, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Format version reported to the serializer; it is the constant 0, so every instance
		/// reports the same version.
		/// </summary>
		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// Throws ArgumentException carrying the key text, or "&lt;null&gt;" for a null key,
		/// whenever ScriptTryGet does not recognise the key.
		/// </summary>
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
			// A null key becomes a null switch value, which matches no case and falls to default,
			// returning false.
			switch (key_ != null ? key_.ToString() : null)
			{
				case "@max":
				case "@min":
				case "admin":
				case "cs_modify":
				case "depends_on":
				case "friendly_description":
				case "friendly_name":
				case "icon":
				case "lazy":
				case "max":
				case "min":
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
				// Keys with an "@" prefix read the attribute bounds (MaxAttrib, MinAttrib), while
				// the plain "max" and "min" keys read MaxChild and MinChild instead.
				case "@max":
					result_ = this.MaxAttrib;
					return true;
				case "@min":
					result_ = this.MinAttrib;
					return true;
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
				case "max":
					result_ = this.MaxChild;
					return true;
				case "min":
					result_ = this.MinChild;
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
