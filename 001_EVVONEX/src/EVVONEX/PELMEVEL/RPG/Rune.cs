/*
 * Wraps a generated rune record so that it can live inside a Simulation and be read and written
 * from BFScript. Scripts reach it through the three IScriptInspectable lookups, which map fixed
 * snake_case keys to live wrappers, method handles or plain values, and send any other key on to
 * the rune's ValueCollection. Everything that touches the simulation (Context, Values and every
 * Script* wrapper) is built lazily on first read and then cached, so _sim must be set by a
 * Simulation-taking constructor or by PostDeserialize before any of them is read.
 */
namespace EVVONEX.PELMEVEL.RPG {
    using EVVONEX.PELMEVEL.Sim;
    using EVVONEX.Core;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Values;
    using System;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Collections;

    /// <summary>
    /// The rune data itself (Id, Proto, Rarity, modifiers, variances, Stars, Level, Origin) lives
    /// in the GeneratedRune base. This class adds the simulation link, the script context, the
    /// per-rune value collection and the script-facing accessors.
    /// </summary>
    [System.Serializable]
    [ScriptValueType(typeof(GeneratedRune), true)]
    public class Rune : GeneratedRune, IScriptInspectable {

        /// <summary>
        /// Leaves _sim null, so PostDeserialize must run before any simulation-dependent member is
        /// used.
        /// </summary>
        public Rune() {}

        public Rune(Simulation sim_) {
            this._sim = sim_;
        }

        /// <summary>
        /// Fills the base fields from the dictionary first and only then checks IsValid, so a bad
        /// dictionary ends in an InvalidDataException carrying InvalidMessage rather than in a
        /// half-filled rune.
        /// </summary>
        public Rune(Simulation sim_, System.Collections.IDictionary data_) : this(sim_) {
            this.FromDictionary(data_);
            if (!this.IsValid)
                throw new System.IO.InvalidDataException(this.InvalidMessage);
        }

        /// <summary>
        /// Builds the base part from an existing GeneratedRune, then attaches the simulation.
        /// </summary>
        public Rune(Simulation sim_, GeneratedRune rune_) : base(rune_) {
            this._sim = sim_;
        }

        /// <summary>
        /// The MethodInfo cache is static and shared by every Rune, but the ScriptFunction next to
        /// it is per instance because it is created for this object.
        /// </summary>
        private static System.Reflection.MethodInfo _ScriptMethod_ToGenerated_info_;
        private ScriptFunction _ScriptMethod_ToGenerated;
        private static System.Reflection.MethodInfo _ScriptMethod_CreateRune_info_;
        private ScriptFunction _ScriptMethod_CreateRune;

