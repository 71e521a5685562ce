using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    /// <summary>
    /// Script effect "set_player_name": the context's player takes the name given (as the
    /// "change_name" command's data sets it); an empty name leaves the player without one.
    /// </summary>
    [ProtoName("set_player_name")]
    public class SetPlayerNameEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("@name", Parse.As.Type)]
        public Expression Name;

        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Name != null) serializer_.SerializeMember("Name", Name);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            if (member_ == "Name") Name = (Expression)value_;
            else base.Deserialize(version_, member_, value_);
        }

        public override void Execute(IScriptInspectable context_)
        {
            base.Execute(context_);
            context_.ScriptGetAs<Player>("player").Name = Name.EvaluateAs<string>(context_);
        }
    }
}
