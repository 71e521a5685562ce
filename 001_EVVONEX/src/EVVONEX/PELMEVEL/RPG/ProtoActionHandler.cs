/*
 * Holds one action handler prototype: it adds three script expressions (Event, Scope and
 * SubscribeIf) to what it inherits from ProtoAction and exposes all of it to two consumers. The
 * binary serializer drives Serialize and Deserialize, which pair up by member name; each writes or
 * reads its own members and leaves every other name to the base. Script code reads the object
 * through ScriptGet, ScriptIsSet and ScriptTryGet, which share one table of snake_case keys and
 * pass any other key to _scriptDefault. Three ScriptFunction wrappers, each built on first use,
 * let scripts receive ScriptCanExecute, ScriptMeetActionReqs and ScriptGetCosts as callable
 * values.
 */
namespace EVVONEX.PELMEVEL.RPG
{
  using System;
  using System.Reflection;
  using EVVONEX.Core;
  using EVVONEX.Core.BFScript;
  using EVVONEX.Core.Serialization;
  using EVVONEX.Core.Values;
  using EVVONEX.PELMEVEL.ProtoData;

  /// <summary>
  /// Inherited members such as Abilities, Actions, Costs and EventHandlers reach scripts through
  /// this class's key table, next to the three fields declared below.
  /// </summary>
  [RecursiveImport(true)]
  public class ProtoActionHandler : ProtoAction, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
  {
    /// <summary>
    /// Any of the three expressions may be null. Serialize skips a null one, while ScriptIsSet and
    /// ScriptTryGet still report its key as present.
    /// </summary>
    [ProtoSchema("@event", Parse.As.Type)]
    public Expression Event;
    [ProtoSchema("@scope", Parse.As.Type)]
    public Expression Scope;
    [ProtoSchema("@subscribe_if", Parse.As.Type)]
    public Expression SubscribeIf;
    
    /// <summary>
    /// Version 0 is the only format this class writes. Deserialize receives the stored version but
    /// does not branch on it, and only forwards it to the base for inherited members.
    /// </summary>
    public byte VERSION { get { return 0; } }

    /// <summary>
    /// Because this property is implemented explicitly, the null package ID is reachable only
    /// through an IBFSerializablePackageID reference.
    /// </summary>
    string IBFSerializablePackageID.PackageID { get { return null; } }

    public void Serialize(IBFMemberSerializer serializer_)
    {
      // The base writes its members first. The names written below must match the case labels in
      // Deserialize exactly, or the value is silently left unread on load.
      base.Serialize(serializer_);
      // A null member is omitted entirely, so Deserialize is never called for it and the field
      // stays unassigned after loading.
      if (Event != null)
        serializer_.SerializeMember("Event", Event, null, false);
      if (Scope != null)
        serializer_.SerializeMember("Scope", Scope, null, false);
      if (SubscribeIf != null)
        serializer_.SerializeMember("SubscribeIf", SubscribeIf, null, false);
    }

    /// <summary>
    /// Called once per stored member. A value stored under one of these names that is not an
    /// Expression makes the cast throw InvalidCastException, while a null value casts without
    /// error.
    /// </summary>
    public void Deserialize(byte version_, string member_, object value_)
    {
      switch (member_)
      {
        case "Event":
          Event = (Expression)value_;
          break;
        case "Scope":
          Scope = (Expression)value_;
          break;
        case "SubscribeIf":
          SubscribeIf = (Expression)value_;
          break;
        // Every name not listed, including all those written by base.Serialize, goes to the base
        // so inherited members load too.
        default:
          base.Deserialize(version_, member_, value_);
          break;
      }
    }

