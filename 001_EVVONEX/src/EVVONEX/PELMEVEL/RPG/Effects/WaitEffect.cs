using System;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "wait". Holds the context's "task_manager" for a time ("for": a TimeSpan or
    /// seconds) and/or until a test holds. With an "id" the wait is listed in "task_index", so
    /// "cancel_task" can end it early.
    /// </summary>
    [ProtoName("wait")]
    public class WaitEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@for", Parse.As.Type)]
        public Expression Duration;

        [ProtoSchema("@until", Parse.As.Type)]
        public Expression Until;

        [ProtoSchema("@id", Parse.As.Type)]
        public Expression ID;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Duration != null) serializer_.SerializeMember("Duration", Duration);
            if (Until != null) serializer_.SerializeMember("Until", Until);
            if (ID != null) serializer_.SerializeMember("ID", ID);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Duration": Duration = (Expression)value_; break;
                case "Until": Until = (Expression)value_; break;
                case "ID": ID = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var id = ID.EvaluateAs<string>(context_);
            var task = WaitTask.Get(this, id);
            var duration = Duration.Evaluate(context_);
            if (duration != null)
                task.Duration = duration.IsNumericValue() ? TimeSpan.FromSeconds(duration.ToFixedPointNumber().ToDouble()) : duration.CastToType<TimeSpan>();
            if (Until != null)
                task.Until = Until.ToFunc<bool>(context_);
            // A cancelled wait lets the queue go on at its next update.
            task.OnCancel = () => { task.Duration = TimeSpan.Zero; task.Until = null; };

            context_.ScriptGetAs<ITaskManager>("task_manager").Add(task);
            var index = context_.ScriptGetAs<TaskCollection>("task_index");
            if (index != null && !id.IsNullOrEmpty())
                index.Add(id, task);
        }
    }
}