        private ScriptFunction ScriptMethod_ToGenerated {
            get {
                // base.GetType() still returns the runtime type, so the lookup runs against Rune's
                // public instance or static members, and it happens only once per process.
                _ScriptMethod_ToGenerated_info_ = _ScriptMethod_ToGenerated_info_ 
                    ?? base.GetType().GetMethod<System.Func<GeneratedRune>>("ToGenerated", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                this._ScriptMethod_ToGenerated = this._ScriptMethod_ToGenerated 
                    ?? ScriptFunction.Create(this, _ScriptMethod_ToGenerated_info_, true, false);
                return this._ScriptMethod_ToGenerated;
            }
        }

        private ScriptFunction ScriptMethod_CreateRune {
            get {
                // Same two-level caching as ScriptMethod_ToGenerated: one shared reflection
                // lookup, then one ScriptFunction per rune.
                _ScriptMethod_CreateRune_info_ = _ScriptMethod_CreateRune_info_ 
                    ?? base.GetType().GetMethod<System.Func<Simulation, Rune>>("CreateRune", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                this._ScriptMethod_CreateRune = this._ScriptMethod_CreateRune 
                    ?? ScriptFunction.Create(this, _ScriptMethod_CreateRune_info_, true, false);
                return this._ScriptMethod_CreateRune;
            }
        }

        /// <summary>
        /// The key is turned into a string with ToString, so a non-string key that prints as a
        /// known name still matches; a null key falls to the default branch. Data fields return
        /// their GetterSetter wrappers rather than raw values, so a script can write back through
        /// them.
        /// </summary>
        public object ScriptGet(object key_) {
            string key = (key_ != null) ? key_.ToString() : null;
            switch (key) {
                case "create_rune": return this.ScriptMethod_CreateRune;
                case "invalid_message": return this.InvalidMessage;
                case "is_valid": return this.IsValid;
                case "to_generated": return this.ScriptMethod_ToGenerated;
                case "values": return this.Values;
                case "id": return this.ScriptId;
                case "level": return this.ScriptLevel;
                case "origin": return this.ScriptOrigin;
                case "passive": return this.ScriptPassive;
                case "passive_variance": return this.ScriptPassiveVariance;
                case "primary_modifier": return this.ScriptPrimaryModifier;
                case "primary_variance": return this.ScriptPrimaryVariance;
                case "proto": return this.ScriptProto;
                case "rarity": return this.ScriptRarity;
                case "secondary_modifier0": return this.ScriptSecondaryModifier0;
                case "secondary_modifier1": return this.ScriptSecondaryModifier1;
                case "secondary_variance0": return this.ScriptSecondaryVariance0;
                case "secondary_variance1": return this.ScriptSecondaryVariance1;
                case "stars": return this.ScriptStars;
                // Like ScriptIsSet, this checks Values for null first, so an unknown key on a
                // proto without values returns null.
                default: return this.Values != null ? this.Values.AsScriptInspectable().ScriptGet(key_) : null;
            }
        }

        /// <summary>
        /// Every fixed key reports true even when its value is null, for example "values" on a
        /// proto with no Values; only keys that fall through depend on the collection.
        /// </summary>
        public bool ScriptIsSet(object key_) {
            string key = (key_ != null) ? key_.ToString() : null;
            switch (key) {
                case "create_rune": return true;
                case "invalid_message": return true;
                case "is_valid": return true;
                case "to_generated": return true;
                case "values": return true;
                case "id": return true;
                case "level": return true;
                case "origin": return true;
                case "passive": return true;
                case "passive_variance": return true;
                case "primary_modifier": return true;
                case "primary_variance": return true;
                case "proto": return true;
                case "rarity": return true;
                case "secondary_modifier0": return true;
                case "secondary_modifier1": return true;
                case "secondary_variance0": return true;
                case "secondary_variance1": return true;
                case "stars": return true;
                default: return this.Values != null && this.Values.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        /// <summary>
        /// Mirrors ScriptGet key for key. The difference is in the default branch: an unknown key
        /// that the collection can't inspect gives a null result and false instead of just null.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_) {
            string key = (key_ != null) ? key_.ToString() : null;
            switch (key) {
                case "create_rune": result_ = this.ScriptMethod_CreateRune; return true;
                case "invalid_message": result_ = this.InvalidMessage; return true;
                case "is_valid": result_ = this.IsValid; return true;
                case "to_generated": result_ = this.ScriptMethod_ToGenerated; return true;
                case "values": result_ = this.Values; return true;
                case "id": result_ = this.ScriptId; return true;
                case "level": result_ = this.ScriptLevel; return true;
                case "origin": result_ = this.ScriptOrigin; return true;
                case "passive": result_ = this.ScriptPassive; return true;
                case "passive_variance": result_ = this.ScriptPassiveVariance; return true;
                case "primary_modifier": result_ = this.ScriptPrimaryModifier; return true;
                case "primary_variance": result_ = this.ScriptPrimaryVariance; return true;
                case "proto": result_ = this.ScriptProto; return true;
                case "rarity": result_ = this.ScriptRarity; return true;
                case "secondary_modifier0": result_ = this.ScriptSecondaryModifier0; return true;
                case "secondary_modifier1": result_ = this.ScriptSecondaryModifier1; return true;
                case "secondary_variance0": result_ = this.ScriptSecondaryVariance0; return true;
                case "secondary_variance1": result_ = this.ScriptSecondaryVariance1; return true;
                case "stars": result_ = this.ScriptStars; return true;
                default: {
                    IScriptInspectable inspect = this.Values.AsScriptInspectable();
                    if (inspect != null) {
                        return inspect.ScriptTryGet(key_, out result_);
                    }
                    result_ = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// Built once, with the simulation's context as its only parent, and "rune" bound to this
        /// object so scripts run in this context can refer back to the rune. Reading it with _sim
        /// null throws.
        /// </summary>
        public Context Context {
            get {
                if (this._context == null) {
                    this._context = new Context(new object[] { this._sim.Context });
                    this._context.Set("rune", this);
                }
                return this._context;
            }
        }

        /// <summary>
        /// Not marked NonSerialized, but PostDeserialize overwrites it anyway, so callers should
        /// treat it as set only by a constructor or PostDeserialize.
        /// </summary>
        private Simulation _sim;
        /// <summary>
        /// Not kept through serialization; the getter rebuilds it on first use after load.
        /// </summary>
        [NonSerialized]
        private Context _context;
        /// <summary>
        /// Kept through Unity serialization, so values that were already initialized survive a save
        /// and load, and the getter does not initialize them again.
        /// </summary>
        [UnityEngine.SerializeField]
        private ValueCollection _values;

        /// <summary>
        /// Initialized from the proto's value definitions on first read, using this rune's Context,
        /// so Context and _sim must be usable at that point. If Proto.Values is null, no collection
        /// is made and every read returns null.
        /// </summary>
        public ValueCollection Values {
            get {
                if (this._values == null && this.Proto.Values != null) {
                    this._values = new ValueCollection();
                    this._values.Initialize(this.Proto.Values, this.Context, this._sim, null, null);
                }
                return this._values;
            }
        }

        /// <summary>
        /// Produces a new GeneratedRune built from this one, which drops the simulation link,
        /// context and script wrappers.
        /// </summary>
        public GeneratedRune ToGenerated() {
            return new GeneratedRune(this);
        }

        public string Name {
            get {
                // Reads through Proto.Category, so both must be non-null; a category whose
                // FriendlyName is "Fire" gives "Fire Rune".
                return this.Proto.Category.FriendlyName + " Rune";
            }
        }
        
        /// <summary>
        /// Each wrapper field below is NonSerialized and rebuilt on demand, because it holds
        /// lambdas and a scope from the current simulation.
        /// </summary>
        [NonSerialized]
        private GetterSetter<int> _scriptId;
        public GetterSetter<int> ScriptId {
            get {
                // The lambdas read and write the base property each time, so the wrapper always
                // shows the current Id rather than a value taken when it was built. The same
                // pattern repeats for every Script* property below.
                return this._scriptId ?? (this._scriptId = new GetterSetter<int>(() => this.Id, v => { 
                        this.Id = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<ProtoRune> _scriptProto;
        public GetterSetter<ProtoRune> ScriptProto {
            get {
                // Setting Proto through this wrapper does not reset the cached _values, which were
                // built from the previous proto's definitions.
                return this._scriptProto ?? (this._scriptProto = new GetterSetter<ProtoRune>(() => this.Proto, v => { 
                        this.Proto = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<RuneRarity> _scriptRarity;
        public GetterSetter<RuneRarity> ScriptRarity {
            get {
                return this._scriptRarity ?? (this._scriptRarity = new GetterSetter<RuneRarity>(() => this.Rarity, v => { 
                        this.Rarity = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<ProtoSimObject> _scriptPrimaryModifier;
        public GetterSetter<ProtoSimObject> ScriptPrimaryModifier {
            get {
                // The primary modifier and both secondary modifiers are exposed separately, each
                // paired with its own variance wrapper further down.
                return this._scriptPrimaryModifier ?? (this._scriptPrimaryModifier = new GetterSetter<ProtoSimObject>(() => this.PrimaryModifier, v => { 
                        this.PrimaryModifier = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<ProtoSimObject> _scriptSecondaryModifier0;
        public GetterSetter<ProtoSimObject> ScriptSecondaryModifier0 {
            get {
                return this._scriptSecondaryModifier0 ?? (this._scriptSecondaryModifier0 = new GetterSetter<ProtoSimObject>(() => this.SecondaryModifier0, v => { 
                        this.SecondaryModifier0 = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<ProtoSimObject> _scriptSecondaryModifier1;
        public GetterSetter<ProtoSimObject> ScriptSecondaryModifier1 {
            get {
                return this._scriptSecondaryModifier1 ?? (this._scriptSecondaryModifier1 = new GetterSetter<ProtoSimObject>(() => this.SecondaryModifier1, v => { 
                        this.SecondaryModifier1 = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<ProtoSimObject> _scriptPassive;
        public GetterSetter<ProtoSimObject> ScriptPassive {
            get {
                return this._scriptPassive ?? (this._scriptPassive = new GetterSetter<ProtoSimObject>(() => this.Passive, v => { 
                        this.Passive = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<int> _scriptPrimaryVariance;
        public GetterSetter<int> ScriptPrimaryVariance {
            get {
                // Variances are plain ints, read from and written to the base the same way as the
                // other wrappers.
                return this._scriptPrimaryVariance ?? (this._scriptPrimaryVariance = new GetterSetter<int>(() => this.PrimaryVariance, v => { 
                        this.PrimaryVariance = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<int> _scriptSecondaryVariance0;
        public GetterSetter<int> ScriptSecondaryVariance0 {
            get {
                return this._scriptSecondaryVariance0 ?? (this._scriptSecondaryVariance0 = new GetterSetter<int>(() => this.SecondaryVariance0, v => { 
                        this.SecondaryVariance0 = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<int> _scriptSecondaryVariance1;
        public GetterSetter<int> ScriptSecondaryVariance1 {
            get {
                return this._scriptSecondaryVariance1 ?? (this._scriptSecondaryVariance1 = new GetterSetter<int>(() => this.SecondaryVariance1, v => { 
                        this.SecondaryVariance1 = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<int> _scriptPassiveVariance;
        public GetterSetter<int> ScriptPassiveVariance {
            get {
                return this._scriptPassiveVariance ?? (this._scriptPassiveVariance = new GetterSetter<int>(() => this.PassiveVariance, v => { 
                        this.PassiveVariance = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<int> _scriptStars;
        /// <summary>
        /// Stars and Level are separate int wrappers, each tied to its own base property.
        /// </summary>
        public GetterSetter<int> ScriptStars {
            get {
                return this._scriptStars ?? (this._scriptStars = new GetterSetter<int>(() => this.Stars, v => { 
                        this.Stars = v;
                        }, this._sim.ValueScope, true));
            }
        }

        [NonSerialized]
        private GetterSetter<int> _scriptLevel;
        public GetterSetter<int> ScriptLevel {
            get {
                return this._scriptLevel ?? (this._scriptLevel = new GetterSetter<int>(() => this.Level, v => { 
                        this.Level = v;
                        }, this._sim.ValueScope, true));
            }
        }
        
        [NonSerialized]
        private GetterSetter<byte> _scriptOrigin;
        /// <summary>
        /// Origin is a byte on the base, so a script value written through this wrapper has to fit
        /// in 0 to 255.
        /// </summary>
        public GetterSetter<byte> ScriptOrigin {
            get {
                return this._scriptOrigin ?? (this._scriptOrigin = new GetterSetter<byte>(() => this.Origin, v => { 
                        this.Origin = v;
                        }, this._sim.ValueScope, true));
            }
        }
        
        /// <summary>
        /// Gives each range key a position in one flat sequence; the primary table also covers both
        /// secondary pairs, so "max_secondaries_0" is 3 here but 1 in secondaryRangeIndices.
        /// </summary>
        private static Dictionary<string, int> primaryRangeIndices = 
            new Dictionary<string, int>() {{"min_primary",0}, {"max_primary",1},{"min_secondaries_0",2}, {"max_secondaries_0",3}, {"min_secondaries_1",4}, {"max_secondaries_1",5}};
        private static Dictionary<string, int> secondaryRangeIndices = 
            new Dictionary<string, int>() {{"min_secondaries_0",0}, {"max_secondaries_0",1}, {"min_secondaries_1",2}, {"max_secondaries_1",3}};
        /// <summary>
        /// The passive pair has its own table, starting again at 0.
        /// </summary>
        private static Dictionary<string, int> passiveRangeIndices = 
            new Dictionary<string, int>() {{"min_passives",0}, {"max_passives",1}};
        
        /// <summary>
        /// Called after loading to attach the live simulation. Context and wrappers are not rebuilt
        /// here; they appear lazily on first use. The return value is the rune's own validity
        /// check, which is left for the caller to act on.
        /// </summary>
        public bool PostDeserialize(Simulation sim_) {
            this._sim = sim_;
            return this.IsValid;
        }
    }
}