    /// <summary>
    /// Keys are matched by their ToString text, so a non-string key whose text equals an entry
    /// still matches. A null key matches no case and falls to default. Several keys differ from
    /// their member names: for example, events returns EventHandlers and multiple_targets returns
    /// AllowMultipleTargets.
    /// </summary>
    public object ScriptGet(object key_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "abilities":
          return Abilities;
        case "action_requirement":
          return ActionRequirement;
        case "actions":
          return Actions;
        case "base":
          return Base;
        case "can_execute":
          // Returns a callable ScriptFunction wrapping ScriptCanExecute instead of a computed
          // result. The get_costs and meet_action_reqs keys work the same way.
          return ScriptMethod_ScriptCanExecute;
        case "child_added":
          return ChildAdded;
        case "child_removed":
          return ChildRemoved;
        case "children":
          return Children;
        case "components":
          return Components;
        case "costs":
          return Costs;
        case "create":
          return Create;
        case "default_action_handler":
          return DefaultActionHandler;
        case "dispatch":
          return Dispatch;
        case "dispatch_parent_actions":
          return DispatchParentActions;
        case "effects":
          return Effects;
        case "event":
          return Event;
        case "events":
          return EventHandlers;
        case "get_costs":
          return ScriptMethod_ScriptGetCosts;
        case "meet_action_reqs":
          return ScriptMethod_ScriptMeetActionReqs;
        case "multiple_targets":
          return AllowMultipleTargets;
        case "name":
          return Name;
        case "named_effects":
          return NamedEffects;
        case "params":
          return Params;
        case "persisted_params":
          return PersistedParams;
        case "proto_id":
          return ProtoID;
        case "proto_values":
          return ProtoValues;
        case "remove":
          return Remove;
        case "requirements":
          return Requirements;
        case "scope":
          return Scope;
        case "script_name":
          return ScriptName;
        case "subscribe_if":
          return SubscribeIf;
        case "tables":
          return Tables;
        case "tags":
          return Tags;
        case "target_requirement":
          return TargetRequirement;
        case "ux":
          return UX;
        case "values":
          return Values;
        default:
          // Keys not in the table go to whatever _scriptDefault exposes as IScriptInspectable.
          // When that view is null, the result is null.
          return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
      }
    }

