/*
 * A user command that advances the dungeon owned by the simulation processing it, after the base
 * command processing has run. The simulation must be a DungeonSim, or the cast throws. It also
 * exposes five inherited properties to script by key. ScriptGet throws for any other key.
 * ScriptTryGet returns false with a null result. ScriptIsSet returns true only for those five
 * keys.
 */
using System;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
    public class AdvanceDungeonCommand : UserCommand, IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, IScriptInspectable
    {
        public byte VERSION         { get { return 0; } }

        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID { get { return null; } }

        /// <summary>Enters the first room of the dungeon sim's dungeon; later rooms follow as each room finishes.</summary>
        public override void OnProcess(Simulation sim_)
        {
            // Base processing runs before the cast, so its effects have already happened by the
            // time a non-DungeonSim simulation makes the cast throw InvalidCastException.
            base.OnProcess(sim_);
            ((DungeonSim)sim_).Dungeon.Advance();
        }

        public object ScriptGet(object key_)
        {
            // Keys are matched on their ToString text, so any object whose text is "mode" matches.
            // A null key becomes a null string and falls to the default branch.
            switch (key_ != null ? key_.ToString() : null)
            {
            case "mode":
                return Mode;

            case "requires_sync":
                return RequiresSync;

            case "server_first":
                return ServerFirst;

            case "time":
                return Time;

            case "validation_data":
                return ValidationData;

            default:
                // The message carries the key text, or "<null>" when the key is null.
                throw new ArgumentException((key_ != null ? key_.ToString() : "<null>"));
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case "mode":
                return true;

            case "requires_sync":
                return true;

            case "server_first":
                return true;

            case "time":
                return true;

            case "validation_data":
                return true;

            default:
                // Unknown and null keys report unset here, matching ScriptTryGet, where ScriptGet
                // would throw instead.
                return false;
            }
        }

        public bool ScriptTryGet(object key_,
                                 out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case "mode":
                result_ = Mode;
                return true;

            case "requires_sync":
                result_ = RequiresSync;
                return true;

            case "server_first":
                result_ = ServerFirst;
                return true;

            case "time":
                result_ = Time;
                return true;

            case "validation_data":
                result_ = ValidationData;
                return true;

            default:
                // The out value is set to null before returning false, because C# requires out
                // parameters to be assigned on every path.
                result_ = null;
                return false;
            }
        }
    }
}
