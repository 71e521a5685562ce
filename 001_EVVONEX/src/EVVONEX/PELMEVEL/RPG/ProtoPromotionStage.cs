using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RPG
{
	[ProtoName("stage")]
	public class ProtoPromotionStage : ProtoObject, IScriptInspectable
	{
		[ProtoIndex]
		public int Index;

		[ProtoSchema("@required_tier", Parse.As.Type)]
		public int RequiredTier;

        [ProtoSchema(".skins.*", Parse.As.Type)]
		public Dictionary<string, ProtoCharacter> Skins;

		[ProtoSchema("recipe", Parse.As.Type)]
		public List<Cost> RecipeCosts;

		public override void Serialize(IBFMemberSerializer serializer_) { base.Serialize(serializer_); ProtoMembers.Serialize(this, typeof(ProtoPromotionStage), serializer_); }
		public override void Deserialize(byte version_, string member_, object value_) { if (!ProtoMembers.Deserialize(this, typeof(ProtoPromotionStage), member_, value_)) base.Deserialize(version_, member_, value_); }

		[ScriptFunction]
		public ProtoCharacter BaseSkin { get { return Skins.GetOrDefault("base", null); } }

		[ScriptFunction]
		public ProtoCharacter GetSkinOrBase(string skin_)
		{
			// An unknown skin name falls back to the base skin. This can still be null if "base"
			// is missing.
			return Skins.GetOrDefault(skin_, BaseSkin);
		}
	}
}
