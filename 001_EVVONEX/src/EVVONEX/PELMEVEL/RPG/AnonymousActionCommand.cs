/*
 * A command that runs a scripted action picked by numeric ID from the simulation's proto data,
 * using the parameters held by the base ActionCommand. PreProcess and OnProcess both resolve the
 * action through GetAction. When the ID is missing, GetAction falls back to the serialized
 * ProtoCommand, but only in a debug environment. OnProcess runs the action only if CanExecute
 * accepts it, and otherwise throws with the collected reasons. Serialization writes the base
 * members first, then ID and ProtoCommand only when they are non-default. Script lookups answer a
 * fixed set of keys and send every other key to the parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
    public class AnonymousActionCommand : ActionCommand, IBFSerializable, EVVONEX.Core.Serialization.IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Zero is never written by Serialize, so a deserialized command without an ID member keeps
        /// zero.
        /// </summary>
        public int ID;

        /// <summary>
        /// Consulted only by GetAction, and only when the ID lookup finds nothing and
        /// Simulation.DebugEnv is set.
        /// </summary>
        public ProtoCommand ProtoCommand;

        /// <summary>
        /// Passes null parameters to the base, and ID stays zero until it is assigned or
        /// deserialized.
        /// </summary>
        public AnonymousActionCommand() : base(null)
        {
        }

        public AnonymousActionCommand(int id_,
                                      Dictionary<string, object> params_ = null)
            : base(params_)
        {
            ID = id_;
        }

        public byte VERSION         { get { return 0; } }

        string EVVONEX.Core.Serialization.IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(EVVONEX.Core.Serialization.IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            
            // Skipping zero still round-trips, because an int field starts at zero when no member
            // is read back.
            if (ID != 0)
            {
                serializer_.SerializeMember("ID", ID);
            }
    
            if (ProtoCommand != null)
            {
                serializer_.SerializeMember("ProtoCommand", ProtoCommand);
            }
        }
        
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
            case "ID":
                // Convert.ToInt32 accepts any boxed numeric type, such as a long. It throws
                // OverflowException when the value is outside the int range.
                ID = Convert.ToInt32(value_);
                
                break;

            case "ProtoCommand":
                ProtoCommand = ((ProtoCommand)value_);
                
                break;

            default:
                // Member names not handled here go to the base ActionCommand, so its fields
                // restore through the same call.
                base.Deserialize(version_, member_, value_);
                
                break;
            }
        }

        public object ScriptGet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case "fetch":
                return Fetch;

            case "id":
                return ID;

            case "mode":
                return Mode;

            case "params":
                return Params;

            case "proto_command":
                return ProtoCommand;

            case "requires_sync":
                return RequiresSync;

            case "server_first":
                return ServerFirst;

            case "time":
                return Time;

            case "validation_data":
                return ValidationData;

            default:
                // Keys not listed above are looked up in Params seen as a script inspectable. The
                // null-conditional returns null instead of throwing when that view is null.
                return Params.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case "fetch":
                return true;

            case "id":
                return true;

            case "mode":
                return true;

            case "params":
                return true;

            case "proto_command":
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
                // A null Params answers false before AsScriptInspectable is called, so no
                // parameter lookup is tried.
                return Params != null && Params.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        public bool ScriptTryGet(object key_,
                                 out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
            case "fetch":
                result_ = Fetch;
                return true;

            case "id":
                result_ = ID;
                return true;

            case "mode":
                result_ = Mode;
                return true;

            case "params":
                result_ = Params;
                return true;

            case "proto_command":
                result_ = ProtoCommand;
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
                // This mirrors ScriptGet's fallback: when Params has no inspectable view, the key
                // is reported as absent.
                IScriptInspectable s = Params.AsScriptInspectable();
                if (s != null)
                {
                    return s.ScriptTryGet(key_, out result_);
                }
                result_ = null;
                return false;
            }
        }

        public override void PreProcess(Simulation sim_)
        {
            // GetAction throws if no action resolves, so pre-processing fails early for an unknown
            // ID.
            var act = GetAction(sim_);

            PreProcess(act, sim_);
        }

        public override void OnProcess(Simulation sim_)
        {
            // Base processing runs before the action is resolved, so its effects stand even if
            // GetAction or CanExecute later fails.
            base.OnProcess(sim_);

            var act = GetAction(sim_);

            // CanExecute appends a localized reason for each failed check. They are joined with
            // newlines in the exception message, for example "Failed Executing
            // AnonymousActionCommand '5'. a\nb" for two reasons.
            List<LocalizedString> why = new List<LocalizedString>();

            if (act.CanExecute(sim_.Context, Params, why))
            {
                act.Execute(sim_, sim_.Context, Params);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Failed Executing AnonymousActionCommand '{0}'. {1}", ID,
                                                                  why.Join("\n")));
            }
        }

        ProtoCommand GetAction(Simulation sim_)
        {
            // A missing ID yields null here rather than throwing, which lets the debug fallback
            // and the explicit check below handle it.
            ProtoCommand act = sim_.ProtoData.AnonymousSimActions.GetOrDefault(ID);

            if (act == null && Simulation.DebugEnv)
            {
                act = ProtoCommand;
            }

            if (act == null)
            {
                throw new InvalidOperationException("No Anonymous Sim Action found with ID " + ID);
            }

            return act;
        }

        public override string ToString()
        {
            // Appends the ID and the parameters, printed as a literal expression, to the base
            // text.
            return base.ToString() + string.Format(" ID:'{0}' Params: {1}", ID, LiteralExpression.Print(Params));
        }
    }
}
