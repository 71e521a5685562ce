/*
 * Commands of this type carry a parameter dictionary and an optional Fetch string, and serialize
 * both on top of the UserCommand members. PreProcess evaluates the given ProtoCommand in a script
 * context to fill Fetch and set ServerFirst and RequiresSync, then runs the base PreProcess.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;

using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
   public abstract class ActionCommand : UserCommand, IBFSerializable, IBFSerializablePackageID
   {
      public Dictionary<string, object> Params;
      public string Fetch;

      public ActionCommand(Dictionary<string, object> params_ = null)
      {
         // Params is sanitized right away, and null is passed on as given.
         Params = params_;
         Simulation.SanitizeParams(Params, true);
      }

      public       byte VERSION      { get { return 0;   } }
      string IBFSerializablePackageID.PackageID { get { return null; } }
      public void Serialize(IBFMemberSerializer serializer_)
      {
         // Chain Members from root class to ours, so that the most base members
         // are serialized first, and the most derived members last.
         base.Serialize(serializer_);

         // Members.
         if (Params != null) { serializer_.SerializeMember("Params", Params, null                         , false); }
         // Fetch is written only when set, so a command without it deserializes with Fetch null.
         if (Fetch != null) { serializer_.SerializeMember("Fetch",  Fetch,  null, false); }
      }
      public void Deserialize(byte version_, string member_, object value_)
      {
         // Chain Deserialization from the least derived class to the most-derived.
         switch (member_)
         {
            case "Params": this.Params = (System.Collections.Generic.Dictionary<System.String, System.Object>)value_; break;
            case "Fetch":  this.Fetch  =                                (System.String)                     value_ ; break;
            // Unknown members go to the base class.
            default: base.Deserialize(version_, member_, value_); break;
         }
      }

      /// <summary>
      /// With a null protoCommand_, only the base step runs, leaving Fetch and the flags untouched.
      /// </summary>
      protected void PreProcess(ProtoCommand protoCommand_, Simulation sim_)
      {
         if (protoCommand_ != null)
         {
            EVVONEX.Core.BFScript.Context context = new EVVONEX.Core.BFScript.Context(
                                         this.Params,
                                         protoCommand_.Params,
                                         sim_.Context
                                    );
            context.Set("proto_command", protoCommand_);
            if (protoCommand_.Fetch != null)
            {
               // The proto's Fetch expression is evaluated and stored as JSON text; a non-empty
               // result sets ServerFirst.
               Fetch                         =    MiniJSON.Json.Serialize(protoCommand_.Fetch.Evaluate(context), false, 0);
               this.ServerFirst              =    !Fetch.IsNullOrEmpty();
            }

            // From here the flags only accumulate: ServerFirst stays true once set. RequiresSync
            // becomes true if ServerFirst is true, if it already was, or if the proto's expression
            // says so. Expressions with no value count as false.
            this.ServerFirst   = this.ServerFirst ||    protoCommand_.ServerFirst.EvaluateAs<System.Boolean>(context, false);
            this.RequiresSync  =                      this.ServerFirst
                               || this.RequiresSync || protoCommand_.RequiresSync.EvaluateAs<System.Boolean>(context, false);
         }

         base.PreProcess(sim_);
      }
   }
}
