using System;
using System.Collections;

namespace EVVONEX.PELMEVEL.ProtoData
{
	/// <summary>
	/// How a list read from data combines with the list inherited from a base proto.
	/// </summary>
	public enum ListMerge
	{
		Append,
		Prepend,
		Replace
	}

	/// <summary>
	/// The inherited list keeps its items and the new ones follow.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ListMergeAppendAttribute : ListMergeAttribute
	{
		public override void Merge(MemberReference dst_, MemberReference src_)
		{
			Append(dst_, src_);
		}
	}

	/// <summary>
	/// The member that takes the index of the proto in the list it is read from.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class ProtoIndexAttribute : Attribute
	{}

	/// <summary>
	/// The proto type a member or child is read as when its tag names none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
	public class ProtoDefaultAttribute : Attribute
	{
		public readonly Type Type;

		public ProtoDefaultAttribute(Type type_)
		{
			Type = type_;
		}
	}

	/// <summary>
	/// Marks the method the data loader calls once a proto and its references are read.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class ProtoFinalizeAttribute : Attribute
	{}

	/// <summary>
	/// A field or property of an object, by name, read and written through reflection.
	/// </summary>
	public class MemberReference
	{
		public readonly object Target;
		private readonly System.Reflection.FieldInfo _field;
		private readonly System.Reflection.PropertyInfo _property;
		private readonly object[] _index;

		private MemberReference(object target_, System.Reflection.FieldInfo field_, System.Reflection.PropertyInfo property_, object[] index_)
		{
			Target = target_;
			_field = field_;
			_property = property_;
			_index = index_ != null && index_.Length > 0 ? index_ : null;
		}

		/// <summary>
		/// The member named member_ on target_; index_ for an indexed property.
		/// </summary>
		public static MemberReference Create(object target_, string member_, object[] index_)
		{
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			var type = target_.GetType();
			var field = type.GetField(member_, flags);
			var property = field == null ? type.GetProperty(member_, flags) : null;
			if (field == null && property == null)
			{
				throw new MissingMemberException(type.Name, member_);
			}
			return new MemberReference(target_, field, property, index_);
		}

		public Type Type { get { return _field != null ? _field.FieldType : _property.PropertyType; } }

		public object GetValue()
		{
			return _field != null ? _field.GetValue(Target) : _property.GetValue(Target, _index);
		}

		public T GetAs<T>()
		{
			var value = GetValue();
			return value is T ? (T)value : default(T);
		}

		public void SetValue(object value_)
		{
			if (_field != null) _field.SetValue(Target, value_);
			else _property.SetValue(Target, value_, _index);
		}
	}
}
