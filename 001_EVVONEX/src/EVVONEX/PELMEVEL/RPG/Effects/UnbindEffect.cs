/*
 * Runs the "unbind" script effect: it evaluates one or more ids and cancels each one in the
 * context's "task_index" task collection, ending the bindings made under those ids. The id
 * expression is serialized under "ID" only when set, matching the name Deserialize reads.
 */
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "unbind". Ends the bindings made by "bind" under the given ids.
    /// </summary>
    [ProtoName("unbind")]
    public class UnbindEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@id", Parse.As.Type)]
        public Expression ID;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (ID != null) serializer_.SerializeMember("ID", ID);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "ID": ID = (Expression)value_; break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);

            var index = context_.ScriptGetAs<TaskCollection>("task_index");
            // The id expression is read as a string array, so one effect can cancel several
            // bindings.
            var ids = ID.EvaluateAsArray<string>(context_);
            // A null array skips the loop, so nothing is cancelled and the task index is never
            // touched.
            for (int i = 0; ids != null && i < ids.Length; ++i)
                index.Cancel(ids[i]);
        }
    }
}