    /// <summary>
    /// Every key in the table counts as set whatever its value, so a null Event is still set. This
    /// key list is kept identical to the ones in ScriptGet and ScriptTryGet.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "abilities":
          return true;
        case "action_requirement":
          return true;
        case "actions":
          return true;
        case "base":
          return true;
        case "can_execute":
          return true;
        case "child_added":
          return true;
        case "child_removed":
          return true;
        case "children":
          return true;
        case "components":
          return true;
        case "costs":
          return true;
        case "create":
          return true;
        case "default_action_handler":
          return true;
        case "dispatch":
          return true;
        case "dispatch_parent_actions":
          return true;
        case "effects":
          return true;
        case "event":
          return true;
        case "events":
          return true;
        case "get_costs":
          return true;
        case "meet_action_reqs":
          return true;
        case "multiple_targets":
          return true;
        case "name":
          return true;
        case "named_effects":
          return true;
        case "params":
          return true;
        case "persisted_params":
          return true;
        case "proto_id":
          return true;
        case "proto_values":
          return true;
        case "remove":
          return true;
        case "requirements":
          return true;
        case "scope":
          return true;
        case "script_name":
          return true;
        case "subscribe_if":
          return true;
        case "tables":
          return true;
        case "tags":
          return true;
        case "target_requirement":
          return true;
        case "ux":
          return true;
        case "values":
          return true;
        default:
          // Other keys count as set only when _scriptDefault is non-null and its inspectable view
          // reports them set.
          return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
      }
    }

    /// <summary>
    /// Uses the same table as ScriptGet, but returns true for every table key even when the member
    /// is null. This lets a caller tell a known member holding null from an unknown key.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "abilities":
          result_ = Abilities;
          return true;
        case "action_requirement":
          result_ = ActionRequirement;
          return true;
        case "actions":
          result_ = Actions;
          return true;
        case "base":
          result_ = Base;
          return true;
        case "can_execute":
          result_ = ScriptMethod_ScriptCanExecute;
          return true;
        case "child_added":
          result_ = ChildAdded;
          return true;
        case "child_removed":
          result_ = ChildRemoved;
          return true;
        case "children":
          result_ = Children;
          return true;
        case "components":
          result_ = Components;
          return true;
        case "costs":
          result_ = Costs;
          return true;
        case "create":
          result_ = Create;
          return true;
        case "default_action_handler":
          result_ = DefaultActionHandler;
          return true;
        case "dispatch":
          result_ = Dispatch;
          return true;
        case "dispatch_parent_actions":
          result_ = DispatchParentActions;
          return true;
        case "effects":
          result_ = Effects;
          return true;
        case "event":
          result_ = Event;
          return true;
        case "events":
          result_ = EventHandlers;
          return true;
        case "get_costs":
          result_ = ScriptMethod_ScriptGetCosts;
          return true;
        case "meet_action_reqs":
          result_ = ScriptMethod_ScriptMeetActionReqs;
          return true;
        case "multiple_targets":
          result_ = AllowMultipleTargets;
          return true;
        case "name":
          result_ = Name;
          return true;
        case "named_effects":
          result_ = NamedEffects;
          return true;
        case "params":
          result_ = Params;
          return true;
        case "persisted_params":
          result_ = PersistedParams;
          return true;
        case "proto_id":
          result_ = ProtoID;
          return true;
        case "proto_values":
          result_ = ProtoValues;
          return true;
        case "remove":
          result_ = Remove;
          return true;
        case "requirements":
          result_ = Requirements;
          return true;
        case "scope":
          result_ = Scope;
          return true;
        case "script_name":
          result_ = ScriptName;
          return true;
        case "subscribe_if":
          result_ = SubscribeIf;
          return true;
        case "tables":
          result_ = Tables;
          return true;
        case "tags":
          result_ = Tags;
          return true;
        case "target_requirement":
          result_ = TargetRequirement;
          return true;
        case "ux":
          result_ = UX;
          return true;
        case "values":
          result_ = Values;
          return true;
        default:
          // For an unknown key, both the answer and the result come from _scriptDefault's view.
          // With no view, the method returns false and a null result.
          IScriptInspectable default_ = _scriptDefault.AsScriptInspectable();
          if (default_ != null)
            return default_.ScriptTryGet(key_, out result_);
          result_ = null;
          return false;
      }
    }

    #region ScriptMethods
    /// <summary>
    /// A static array holding one null entry, shared by all instances and passed to
    /// ScriptFunction.Create as the default parameters.
    /// </summary>
    private static readonly object[] _ScriptMethod_ScriptCanExecute_default_params_ = new object[1];
    /// <summary>
    /// This cache is static, so the reflection lookup runs on the first access from any instance
    /// and every later instance reuses the result.
    /// </summary>
    private static System.Reflection.MethodInfo _ScriptMethod_ScriptCanExecute_info_;
    /// <summary>
    /// Per-instance cache of the ScriptFunction bound to this object. It is built on the first read
    /// of the property and returned unchanged afterwards.
    /// </summary>
    private ScriptFunction _ScriptMethod_ScriptCanExecute;
    private ScriptFunction ScriptMethod_ScriptCanExecute
    {
      get
      {
        // Looks the method up by name among public instance members, including inherited ones,
        // using the Func type argument that names its parameter and return types.
        _ScriptMethod_ScriptCanExecute_info_ = _ScriptMethod_ScriptCanExecute_info_ ?? GetType().GetMethod<Func<IScriptInspectable, Expression, bool>>("ScriptCanExecute", BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
        _ScriptMethod_ScriptCanExecute = _ScriptMethod_ScriptCanExecute ?? ScriptFunction.Create(this, _ScriptMethod_ScriptCanExecute_info_, _ScriptMethod_ScriptCanExecute_default_params_, false, false);
        return _ScriptMethod_ScriptCanExecute;
      }
    }

    /// <summary>
    /// Same two-level caching as the can_execute wrapper, here for ScriptMeetActionReqs with the
    /// same Func shape.
    /// </summary>
    private static readonly object[] _ScriptMethod_ScriptMeetActionReqs_default_params_ = new object[1];
    private static System.Reflection.MethodInfo _ScriptMethod_ScriptMeetActionReqs_info_;
    private ScriptFunction _ScriptMethod_ScriptMeetActionReqs;
    private ScriptFunction ScriptMethod_ScriptMeetActionReqs
    {
      get
      {
        _ScriptMethod_ScriptMeetActionReqs_info_ = _ScriptMethod_ScriptMeetActionReqs_info_ ?? GetType().GetMethod<Func<IScriptInspectable, Expression, bool>>("ScriptMeetActionReqs", BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
        _ScriptMethod_ScriptMeetActionReqs = _ScriptMethod_ScriptMeetActionReqs ?? ScriptFunction.Create(this, _ScriptMethod_ScriptMeetActionReqs_info_, _ScriptMethod_ScriptMeetActionReqs_default_params_, false, false);
        return _ScriptMethod_ScriptMeetActionReqs;
      }
    }

    private static readonly object[] _ScriptMethod_ScriptGetCosts_default_params_ = new object[1];
    private static System.Reflection.MethodInfo _ScriptMethod_ScriptGetCosts_info_;
    private ScriptFunction _ScriptMethod_ScriptGetCosts;
    private ScriptFunction ScriptMethod_ScriptGetCosts
    {
      get
      {
        // Differs from the other two wrappers only in the return type named in the Func argument,
        // which is a list of Cost.Data.
        _ScriptMethod_ScriptGetCosts_info_ = _ScriptMethod_ScriptGetCosts_info_ ?? GetType().GetMethod<Func<IScriptInspectable, Expression, System.Collections.Generic.List<PELMEVEL.ProtoData.Cost.Data>>>("ScriptGetCosts", BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance);
        _ScriptMethod_ScriptGetCosts = _ScriptMethod_ScriptGetCosts ?? ScriptFunction.Create(this, _ScriptMethod_ScriptGetCosts_info_, _ScriptMethod_ScriptGetCosts_default_params_, false, false);
        return _ScriptMethod_ScriptGetCosts;
      }
    }
    #endregion
  }
}
