/*
 * A command that schedules a simulation action and runs it later. At construction it works out its
 * run time from a schedule and queues itself in the simulation. When the simulation processes it,
 * it resolves a scope that handles the action, which is either a sim object found by instance ID
 * or the simulation itself. It then dispatches a named action or performs a proto action looked up
 * by ID, passing the stored parameters. A RemoveEffect can cancel it before it runs, and script
 * inspection exposes its action and parameters.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

using ActionHandler = EVVONEX.PELMEVEL.RPG.Effects.PerformActionEffect.Handler;

namespace EVVONEX.PELMEVEL.Sim
{
    public class QueuedActionCommand : SimCommand,
        IBFSerializable,
        IBFSerializablePackageID,
        IScriptInspectable,
        RPG.Effects.RemoveEffect.Handler
    {
        #region Properties

        /// <summary>
        /// Serialization version of this type; Deserialize passes it on to the base and does not
        /// use it for its own members.
        /// </summary>
        public byte VERSION
        { get { return 0; } }

        string IBFSerializablePackageID.PackageID
        { get { return null; } }

        #endregion //Properties

        #region Constructors

        /// <summary>
        /// Parameterless constructor for deserialization; nothing is queued and every field keeps
        /// its default.
        /// </summary>
        public QueuedActionCommand() { }

        /// <summary>
        /// Innermost constructor, run first by every public constructor, so the command is already
        /// queued before the outer constructor bodies set the scope ID, action name or action ID.
        /// </summary>
        private QueuedActionCommand(Simulation sim_, Dictionary<string, object> params_,
            Schedule schedule_)
        {
            if(sim_ == null)
                throw new ArgumentNullException("sim_");
            // A schedule that yields no start from the simulation's current time is rejected with
            // ArgumentException.
            DateTime? time = schedule_.Start(sim_.Now);
            if(!time.HasValue)
                throw new ArgumentException("schedule_");

            // Works on a copy so that removing keys leaves the caller's dictionary unchanged.
            _params = params_.CopyOrNull();
            if(_params != null)
            {
                // These keys are dropped from the stored parameters. For example, {"action": a,
                // "target": 5} becomes {"target": 5}, while {"action": a} alone becomes empty and
                // so null.
                _params.Remove("action");
                _params.Remove("action_stack");
                // An empty dictionary is stored as null so Serialize omits it.
                if(_params.Count == 0)
                    _params = null;
            }

            Time = time.Value;
            sim_.QueueCommand(this);
        }

        private QueuedActionCommand(SimObject scope_, Dictionary<string, object> params_,
            Schedule schedule_)
            : this(scope_.Sim, params_, schedule_)
        {
            // -1 is the sentinel in _scopeID for "the simulation is the scope", so an object
            // without an instance ID cannot be stored as a scope.
            if(scope_ == null || scope_.InstanceID == -1)
                throw new ArgumentNullException("scope_");
            _scopeID = scope_.InstanceID;
        }

        /// <summary>
        /// Each public constructor sets exactly one of _actionName or _actionID.
        /// </summary>
        public QueuedActionCommand(SimObject scope_, string actionName_,
            Dictionary<string, object> params_, Schedule schedule_)
            : this(scope_, params_, schedule_)
        {
            if(actionName_.IsNullOrEmpty())
                throw new ArgumentNullException("actionName_");
            _actionName = actionName_;
        }

        public QueuedActionCommand(SimObject scope_, ProtoAction protoAction_,
            Dictionary<string, object> params_, Schedule schedule_)
            : this(scope_, params_, schedule_)
        {
            if(protoAction_ == null)
                throw new ArgumentNullException("protoAction_");
            _actionID = protoAction_.ProtoID;
        }

        public QueuedActionCommand(Simulation sim_, string actionName_,
            Dictionary<string, object> params_, Schedule schedule_)
            : this(sim_, params_, schedule_)
        {
            if(actionName_.IsNullOrEmpty())
                throw new ArgumentNullException("actionName_");
            _actionName = actionName_;
        }

        public QueuedActionCommand(Simulation sim_, ProtoAction protoAction_,
            Dictionary<string, object> params_, Schedule schedule_)
            : this(sim_, params_, schedule_)
        {
            if(protoAction_ == null)
                throw new ArgumentNullException("protoAction_");
            _actionID = protoAction_.ProtoID;
        }

        #endregion //Constructors

        #region Serialization

        /// <summary>
        /// Members still at their defaults (scope -1, ID 0, null name or params) are not written,
        /// and Deserialize leaves those defaults in place when they are absent.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if(_scopeID != -1)
                serializer_.SerializeMember("_scopeID", _scopeID);
            if(_actionID != 0)
                serializer_.SerializeMember("_actionID", _actionID);
            if(_actionName != null)
                serializer_.SerializeMember("_actionName", _actionName);
            if(_params != null)
                serializer_.SerializeMember("_params", _params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                case "_scopeID":
                    // Convert.ToInt32 accepts whichever numeric type the deserializer produced for
                    // the stored integer.
                    _scopeID = Convert.ToInt32(value_);
                    break;
                case "_actionID":
                    _actionID = Convert.ToInt32(value_);
                    break;
                case "_actionName":
                    _actionName = (string)value_;
                    break;
                case "_params":
                    _params = (Dictionary<string, object>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        #endregion //Serialization

        #region ScriptInspecting

        /// <summary>
        /// The three fixed keys come first; any other key is looked up in the parameters, giving
        /// null when there is nothing to inspect.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch(key_?.ToString())
            {
                case "action_name": return _actionName;
                case "params": return _params;
                case "proto_action": return ProtoAction;
                default: return _params.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch(key_?.ToString())
            {
                // The fixed keys count as set even when their value is null, such as action_name
                // on an ID-based command.
                case "action_name": return true;
                case "params": return true;
                case "proto_action": return true;
                // The null check on _params comes before the inspectable wrapper is used.
                default: return _params != null && _params.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        /// <summary>
        /// Returns false with a null result when the key is not a fixed one and the parameters give
        /// nothing to inspect.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch(key_?.ToString())
            {
                case "action_name": result_ = _actionName; return true;
                case "params": result_ = _params; return true;
                case "proto_action": result_ = ProtoAction; return true;
            }

            var inspectable = _params.AsScriptInspectable();
            if(inspectable != null)
                return inspectable.ScriptTryGet(key_, out result_);
            else
            {
                result_ = null;
                return false;
            }
        }

        #endregion //ScriptInspecting

        #region Methods

        /// <summary>
        /// Lazily caches the proto from the globally loaded RPG data. While the lookup returns
        /// null, each access looks it up again.
        /// </summary>
        public ProtoAction ProtoAction
        { get { return _protoAction = _protoAction ?? RPGData.LoadedData.ProtoSimObjects.GetOrDefaultAs<ProtoAction>(_actionID); } }

        #endregion //Methods

        #region Overrides of SimObject

        public override void OnProcess(Simulation sim_)
        {
            base.OnProcess(sim_);

            // A scope ID of -1 means the simulation itself must act as the handler; a missing
            // object or one that is not a handler leaves scope null and nothing runs.
            var scope = _scopeID == -1 ? sim_ as ActionHandler
                : sim_.GetSimObjectByID(_scopeID) as ActionHandler;

            if(scope != null)
            {
                // The command is taken off the handler's pending list before the action runs.
                if(scope.QueuedActions != null)
                    scope.QueuedActions.Remove(this);

                // A non-empty action name takes priority over the action ID.
                if(!_actionName.IsNullOrEmpty())
                    scope.DispatchAction(_actionName, _params);
                else
                {
                    // The lookup uses the simulation's own proto data rather than the cached
                    // ProtoAction property.
                    ProtoAction action = sim_.ProtoData.ProtoSimObjects.GetOrDefaultAs<ProtoAction>(_actionID);
                    if(action != null)
                        scope.PerformAction(action, _params);
                }
            }
        }

        #endregion //Overrides of SimObject

        #region RPG.Effects.RemoveEffect.Handler

        void RPG.Effects.RemoveEffect.Handler.Remove(IScriptInspectable context,
            DateTime? maybeSpecificTime, TimeSpan? maybeDelay)
        {
            // The context must expose the simulation under the "sim" key; without it nothing is
            // removed.
            Simulation sim = (context == null ? null : context.ScriptGetAs<Simulation>("sim"));
            if(sim != null)
            {
                var scope = (_scopeID == -1 ? sim as ActionHandler
                    : sim.GetSimObjectByID(_scopeID)) as ActionHandler;

                // Both removals happen only when the scope resolves to an action handler.
                if(scope != null)
                {
                    if(scope.QueuedActions != null)
                        scope.QueuedActions.Remove(this);
                    sim.RemoveQueuedCommand(this);
                }
            }
        }

        #endregion //RPG.Effects.RemoveEffect.Handler

        #region Debugging //------------------------------------------------

        public override string ToString()
        {
            return string.Format("{0} ActionID={1} ActionName={2} Params={3}",
                base.ToString(), _actionID, _actionName, _params);
        }

        #endregion //Debugging //------------------------------------------------

        #region Fields

        private int                 _actionID;
        private string              _actionName;
        private Dictionary<string, object> _params;
        private ProtoAction         _protoAction;
        /// <summary>
        /// -1 means the simulation is the scope; any other value is a sim object's instance ID.
        /// </summary>
        private int                 _scopeID = -1;

        #endregion //Fields
    }
}
