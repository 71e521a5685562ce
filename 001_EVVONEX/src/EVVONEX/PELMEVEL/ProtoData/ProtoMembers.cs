using System;
using System.Collections.Generic;
using System.Reflection;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// Serialization and script keys of protos whose members are plain public fields: a class
	/// writes and reads the fields it declares itself, and scripts see every field under its
	/// scripted name ("ClickSound" as "click_sound") or an alias.
	/// </summary>
	public static class ProtoMembers
	{
		private static readonly Dictionary<string, string> _aliases = new Dictionary<string, string>
		{
			{ "Children", "controls" }, { "NamedEffects", "effects" }, { "InitEffects", "init" },
			{ "ClickEffects", "on_click" }, { "ToolTip", "tooltip" }, { "FlowLayout", "flow" },
			{ "EventHandlers", "events" }
		};
		private static readonly Dictionary<Type, Dictionary<string, FieldInfo>> _keys = new Dictionary<Type, Dictionary<string, FieldInfo>>();

		private static FieldInfo[] Declared(Type type_)
		{
			return type_.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		}

		public static void Serialize(object proto_, Type declaring_, IBFMemberSerializer serializer_)
		{
			foreach (var field in Declared(declaring_))
			{
				var value = field.GetValue(proto_);
				if (value != null) serializer_.SerializeMember(field.Name, value);
			}
		}

		public static bool Deserialize(object proto_, Type declaring_, string member_, object value_)
		{
			var field = declaring_.GetField(member_, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (field == null) return false;
			// Numbers may come back in a smaller type than they were written in.
			field.SetValue(proto_, field.FieldType.IsPrimitive && value_ is IConvertible ? Convert.ChangeType(value_, field.FieldType) : value_);
			return true;
		}

		public static bool TryGet(object proto_, object key_, out object result_)
		{
			Dictionary<string, FieldInfo> keys;
			var type = proto_.GetType();
			lock (_keys)
			{
				if (!_keys.TryGetValue(type, out keys))
				{
					keys = new Dictionary<string, FieldInfo>();
					foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
					{
						string alias;
						keys[_aliases.TryGetValue(field.Name, out alias) ? alias : field.Name.Scriptify()] = field;
					}
					_keys[type] = keys;
				}
			}
			FieldInfo found;
			result_ = key_ != null && keys.TryGetValue(key_.ToString(), out found) ? found.GetValue(proto_) : null;
			return key_ != null && keys.ContainsKey(key_.ToString());
		}
	}

	/// <summary>
	/// Base of the plain-data protos here: each class writes and reads the public fields it
	/// declares, and scripts see every field by its scripted name.
	/// </summary>
	public abstract class ProtoFields : ProtoObject
	{
		public override bool ScriptTryGet(object key_, out object result_) { return ProtoMembers.TryGet(this, key_, out result_); }
		public override bool ScriptIsSet(object key_) { object result; return ScriptTryGet(key_, out result); }
		public override object ScriptGet(object key_) { object result; return ScriptTryGet(key_, out result) ? result : base.ScriptGet(key_); }
	}
}
