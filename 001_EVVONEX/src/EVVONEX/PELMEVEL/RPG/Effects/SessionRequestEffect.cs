/*
 * Base for script effects that send a user request through the session of the script's "ux"
 * variable and then queue follow-up effects with the reply. Subclasses call Request with a request
 * type, URL and fields. It can show a connecting popup, registers a wait with the "task_manager"
 * so the script pauses, and sends the request. The reply handler hides the popup. Unless the wait
 * was cancelled, it then starts any scheduled events, queues Effects with the reply bound in, and
 * releases the wait. Message, MessageDelay and Effects are serialized by name alongside the base
 * Effect members.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.Hammer;
using EVVONEX.Server;
using EVVONEX.Session;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    public abstract class SessionRequestEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Expression for the popup text. When set, Request shows a connecting popup; when null, no
        /// popup appears.
        /// </summary>
        [ProtoSchema(@"@message", Parse.As.Type)]
        public Expression Message;

        /// <summary>
        /// Expression for the popup delay, evaluated as a TimeSpan with 3 seconds as the fallback
        /// given to EvaluateAs.
        /// </summary>
        [ProtoSchema("MessageDelay", Parse.As.Type)]
        public Expression MessageDelay;

        /// <summary>
        /// Effects queued after the reply arrives; they can read "error" or "response" from the
        /// context that Request builds.
        /// </summary>
        [ProtoSchema(@".*", Parse.As.Type)]
        public List<Effect> Effects;

        protected SessionRequestEffect()
        {
        }

        #region IBFSerializable


        public byte VERSION
        {
            get
            {
                return 0;
            }
        }


        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// Null members are not written, so after a reload Deserialize leaves them null.
        /// </summary>
        public new void Serialize( IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (Message != null)
            {
                serializer_.SerializeMember("Message", Message);
            }

            if (MessageDelay != null)
            {
                serializer_.SerializeMember("MessageDelay", MessageDelay);
            }

            if (Effects != null)
            {
                serializer_.SerializeMember("Effects", Effects);
            }
        }

        public new void Deserialize( byte version_,  string member_, object value_)
        {
            switch (member_)
            {

                case "Message":
                    Message = (EVVONEX.Core.BFScript.Expression)value_;
                    break;

                case "MessageDelay":
                    MessageDelay = (EVVONEX.Core.BFScript.Expression)value_;
                    break;

                case "Effects":
                    Effects = (List<EVVONEX.PELMEVEL.ProtoData.Effect>)value_;
                    break;

                // Any name not handled here, including the base Effect's own members, is passed to
                // the base class.
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        #endregion IBFSerializable

        protected void Request(IScriptInspectable context_, RPGSession.UserRequestType reqType, string url, params string[] fields)
        {
            var ux = context_.ScriptGetAs<RPGUX>("ux");

            // Without a UX or session, nothing is sent, no popup shows and no wait is registered,
            // so Effects never run.
            if (ux == null || ux.Session == null)
            {
                return;
            }

            bool showConnectingPopup = Message != null;
            if ( showConnectingPopup)
            {
                UIManager.Instance.ShowConnectingPopUp(string.Empty, Message.EvaluateAs<string>(context_, (string)BuiltInStrings.Instance.CONNECTING), (float)MessageDelay.EvaluateAs<TimeSpan>(context_, TimeSpan.FromSeconds(3)).TotalSeconds, 0, null);
            }

            // The reply handler captures block and cancelled. Cancelling the wait sets cancelled,
            // and from then on the reply only hides the popup.
            WaitTask block = null;
            bool cancelled = false;
            var tm = context_.ScriptGetAs<ITaskManager>("task_manager");
            if (tm != null)
            {
                block = WaitTask.Get(this);
                // WaitForCallback keeps the task pending until block.Callback() runs in the reply
                // handler.
                block.WaitForCallback = true;
                tm.Add(block);
                block.OnCancel = () => { cancelled = true; };
            }

            ux.Session.UserRequest( reqType, url, (r) => 
            {
                if (showConnectingPopup)
                {
                    UIManager.Instance.HideConnectingPopUp();
                }

                if (!cancelled)
                {
                    // A reply carrying the server's schedule (asked for by a fetch's "scheduled_events") starts its events.
                    var schedule = r != null && !r.IsError ? Core.HelperExtensions.GetOrDefaultAs<List<object>>(r.JSONObject, "scheduled_events") : null;
                    if (schedule != null) ux.RPGSim.StartScheduledEvents(schedule);
                    if (Effects != null)
                    {
                        IScriptInspectable ctx = context_;
                        if (r != null)
                        {
                            // A new Context wraps the caller's, so reply values are added without
                            // writing into context_; when r is null, the effects run with context_
                            // itself.
                            var context = new Context(new object[] { context_ });
                            ctx = context;
                            if (r.IsError)
                            {
                                context.Set("error", r.ErrorMessage);
                            }
                            else
                            {
                                context.Set("response", r.Data);
                            }
                        }

                        Effects.QueueAll(ctx);
                    }

                    // The wait is released only after Effects are queued, so the waiting script
                    // resumes after them.
                    if (block != null)
                    {
                        block.Callback();
                    }
                }
            }, fields);
        }
    }
}
