/*
 * An effect that, when run with a simulation in its script context, evaluates a message expression
 * and a time expression, then schedules a local notification through Hammer under the given key.
 * Serialize writes only members that are not null. Deserialize routes each member by its name, and
 * any other name goes to the base effect. Execute stops without doing anything when there is no
 * simulation, when the message evaluates to null, or when the time is earlier than the
 * simulation's current time.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.Hammer;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
	[ProtoName("schedule_notification")]
	public class ScheduleNotificationEffect : Effect, IBFSerializable, IBFSerializablePackageID
	{
		[ProtoSchema("@message", Parse.As.Type)]
		public Expression Message;

		[ProtoSchema("@at", Parse.As.Type)]
		public Expression At;

		[ProtoSchema("@key", Parse.As.Type)]
		public string Key;

		public ScheduleNotificationEffect()
		{
		}

		public byte VERSION
		{
			get
			{
				return 0;
			}
		}

		string IBFSerializablePackageID.PackageID
		{
			get
			{
				return null;
			}
		}

		public void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			// Null members are skipped, so after a round trip those fields stay null.
			if (this.Message != null)
			{
				serializer_.SerializeMember("Message", this.Message, null, false);
			}
			if (this.At != null)
			{
				serializer_.SerializeMember("At", this.At, null, false);
			}
			if (this.Key != null)
			{
				serializer_.SerializeMember("Key", this.Key, null, false);
			}
		}

		public void Deserialize(byte version_, string member_, object value_)
		{
			if (member_ == "Message")
			{
				this.Message = (Expression)value_;
				return;
			}
			if (member_ == "At")
			{
				this.At = (Expression)value_;
				return;
			}
			// Any other member name goes to the base Deserialize, so inherited fields are read
			// back through the same call.
			if (!(member_ == "Key"))
			{
				base.Deserialize(version_, member_, value_);
				return;
			}
			this.Key = (string)value_;
		}

		public override void Execute(IScriptInspectable context_)
		{
			base.Execute(context_);
			Simulation simulation = context_.ScriptGetAs<Simulation>("sim", null);
			// Without a "sim" entry, neither expression is evaluated.
			if (simulation == null)
			{
				return;
			}
			LocalizedString localizedString = this.Message.EvaluateAs<LocalizedString>(context_, null);
			// If no DateTime is produced, the value falls back to default(DateTime), which is
			// DateTime.MinValue. The check below then skips it unless Now is also at the minimum.
			DateTime dateTime = this.At.EvaluateAs<DateTime>(context_, default(DateTime));
			// A time equal to Now still schedules. Only times strictly in the past are dropped.
			if (localizedString == null || dateTime < simulation.Now)
			{
				return;
			}
			EVVONEX.Hammer.Hammer.ScheduleLocalNotification((string)localizedString, dateTime, this.Key);
		}
	}
}
