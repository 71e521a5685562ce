/*
 * Script effect that cancels one or more tasks in a task collection. Execute evaluates TaskIndex
 * to find the collection, falling back to the context value named task_index. It then evaluates
 * TaskID as an array of ids and cancels each one. Both members are Expressions bound to @index and
 * @id, and they are serialized by name after the base members.
 */
using System;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("cancel_task")]
    public class CancelTaskEffect : EVVONEX.PELMEVEL.ProtoData.Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@index", Parse.As.Type)]
        public Expression TaskIndex;

        [ProtoSchema("@id", Parse.As.Type)]
        public Expression TaskID;
        
        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (TaskIndex != null)
                serializer_.SerializeMember("TaskIndex", TaskIndex);

            if (TaskID != null)
                serializer_.SerializeMember("TaskID", TaskID);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "TaskIndex":
                    this.TaskIndex = (Expression)value_;
                    break;
                case "TaskID":
                    this.TaskID = (Expression)value_;
                    break;
                // Names not handled here are passed to the base, so members written by
                // base.Serialize can be read back.
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            // The ?? fallback applies when TaskIndex evaluates to null. If the context also has no
            // task_index, the effect does nothing.
            TaskCollection index = TaskIndex.EvaluateAs<TaskCollection>(context_) ?? context_.ScriptGetAs<TaskCollection>("task_index");
            if (index != null)
            {
                string[] ids = TaskID.EvaluateAsArray<string>(context_);
                if (ids != null)
                    for (int i=0; i < ids.Length; ++i)
                    {
                        string id = ids[i];
                        // Null or empty ids are skipped, so the ids ["a", "", "b"] cancel only a
                        // and b.
                        if (! id.IsNullOrEmpty())
                            index.Cancel(id);
                    }
            }
        }
    }
}
