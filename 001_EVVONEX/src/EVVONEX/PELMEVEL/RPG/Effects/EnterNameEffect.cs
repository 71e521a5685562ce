/*
 * Asks the player for a name and holds the script's task flow until they answer. Execute adds a
 * WaitTask, which waits for a callback, to the context's task manager, then opens the name-change
 * prompt with the evaluated message. Accepting queues AcceptEffects and cancelling queues
 * CancelEffects against the same context. Either path then calls the wait task's Callback to end
 * the wait. Serialize and Deserialize round-trip the message and both effect lists by name.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Tasks;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("enter_name")]
    public class EnterNameEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("message", Parse.As.Type)]
        public Expression Message;

        /// <summary>
        /// Child effects parsed from the ".accept" branch; the cancel list below comes from
        /// ".cancel".
        /// </summary>
        [ProtoSchema(".accept.*", Parse.As.Type)]
        public List<Effect> AcceptEffects;
        [ProtoSchema(".cancel.*", Parse.As.Type)]
        public List<Effect> CancelEffects;

        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Message != null)
                serializer_.SerializeMember("Message", Message);
            if (AcceptEffects != null)
                serializer_.SerializeMember("AcceptEffects", AcceptEffects);
            if (CancelEffects != null)
                serializer_.SerializeMember("CancelEffects", CancelEffects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Message":
                    Message = (Expression)value_;
                    break;
                case "AcceptEffects":
                    AcceptEffects = (List<Effect>)value_;
                    break;
                case "CancelEffects":
                    CancelEffects = (List<Effect>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }

        }

	    public override void Execute( IScriptInspectable context_ )
	    {
		    base.Execute(context_);

		    var task_manager = context_.ScriptGetOrDefault<ITaskManager>("task_manager", null);

		    // The wait task is obtained for this effect and flagged to wait for an explicit
		    // Callback before it is added to the manager.
		    WaitTask wait_task = WaitTask.Get(this);
			wait_task.WaitForCallback = true;
			task_manager.Add(wait_task);

			// Each prompt handler queues its own effect list first and then calls Callback, so the
			// queued effects already exist when the wait ends.
			EVVONEX.Hammer.Hammer.ChangePlayerName( Message.EvaluateAs<string>(context_), (input => { AcceptEffects.QueueAll(context_); wait_task.Callback(); }), () => { CancelEffects.QueueAll(context_); wait_task.Callback(); });
	    }
    }
}
