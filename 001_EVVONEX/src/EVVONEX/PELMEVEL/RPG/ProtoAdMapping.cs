/*
 * Holds three per-platform tables that map a provider key to an ad identifier string, filled from
 * proto data by the schema attributes and carried through the member serializer under fixed member
 * names. Scripts reach each table under the keys "amazon", "android" and "ios". TryGetMappedAdId
 * looks a provider key up in a lazily cached table, which is taken from the Android mappings, or
 * is empty when those are null. Deserialize should therefore finish before the first lookup,
 * because the cache is set once and never refreshed.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.BFScript;
using UnityEngine;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoData.RecursiveImport(true)]
	public class ProtoAdMapping : ProtoData.ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// Shared by every instance as the fallback when the Android table is null, so lookups on
		/// it just return false; it must never be written to.
		/// </summary>
		static readonly Dictionary<string, string> _sEmptyIdMappings = new Dictionary<string, string>();

		[ProtoData.ProtoSchema(".android@*", ProtoData.Parse.As.Type)]
		public Dictionary<string, string> AndroidAdIdMappings;

		[ProtoData.ProtoSchema(".amazon@*", ProtoData.Parse.As.Type)]
		public Dictionary<string, string> AmazonAdIdMappings;

		[ProtoData.ProtoSchema(".ios@*", ProtoData.Parse.As.Type)]
		public Dictionary<string, string> iOSAdIdMappings;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// Null until CurrentPlatformMappings is first read; after that it keeps the table chosen
		/// then, even if AndroidAdIdMappings is reassigned later.
		/// </summary>
		Dictionary<string, string> _lazyCurrentPlatformMapping = null;

		public void Serialize( IBFMemberSerializer serializer_ )
		{
			base.Serialize ( serializer_ );

			// Null tables are left out of the stream, so on load the matching field keeps its
			// default of null.
			if( AndroidAdIdMappings != null )
			{
				serializer_.SerializeMember( "AndroidAdIdMappings", AndroidAdIdMappings );
			}

			if( AmazonAdIdMappings != null )
			{
				serializer_.SerializeMember( "AmazonAdIdMappings", AmazonAdIdMappings );
			}

			if( iOSAdIdMappings != null )
			{
				serializer_.SerializeMember( "iOSAdIdMappings", iOSAdIdMappings );
			}
		}

		public void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				// Member names must match those written by Serialize; any other name, including
				// the base class's own members, goes to base.Deserialize.
				case "AndroidAdIdMappings":		AndroidAdIdMappings = (Dictionary<string,string>)value_;		break;
				case "AmazonAdIdMappings":		AmazonAdIdMappings = (Dictionary<string,string>)value_;			break;
				case "iOSAdIdMappings":			iOSAdIdMappings = (Dictionary<string,string>)value_;			break;
				default:					base.Deserialize( version_, member_, value_ );				break;
			}
		}

		public object ScriptGet(object key_)
		{
			switch(key_ == null ? null : key_.ToString())
			{
				case "amazon":		return AmazonAdIdMappings;
				case "android":		return AndroidAdIdMappings;
				case "ios":			return iOSAdIdMappings;
				default:			throw new ArgumentException(key_ == null ? "<null>" : key_.ToString());
			}
		}

		/// <summary>
		/// Reports true for the three platform keys even when that table is null, and false for any
		/// other key, including null.
		/// </summary>
		public bool ScriptIsSet(object key_)
		{
			switch(key_ == null ? null : key_.ToString())
			{
				case "amazon":		return true;
				case "android":		return true;
				case "ios":			return true;
				default:			return false;
			}
		}

		public bool ScriptTryGet(object key_, out object result_)
		{
			switch(key_ == null ? null : key_.ToString())
			{
				case "amazon":		result_ = AmazonAdIdMappings;			return true;
				case "android":		result_ = AndroidAdIdMappings;			return true;
				case "ios":			result_ = iOSAdIdMappings;				return true;
				default:			result_ = null;							return false;
			}
		}

		public bool TryGetMappedAdId( string providerKey, out string mappedAdIdentifier )
		{
			return CurrentPlatformMappings.TryGetValue( providerKey, out mappedAdIdentifier );
		}

		Dictionary<string, string> CurrentPlatformMappings
		{
			get
			{
				if( _lazyCurrentPlatformMapping == null )
				{
					// The ?? makes a missing Android table act as an empty one, so
					// TryGetMappedAdId returns false instead of throwing.
					_lazyCurrentPlatformMapping = AndroidAdIdMappings ?? _sEmptyIdMappings;
				}

				return _lazyCurrentPlatformMapping;
			}
		}
	}
}
