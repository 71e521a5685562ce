using System;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Events;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "bind". Runs the effects, with the event under "event", each time one of the
    /// named events is published (in the given scope, if any) to the context's "event_dispatcher".
    /// With an "id" the binding is listed in "task_index", so "unbind" can end it.
    /// </summary>
    [ProtoName("bind")]
    public class BindEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@event", Parse.As.Type)]
        public Expression EventName;

        [ProtoSchema("@scope", Parse.As.Type)]
        public Expression Scope;

        [ProtoSchema("@id", Parse.As.Type)]
        public Expression ID;

        [ProtoSchema(".*", Parse.As.Type)]
        public List<Effect> Effects;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (EventName != null) serializer_.SerializeMember("EventName", EventName);
            if (Scope != null) serializer_.SerializeMember("Scope", Scope);
            if (ID != null) serializer_.SerializeMember("ID", ID);
            if (Effects != null) serializer_.SerializeMember("Effects", Effects);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "EventName": EventName = (Expression)value_; break;
                case "Scope": Scope = (Expression)value_; break;
                case "ID": ID = (Expression)value_; break;
                case "Effects": Effects = (List<Effect>)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var binding = new Binding(new EventAction(context_.ScriptGetAs<IEventDispatcher>("event_dispatcher"),
                (scopes_, event_) => Effects.ExecuteAll(context_.With("event", event_))));
            var scope = Scope.EvaluateAs<IEventScope>(context_);
            var names = EventName.EvaluateAsArray<string>(context_);
            for (int i = 0; names != null && i < names.Length; ++i)
                binding.Events.Subscribe(names[i], scope);

            var id = ID.EvaluateAs<string>(context_);
            if (!id.IsNullOrEmpty())
                context_.ScriptGetAs<TaskCollection>("task_index").Add(id, binding);
        }

        /// <summary>
        /// A subscription kept in a task collection: it never finishes by itself, and cancelling it
        /// unsubscribes.
        /// </summary>
        private class Binding : ITask
        {
            public readonly EventAction Events;

            public Binding(EventAction events_) { Events = events_; }

            public bool Update(DateTime now_) { return false; }

            public void Cancel() { Events.Unsubscribe(); }
        }
    }
}
