using System;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects {
    /// <summary>
    /// An effect that summons the guild dialog.  Wraps GuildDialog.InspectGuild.
    /// </summary>
    [ProtoName("open_guild_dialog")]
    public class OpenGuildDialogEffect : Effect, IBFSerializable, IBFSerializablePackageID {
        /// <summary>
        /// The Guild ID.  Expected result: long;
        /// </summary>
        [ProtoSchema("@guild_id", Parse.As.Type)]
        public Expression GuildID;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public OpenGuildDialogEffect() { }

        /// <summary>
        /// Version number.  This is used to re-assemble deserialized effects correctly.
        /// </summary>
        public byte VERSION { get {
			// Deserialize receives this byte as version_; it is passed on to the base but not
			// checked here.
			return 0;
		} }

        /// <summary>
        /// Package ID.  This effect belongs to no package.
        /// </summary>
        string IBFSerializablePackageID.PackageID { get {
			return null;
		} }

        /// <summary>
        /// Serialize the effect.
        /// </summary>
        /// <param name="serializer_">Receives all member fields of the object.</param>
        public void Serialize(IBFMemberSerializer serializer_) {
			base.Serialize(serializer_);

			// An unset GuildID is left out of the stream, so after deserializing it stays null
			// rather than holding an empty expression.
			if (GuildID != null) serializer_.SerializeMember("GuildID", GuildID);
        }

        /// <summary>
        /// Deserialize the object.
        /// <param name="version_">Package version.</param>
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_) {
            // Members not named here go to the base Effect, so the names must match those written
            // by Serialize exactly.
            switch (member_) {
			case "GuildID":
				GuildID = (Expression)value_;
				break;

            default:
				base.Deserialize(version_, member_, value_);
                break;
            }
        }
        /// <summary>
        /// Perform the effect.  Overridden to open the guild dialog for the evaluated guild ID.
        /// </summary>
        /// <param name="context_">Current script context.</param>
        public override void Execute(IScriptInspectable context_){
			base.Execute(context_);

			// The guild ID falls back to 0 when the expression gives no long; a null GuildID
			// throws here, since Serialize and Deserialize allow it to stay unset.
			GuildDialog.InspectGuild(GuildID.EvaluateAs<long>(context_, 0));
		}
    }
}
