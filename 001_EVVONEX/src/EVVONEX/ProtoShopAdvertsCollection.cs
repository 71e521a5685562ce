/*
 * Holds the shop's advert data: one DefaultAd string and a dictionary of ProtoPanel entries keyed
 * by string. Both are written and read through the member serializer after the ProtoObject base
 * members. Scripts can read them by key: the two fixed keys are tried first, and any other key
 * goes to the AdvertPanels dictionary's inspectable view, so a panel can be reached directly by
 * its own key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;

namespace EVVONEX
{
namespace PELMEVEL
{
namespace ProtoData
{
	public class ProtoShopAdvertsCollection : EVVONEX.PELMEVEL.ProtoData.ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{

		//---------------------------------------------------------------
        // Serialized members
        //---------------------------------------------------------------

		[ProtoSchema("@default_ad", Parse.As.Type)]
		public string DefaultAd;
		
		[ProtoSchema(".*", Parse.As.Type)]
		public Dictionary<string, EVVONEX.PELMEVEL.ProtoData.ProtoPanel> AdvertPanels;

		//---------------------------------------------------------------
        // Constructor
        //---------------------------------------------------------------

		public ProtoShopAdvertsCollection()
		{
		}

		public byte VERSION { get { return 0; } }

		string IBFSerializablePackageID.PackageID { get { return null;}}

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Null members are skipped rather than written, so after a round trip a member that
			// was never written keeps its default of null.
			if(DefaultAd!=null){serializer_.SerializeMember("DefaultAd",DefaultAd);}
			if(AdvertPanels!=null){serializer_.SerializeMember("AdvertPanels",AdvertPanels);}
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			// Names matched here must equal the strings Serialize writes; any other name is handed
			// to the base class.
			if(member_=="DefaultAd"){DefaultAd=(System.String)value_;}
			else if(member_=="AdvertPanels"){AdvertPanels=(System.Collections.Generic.Dictionary<System.String,EVVONEX.PELMEVEL.ProtoData.ProtoPanel>)value_;}
			else base.Deserialize(version_, member_, value_);
		}

	public object ScriptGet(object key_)
	{
		// A null key becomes a null switch value, which matches no case, so it falls through to
		// the dictionary lookup.
		switch(key_==null?null:key_.ToString())
		{
		case "advert_panels": return AdvertPanels;
		case "default_ad": return DefaultAd;
		default: return AdvertPanels.AsScriptInspectable()?.ScriptGet(key_);
		}
	}

	public bool ScriptIsSet(object key_)
	{
		switch(key_==null?null:key_.ToString())
		{
		// Both fixed keys report as set even when their field is null; only other keys depend on
		// AdvertPanels existing.
		case "advert_panels": return true;
		case "default_ad": return true;
		default: return AdvertPanels!=null && AdvertPanels.AsScriptInspectable().ScriptIsSet(key_);
		}
	}

	public bool ScriptTryGet(object key_, out object result_)
	{
		switch(key_==null?null:key_.ToString())
		{
		case "advert_panels": result_=AdvertPanels;return true;
		case "default_ad": result_=DefaultAd;return true;
		default:
			IScriptInspectable inspectable_ = AdvertPanels.AsScriptInspectable();
			if(inspectable_!=null)
				return inspectable_.ScriptTryGet(key_, out result_);
			result_ = null;
			return false;
		}
	}



    }
}
}
}
