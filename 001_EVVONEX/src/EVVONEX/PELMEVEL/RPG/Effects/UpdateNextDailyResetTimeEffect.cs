/*
 * Sets a player's next daily reset time while a script effect runs. The time comes from the
 * NewResetTime expression when it evaluates to a DateTime; otherwise it is the sim's current time
 * plus the time left in the game day. Serialize and Deserialize carry NewResetTime by member name
 * and hand every other member to the base Effect.
 */
using System;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Effect that updates the next daily reset time by a given condition.
    /// If new_reset_time is not given,
    /// use sim.Now + sim.GameDayRemaining instead.
    /// </summary>
    [ProtoName("update_next_daily_reset_time")]
    public class UpdateNextDailyResetTimeEffect : Effect, IBFSerializable, IBFSerializablePackageID {
        /// <summary>
        /// Kept as an unevaluated expression and only evaluated inside Execute against the running
        /// script context.
        /// </summary>
        [ProtoSchema("@new_reset_time", As.Type)]
        public Expression NewResetTime;

        public byte VERSION {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        public void Serialize(IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);
            // A null expression is not written, so after a round trip Deserialize never sees the
            // member and the field stays null.
            if (NewResetTime != null)
                serializer_.SerializeMember("NewResetTime", NewResetTime, null, false);
        }

        public void Deserialize(byte version_, string member_, object value_) {
            // Case labels must match the names written by Serialize; any other name goes to the
            // base effect.
            switch (member_) {
                case "NewResetTime":
                    NewResetTime = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_) {
            // The base effect runs first, before the player is looked up or the time is resolved.
            base.Execute(context_);

            Player player = context_.ScriptGetAs<Player>("player");
            if (player == null)
                throw new InvalidOperationException("cannot get player from context");

            DateTime dailyResetTime;

            // Try to evaluate `NewResetTime`.
            if (!NewResetTime.TryEvaluateAs(context_, out dailyResetTime)) {
                // If it was not provided,
                // use `sim.Now + sim.GameDayRemaining`
                RPGSim sim = context_.ScriptGetAs<RPGSim>("sim");
                // The sim is only required on the fallback path, so a script that supplies a valid
                // time can run without one.
                if (sim == null)
                    throw new InvalidOperationException("must be used in the RPGSim unless a new_reset_time is specified");

                // For example, Now at 10:00 with 14 hours remaining gives a reset at midnight of
                // the next day.
                dailyResetTime = sim.Now + sim.GameDayRemaining;
            }

            player.UpdateNextDailyResetTime(dailyResetTime);
        }
    }
}
