/*
 * Describes one promotion stage read from proto data: its index, required tier, named character
 * skins and recipe costs, with skin lookup open to scripts. Serialize writes each member under a
 * fixed name, and Deserialize reads it back by that same name, so the two must change together.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using System.Collections.Generic;
using static EVVONEX.PELMEVEL.ProtoData.Parse.As;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("stage")]
	public class ProtoPromotionStage : ProtoObject, IScriptInspectable
	{
		[ProtoIndex]
		public int Index;

		[ProtoSchema("@required_tier", Type)]
		public int RequiredTier;

        [ProtoSchema(".skins.*", Type)]
		public Dictionary<string, ProtoCharacter> Skins;

		[ProtoSchema("recipe", Type)]
		public List<Cost> RecipeCosts;

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			serializer_.SerializeMember("Index", Index);
			serializer_.SerializeMember("RequiredTier", RequiredTier);
			// Null collections are not written, so after deserializing they keep their default
			// value.
			if (Skins != null) serializer_.SerializeMember("Skins", Skins);
			if (RecipeCosts != null) serializer_.SerializeMember("RecipeCosts", RecipeCosts);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Index": Index = System.Convert.ToInt32(value_); break;
				case "RequiredTier": RequiredTier = System.Convert.ToInt32(value_); break;
				case "Skins": Skins = (Dictionary<string, ProtoCharacter>)value_; break;
				case "RecipeCosts": RecipeCosts = (List<Cost>)value_; break;
				// Unrecognised names go to the base class so its own members still round-trip.
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		[ScriptFunction]
		public ProtoCharacter BaseSkin { get { return Skins.GetOrDefault("base", null); } }

		[ScriptFunction]
		public ProtoCharacter GetSkinOrBase(string skin_)
		{
			// BaseSkin is evaluated before the lookup, so a missing skin key yields the "base"
			// entry.
			return Skins.GetOrDefault(skin_, BaseSkin);
		}
	}
}
