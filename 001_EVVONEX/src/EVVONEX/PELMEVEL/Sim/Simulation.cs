using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Tasks;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// The game state: the sim objects by InstanceID, a clock, and a queue of commands ordered by
    /// Time. Update(now) runs every queued command that is due, in time order, with the clock set
    /// to each command's Time; ProcessCommand runs one command at once after those due before it.
    /// Events published here reach the handlers subscribed to matching names and scopes. Scripts see
    /// the simulation through Context ("sim", "now", "rand", "player", "value_scope", ...).
    /// </summary>
    public class Simulation : IBFSerializable, IBFSerializablePackageID, IScriptInspectable,
        IEventDispatcher, ITimeProvider, RPG.Effects.PerformActionEffect.Handler
    {
        /// <summary>
        /// Debug builds may run commands that carry their own proto (see AnonymousActionCommand).
        /// </summary>
        public static bool DebugEnv;

        public const string DEFAULT_VALUE_SCOPE = "Sim";

        public Simulation()
        {
            _rand = new SimRand(this);
        }

        #region Clock

        public DateTime Now { get { return _now; } }

        DateTime ITimeProvider.RealTime { get { return DateTime.UtcNow; } }

        /// <summary>
        /// Random draws are allowed only while the simulation runs a command, so replays stay in step.
        /// </summary>
        public bool RandChangesAreValid { get { return _processing > 0; } }

        public SimRand Rand { get { return _rand; } }

        /// <summary>
        /// The scope given to the values of this simulation's objects.
        /// </summary>
        public virtual string ValueScope { get { return DEFAULT_VALUE_SCOPE; } }

        #endregion

        #region Context

        /// <summary>
        /// Proto data the simulation runs on; the loaded data unless set.
        /// </summary>
        public RPGData ProtoData
        {
            get { return _protoData ?? RPGData.LoadedData; }
            set { _protoData = value; }
        }

        public Player Player { get; set; }

        public Context Context
        {
            get
            {
                if (_context == null)
                {
                    _context = new Context(ScriptFunctions.Context);
                    InitContext(_context);
                }
                return _context;
            }
        }

        /// <summary>
        /// Runs every effect the simulation's scripts queue, on the simulation's clock.
        /// </summary>
        public ITaskManager Tasks { get { return _tasks ?? (_tasks = new SerialTaskScheduler(this)); } }

        protected virtual void InitContext(Context context_)
        {
            context_.Set("sim", this);
            context_.Set("event_dispatcher", this);
            context_.Set("time_provider", this);
            context_.Set("value_scope", ValueScope);
            context_.SetGetter("task_manager", () => Tasks);
            context_.SetGetter("rand", () => _rand);
            context_.SetGetter("now", () => _now);
            context_.SetGetter("player", () => Player);
            foreach (var name in RPGData.ScriptNames) context_.SetGetter(name, () => ProtoData);
        }

        #endregion

        #region Sim objects

        public SimObject GetSimObjectByID(int id_)
        {
            return _objects.GetOrDefault(id_);
        }

        public IEnumerable<SimObject> SimObjects { get { return _objects.Values; } }

        internal int AddSimObject(SimObject object_)
        {
            int id = _nextInstanceID++;
            _objects.Add(id, object_);
            return id;
        }

        internal void RemoveSimObject(SimObject object_)
        {
            _objects.Remove(object_.InstanceID);
            QueueRemoval(object_, null);
            _dispatcher.RemoveHandler(object_);
        }

        /// <summary>
        /// When the object is due to be removed; null when no removal is queued.
        /// </summary>
        public DateTime? GetQueuedRemovalTime(SimObject object_)
        {
            var command = object_ != null ? _removals.GetOrDefault(object_) : null;
            return command != null ? command.Time : (DateTime?)null;
        }

        /// <summary>
        /// Replaces the object's queued removal by one at time_, or cancels it when time_ is null.
        /// </summary>
        public void QueueRemoval(SimObject object_, DateTime? time_)
        {
            RemoveSimObjectCommand command;
            if (_removals.TryGetValue(object_, out command))
            {
                _removals.Remove(object_);
                RemoveQueuedCommand(command);
            }
            if (time_.HasValue)
            {
                command = new RemoveSimObjectCommand(object_, time_.Value);
                _removals.Add(object_, command);
                QueueCommand(command);
            }
        }

        /// <summary>
        /// Unwraps gettable values to what they hold now, so params keep plain values; deep_ also
        /// goes into nested parameter dictionaries.
        /// </summary>
        public static void SanitizeParams(Dictionary<string, object> params_, bool deep_ = false)
        {
            if (params_ == null) return;
            foreach (var key in params_.Keys.ToList())
            {
                var value = params_[key].UnwrapGettable();
                var nested = value as Dictionary<string, object>;
                if (deep_ && nested != null) SanitizeParams(nested, true);
                params_[key] = value;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Queues the command to run at its Time; a time already past runs it at the next Update.
        /// Commands at the same time run in the order queued.
        /// </summary>
        public void QueueCommand(SimCommand command_)
        {
            if (command_.Time < _now) command_.Time = _now;
            _commands.SortedInsert(command_);
        }

        public bool RemoveQueuedCommand(SimCommand command_)
        {
            return _commands.Remove(command_);
        }

        public IEnumerable<SimCommand> QueuedCommands { get { return _commands; } }

        /// <summary>
        /// Runs the queued commands due by now_, then moves the clock to now_ (never back).
        /// </summary>
        public void Update(DateTime now_)
        {
            while (_commands.First != null && _commands.First.Value.Time <= now_)
            {
                var command = _commands.First.Value;
                _commands.Remove(_commands.First);
                Process(command);
            }
            if (now_ > _now) _now = now_;
            if (_tasks != null) _tasks.Update();
        }

        /// <summary>
        /// Runs the command now, at its Time (not before the clock), after the queued commands due by then.
        /// </summary>
        public void ProcessCommand(SimCommand command_)
        {
            if (command_.Time < _now) command_.Time = _now;
            Update(command_.Time);
            Process(command_);
        }

        protected virtual void Process(SimCommand command_)
        {
            if (command_.Time > _now) _now = command_.Time;
            _processing++;
            try
            {
                command_.PreProcess(this);
                command_.OnProcess(this);
                Publish(new NamedEvent("command_processed", "command", command_));
            }
            finally
            {
                _processing--;
            }
        }

        #endregion

        #region Events

        public bool Publish(Event event_, params IEventScope[] scopes_)
        {
            return _dispatcher.Publish(event_, scopes_);
        }

        public void AddSubscription(IEventHandler handler_, IEventSubscription subscription_)
        {
            _dispatcher.AddSubscription(handler_, subscription_);
        }

        public void RemoveHandler(IEventHandler handler_)
        {
            _dispatcher.RemoveHandler(handler_);
        }

        /// <summary>
        /// Subscribes the handler to events named name_ (null: any) published to scope_ (null: anywhere).
        /// </summary>
        public void AddSubscriber(string name_, IEventHandler handler_, IEventScope scope_ = null)
        {
            _dispatcher.AddSubscription(handler_, new EventSubscription(name_, scope_));
        }

        #endregion

        #region PerformActionEffect.Handler

        public List<QueuedActionCommand> QueuedActions
        {
            get { return _queuedActions ?? (_queuedActions = new List<QueuedActionCommand>()); }
        }

        /// <summary>
        /// Runs the simulation command of that name, if the data has one.
        /// </summary>
        public void DispatchAction(string name_, Dictionary<string, object> params_ = null)
        {
            var action = ProtoData.RPGSimCommands.GetOrDefault(name_);
            if (action != null) PerformAction(action, params_);
        }

        public void PerformAction(ProtoAction action_, Dictionary<string, object> params_ = null)
        {
            if (action_.CanExecute(Context, params_, null)) action_.Execute(this, Context, params_);
        }

        #endregion

        #region IScriptInspectable

        public object ScriptGet(object key_)
        {
            return Context.ScriptGet(key_);
        }

        public bool ScriptIsSet(object key_)
        {
            return Context.ScriptIsSet(key_);
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            return Context.ScriptTryGet(key_, out result_);
        }

        #endregion

        #region IBFSerializable

        public byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            serializer_.SerializeMember("_now", _now);
            serializer_.SerializeMember("_nextInstanceID", _nextInstanceID);
            serializer_.SerializeMember("_objects", _objects);
            serializer_.SerializeMember("_commands", _commands);
            serializer_.SerializeMember("_removals", _removals);
            serializer_.SerializeMember("_rand", _rand);
            if (Player != null) serializer_.SerializeMember("Player", Player);
            if (_queuedActions != null) serializer_.SerializeMember("_queuedActions", _queuedActions);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_now": _now = (DateTime)value_; break;
                case "_nextInstanceID": _nextInstanceID = Convert.ToInt32(value_); break;
                case "_objects": _objects = (Dictionary<int, SimObject>)value_; break;
                case "_commands": _commands = (BFLinkedList<SimCommand>)value_; break;
                case "_removals": _removals = (Dictionary<SimObject, RemoveSimObjectCommand>)value_; break;
                case "_rand": _rand = (SimRand)value_; break;
                case "Player": Player = (Player)value_; break;
                case "_queuedActions": _queuedActions = (List<QueuedActionCommand>)value_; break;
                default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
            }
        }

        public virtual void PreObjectSerialize() { }

        /// <summary>
        /// Rebuilds what objects do not save (contexts, values, event handlers), in creation order
        /// so parents come before their children.
        /// </summary>
        public virtual void PostObjectDeserialize()
        {
            foreach (var pair in _objects.OrderBy(p => p.Key).ToList())
            {
                if (!pair.Value.HasBeenPostDeserialized) pair.Value.PostDeserialize();
            }
        }

        public bool MemberDeserializationError(string member_, Exception exception_) { return false; }

        #endregion

        public override string ToString()
        {
            return GetType().Name + " @" + _now.ToString("o") + " objects: " + _objects.Count + " queued: " + _commands.Count;
        }

        #region Fields

        DateTime _now;
        int _nextInstanceID = 1;
        Dictionary<int, SimObject> _objects = new Dictionary<int, SimObject>();
        BFLinkedList<SimCommand> _commands = new BFLinkedList<SimCommand>();
        Dictionary<SimObject, RemoveSimObjectCommand> _removals = new Dictionary<SimObject, RemoveSimObjectCommand>();
        SimRand _rand;
        List<QueuedActionCommand> _queuedActions;

        // Transient: objects subscribe again when rebuilt after loading.
        EventDispatcher _dispatcher = new EventDispatcher();
        RPGData _protoData;
        Context _context;
        SerialTaskScheduler _tasks;
        int _processing;

        #endregion

        #region Commands on objects

        /// <summary>
        /// The create command the simulation queues (SimObjectCreateCommand).
        /// </summary>
        public class CreateSimObjectCommand : SimObjectCreateCommand
        {
            public CreateSimObjectCommand() { }

            public CreateSimObjectCommand(ProtoSimObject proto_, SimObject parent_, Dictionary<string, object> params_, DateTime time_)
            {
                Proto = proto_;
                ParentID = parent_ != null ? parent_.InstanceID : -1;
                Params = params_;
                Time = time_;
            }

            public static void RegisterTypes(BFSerializableTypeRegistry reg_)
            {
                reg_.RegisterListType<CreateSimObjectCommand>();
            }
        }

        /// <summary>
        /// Removes the object from the simulation when processed (queued through QueueRemoval).
        /// </summary>
        public class RemoveSimObjectCommand : SimCommand, IBFSerializable, IBFSerializablePackageID
        {
            public SimObject Target;

            public RemoveSimObjectCommand() { }

            public RemoveSimObjectCommand(SimObject target_, DateTime time_)
            {
                Target = target_;
                Time = time_;
            }

            public override void OnProcess(Simulation sim_)
            {
                base.OnProcess(sim_);
                sim_._removals.Remove(Target);
                if (Target.Sim == sim_) Target.RemoveFromSim();
            }

            public new byte VERSION { get { return 0; } }

            string IBFSerializablePackageID.PackageID { get { return null; } }

            public new void Serialize(IBFMemberSerializer serializer_)
            {
                base.Serialize(serializer_);
                serializer_.SerializeMember("Target", Target);
            }

            public new void Deserialize(byte version_, string member_, object value_)
            {
                if (member_ == "Target") Target = (SimObject)value_;
                else base.Deserialize(version_, member_, value_);
            }
        }

        #endregion
    }
}
