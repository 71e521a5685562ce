/*
 * Extends the sim-object template with active abilities and an enemy hint, and uses
 * GeneratedCharacter and Character as its generated and live forms. Both new members are saved
 * after the base members only when set, and are read back by name; other names go to the base.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// A fighter's template (hero skin, enemy or chest); generates a GeneratedCharacter and lives
	/// in a dungeon as a Character.
	/// </summary>
	[ProtoName("character")]
	public class ProtoCharacter : ProtoSimObject, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema(".active_abilities", Parse.As.Type)]
		public List<ProtoAbility> ActiveAbilities;

		[ProtoSchema("@enemy_hint", Parse.As.Type)]
		public LocalizedString EnemyHint;

		/// <summary>
		/// Null when the proto has no UX.
		/// </summary>
		public LocalizedString FriendlyName { get { return UX != null ? UX.FriendlyName : null; } }

		protected override GeneratedSimObject Generate()
		{
			return new GeneratedCharacter();
		}

		public override SimObject Instantiate(SimObject parent_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
		{
			// The sim and lifetime are not used here; the Character gets only this proto, the
			// parent and the params.
			return new Character(this, parent_, params_);
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (ActiveAbilities != null) serializer_.SerializeMember("ActiveAbilities", ActiveAbilities);
			if (EnemyHint != null) serializer_.SerializeMember("EnemyHint", EnemyHint);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "ActiveAbilities": ActiveAbilities = (List<ProtoAbility>)value_; break;
				case "EnemyHint": EnemyHint = (LocalizedString)value_; break;
				default: base.Deserialize(version_, member_, value_); break;
			}
		}
	}
}
