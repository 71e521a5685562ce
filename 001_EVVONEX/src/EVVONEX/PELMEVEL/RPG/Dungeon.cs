/*
 * Dungeon is a simulation object that walks a party through a list of generated rooms and keeps
 * only one room object alive at a time. The room index starts at -1, meaning not started. Advance
 * is accepted only in that state and moves into the first room. After that, each "room_finish"
 * event calls DoAdvance, which removes the current room, bumps the index, and either builds and
 * starts the next DungeonRoom or dispatches "dungeon_finish" once it passes the end. The dungeon
 * also puts itself into its context as the spawn handler, so it turns prototypes into new sim
 * objects and publishes "spawned_" events for them. Scripts read its state through a fixed key
 * table that falls back to Values, and only persistent fields that differ from their defaults are
 * serialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EVVONEX;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.Core.Events;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.Sim;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.RPG
{
    using Generated;
    using Effects;

    /// <summary>
    /// Serves as the dungeon's sim object, its serializable state, its script-visible view and the
    /// handler that spawn effects call to create characters and objects.
    /// </summary>
    public class Dungeon : SimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable, SpawnEffect.Handler
    {
        /// <summary>
        /// Static, so the reflected method is looked up once per process and then shared by every
        /// Dungeon instance.
        /// </summary>
        static System.Reflection.MethodInfo _ScriptMethod_EvaluateRequirement_info_;

        public Dungeon()
        {
        }

        /// <summary>
        /// The room list is read back from the base's Generated property after base construction,
        /// cast to GeneratedDungeon. No proto or parent is passed to the base.
        /// </summary>
        public Dungeon(GeneratedDungeon generated_, DungeonSim sim_, Dictionary<string, object> params_ = null) :
            base(generated_, null, null, sim_, params_)
        {
            _generatedRooms = ((GeneratedDungeon)Generated).Rooms;
        }

        ///////////////////
        #region IBFSerializable
        public byte VERSION
        {
            // Zero is the version handed back to Deserialize as version_, and this class forwards
            // it only to the base.
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        /// <summary>
        /// Fields still at their defaults are skipped: a null room, index -1 and null lists. On
        /// load those members are simply never delivered, so the field initializers stand, for
        /// example _roomIndex stays -1 and _claimedLootIDs stays an empty list. UsedConsumables and
        /// _stats are not written here.
        /// </summary>
        public new void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (_room != null)
                serializer_.SerializeMember("_room", _room);

            if (_roomIndex != -1)
                serializer_.SerializeMember("_roomIndex", _roomIndex);

            if (_generatedRooms != null)
                serializer_.SerializeMember("_generatedRooms", _generatedRooms);


            if (_claimedLootIDs != null)
                serializer_.SerializeMember("_claimedLootIDs", _claimedLootIDs);


        }

        /// <summary>
        /// Handles only this class's four members and passes every other name to the base. The
        /// index goes through Convert.ToInt32, so whatever numeric type the serializer produced
        /// (for example a long or a byte) still loads.
        /// </summary>
        new public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "_room":
                    _room = (DungeonRoom)value_;
                    break;
                case "_roomIndex":
                    _roomIndex = System.Convert.ToInt32(value_);
                    break;
                case "_generatedRooms":
                    _generatedRooms = (List<GeneratedDungeonRoom>)value_;
                    break;
                case "_claimedLootIDs":
                    _claimedLootIDs = (List<int>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }
        #endregion

        ///////////////////
        #region IScriptInspectable
        ScriptFunction ScriptMethod_EvaluateRequirement
        {
            get
            {
                // The MethodInfo is resolved lazily on first access and cached statically. The
                // ScriptFunction is then created per instance, because it is bound to this
                // particular dungeon.
                _ScriptMethod_EvaluateRequirement_info_ = _ScriptMethod_EvaluateRequirement_info_ ??
                    GetType().GetMethod<System.Func<string, Dictionary<string, object>, bool>>("EvaluateRequirement", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);

                _ScriptMethod_EvaluateRequirement = _ScriptMethod_EvaluateRequirement ??
                        ScriptFunction.Create(this, _ScriptMethod_EvaluateRequirement_info_, _ScriptMethod_EvaluateRequirement_default_params_, true, false);

                return _ScriptMethod_EvaluateRequirement;
            }
        }

        /// <summary>
        /// One-slot default parameter array shared by all instances, passed to
        /// ScriptFunction.Create with the method info.
        /// </summary>
        static object[] _ScriptMethod_EvaluateRequirement_default_params_ = new object[1];
        ScriptFunction _ScriptMethod_EvaluateRequirement;

        GetterSetter<System.TimeSpan?> _RemainingTime_GetterSetter = null;
        GetterSetter<System.DateTime?> _RemoveTime_GetterSetter = null;

        /// <summary>
        /// Built on first use, then reused. Writes from scripts are cast to TimeSpan? through
        /// CastToType before being assigned to RemainingTime.
        /// </summary>
        private GetterSetter<System.TimeSpan?> RemainingTime_GetterSetter
        {
            get
            {
                return _RemainingTime_GetterSetter ??
                       (_RemainingTime_GetterSetter = new GetterSetter<System.TimeSpan?>(() => RemainingTime,
                                                                                         v => RemainingTime = v.CastToType<System.TimeSpan?>(), Sim.ValueScope, true));
            }
        }

        /// <summary>
        /// Same lazy pattern as the remaining-time wrapper, casting script writes to DateTime?
        /// before assigning RemoveTime.
        /// </summary>
        private GetterSetter<System.DateTime?> RemoveTime_GetterSetter
        {
            get
            {
                return _RemoveTime_GetterSetter ??
                       (_RemoveTime_GetterSetter = new GetterSetter<System.DateTime?>(() => RemoveTime,
                                                                                      v => RemoveTime = v.CastToType<System.DateTime?>(), Sim.ValueScope, true));
            }
        }

        /// <summary>
        /// Known keys map directly to members. Note that "remaining_time" and "remove_time" return
        /// the getter/setter wrappers, not the raw values. Any other key is looked up in Values,
        /// and the result is null when Values offers no script-inspectable view.
        /// </summary>
        public new object ScriptGet(object key_)
        {
            switch (Convert.ToString(key_))
            {
                case "abilities": return Abilities;
                case "children": return Children;
                case "class_name": return ClassName;
                case "completed": return Completed;
                case "components": return Components;
                case "context": return Context;
                case "current_room": return CurrentRoom;
                case "eval_req": return ScriptMethod_EvaluateRequirement;
                case "generated_rooms": return _generatedRooms;
                case "has_been_post_deserialized": return HasBeenPostDeserialized;
                case "id": return InstanceID;
                case "num_abilities": return NumAbilities;
                case "params": return Params;
                case "parent": return Parent;
                case "proto": return Proto;
                case "proto_dungeon": return ProtoDungeon;
                case "proto_room_list": return ProtoRoomList;
                case "queued_actions": return QueuedActions;
                case "remaining_time": return RemainingTime_GetterSetter;
                case "remove_time": return RemoveTime_GetterSetter;
                case "removing": return Removing;
                case "room_index": return RoomIndex;
                case "script_name": return ScriptName;
                case "sim": return Sim;
                case "started": return Started;
                case "stats": return Stats;
                case "tags": return Tags;
                case "token": return Token;
                case "used_consumables": return UsedConsumables;
                case "values": return Values;
                case "claimed_loot_ids": return _claimedLootIDs;
                case "generated": return _generated;
                default: return Values.AsScriptInspectable()?.ScriptGet(key_);
            }
        }

        /// <summary>
        /// Every listed key reports true even when its value is null, for example "current_room"
        /// before the first room exists. Unknown keys are false when Values is null, and otherwise
        /// defer to Values.
        /// </summary>
        public new bool ScriptIsSet(object key_)
        {
            switch (Convert.ToString(key_))
            {
                case "abilities": return true;
                case "children": return true;
                case "class_name": return true;
                case "completed": return true;
                case "components": return true;
                case "context": return true;
                case "current_room": return true;
                case "eval_req": return true;
                case "generated_rooms": return true;
                case "has_been_post_deserialized": return true;
                case "id": return true;
                case "num_abilities": return true;
                case "params": return true;
                case "parent": return true;
                case "proto": return true;
                case "proto_dungeon": return true;
                case "proto_room_list": return true;
                case "queued_actions": return true;
                case "remaining_time": return true;
                case "remove_time": return true;
                case "removing": return true;
                case "room_index": return true;
                case "script_name": return true;
                case "sim": return true;
                case "started": return true;
                case "stats": return true;
                case "tags": return true;
                case "token": return true;
                case "used_consumables": return true;
                case "values": return true;
                case "claimed_loot_ids": return true;
                case "generated": return true;
                default: return Values != null && Values.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        /// <summary>
        /// Mirrors ScriptGet for the known keys. For other keys it returns false with a null result
        /// when Values has no inspectable view, instead of returning null as a value.
        /// </summary>
        public new bool ScriptTryGet(object key_, out object result_)
        {
            switch (Convert.ToString(key_))
            {
                case "abilities": result_ = Abilities; return true;
                case "children": result_ = Children; return true;
                case "class_name": result_ = ClassName; return true;
                case "completed": result_ = Completed; return true;
                case "components": result_ = Components; return true;
                case "context": result_ = Context; return true;
                case "current_room": result_ = CurrentRoom; return true;
                case "eval_req": result_ = ScriptMethod_EvaluateRequirement; return true;
                case "generated_rooms": result_ = _generatedRooms; return true;
                case "has_been_post_deserialized": result_ = HasBeenPostDeserialized; return true;
                case "id": result_ = InstanceID; return true;
                case "num_abilities": result_ = NumAbilities; return true;
                case "params": result_ = Params; return true;
                case "parent": result_ = Parent; return true;
                case "proto": result_ = Proto; return true;
                case "proto_dungeon": result_ = ProtoDungeon; return true;
                case "proto_room_list": result_ = ProtoRoomList; return true;
                case "queued_actions": result_ = QueuedActions; return true;
                case "remaining_time": result_ = RemainingTime_GetterSetter; return true;
                case "remove_time": result_ = RemoveTime_GetterSetter; return true;
                case "removing": result_ = Removing; return true;
                case "room_index": result_ = RoomIndex; return true;
                case "script_name": result_ = ScriptName; return true;
                case "sim": result_ = Sim; return true;
                case "started": result_ = Started; return true;
                case "stats": result_ = Stats; return true;
                case "tags": result_ = Tags; return true;
                case "token": result_ = Token; return true;
                case "used_consumables": result_ = UsedConsumables; return true;
                case "values": result_ = Values; return true;
                case "claimed_loot_ids": result_ = _claimedLootIDs; return true;
                case "generated": result_ = _generated; return true;
                default:
                    {
                        var v = Values.AsScriptInspectable();
                        if (v != null)
                        {
                            return v.ScriptTryGet(key_, out result_);
                        }
                        else
                        {
                            result_ = null;
                            return false;
                        }
                    }
            }
        }
        #endregion

        #region IScriptContainer

        #region Properties
        /// <summary>
        /// The name scripts use to refer to this object.
        /// </summary>
        override public string ScriptName { get { return "dungeon"; } }
        #endregion

        #endregion


        public ProtoDungeon ProtoDungeon
        {
            // Null when the proto is not a ProtoDungeon, because of the as cast.
            get { return Proto as ProtoDungeon; }
        }

        public DungeonRoom CurrentRoom
        {
            get { return _room; }
        }

        public int RoomIndex
        {
            get { return _roomIndex; }
        }

        /// <summary>
        /// Index -1 means not started. It becomes 0 when the first room is entered.
        /// </summary>
        public bool Started
        {
            get { return _roomIndex >= 0; }
        }

        /// <summary>
        /// With three rooms this becomes true once the index reaches 3. It is always false while
        /// the room list is null.
        /// </summary>
        public bool Completed
        {
            get { return _generatedRooms != null ? _roomIndex >= _generatedRooms.Count : false; }
        }

        public Character FriendCharacter
        {
            // Resolved through the script lookup chain, so it comes from whatever answers
            // "friend_character"; that key is not in this class's own table.
            get { return this.ScriptGetAs<Character>("friend_character"); }
        }

        public List<GeneratedDungeonRoom> ProtoRoomList
        {
            get { return _generatedRooms; }
        }

        public List<int> ClaimedLootIDs
        {
            get { return _claimedLootIDs; }
        }

        public RPGSim.BattleResult.DungeonStats Stats
        {
            get
            {
                // Rebuilt lazily after each "command_processed" event clears it, so readers see
                // figures computed after the latest command.
                if (_stats == null)
                {
                    _stats = new RPGSim.BattleResult.DungeonStats(this);
                }

                return _stats;
            }
        }

        /// <summary>
        /// Publishes StartDungeon first in every case. Only when the "allies" list is empty does it
        /// dispatch "spawn_allies" and "dungeon_start", then send "dungeon_start" to each
        /// character. This method does not change the room index, so Started is still false
        /// afterwards.
        /// </summary>
        public void Start()
        {
            if (Started)
            {
                throw new System.InvalidOperationException("Starting a dungeon that is already started");
            }

            Sim.Publish(new NamedEvent("StartDungeon", "new_dungeon", this));

            var allies = this.ScriptGetAs<IList>("allies");

            if (allies.Count == 0) {
                DispatchAction("spawn_allies", null);
                DispatchAction("dungeon_start", null);

                // Read only after the two dispatches above, so the list is taken in whatever state
                // those actions leave it.
                var characters = this.ScriptGetAs<IList<Character>>("characters");
                for (int i = 0; i < characters.Count; i++) {
                    var ch = characters[i];
                    ch.DispatchAction("dungeon_start", null);
                }
            }
        }

        protected override void InitEventHandlers(Dictionary<string, object> initParams_, bool create_)
        {
            base.InitEventHandlers(initParams_, create_);

            // Room completion drives room progression through OnEvent, and "command_processed" is
            // used only to invalidate the cached stats.
            Sim.AddSubscriber("room_finish", this, this);
            Sim.AddSubscriber("command_processed", this);
        }

        protected override void InitContext(Dictionary<string, object> initParams_, bool create_)
        {
            base.InitContext(initParams_, create_);

            // Registering itself here is what routes spawn effects evaluated in this context to
            // the Spawn method below.
            Context.Set("spawn_handler", this);
        }

        /// <summary>
        /// Allowed only before the first room, while the index is -1. Later transitions come from
        /// "room_finish" events, not from this method.
        /// </summary>
        public void Advance()
        {
            if (Started)
            {
                throw new System.InvalidOperationException("Started");
            }

            DoAdvance();
        }


        /// <summary>
        /// Trace with two rooms: index -1 becomes 0 and room 0 is created. A finish event removes
        /// room 0 and moves to 1, creating room 1. The next finish removes room 1 and moves to 2;
        /// Completed is now true, so "dungeon_finish" is dispatched and _room stays null. Any
        /// further call throws.
        /// </summary>
        private void DoAdvance()
        {
            if (Completed)
            {
                throw new System.InvalidOperationException("Advancing a dungeon that has already completed!");
            }

            // The old room is removed from the sim before the next one is made, so at most one
            // room object is live at a time.
            if (_room != null)
            {
                _room.RemoveFromSim();
                _room = null;
            }

            _roomIndex++;

            if (!Completed)
            {
                // Create room
                _room = new DungeonRoom(_generatedRooms[_roomIndex], this, _roomIndex);
                // Start runs after _room is assigned, so anything it triggers that reads
                // CurrentRoom already sees the new room.
                _room.Start();
            }
            else
            {
                DispatchAction("dungeon_finish");
            }
        }

        public override void OnEvent(IEventScope[] scopes_, Event event_)
        {
            // The base handles the event first. An event carrying both names only advances,
            // because of the else-if.
            base.OnEvent(scopes_, event_);

            if (event_.Names.Contains("room_finish"))
            {
                DoAdvance();
            } else if (event_.Names.Contains("command_processed")) {
                // Dropping the cache makes the next Stats read build a fresh DungeonStats.
                _stats = null;
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so only ExecuteAbilityCommand itself is handled. Any
        /// other command, including a subclass, is ignored without error.
        /// </summary>
        public void ProcessCommand(DungeonCommand command_)
        {
            var tp = command_.GetType();
            if (tp == typeof(ExecuteAbilityCommand))
            {
                // Find the ability and the target objects
                var cmd = (ExecuteAbilityCommand)command_;

                var ability = Sim.GetSimObjectByID(cmd.AbilityID) as Ability;
                if (ability == null)
                {
                    throw new System.InvalidOperationException("Unable to find ability " + cmd.AbilityID);
                }

                // Target IDs are resolved in order through the sim and handed to the ability under
                // the "targets" key.
                var targets = cmd.TargetIDs.BFSelect((int id) => Sim.GetSimObjectByID(id));
                Dictionary<string, object> ctx = new Dictionary<string, object>() { { "targets", targets } };
                // The same context dictionary is used for the check and the execution, so both see
                // identical targets.
                if (!ability.CanExecute(ctx, null)) {
                    throw new System.InvalidOperationException("Unable to execute " + ability.ToString());
                }

                ability.Execute(ctx);
            }
        }

        EVVONEX.PELMEVEL.Sim.SimObject Effects.SpawnEffect.Handler.Spawn(Schedule schedule_, object proto_, EVVONEX.PELMEVEL.Sim.SimObject parent_, Dictionary<string, object> params_)
        {
            SimObject obj = null;
            string name = string.Empty;

            // Unwrapped exactly once, so a gettable that returns another gettable falls through to
            // the type checks and fails there.
            if (proto_ is IGettable)
            {
                proto_ = ((IGettable)proto_).Get();
            }

            // A generated character whose Proto is null produces no object and no event, and the
            // method returns null.
            if (proto_ is GeneratedCharacter)
            {
                var proto = (GeneratedCharacter)proto_;

                if (proto.Proto != null)
                {
                    // Characters are always parented to this dungeon, whatever parent_ was passed.
                    obj = new Character(proto, this, params_);
                    name = proto.Proto.Name;
                }
            }
            else if (proto_ is ProtoCharacter)
            {
                var proto = (ProtoCharacter)proto_;

                obj = new Character(proto, this, params_);
                name = proto.Name;
            }
            else if (proto_ is ProtoSimObject)
            {
                var proto = (ProtoSimObject)proto_;

                // Only the generic branch uses the caller's parent_.
                obj = new SimObject(null, proto, parent_, null, params_);
                name = proto.Name;
            }
            else
            {
                throw new System.InvalidOperationException("unexpected proto type: " + proto_.GetType());
            }

            if (obj != null)
            {
                // The spawned object is stored under its own script name, then the caller's params
                // are merged in.
                var ctx = new Dictionary<string, object>() { { obj.ScriptName, obj } };

                if (params_ != null)
                    ctx.Merge(params_);

                // Two event names are published, one per script name and one per proto name. For a
                // proto named "Goblin" the second name would be "spawned_Goblin".
                Sim.Publish(new NamedEvent(new string[] { "spawned_" + obj.ScriptName, "spawned_" + name }, ctx),
                            this, obj);
            }
            return obj;
        }

        /// <summary>
        /// Out-of-range indexes are ignored silently. With the default three flags, only 0 to 2
        /// have any effect.
        /// </summary>
        public void SetConsumableUsed(int index) {
            if (index >= 0 && index < UsedConsumables.Count) {
                UsedConsumables[index] = true;
            }
        }

        ////////

        /// Persistent
        int _roomIndex = -1;
        DungeonRoom _room = null; // current room

        List<GeneratedDungeonRoom> _generatedRooms = null;

        /// <summary>
        /// Starts empty and is exposed to scripts as "claimed_loot_ids". This class itself never
        /// adds to it.
        /// </summary>
        List<int> _claimedLootIDs = new List<int>();
        /// <summary>
        /// Three flags, all false at first, set only through SetConsumableUsed. They are not part
        /// of this class's Serialize output.
        /// </summary>
        public List<bool> UsedConsumables = new List<bool> { false, false, false };

        /// Transient
        RPGSim.BattleResult.DungeonStats _stats = null;

    }
}
