/*
 * Defines the proto type named "bitfield_set", whose data holds two expressions, Protos and
 * BitIndexMapping, plus a stored maximum index. It carries these through the member serializer and
 * exposes them to scripts together with inherited proto fields under snake_case keys. At run time
 * CreateValueInstance turns the definition into a live BitfieldSet bound to a script context and
 * simulation. RegisterTypes adds a UInt64 array type to the serializer's type registry.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using System;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoData.ProtoName( "bitfield_set" )]
	[ProtoData.RecursiveImport( true )]
	public class ProtoBitfieldSet : ProtoValue, IBFSerializable, IBFSerializablePackageID, IScriptInspectable, IProtoValue
	{
		[ProtoData.ProtoSchema( "@protos", ProtoData.Parse.As.Type )]
		public Expression Protos;

		[ProtoData.ProtoSchema( "@bit_index_mapping", ProtoData.Parse.As.Type )]
		public Expression BitIndexMapping;

		/// <summary>
		/// Set only through Deserialize in this class; it stays 0 unless a saved "_maxIndex" member
		/// is read back.
		/// </summary>
		int _maxIndex;

		public ProtoBitfieldSet() { }

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// Always false for this type; scripts reading "lazy" get LazyDefault instead, which is a
		/// separate member.
		/// </summary>
		public override bool Lazy { get { return false; } }
		public int MaxIndex { get { return _maxIndex; } }

		public void Serialize( IBFMemberSerializer serializer_ )
		{
			base.Serialize( serializer_ );

			if( Protos != null )
			{
				serializer_.SerializeMember( "Protos", Protos );
			}
			if( BitIndexMapping != null )
			{
				serializer_.SerializeMember( "BitIndexMapping", BitIndexMapping );
			}
			// A zero index is not written, which matches the field's default, so loading returns 0
			// either way.
			if( _maxIndex != 0 )
			{
				serializer_.SerializeMember( "_maxIndex", _maxIndex );
			}
		}

		public void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				case "Protos":				{ Protos = (Expression)value_; break; }
				case "BitIndexMapping":		{ BitIndexMapping = (Expression)value_; break; }
				// Convert.ToInt32 accepts any boxed numeric type the stream yields, such as a long
				// 12 becoming 12, and throws if the value is outside the int range.
				case "_maxIndex":			{ _maxIndex = System.Convert.ToInt32( value_ ); break; }
				default:					{ base.Deserialize( version_, member_, value_ ); break; }
			}
		}

		/// <summary>
		/// The sixteen keys here must match those in ScriptIsSet and ScriptTryGet; an unknown or
		/// null key throws ArgumentException with the key text or "&lt;null&gt;".
		/// </summary>
		public object ScriptGet( object key_ )
		{
			switch( key_ == null ? null : key_.ToString() )
			{
				case "admin":							return Admin;
				case "bit_index_mapping":				return BitIndexMapping;
				case "cs_modify":						return CsModify;
				case "depends_on":						return DependsOn;
				case "friendly_description":			return FriendlyDescription;
				case "friendly_name":					return FriendlyName;
				case "icon":							return Icon;
				case "lazy":							return LazyDefault;
				case "max_index":						return MaxIndex;
				case "name":							return Name;
				case "on_change":						return OnChange;
				case "params":							return Params;
				case "protos":							return Protos;
				case "shop_category":					return ShopCategory;
				case "sound":							return Sound;
				case "tags":							return Tags;
				default:					throw new ArgumentException( key_ == null ? "<null>" : key_.ToString() );
			}
		}

		/// <summary>
		/// True for every listed key whatever its value, so a null field still counts as set.
		/// </summary>
		public bool ScriptIsSet( object key_ )
		{
			switch( key_ == null ? null : key_.ToString() )
			{
				case "admin":							return true;
				case "bit_index_mapping":				return true;
				case "cs_modify":						return true;
				case "depends_on":						return true;
				case "friendly_description":			return true;
				case "friendly_name":					return true;
				case "icon":							return true;
				case "lazy":							return true;
				case "max_index":						return true;
				case "name":							return true;
				case "on_change":						return true;
				case "params":							return true;
				case "protos":							return true;
				case "shop_category":					return true;
				case "sound":							return true;
				case "tags":							return true;
				default:					return false;
			}
		}

		/// <summary>
		/// Gives the same values as ScriptGet but returns false with a null result for an unknown
		/// key instead of throwing.
		/// </summary>
		public bool ScriptTryGet( object key_, out object result_ )
		{
			switch( key_ == null ? null : key_.ToString() )
			{
				case "admin":							result_ = Admin;							return true;
				case "bit_index_mapping":				result_ = BitIndexMapping;					return true;
				case "cs_modify":						result_ = CsModify;							return true;
				case "depends_on":						result_ = DependsOn;						return true;
				case "friendly_description":			result_ = FriendlyDescription;				return true;
				case "friendly_name":					result_ = FriendlyName;						return true;
				case "icon":							result_ = Icon;								return true;
				case "lazy":							result_ = LazyDefault;						return true;
				case "max_index":						result_ = MaxIndex;							return true;
				case "name":							result_ = Name;								return true;
				case "on_change":						result_ = OnChange;							return true;
				case "params":							result_ = Params;							return true;
				case "protos":							result_ = Protos;							return true;
				case "shop_category":					result_ = ShopCategory;						return true;
				case "sound":							result_ = Sound;							return true;
				case "tags":							result_ = Tags;								return true;
				default:					result_ = null;								return false;
			}
		}

		public override bool Serializable
		{
			get { return true; }
		}

		/// <summary>
		/// Each call builds a new BitfieldSet from this definition, the context and the simulation,
		/// and hands back its Wrapper rather than the set itself.
		/// </summary>
		public override EVVONEX.Core.Values.IGettable CreateValueInstance( IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_ )
		{
			return new BitfieldSet( this, context_, simulation_ ).Wrapper;
		}

		/// <summary>
		/// Registers UInt64 arrays with the given registry so that it can handle values of that
		/// type.
		/// </summary>
		public static void RegisterTypes( BFSerializableTypeRegistry typeRegistry )
		{
			typeRegistry.RegisterArrayType<UInt64>();
		}
	}
}
