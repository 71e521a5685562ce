/*
 * Defines the exp prototype value, whose result comes from a script expression; it adds Value,
 * Strict and Cached to the members inherited from ProtoValue. Serialization pairs members by name
 * with the base handling the rest, as in the other prototype classes. Script lookups here have no
 * fallback, so an unknown key throws in ScriptGet and gives false in ScriptIsSet and ScriptTryGet.
 * At run time, CreateValueInstance turns the prototype into a BFScriptValue over fixed-point
 * numbers bound to a context.
 */
namespace EVVONEX.PELMEVEL.RPG
{
  using EVVONEX.Core;
  using EVVONEX.Core.BFScript;
  using EVVONEX.Core.Serialization;
  using EVVONEX.Core.Values;
  using EVVONEX.PELMEVEL.ProtoData;
  using EVVONEX.PELMEVEL.Sim;

  [ProtoName("exp")]
  public class ProtoBFScriptValue : ProtoValue, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
  {
    [ProtoSchema("@value", Parse.As.Type)]
    public Expression Value;
    [ProtoSchema("@strict", Parse.As.Type)]
    public Expression Strict;
    /// <summary>
    /// Defaults to true, and only a false value is ever stored, so data without a Cached member
    /// leaves this initializer in place.
    /// </summary>
    [ProtoSchema("@cached", Parse.As.Type)]
    public bool Cached = true;

    public byte VERSION { get { return 0; } }

    string IBFSerializablePackageID.PackageID { get { return null; } }

    public void Serialize(IBFMemberSerializer serializer_)
    {
      base.Serialize(serializer_);
      if (Value != null)
        serializer_.SerializeMember("Value", Value, null, false);
      if (Strict != null)
        serializer_.SerializeMember("Strict", Strict, null, false);
      // Setting Cached to false writes a Cached member holding false. Setting it to true writes
      // nothing, and Deserialize is then never called for it.
      if (!Cached)
        serializer_.SerializeMember("Cached", Cached, null, false);
    }

    /// <summary>
    /// Cached is unboxed with a bool cast, which throws if the stored value is null or not a bool.
    /// Every other unlisted name goes to the base.
    /// </summary>
    public void Deserialize(byte version_, string member_, object value_)
    {
      switch (member_)
      {
        case "Value":
          Value = (Expression)value_;
          break;
        case "Strict":
          Strict = (Expression)value_;
          break;
        case "Cached":
          Cached = (bool)value_;
          break;
        default:
          base.Deserialize(version_, member_, value_);
          break;
      }
    }

    /// <summary>
    /// Table keys map to this class's fields and to inherited ProtoValue members; for example, lazy
    /// returns LazyDefault. Any other key, null included, throws ArgumentException with the key
    /// text, or &lt;null&gt;, as its message.
    /// </summary>
    public object ScriptGet(object key_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "admin":
          return Admin;
        case "cached":
          return Cached;
        case "cs_modify":
          return CsModify;
        case "depends_on":
          return DependsOn;
        case "friendly_description":
          return FriendlyDescription;
        case "friendly_name":
          return FriendlyName;
        case "icon":
          return Icon;
        case "lazy":
          return LazyDefault;
        case "name":
          return Name;
        case "on_change":
          return OnChange;
        case "params":
          return Params;
        case "shop_category":
          return ShopCategory;
        case "sound":
          return Sound;
        case "strict":
          return Strict;
        case "tags":
          return Tags;
        case "value":
          return Value;
        default:
          throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
      }
    }

    /// <summary>
    /// Every table key counts as set whatever its value. Every other key counts as unset, without
    /// throwing.
    /// </summary>
    public bool ScriptIsSet(object key_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "admin":
          return true;
        case "cached":
          return true;
        case "cs_modify":
          return true;
        case "depends_on":
          return true;
        case "friendly_description":
          return true;
        case "friendly_name":
          return true;
        case "icon":
          return true;
        case "lazy":
          return true;
        case "name":
          return true;
        case "on_change":
          return true;
        case "params":
          return true;
        case "shop_category":
          return true;
        case "sound":
          return true;
        case "strict":
          return true;
        case "tags":
          return true;
        case "value":
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Unlike ScriptGet, an unknown key here returns false with a null result instead of throwing.
    /// </summary>
    public bool ScriptTryGet(object key_, out object result_)
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "admin":
          result_ = Admin;
          return true;
        case "cached":
          result_ = Cached;
          return true;
        case "cs_modify":
          result_ = CsModify;
          return true;
        case "depends_on":
          result_ = DependsOn;
          return true;
        case "friendly_description":
          result_ = FriendlyDescription;
          return true;
        case "friendly_name":
          result_ = FriendlyName;
          return true;
        case "icon":
          result_ = Icon;
          return true;
        case "lazy":
          result_ = LazyDefault;
          return true;
        case "name":
          result_ = Name;
          return true;
        case "on_change":
          result_ = OnChange;
          return true;
        case "params":
          result_ = Params;
          return true;
        case "shop_category":
          result_ = ShopCategory;
          return true;
        case "sound":
          result_ = Sound;
          return true;
        case "strict":
          result_ = Strict;
          return true;
        case "tags":
          result_ = Tags;
          return true;
        case "value":
          result_ = Value;
          return true;
        default:
          result_ = null;
          return false;
      }
    }

    /// <summary>
    /// Builds the runtime value from the Value expression, context_ and Cached. The strict flag
    /// comes from evaluating Strict against context_, with OnChange != null passed as the second
    /// argument to EvaluateAs. Init is called with this prototype and context_ before the instance
    /// is returned.
    /// </summary>
    public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
    {
      BFScriptValue<Core.Math.FixedPointNumber> instance_ = new BFScriptValue<Core.Math.FixedPointNumber>(Value, context_, Cached, this.Strict.EvaluateAs<bool>(context_, OnChange != null), null);
      instance_.Init(this, context_);
      return instance_;
    }
  }
}
