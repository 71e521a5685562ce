/*
 * Runs a script effect that asks the UX session about replays and then queues the inner effects
 * once the session calls back. When Keys is set, it evaluates to a list of strings for
 * CheckForReplays, and the callback adds the returned key-to-bool dictionary to the context as
 * "replay_status". Without Keys, a list copy of the sim's battle log goes to UpdateReplayStatus,
 * and the callback queues the inner effects with the unchanged context. Serialize writes only
 * members that are not null, and Deserialize sends any unknown member name to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Core.Serialization;
using EVVONEX.Hammer;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("check_for_replays")]
    public class CheckForReplaysEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// When this is null, Execute takes the battle-log branch instead of the key check.
        /// </summary>
        [ProtoSchema("@keys", Parse.As.Type)]
        public Expression Keys;

        /// <summary>
        /// These effects are only queued from a completion callback, never run straight from
        /// Execute.
        /// </summary>
        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> InnerEffects;

        [BFScriptHide]
        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        [BFScriptHide]
        public Byte VERSION //  current version of this kind of object
        {
            get { return 0; }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            // A null member is skipped, so after a load it stays null and Execute picks its branch
            // to match.
            if (Keys != null) serializer_.SerializeMember("Keys", Keys, null, false);

            if (InnerEffects != null) serializer_.SerializeMember("InnerEffects", InnerEffects, null, false);
        }

        public void Deserialize(Byte version_, String member_, object value_)
        {
            // These case names must match the strings used in Serialize, or the value falls
            // through to the base class.
            switch (member_)
            {
                case "Keys":
                    Keys = (Expression) value_;
                    break;

                case "InnerEffects":
                    InnerEffects = (List<Effect>) value_;
                    break;

                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            if (Keys != null)
            {
                var keys = Keys.EvaluateAs<List<string>>(context_);
                // This stays null when there are no inner effects, so CheckForReplays then gets no
                // callback.
                Action<Dictionary<string, bool>> onDone = null;
                if (InnerEffects != null)
                {
                    // Inner effects can read the key-to-bool result under the name
                    // "replay_status".
                    onDone = (replay_status) => InnerEffects.QueueAll(context_.With("replay_status", replay_status));
                }

                Hammer.Hammer.UX.Session.CheckForReplays(keys, onDone);
            }
            else
            {
                // ToList passes a snapshot list of the battle log, so later additions to the log
                // are not part of this update.
                Hammer.Hammer.UX.Session.UpdateReplayStatus(Hammer.Hammer.Sim.BattleLog.ToList(),
                    () => InnerEffects.QueueAll(context_));
            }
        }
    }
}
