/*
 * Builds a tree of generated simulation objects from a prototype and a parameter dictionary,
 * letting scripted effects rewrite the parameters and the generated result. Initialize links a
 * node to its parent and the shared root and takes the potential flag and random source from the
 * root. It then dispatches the params-modifying effect, merges in the prototype's params, calls
 * Generate to roll loot, and dispatches the modify-generated effect, Register on the root, and the
 * modify-root effect. Each effect runs on the node's own prototype, then on every ancestor's
 * prototype, then once on a modifier read from the script context. Scripts read fields by string
 * key, and serialization writes members by name, storing the prototype as its numeric ID.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Effects;
using EVVONEX.PELMEVEL.Sim;
using System;
using System.Collections.Generic;

namespace EVVONEX.PELMEVEL.RPG.Generated
{
    public class GeneratedSimObject : IBFSerializable, IBFSerializablePackageID, IScriptInspectable, RemoveEffect.Handler, IGenerationModifier
    {
        /// <summary>
        /// Context key under which Initialize looks up the external IGenerationModifier that
        /// receives every effect after the prototype chain.
        /// </summary>
        public static readonly string GENERATION_MODIFIER = "generation_modifier";
        
        /// <summary>
        /// Every node in one tree shares the same Root, and a root node points to itself (set in
        /// Initialize and again by AddChild).
        /// </summary>
        public GeneratedSimObject Root;
        public GeneratedSimObject Parent;
        public List<GeneratedSimObject> Children;
        public ProtoSimObject Proto;
        /// <summary>
        /// After Initialize this holds the caller params merged with the prototype params. Params
        /// is only a second name for this same field.
        /// </summary>
        public Dictionary<string, object> InitParams;
        public List<Dictionary<string, object>> Loot;
        public int ID;

        public Dictionary<string, object> Params { get { return InitParams; } set { InitParams = value; } }
        /// <summary>
        /// Read from the root's "potential" param and copied down to every descendant. When true,
        /// _rand stays null and Generate multiplies "chance" values instead of leaving them as
        /// given.
        /// </summary>
        protected bool _potential { get; private set; }
        protected EVVONEX.Core.Random _rand { get; private set; }

        public override string ToString()
        {
            return $"{this.GetType().Name} - {Proto?.Name ?? "<no proto>"}";
        }

        public string GeneratedParentPath
        {
            get
            {
                string result = string.Empty;
                if (Parent != null)
                {
                    result = Parent.GeneratedParentPath + ".";
                }
                return result + (Proto?.Name ?? (ScriptName + "<null>"));
            }
        }

        public virtual void Initialize(GeneratedSimObject parent_, ProtoSimObject proto_, Dictionary<string, object> params_, IScriptInspectable context_)
        {
            using (BFProfiler.UseSample($"Initialize {this.GetType().DeclarationName()}")) {
                if (proto_ == null)
                {
                    throw new ArgumentNullException($"{nameof(proto_)} == null: {GeneratedParentPath}");
                }
                Proto = proto_;
                Parent = parent_;
                // Root must be settled before the next two steps, because non-root nodes copy
                // potential and rand from it. Only a root reads them from params_, and
                // RemoveOrDefaultAs takes those keys out so they never reach the merged Params.
                Root = Parent != null ? Parent.Root : this;
                _potential = Root != this
                    ? Root._potential
                    : params_.RemoveOrDefaultAs<bool>("potential");
                // A root that is not potential uses a "rand" param if given, otherwise the "rand"
                // value of the script context.
                _rand = _potential
                    ? null
                    : Root != this
                        ? Root._rand
                        : params_.RemoveOrDefaultAs<EVVONEX.Core.Random>("rand", context_.ScriptGetOrDefault<EVVONEX.Core.Random>("rand"));
                // AddChild sets this node's Parent and Root again to the same values, and also
                // appends it to the parent's Children.
                if (Parent != null)
                {
                    Parent.AddChild(this);
                }

                // The wrapping context binds this object under four names. With ScriptName
                // "object" these are "this", "generated", "generated_object" and "object", so
                // effects and rolls can refer to it.
                Context context = new Context(context_);
                context.Set(new[] { "this", "generated", "generated_" + ScriptName, ScriptName }, this);
                IGenerationModifier modifier = context_.ScriptGetOrDefault<IGenerationModifier>(GENERATION_MODIFIER);
                // Runs before the prototype merge, so effects see only the caller's params. If no
                // effect writes into modified_params, the caller's dictionary passes through
                // unchanged.
                params_ = DispatchModifyGenerationParams(this, params_, context, modifier);
                
                // Generate reads Params, so the merge and sanitize must happen before it.
                Params = params_.Merged(Proto.Params, context);
                Simulation.SanitizeParams(Params);
                
                using (BFProfiler.UseSample($"Generate {this.GetType().DeclarationName()}"))
                {
                    Generate(context);
                }

                using (BFProfiler.UseSample($"Modify Generated{this.GetType().DeclarationName()}"))
                {
					// Runs after Generate so effects can inspect or change the rolled Loot.
					DispatchModifyGeneratedSimObject(this, context, modifier);
                }

                using (BFProfiler.UseSample($"Register{this.GetType().DeclarationName()}"))
                {
                    // Register is called on the root for each node, the root included, after that
                    // node has been generated.
                    Root.Register(this);
                }
                
                using (BFProfiler.UseSample($"Modify Root{this.GetType().DeclarationName()}"))
                {
					// Skipped entirely when the context holds no modifier. Here this node, not
					// Root, is passed as the value under the root keys.
					DispatchModifyGeneratedRoot(this, context, modifier);
                }
            }
        }

        /// <summary>
        /// Creates Children on first use and points the child at this node and its Root. Only the
        /// child itself is updated, not the child's own descendants.
        /// </summary>
        public virtual void AddChild(GeneratedSimObject child_)
        {
            Children = Children ?? new List<GeneratedSimObject>();
            Children.Add(child_);
            child_.Parent = this;
            child_.Root = Root;
        }

        /// <summary>
        /// Only drops the child from the list. Remove is what clears the child's Parent and Root.
        /// </summary>
        protected virtual void RemoveChild(GeneratedSimObject child_)
        {
            if (Children != null)
            {
                Children.Remove(child_);
            }
        }

        /// <summary>
        /// Empty hook, called on the root once for every node in the tree.
        /// </summary>
        protected virtual void Register(GeneratedSimObject genrated_)
        {
        }

        #region IBFSerializable
        
        public byte VERSION { get { return 0; } }
        string IBFSerializablePackageID.PackageID { get { return null; } }
	    
		/// <summary>
		/// The prototype is written as its numeric ID through _serializedProto, so Proto must be
		/// set. Other members are written only when non-null, or non-zero for ID, and an ID of 0
		/// stays at its default on reading.
		/// </summary>
		public void Serialize(IBFMemberSerializer serializer_)
		{
			serializer_.SerializeMember("_serializedProto", _serializedProto);
			if (Root != null)
				serializer_.SerializeMember("Root", Root);
			if (Parent != null)
				serializer_.SerializeMember("Parent", Parent);
			if (Children != null)
				serializer_.SerializeMember("Children", Children);
			if (InitParams != null)
				serializer_.SerializeMember("InitParams", InitParams);
			if (Loot != null)
				serializer_.SerializeMember("Loot", Loot);
			if (ID != default(int))
				serializer_.SerializeMember("ID", ID);

		}
		
		/// <summary>
		/// Unknown member names are ignored. A member named "Params" goes through MemberMigration,
		/// which stores it in InitParams, the field the Params property wraps.
		/// </summary>
		public void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "_serializedProto":
					_serializedProto = Convert.ToInt32(value_);
					break;
				case "Root":
					Root = (GeneratedSimObject)value_;
					break;
				case "Parent":
					Parent = (GeneratedSimObject)value_;
					break;
				case "Children":
					Children = (List<GeneratedSimObject>)value_;
					break;
				case "InitParams":
					InitParams = (Dictionary<string, object>)value_;
					break;
				case "Loot":
					Loot = (List<Dictionary<string, object>>)value_;
					break;
				case "ID":
					ID = Convert.ToInt32(value_);
					break;
                case "Params":
                    MemberMigration(version_, member_, value_);
                    break;
			}
		}
		
		public virtual void PostObjectDeserialize()
		{
		}

		public virtual void PreObjectSerialize()
		{
		}

		public virtual bool MemberDeserializationError(string member_, Exception exception_)
		{
			return false;
		}

		#endregion IBFSerializable

        #region IScriptInspectable
        /// <summary>
        /// ScriptGet, ScriptIsSet and ScriptTryGet share the same nine keys and must be changed
        /// together. An unknown key throws here, the message reading "&lt;null&gt;" for a null key.
        /// ScriptIsSet reports true for every listed key even when its value is null.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_?.ToString())
            {
                case "generated_children":
                    return Children;
                case "generated_parent":
                    return Parent;
                case "generated_root":
                    return Root;
                case "id":
                    return ID;
                case "loot":
                    return Loot;
                case "params":
                    return Params;
                case "potential":
                    return _potential;
                case "proto":
                    return Proto;
                case "rand":
                    return _rand;
                default:
                    throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
            }
        }
        
        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "generated_children":
                    return true;
                case "generated_parent":
                    return true;
                case "generated_root":
                    return true;
                case "id":
                    return true;
                case "loot":
                    return true;
                case "params":
                    return true;
                case "potential":
                    return true;
                case "proto":
                    return true;
                case "rand":
                    return true;
                default:
                    return false;
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "generated_children":
                    result_ = Children;
                    return true;
                case "generated_parent":
                    result_ = Parent;
                    return true;
                case "generated_root":
                    result_ = Root;
                    return true;
                case "id":
                    result_ = ID;
                    return true;
                case "loot":
                    result_ = Loot;
                    return true;
                case "params":
                    result_ = Params;
                    return true;
                case "potential":
                    result_ = _potential;
                    return true;
                case "proto":
                    result_ = Proto;
                    return true;
                case "rand":
                    result_ = _rand;
                    return true;
                default:
                    result_ = null;
                    return false;
            }
        }
        
		/// <summary>
		/// Forms the effect and context names, e.g. "object" gives effects "modify_object_params"
		/// and "modify_generated_object".
		/// </summary>
		public virtual string ScriptName { get { return "object"; } }
        #endregion

        /// <summary>
        /// Getting dereferences Proto. Setting looks the ID up in
        /// RPGData.LoadedData.ProtoSimObjects, so that data must be loaded before deserializing or
        /// calling TryInitFromDictionary.
        /// </summary>
        private int _serializedProto
        {
            get
            {
                return Proto.ProtoID;
            }
            set
            {
                Proto = RPGData.LoadedData.ProtoSimObjects[value];
            }
        }

        #region Migration
        
        public void MemberMigration(byte version_, string member_, object value_)
        {
            InitParams = (Dictionary<string, object>)value_;
        }
        
        #endregion
        
        /// <summary>
        /// Reads from the merged Params, so it is meaningful only after Initialize or
        /// TryInitFromDictionary has set them.
        /// </summary>
        public T Param<T>(string name_, T default_ = default(T))
        {
            return Params.GetOrDefaultAs(name_, default_);
        }

        public bool Flag(string name_)
        {
            return Param<bool>(name_, false);
        }
        
        /// <summary>
        /// For potential objects the stored "chance" becomes this node's chance times the parent's
        /// stored chance. For example, a parent at 0.5 and an own chance of 0.4 store 0.2, so
        /// chances compound down the tree.
        /// </summary>
        protected virtual void Generate(IScriptInspectable context_)
        {
            double chance = 1.0;
            if (_potential)
            {
                Params = Params ?? new Dictionary<string, object>();
                Params["chance"] = chance = Params.GetOrDefaultAs("chance", 1.0) * (Parent?.Params != null ? Parent.Params.GetOrDefaultAs("chance", 1.0) : 1.0);
            }

            // Rolling is skipped when the prototype has no "loot" table or when the
            // "generate_loot" param is false.
            RandomItem loot = Proto.Tables.GetOrDefault<string,RandomItem>("loot");
			if (loot != null && Params.GetOrDefaultAs("generate_loot", true))
            {
                Loot = loot.Roll(_rand, context_);
                if (Loot != null)
                {
                    for(int i=0;i<Loot.Count;i++)
                    {
                        Simulation.SanitizeParams(Loot[i]);
                        // Each rolled entry's chance is scaled by the node's chance, e.g. 0.2
                        // times 0.5 gives 0.1. Entries whose product is zero or negative are
                        // dropped, and i-- keeps the index on the entry that slid into place.
                        if (_potential)
                        {
                            double lootChance = chance * Loot[i].GetOrDefaultAs("chance", 1.0);
                            if (lootChance > 0)
                            {
                                Loot[i]["chance"] = lootChance;
                            }
                            else
                            {
                                Loot.RemoveAt(i--);
                            }
                        }
                    }
                }
            }

			// Caller-given loot is removed from Params so it is not kept twice. Copies of its
			// entries are appended after the rolled loot without sanitizing or chance scaling.
			List<Dictionary<string, object>> customLoot = Params.GetOrDefaultAs<List<Dictionary<string, object>>>("loot");
			Params.Remove("loot");
			if (customLoot != null)
			{
                customLoot = customLoot.BFSelect(HelperExtensions.CopyOrNull);
                if (Loot != null)
				{
                    Loot.AddRange(customLoot);
				}
				else
				{
					Loot = customLoot;
				}
			}
		}

		/// <summary>
		/// Writes only proto_id, params and loot. TryInitFromDictionary reads these same keys back.
		/// </summary>
		public virtual Dictionary<string, object> ToDictionary()
		{
			var result = new Dictionary<string, object> { ["proto_id"] = _serializedProto };
			if (Params != null) result["params"] = Params;
			if (Loot != null) result["loot"] = Loot;
			return result;
		}

		protected virtual bool TryInitFromDictionary(Dictionary<string, object> dictionary_)
		{
			// Accepts either a ProtoSimObject under "proto" or an ID under "proto_id". When both
			// are missing the ID is 0. An ID that is not loaded returns false before any field
			// changes.
			int protoId = dictionary_.GetOrDefaultAs<ProtoSimObject>("proto")?.ProtoID ?? dictionary_.GetOrDefaultAs<int>("proto_id");
			if (!RPGData.LoadedData.ProtoSimObjects.ContainsKey(protoId))
			{
				return false;
			}
			_serializedProto = protoId;
			Params = dictionary_.GetOrDefaultAs<Dictionary<string, object>>("params");
			Loot = dictionary_.GetOrDefaultAs<List<Dictionary<string,object>>>("loot");
			return true;
		}

        #region Control
        /// <summary>
        /// Detaches this node from its parent and clears its own links. Its Children keep pointing
        /// at it and at the former Root.
        /// </summary>
        public void Remove()
        {
            if (Parent != null)
            {
                Parent.RemoveChild(this);
            }
            Parent = null;
            Root = null;
        }
        #endregion

        /// <summary>
        /// The requested time and delay are ignored, and the node is removed at once.
        /// </summary>
        void RemoveEffect.Handler.Remove(IScriptInspectable context, DateTime? maybeSpecificTime, TimeSpan? maybeDelay)
        {
            Remove();
        }
		
		/// <summary>
		/// With ScriptName "object" the effect is "modify_object_params", and it receives
		/// "proto_object", "object_params" and an empty "modified_params" dictionary for effects to
		/// fill.
		/// </summary>
		public Dictionary<string, object> DispatchModifyGenerationParams(GeneratedSimObject generated_, Dictionary<string, object> inParams_, IScriptInspectable context_, IGenerationModifier modifier_)
		{
           Dictionary<string, object> modifiedParams = new Dictionary<string, object>();
            Dictionary<string, object> effectParams = new Dictionary<string, object>
            {
                ["proto_" + generated_.ScriptName] = generated_.Proto,
                [generated_.ScriptName + "_params"] = inParams_,
                ["modified_params"] = modifiedParams,
            };
            string effectName = "modify_" + generated_.ScriptName + "_params";
            ModifySimObjectGeneration(context_, effectName, effectParams, modifier_);
            return modifiedParams.Count > 0 ? modifiedParams.Merge(inParams_) : inParams_;
        }

        private void DispatchModifyGeneratedSimObject(GeneratedSimObject generated_, IScriptInspectable context_, IGenerationModifier modifier_)
        {
            string effectName = "modify_generated_" + generated_.ScriptName;
            Dictionary<string, object> effectParams = new Dictionary<string, object>
            {
                ["generated_" + generated_.ScriptName] = generated_,
            };
            ModifySimObjectGeneration(context_, effectName, effectParams, modifier_);
        }
        
        private void DispatchModifyGeneratedRoot(GeneratedSimObject root_, IScriptInspectable context_, IGenerationModifier modifier_)
        {
            if(modifier_ == null) return;
            
            string effectName = "modify_generated_root";
            Dictionary<string, object> effectParams = new Dictionary<string, object>
            {
                ["generated_root"] = root_,
                ["root"] = root_,
                ["generated_" + root_.ScriptName] = root_,
                [root_.ScriptName] = root_,
            };
            modifier_.ModifySimObjectGeneration(context_, effectName, effectParams);
        }
        
        /// <summary>
        /// Passes no modifier, so when a node's dispatch climbs through its ancestors, the external
        /// modifier is not invoked again at each level.
        /// </summary>
        public void ModifySimObjectGeneration(IScriptInspectable context_, string effectName_, Dictionary<string, object> params_)
        {
            ModifySimObjectGeneration(context_, effectName_, params_, null);
        }

        /// <summary>
        /// Order for a chain root, A, B starting at B: B's prototype effect, then A's, then the
        /// root's, then the modifier once. All of them share one params dictionary, so later
        /// effects see what earlier ones wrote.
        /// </summary>
        protected void ModifySimObjectGeneration(IScriptInspectable context_, string effectName_, Dictionary<string, object> params_, IGenerationModifier modifier_)
        {
            ProtoEffect effect = Proto.NamedEffects.GetOrDefault<string,ProtoEffect>(effectName_);
            if (effect != null)
            {
                effect.Execute(context_, params_);
            }

            if (Parent != null)
            {
                Parent.ModifySimObjectGeneration(context_, effectName_, params_);
            }

            if(modifier_ != null) 
            {
                modifier_.ModifySimObjectGeneration(context_, effectName_, params_);
            }
        }

	}
}
