/*
 * Base template from which every sim object is generated and instantiated. Proto data fills the
 * fields through their ProtoSchema paths. Generate builds the generated form through a virtual
 * factory that subclasses override, and Instantiate builds the live SimObject and can schedule its
 * removal. Scripts read a proto through ScriptGet, ScriptIsSet and ScriptTryGet. TryGetMember maps
 * fixed snake_case keys to fields, and any other key is looked up in Params, where an Expression
 * found is evaluated before it is returned. Serialize writes only the members that are set, after
 * the base, and Deserialize reads them back by name.
 */
using System;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.RPG.Generated;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
	/// <summary>
	/// Template of a sim object: its values, tables, abilities, actions, children, handlers and
	/// look. Script keys it does not know fall through to Params (_scriptDefault).
	/// </summary>
	[ProtoName("sim_object")]
	[RecursiveImport(true)]
	public class ProtoSimObject : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
	{
		/// <summary>
		/// The protos a child slot is created from.
		/// </summary>
		public class ProtoChildList : ProtoObject, IBFSerializable, IBFSerializablePackageID
		{
			/// <summary>
			/// Each child element of the slot is one proto, kept in order.
			/// </summary>
			[ProtoSchema(".*", Parse.As.Type)]
			public List<ProtoSimObject> Children;

			public byte VERSION { get { return 0; } }
			string IBFSerializablePackageID.PackageID { get { return null; } }

			public override void Serialize(IBFMemberSerializer serializer_)
			{
				if (Children != null) serializer_.SerializeMember("Children", Children);
			}

			public override void Deserialize(byte version_, string member_, object value_)
			{
				if (member_ == "Children") Children = (List<ProtoSimObject>)value_;
			}

			public override object ScriptGet(object key_) { return Children.AsScriptInspectable()?.ScriptGet(key_); }
			/// <summary>
			/// Script access is delegated to the list. ScriptIsSet and ScriptTryGet give false
			/// while Children is null.
			/// </summary>
			public override bool ScriptIsSet(object key_) { return Children != null && Children.AsScriptInspectable().ScriptIsSet(key_); }
			public override bool ScriptTryGet(object key_, out object result_)
			{
				// result_ is assigned first, so the out value is null whenever the lookup fails.
				result_ = null;
				return Children != null && Children.AsScriptInspectable().ScriptTryGet(key_, out result_);
			}
		}

		[ProtoSchema("@name", Parse.As.String)]
		public string Name;
		[ProtoSchema("@id", Parse.As.Type)]
		public int ProtoID;
		[ProtoSchema("@script_name", Parse.As.String)]
		public string ScriptName;
		[ProtoSchema(".params@*", Parse.As.Type)]
		public Dictionary<string, Expression> Params;
		[ProtoSchema("@persisted_params", Parse.As.Type)]
		public List<string> PersistedParams;
		[ProtoSchema(".values", Parse.As.Type)]
		public ProtoValueCollection Values;
		[ProtoSchema(".proto_values", Parse.As.Type)]
		public ProtoValueCollection ProtoValues;
		[ProtoSchema(".tables.*", Parse.As.Type)]
		public Dictionary<string, RandomItem> Tables;
		[ProtoSchema(".effects.*", Parse.As.Type)]
		public Dictionary<string, ProtoEffect> NamedEffects;
		[ProtoSchema(".abilities.*", Parse.As.Type)]
		public List<ProtoAbility> Abilities;
		[ProtoSchema(".actions.*", Parse.As.Type)]
		public Dictionary<string, ProtoAction> Actions;
		[ProtoSchema(".default_action_handler", Parse.As.Type)]
		public ProtoAction DefaultActionHandler;
		[ProtoSchema("@dispatch_parent_actions", Parse.As.Type)]
		public Expression DispatchParentActions;
		[ProtoSchema(".children.*", Parse.As.Type)]
		public Dictionary<string, ProtoChildList> Children;
		[ProtoSchema(".components.*", Parse.As.Type)]
		public List<ProtoSimObject> Components;
		[ProtoSchema(".events", Parse.As.Type)]
		public ProtoActionHandlers EventHandlers;
		[ProtoSchema(".requirements.*", Parse.As.Type)]
		public List<Requirement> Requirements;
		[ProtoSchema("@tags", Parse.As.Type)]
		public TagCollection Tags;
		[ProtoSchema(".ux", Parse.As.Type)]
		public ProtoUX UX;
		[ProtoSchema(".create", Parse.As.Type)]
		public ProtoEffect Create;
		[ProtoSchema(".remove", Parse.As.Type)]
		public ProtoEffect Remove;
		[ProtoSchema(".child_added", Parse.As.Type)]
		public ProtoEffect ChildAdded;
		[ProtoSchema(".child_removed", Parse.As.Type)]
		public ProtoEffect ChildRemoved;

		public byte VERSION { get { return 0; } }
		string IBFSerializablePackageID.PackageID { get { return null; } }

		/// <summary>
		/// Where unknown script keys are looked up.
		/// </summary>
		protected object _scriptDefault { get { return Params; } }

		/// <summary>
		/// The declared param name_ evaluated in context_; default_ when not declared.
		/// </summary>
		public T Param<T>(string name_, IScriptInspectable context_, T default_ = default(T))
		{
			Expression exp;
			// When Params is null or the name is missing, default_ is returned without evaluating
			// anything. Otherwise default_ is also passed on to EvaluateAs.
			return Params != null && Params.TryGetValue(name_, out exp) ? exp.EvaluateAs(context_, default_) : default_;
		}

		/// <summary>
		/// Builds the generated form of this proto under parent_ (rolls, modifiers, loot).
		/// </summary>
		public GeneratedSimObject Generate(IScriptInspectable context_, GeneratedSimObject parent_, Dictionary<string, object> params_)
		{
			// The virtual factory picks the subclass's type, for example GeneratedCharacter for a
			// ProtoCharacter. Initialize then receives the parent, this proto, the params and the
			// context.
			var generated = Generate();
			// A null params_ becomes an empty dictionary, so Initialize never receives null from
			// this path.
			generated.Initialize(parent_, this, params_ ?? new Dictionary<string, object>(), context_);
			return generated;
		}

		protected virtual GeneratedSimObject Generate()
		{
			return new GeneratedSimObject();
		}

		/// <summary>
		/// Creates the live sim object for this proto under parent_; with a lifetime, the sim
		/// removes it when that has passed.
		/// </summary>
		public virtual SimObject Instantiate(SimObject parent_, Simulation sim_, Dictionary<string, object> params_, TimeSpan? lifetime_ = null)
		{
			var simObject = new SimObject(null, this, parent_, sim_, params_);
			// Removal is queued at sim_.Now plus the lifetime: with Now at 10 s and a 5 s
			// lifetime, the object is removed at 15 s. Without a sim, lifetime_ is ignored.
			if (lifetime_ != null && sim_ != null) sim_.QueueCommand(new Simulation.RemoveSimObjectCommand(simObject, sim_.Now + lifetime_.Value));
			return simObject;
		}

		public override string ToString()
		{
			// Falls back to the base text when Name is null.
			return Name ?? base.ToString();
		}

		public override void Serialize(IBFMemberSerializer serializer_)
		{
			base.Serialize(serializer_);
			if (Name != null) serializer_.SerializeMember("Name", Name);
			// A ProtoID of 0 is not written, so it loads back as 0.
			if (ProtoID != 0) serializer_.SerializeMember("ProtoID", ProtoID);
			if (ScriptName != null) serializer_.SerializeMember("ScriptName", ScriptName);
			if (Params != null) serializer_.SerializeMember("Params", Params);
			if (PersistedParams != null) serializer_.SerializeMember("PersistedParams", PersistedParams);
			if (Values != null) serializer_.SerializeMember("Values", Values);
			if (ProtoValues != null) serializer_.SerializeMember("ProtoValues", ProtoValues);
			if (Tables != null) serializer_.SerializeMember("Tables", Tables);
			if (NamedEffects != null) serializer_.SerializeMember("NamedEffects", NamedEffects);
			if (Abilities != null) serializer_.SerializeMember("Abilities", Abilities);
			if (Actions != null) serializer_.SerializeMember("Actions", Actions);
			if (DefaultActionHandler != null) serializer_.SerializeMember("DefaultActionHandler", DefaultActionHandler);
			if (DispatchParentActions != null) serializer_.SerializeMember("DispatchParentActions", DispatchParentActions);
			if (Children != null) serializer_.SerializeMember("Children", Children);
			if (Components != null) serializer_.SerializeMember("Components", Components);
			if (EventHandlers != null) serializer_.SerializeMember("EventHandlers", EventHandlers);
			if (Requirements != null) serializer_.SerializeMember("Requirements", Requirements);
			// A set has no BF form of its own: the tags go as a list.
			if (Tags != null) serializer_.SerializeMember("Tags", new List<string>(Tags));
			if (UX != null) serializer_.SerializeMember("UX", UX);
			if (Create != null) serializer_.SerializeMember("Create", Create);
			if (Remove != null) serializer_.SerializeMember("Remove", Remove);
			if (ChildAdded != null) serializer_.SerializeMember("ChildAdded", ChildAdded);
			if (ChildRemoved != null) serializer_.SerializeMember("ChildRemoved", ChildRemoved);
		}

		public override void Deserialize(byte version_, string member_, object value_)
		{
			switch (member_)
			{
				case "Name": Name = (string)value_; break;
				case "ProtoID": ProtoID = Convert.ToInt32(value_); break;
				case "ScriptName": ScriptName = (string)value_; break;
				case "Params": Params = (Dictionary<string, Expression>)value_; break;
				case "PersistedParams": PersistedParams = (List<string>)value_; break;
				case "Values": Values = (ProtoValueCollection)value_; break;
				case "ProtoValues": ProtoValues = (ProtoValueCollection)value_; break;
				case "Tables": Tables = (Dictionary<string, RandomItem>)value_; break;
				case "NamedEffects": NamedEffects = (Dictionary<string, ProtoEffect>)value_; break;
				case "Abilities": Abilities = (List<ProtoAbility>)value_; break;
				case "Actions": Actions = (Dictionary<string, ProtoAction>)value_; break;
				case "DefaultActionHandler": DefaultActionHandler = (ProtoAction)value_; break;
				case "DispatchParentActions": DispatchParentActions = (Expression)value_; break;
				case "Children": Children = (Dictionary<string, ProtoChildList>)value_; break;
				case "Components": Components = (List<ProtoSimObject>)value_; break;
				case "EventHandlers": EventHandlers = (ProtoActionHandlers)value_; break;
				case "Requirements": Requirements = (List<Requirement>)value_; break;
				// Builds a new TagCollection from the saved list, replacing any earlier tags.
				case "Tags": Tags = new TagCollection(); foreach (var tag in (List<string>)value_) Tags.Add(tag); break;
				case "UX": UX = (ProtoUX)value_; break;
				case "Create": Create = (ProtoEffect)value_; break;
				case "Remove": Remove = (ProtoEffect)value_; break;
				case "ChildAdded": ChildAdded = (ProtoEffect)value_; break;
				case "ChildRemoved": ChildRemoved = (ProtoEffect)value_; break;
				// Names not listed here go to the base.
				default: base.Deserialize(version_, member_, value_); break;
			}
		}

		/// <summary>
		/// The script keys of the members above; false for a key not listed.
		/// </summary>
		protected bool TryGetMember(string key_, out object result_)
		{
			// A null key matches no case and falls through to false.
			switch (key_)
			{
				case "abilities": result_ = Abilities; return true;
				case "actions": result_ = Actions; return true;
				case "child_added": result_ = ChildAdded; return true;
				case "child_removed": result_ = ChildRemoved; return true;
				case "children": result_ = Children; return true;
				case "components": result_ = Components; return true;
				case "create": result_ = Create; return true;
				case "default_action_handler": result_ = DefaultActionHandler; return true;
				case "dispatch_parent_actions": result_ = DispatchParentActions; return true;
				case "events": result_ = EventHandlers; return true;
				case "name": result_ = Name; return true;
				case "named_effects": result_ = NamedEffects; return true;
				case "params": result_ = Params; return true;
				case "persisted_params": result_ = PersistedParams; return true;
				case "proto_id": result_ = ProtoID; return true;
				case "proto_values": result_ = ProtoValues; return true;
				case "remove": result_ = Remove; return true;
				case "requirements": result_ = Requirements; return true;
				case "script_name": result_ = ScriptName; return true;
				case "tables": result_ = Tables; return true;
				case "tags": result_ = Tags; return true;
				case "ux": result_ = UX; return true;
				case "values": result_ = Values; return true;
			}
			result_ = null;
			return false;
		}

		public override object ScriptGet(object key_)
		{
			object result;
			// Members win over params of the same name. Any other key gives what the Params
			// inspectable returns, passed through ParamValue.
			return TryGetMember(key_?.ToString(), out result) ? result : ParamValue(_scriptDefault.AsScriptInspectable()?.ScriptGet(key_));
		}

		/// <summary>
		/// A param read by a script gives its value, as Param gives it (evaluated on this proto).
		/// </summary>
		object ParamValue(object param_)
		{
			var exp = param_ as Expression;
			// Values that are not expressions are returned unchanged.
			return exp != null ? exp.Evaluate(this) : param_;
		}

		public override bool ScriptIsSet(object key_)
		{
			object result;
			// True for every member key, even one whose field is null, because TryGetMember
			// reports every listed key as found.
			return TryGetMember(key_?.ToString(), out result) || (_scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_));
		}

		public override bool ScriptTryGet(object key_, out object result_)
		{
			// The key is turned into a string only for the member lookup; Params is asked with the
			// original key_.
			if (TryGetMember(key_?.ToString(), out result_)) return true;
			var script = _scriptDefault.AsScriptInspectable();
			if (script == null || !script.ScriptTryGet(key_, out result_)) return false;
			// A param found here is returned as its evaluated value, the same value ScriptGet
			// gives for that key.
			result_ = ParamValue(result_);
			return true;
		}
	}
}
