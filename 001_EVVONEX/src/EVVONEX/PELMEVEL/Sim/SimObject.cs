/*
 * An object is set up along one of two paths. The constructor registers it with the Simulation and
 * calls Init with create_ true; loading instead fills fields through Deserialize, and
 * PostDeserialize then calls Init with create_ false. Init rebuilds the unsaved state in a fixed
 * order, and only the create path merges param defaults and makes children, components and
 * abilities. Scripts read fixed keys first and then fall through to the live values. Removal
 * cascades to children, components and abilities, then runs the proto's Remove script and Cleanup,
 * which invokes Token and detaches the object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Events;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG;
using EVVONEX.PELMEVEL.RPG.Generated;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// An object living in a Simulation, made from a proto: it has an InstanceID there, a parent
    /// and children, params, live values built from the proto's value definitions, a script
    /// context, tags, abilities and the proto's event handlers. It leaves the simulation through
    /// RemoveFromSim (now) or RemoveEffect (at a time or after a delay); its Token is invoked then,
    /// undoing what was hooked to it.
    /// </summary>
    public class SimObject : IBFSerializable, IBFSerializablePackageID, IScriptInspectable, IEventHandler, IEventScope,
        RPG.Effects.RemoveEffect.Handler, RPG.Effects.PerformActionEffect.Handler
    {
        #region Constructors

        public SimObject() { }

        /// <summary>
        /// The proto defaults to the generated object's; the simulation to the parent's. Params are
        /// the generated object's, then params_, then the proto's declared defaults.
        /// </summary>
        public SimObject(GeneratedSimObject generated_, ProtoSimObject proto_, SimObject parent_, Simulation sim_ = null, Dictionary<string, object> params_ = null)
        {
            _generated = generated_;
            // An explicit proto_ wins over the generated object's proto; both may be null, which
            // the rest of the class allows.
            Proto = proto_ ?? (generated_ != null ? generated_.Proto : null);
            Parent = parent_;
            Sim = sim_ ?? (parent_ != null ? parent_.Sim : null);
            // Thrown after Proto and Parent are already set, when neither sim_ nor the parent
            // supplies a simulation.
            if (Sim == null) throw new ArgumentNullException("sim_");

            // A copy, so later edits to Params never change the generated object's dictionary.
            Params = generated_ != null && generated_.Params != null ? new Dictionary<string, object>(generated_.Params) : new Dictionary<string, object>();
            // Entries in params_ overwrite the generated object's values for the same key.
            if (params_ != null) foreach (var pair in params_) Params[pair.Key] = pair.Value;

            // Registered before Init, so InstanceID is set and the object is already in the
            // simulation when InitComponents makes objects under it.
            InstanceID = Sim.AddSimObject(this);
            Init(params_, true);
            // Runs after Init, so the parent's ChildAdded script sees a fully set up child;
            // Ability and RPG.Action objects are kept out of Children.
            if (Parent != null && !(this is Ability) && !(this is RPG.Action)) Parent.AddChild(this);
            // The proto's Create script runs last, once the object is registered, initialized and
            // attached to its parent.
            if (Proto != null && Proto.Create != null) Proto.Create.Execute(Context);
        }

        #endregion

        #region Properties

        public Simulation Sim { get; private set; }
        public ProtoSimObject Proto { get; private set; }
        public SimObject Parent { get; private set; }
        public GeneratedSimObject Generated { get { return _generated; } }
        /// <summary>
        /// Stays -1 until Simulation.AddSimObject assigns an ID, as for an object made with the
        /// empty constructor.
        /// </summary>
        public int InstanceID { get; private set; } = -1;
        public Dictionary<string, object> Params { get; private set; }
        public ValueCollection Values { get; private set; }
        public Context Context { get; private set; }
        public TagCollection Tags { get; private set; }

        /// <summary>
        /// Invoked when the object leaves the simulation; null from then on.
        /// </summary>
        public CallbackToken Token { get; private set; }

        public BFLinkedList<SimObject> Children { get { return _children; } }
        public List<SimObject> Components { get { return _components; } }
        public List<Ability> Abilities { get { return _abilities; } }
        public List<QueuedActionCommand> QueuedActions { get { return _queuedActions; } }

        /// <summary>
        /// Set by RemoveFromSim and never cleared, so an object is removed at most once.
        /// </summary>
        public bool Removing { get; private set; }
        public bool HasBeenPostDeserialized { get; private set; }
        public string ClassName { get { return GetType().Name; } }

        /// <summary>
        /// The name of this kind of object in scripts and contexts: the proto's, else "sim_object".
        /// </summary>
        public virtual string ScriptName { get { return Proto != null && Proto.ScriptName != null ? Proto.ScriptName : "sim_object"; } }

        public DateTime? RemoveTime
        {
            // Null after Cleanup, since Cleanup clears Sim.
            get { return Sim != null ? Sim.GetQueuedRemovalTime(this) : null; }
            // Unlike the getter, the setter needs a live Sim; setting it after removal throws
            // NullReferenceException.
            set { Sim.QueueRemoval(this, value); }
        }

        public TimeSpan? RemainingTime
        {
            // Derived from RemoveTime and Sim.Now: a removal queued at Now plus 30 seconds reads
            // as 30 seconds; the result is null when RemoveTime is null.
            get { var time = RemoveTime; return time.HasValue ? time.Value - Sim.Now : (TimeSpan?)null; }
            // Turns the delay into an absolute RemoveTime measured from Now, so a 10 second delay
            // queues removal at Now plus 10 seconds; null is passed on as null.
            set { RemoveTime = value.HasValue ? Sim.Now + value.Value : (DateTime?)null; }
        }

        public bool IsAncestorOf(SimObject object_)
        {
            // The walk starts at object_ itself, so an object counts as its own ancestor; a null
            // object_ returns false.
            for (var o = object_; o != null; o = o.Parent) if (o == this) return true;
            return false;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// create_ is true when the object is made, false when it is rebuilt after loading.
        /// </summary>
        protected void Init(Dictionary<string, object> initParams_, bool create_)
        {
            // A fresh token is made every time, also after loading, since Token is never saved;
            // the hooks that Init makes on it, such as the parent's tags, are made again below.
            Token = new CallbackToken();
            Tags = new TagCollection();
            // The context comes first because InitParams, InitValues and the event handler all
            // evaluate in it; Token and Tags are made before InitParentTags, which uses both.
            InitContext(initParams_, create_);
            // Only on create; after loading, Params come from the saved data and defaults are not
            // merged again.
            if (create_) InitParams(initParams_);
            InitParentTags(initParams_, create_);
            InitValues(initParams_, create_);
            InitEventHandlers(initParams_, create_);
            // Only on create; after loading, children, components and abilities come from the
            // saved lists instead.
            if (create_) InitComponents(initParams_);
        }

        protected virtual void InitContext(Dictionary<string, object> initParams_, bool create_)
        {
            // Built over Params and chained to the parent's context, or to Sim.Context for a root
            // object; after loading, the parent's Context exists only if the parent was rebuilt
            // first.
            Context = new Context(Params, Parent != null ? Parent.Context : Sim.Context);
            // The object is reachable under both "this" and its ScriptName, for example
            // "sim_object" when the proto gives no name.
            Context.Set(new[] { "this", ScriptName }, this);
            Context.Set("proto", Proto);
            Context.Set("params", Params);
        }

        /// <summary>
        /// Declared params the caller left out get their default, evaluated in the context.
        /// </summary>
        protected virtual void InitParams(Dictionary<string, object> initParams_)
        {
            if (Proto == null || Proto.Params == null) return;
            Params.Merge(Proto.Params, Context);
            Simulation.SanitizeParams(Params);
        }

        /// <summary>
        /// The proto's tags are this object's, and its parent's while it lives.
        /// </summary>
        protected virtual void InitParentTags(Dictionary<string, object> initParams_, bool create_)
        {
            if (Proto == null || Proto.Tags == null) return;
            // The object's own tags are added with a null token, while the parent's copies are
            // tied to Token, which Cleanup invokes. After loading, the parent's Tags are a new
            // collection, so this adds the tags to it again.
            Tags.Add(Proto.Tags, null);
            if (Parent != null && Parent.Tags != null) Parent.Tags.Add(Proto.Tags, Token);
        }

        protected virtual void InitValues(Dictionary<string, object> initParams_, bool create_)
        {
            // A new collection on each Init: the proto's value definitions are set up first, and
            // saved values are laid over them afterwards.
            Values = new ValueCollection(Context, Sim.ValueScope);
            if (Proto != null && Proto.Values != null) Values.Initialize(Proto.Values, Context, Sim, null, Sim.ValueScope);
            if (_serializedValues != null) Values.LoadSerializedValues(_serializedValues);
            // Cleared so that a later Init does not apply the saved values again.
            _serializedValues = null;
        }

        protected virtual void InitEventHandlers(Dictionary<string, object> initParams_, bool create_)
        {
            // Stays null when the proto has no event handlers; Cleanup checks for that before
            // unsubscribing.
            if (Proto != null && Proto.EventHandlers != null) _eventHandler = new RPG.EventHandler(this, Proto.EventHandlers, Context, Sim, this);
        }

        /// <summary>
        /// Makes the proto's children and components and adds its abilities.
        /// </summary>
        protected virtual void InitComponents(Dictionary<string, object> initParams_)
        {
            if (Proto == null) return;
            if (Proto.Children != null)
            {
                foreach (var list in Proto.Children.Values)
                {
                    if (list.Children != null) foreach (var child in list.Children) child.Instantiate(this, Sim, null);
                }
            }
            if (Proto.Components != null)
            {
                foreach (var component in Proto.Components)
                {
                    var instance = component.Instantiate(this, Sim, null);
                    // A component is instantiated like a child and then moved from _children to
                    // _components; an instance that was not in _children is not recorded as a
                    // component.
                    if (instance != null && _children.Remove(instance)) _components.Add(instance);
                }
            }
            if (Proto.Abilities != null)
            {
                // Abilities are made with this object as owner and added through Ability.Add
                // rather than AddChild.
                foreach (var ability in Proto.Abilities) new Ability(ability, this, null).Add(null);
            }
        }

        /// <summary>
        /// Rebuilds what is not saved (token, tags, context, values, event handlers). The
        /// simulation calls it after loading, parents before children.
        /// </summary>
        public virtual void PostDeserialize()
        {
            // Set before Init, so overrides called from Init can already see it.
            HasBeenPostDeserialized = true;
            Init(null, false);
        }

        #endregion

        #region Children and abilities

        public void AddChild(SimObject child_)
        {
            _children.AddLast(child_);
            if (Proto != null && Proto.ChildAdded != null) Proto.ChildAdded.Execute(Context, "child", child_);
        }

        public void RemoveChild(SimObject child_)
        {
            // The single | evaluates both Remove calls, so the child leaves whichever list holds
            // it; ChildRemoved runs only if it was in one of them.
            if ((_children.Remove(child_) | _components.Remove(child_)) && Proto != null && Proto.ChildRemoved != null)
            {
                Proto.ChildRemoved.Execute(Context, "child", child_);
            }
        }

        public int NumAbilities { get { return _abilities.Count; } }

        public Ability GetAbility(int index_)
        {
            // Bounds are checked only by List's own indexer, so an index outside 0 to NumAbilities
            // - 1 throws.
            return _abilities[index_];
        }

        public bool ContainsAbility(Ability ability_)
        {
            return _abilities.Contains(ability_);
        }

        public void AddAbility(Ability ability_)
        {
            _abilities.Add(ability_);
            // Unlike RemoveAbility, this publishes Ability.EventAdded through Sim, so it needs a
            // live Sim.
            Sim.Publish(new Ability.EventAdded(this, ability_), this, ability_);
        }

        public void RemoveAbility(Ability ability_)
        {
            // A null argument does nothing, which Cleanup relies on when it passes this as Ability
            // for an object that is not an ability.
            _abilities.Remove(ability_);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Performs the proto's action of that name, else its default action handler (with the
        /// name as "action_name"), else the parent's action when the proto passes actions up.
        /// </summary>
        public void DispatchAction(string name_, Dictionary<string, object> params_ = null)
        {
            if (Proto == null) return;
            var action = Proto.Actions.GetOrDefault(name_);
            if (action != null) PerformAction(action, params_);
            else if (Proto.DefaultActionHandler != null)
            {
                // A copy, so "action_name" is never written into the caller's dictionary.
                var handlerParams = params_ != null ? new Dictionary<string, object>(params_) : new Dictionary<string, object>();
                handlerParams["action_name"] = name_;
                PerformAction(Proto.DefaultActionHandler, handlerParams);
            }
            else if (Parent != null && Proto.DispatchParentActions.EvaluateAs<bool>(Context, false)) Parent.DispatchAction(name_, params_);
        }

        public void PerformAction(ProtoAction action_, Dictionary<string, object> params_ = null)
        {
            // When CanExecute refuses, nothing happens and the caller is not told.
            if (action_.CanExecute(Context, params_, null)) action_.Execute(this, Context, params_);
        }

        #endregion

        #region Removal

        /// <summary>
        /// Removes the children, the abilities and then this object from the simulation. Does
        /// nothing once removed.
        /// </summary>
        public void RemoveFromSim()
        {
            // Sim is null after Cleanup, and Removing is set just below, so a second call,
            // including one reached again during the cascade, returns at once.
            if (Sim == null || Removing) return;
            Removing = true;
            // Iterates over snapshots, because each removed child's Cleanup calls RemoveChild on
            // this object and changes the list being walked.
            foreach (var child in _children.ToList()) child.RemoveFromSim();
            foreach (var component in _components.ToList()) component.RemoveFromSim();
            foreach (var ability in _abilities.ToList()) ability.RemoveFromSim();
            // The Remove script runs after the descendants are gone but before Cleanup, while Sim
            // and Context are still set.
            if (Proto != null && Proto.Remove != null) Proto.Remove.Execute(Context);
            Cleanup();
        }

        /// <summary>
        /// Invokes the Token, unsubscribes, detaches from the parent and leaves the simulation.
        /// </summary>
        public virtual void Cleanup()
        {
            // Token is null once Cleanup has run, so Cleanup does its work at most once.
            if (Token == null) return;
            var token = Token;
            // Token is cleared before Invoke, so callbacks and re-entrant calls see the object as
            // already cleaned up.
            Token = null;
            token.Invoke();
            if (_eventHandler != null) _eventHandler.Unsubscribe();
            // Each queued command is dropped from the simulation, while _queuedActions itself is
            // kept.
            foreach (var command in _queuedActions) Sim.RemoveQueuedCommand(command);
            if (Parent != null)
            {
                Parent.RemoveChild(this);
                // For an object that is not an Ability this passes null, which RemoveAbility
                // ignores.
                Parent.RemoveAbility(this as Ability);
            }
            Sim.RemoveSimObject(this);
            // From here on RemoveTime reads null, and setting RemoveTime or RemainingTime no
            // longer works.
            Sim = null;
        }

        /// <summary>
        /// Removes now, or at the given time, or after the given delay.
        /// </summary>
        public void Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay)
        {
            // A delay wins over a specific time; with neither, the object is removed at once.
            if (maybeDelay.HasValue) RemainingTime = maybeDelay;
            else if (maybeSpecificTime.HasValue) RemoveTime = maybeSpecificTime;
            else RemoveFromSim();
        }

        /// <summary>
        /// What a clone of root_'s subtree must share rather than copy; subclasses add to it.
        /// </summary>
        protected virtual List<object> GetCloneExcludes(SimObject root_, List<object> excludes_)
        {
            // One list is shared across the whole subtree, so Sim and Proto can appear many times.
            // The parent is added only for the root, so a clone of the root shares that same
            // parent.
            var result = excludes_ ?? new List<object>();
            result.Add(Sim);
            result.Add(Proto);
            if (this == root_ && Parent != null) result.Add(Parent);
            foreach (var child in _children) child.GetCloneExcludes(root_, result);
            foreach (var ability in _abilities) ability.GetCloneExcludes(root_, result);
            return result;
        }

        #endregion

        #region Events

        public virtual void OnEvent(IEventScope[] scopes_, Event event_) { }

        #endregion

        #region IScriptInspectable

        public object ScriptGet(object key_)
        {
            object result;
            // Unlike ScriptIsSet, a key that is not found throws ArgumentException naming the key,
            // or "<null>" for a null key.
            if (!ScriptTryGet(key_, out result)) throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
            return result;
        }

        public bool ScriptIsSet(object key_)
        {
            object result;
            return ScriptTryGet(key_, out result);
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            // Fixed keys are checked first, so a value sharing one of these names, for example
            // "id", can only be read through "values".
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities": result_ = Abilities; return true;
                case "children": result_ = Children; return true;
                case "class_name": result_ = ClassName; return true;
                case "components": result_ = Components; return true;
                case "context": result_ = Context; return true;
                case "generated": result_ = _generated; return true;
                case "id": result_ = InstanceID; return true;
                case "num_abilities": result_ = NumAbilities; return true;
                case "params": result_ = Params; return true;
                case "parent": result_ = Parent; return true;
                case "proto": result_ = Proto; return true;
                case "queued_actions": result_ = QueuedActions; return true;
                case "remaining_time": result_ = RemainingTime; return true;
                case "remove_time": result_ = RemoveTime; return true;
                case "removing": result_ = Removing; return true;
                case "script_name": result_ = ScriptName; return true;
                case "sim": result_ = Sim; return true;
                case "tags": result_ = Tags; return true;
                case "token": result_ = Token; return true;
                case "values": result_ = Values; return true;
            }
            // Any other key is looked up among the live values; while Values is still null, before
            // Init, the key is reported as not set.
            if (Values != null) return Values.ScriptTryGet(key_, out result_);
            result_ = null;
            return false;
        }

        #endregion

        #region IBFSerializable

        public byte VERSION { get { return 0; } }

        string IBFSerializablePackageID.PackageID { get { return null; } }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            // Sim is always written; Proto, Parent and _generated are written only when set.
            serializer_.SerializeMember("Sim", Sim);
            if (Proto != null) serializer_.SerializeMember("Proto", Proto);
            if (Parent != null) serializer_.SerializeMember("Parent", Parent);
            if (_generated != null) serializer_.SerializeMember("_generated", _generated);
            // InstanceID is saved so that the loaded object keeps the ID it had.
            serializer_.SerializeMember("InstanceID", InstanceID);
            serializer_.SerializeMember("Params", Params);
            // A snapshot from GetSerializedValues(false); on load it waits in _serializedValues
            // until InitValues lays it over the proto's values.
            if (Values != null) serializer_.SerializeMember("_values", Values.GetSerializedValues(false));
            // Empty collections are left out and load back as the empty ones that the field
            // initializers make.
            if (_children.Count > 0) serializer_.SerializeMember("_children", _children);
            if (_components.Count > 0) serializer_.SerializeMember("_components", _components);
            // Saved as a list of SimObject and cast back to Ability in Deserialize, so every entry
            // must be an Ability.
            if (_abilities.Count > 0) serializer_.SerializeMember("_abilities", _abilities.Cast<SimObject>().ToList());
            if (_queuedActions.Count > 0) serializer_.SerializeMember("_queuedActions", _queuedActions);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "Sim": Sim = (Simulation)value_; break;
                case "Proto": Proto = (ProtoSimObject)value_; break;
                case "Parent": Parent = (SimObject)value_; break;
                case "_generated": _generated = (GeneratedSimObject)value_; break;
                case "InstanceID": InstanceID = Convert.ToInt32(value_); break;
                case "Params": Params = (Dictionary<string, object>)value_; break;
                case "_values": _serializedValues = (Dictionary<string, object>)value_; break;
                case "_children": _children = (BFLinkedList<SimObject>)value_; break;
                case "_components": _components = (List<SimObject>)value_; break;
                case "_abilities": _abilities = ((List<SimObject>)value_).Cast<Ability>().ToList(); break;
                case "_queuedActions": _queuedActions = (List<QueuedActionCommand>)value_; break;
                // Unknown member names throw, so data carrying an extra member fails to load.
                default: throw new InvalidOperationException("unexpected member '" + member_ + "'");
            }
        }

        public virtual void PreObjectSerialize() { }
        public virtual void PostObjectDeserialize() { }
        public virtual bool MemberDeserializationError(string member_, Exception exception_) { return false; }

        #endregion

        public override string ToString()
        {
            // For example, an object made with the empty constructor prints as SimObject(-1:<no
            // proto>).
            return string.Format("{0}({1}:{2})", ClassName, InstanceID, Proto != null ? Proto.Name : "<no proto>");
        }

        #region Fields

        protected GeneratedSimObject _generated;
        BFLinkedList<SimObject> _children = new BFLinkedList<SimObject>();
        List<SimObject> _components = new List<SimObject>();
        List<Ability> _abilities = new List<Ability>();
        List<QueuedActionCommand> _queuedActions = new List<QueuedActionCommand>();
        RPG.EventHandler _eventHandler;
        /// <summary>
        /// Holds loaded values only between Deserialize and InitValues; it is null at all other
        /// times.
        /// </summary>
        Dictionary<string, object> _serializedValues;

        #endregion
    }
}
