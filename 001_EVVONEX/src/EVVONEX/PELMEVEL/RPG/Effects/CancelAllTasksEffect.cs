/*
 * Cancels a whole task collection in one call. The "@index" expression picks the collection, and
 * when that gives null the context's "task_index" entry is used instead. Serialize writes only
 * TaskIndex, under the same name Deserialize switches on; any other member name goes to the base
 * effect.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "cancel_all_tasks". Cancels every task listed in a task collection: "@index"
    /// if given, else the context's "task_index".
    /// </summary>
    [ProtoName("cancel_all_tasks")]
    public class CancelAllTasksEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@index", Parse.As.Type)]
        public Expression TaskIndex;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (TaskIndex != null) serializer_.SerializeMember("TaskIndex", TaskIndex);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "TaskIndex": TaskIndex = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var index = TaskIndex.EvaluateAs<TaskCollection>(context_) ?? context_.ScriptGetAs<TaskCollection>("task_index");
            // When neither source yields a collection, the effect does nothing rather than
            // failing.
            if (index != null)
                index.Cancel();
        }
    }
}
