/*
 * Groups the action handlers of a prototype: a default scope expression, a subscription
 * requirement, handlers keyed by name in EventHandlers and an unkeyed list in ExpressionHandlers.
 * Serialize and Deserialize pair up by member name, write only non-null members and pass other
 * names to ProtoObject. Script lookups resolve four fixed keys and hand any other key to the
 * EventHandlers dictionary's inspectable view, so that dictionary answers for all remaining keys.
 */
namespace EVVONEX.PELMEVEL.RPG
{
  using System.Collections.Generic;
  using EVVONEX.Core.BFScript;
  using EVVONEX.Core.Serialization;
  using EVVONEX.PELMEVEL.ProtoData;

  [RecursiveImport(true)]
  public class ProtoActionHandlers : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
  {
    [ProtoSchema("@scope", Parse.As.Type)]
    public Expression DefaultScope;
    [ProtoSchema("subscription_requirement", Parse.As.Type)]
    public Requirement SubscriptionRequirement;
    /// <summary>
    /// The schema name is a regular expression: on, an optional underscore, then word characters.
    /// Both on_x and onx therefore match it.
    /// </summary>
    [ProtoSchema(@"/on[_]?(\w+)/", Parse.As.Type)]
    [RecursiveImport(true)]
    public Dictionary<string, ProtoActionHandler> EventHandlers;
    [ProtoSchema(".on", Parse.As.Type)]
    public List<ProtoActionHandler> ExpressionHandlers;
    public byte VERSION { get { return 0; } }

    string IBFSerializablePackageID.PackageID { get { return null; } }

    public void Serialize(IBFMemberSerializer serializer_)
    {
      base.Serialize(serializer_);
      if (DefaultScope != null)
        serializer_.SerializeMember("DefaultScope", DefaultScope, null, false);
      if (SubscriptionRequirement != null)
        serializer_.SerializeMember("SubscriptionRequirement", SubscriptionRequirement, null, false);
      if (EventHandlers != null)
        serializer_.SerializeMember("EventHandlers", EventHandlers, null, false);
      if (ExpressionHandlers != null)
        serializer_.SerializeMember("ExpressionHandlers", ExpressionHandlers, null, false);
    }

    /// <summary>
    /// Casts throw InvalidCastException when a stored value has another type. Names not listed,
    /// including inherited ones, go to the base.
    /// </summary>
    public void Deserialize(byte version_, string member_, object value_)
    {
      switch (member_)
      {
        case "DefaultScope":
          DefaultScope = (Expression)value_;
          break;
        case "SubscriptionRequirement":
          SubscriptionRequirement = (Requirement)value_;
          break;
        case "EventHandlers":
          EventHandlers = (Dictionary<string, ProtoActionHandler>)value_;
          break;
        case "ExpressionHandlers":
          ExpressionHandlers = (List<ProtoActionHandler>)value_;
          break;
        default:
          base.Deserialize(version_, member_, value_);
          break;
      }
    }

    /// <summary>
    /// The key scope returns DefaultScope and on returns ExpressionHandlers. Any other key, null
    /// included, is looked up in EventHandlers through its inspectable view, and the result is null
    /// when that view is null.
    /// </summary>
    public object ScriptGet(object key_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "event_handlers":
          return EventHandlers;
        case "on":
          return ExpressionHandlers;
        case "scope":
          return DefaultScope;
        case "subscription_requirement":
          return SubscriptionRequirement;
        default:
          return EventHandlers.AsScriptInspectable()?.ScriptGet(key_);
      }
    }

    /// <summary>
    /// The four fixed keys are always set, even when their member is null. Any other key is set
    /// only when EventHandlers exists and its view reports the key set.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "event_handlers":
          return true;
        case "on":
          return true;
        case "scope":
          return true;
        case "subscription_requirement":
          return true;
        default:
          return EventHandlers != null && EventHandlers.AsScriptInspectable().ScriptIsSet(key_);
      }
    }

    /// <summary>
    /// For an unknown key, this falls back to the EventHandlers view. When there is no view, it
    /// returns false with a null result.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "event_handlers":
          result_ = EventHandlers;
          return true;
        case "on":
          result_ = ExpressionHandlers;
          return true;
        case "scope":
          result_ = DefaultScope;
          return true;
        case "subscription_requirement":
          result_ = SubscriptionRequirement;
          return true;
        default:
          IScriptInspectable handlers_ = EventHandlers.AsScriptInspectable();
          if (handlers_ != null)
            return handlers_.ScriptTryGet(key_, out result_);
          result_ = null;
          return false;
      }
    }
  }
}
