/*
 * Defines a proto value, registered under the proto name "map", that holds a single Expression.
 * The BF serializer round-trips that expression alongside the base class's members. Scripts can
 * read the expression and the value's other settings, such as name and tags, by lowercase key. At
 * simulation time the expression is evaluated into a dictionary that backs a new DictionaryValue.
 * Serialize writes "Value" only when it is set, so a deserialized instance can end up with a null
 * Value, while CreateValueInstance needs it to be set.
 */
using System.Collections;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.ProtoData.Parse;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG {
    [ ProtoName("map") ]
    public class ProtoDicitonary : ProtoValue, IBFSerializable, IBFSerializablePackageID, IScriptInspectable {
        #region Constructors

        public ProtoDicitonary() {}

        #endregion


        #region Implementation of IBFSerializable

        /// <summary>
        /// This version number is what Deserialize later receives as version_ and passes on to the
        /// base class.
        /// </summary>
        public byte VERSION {
            get { return 0; }
        }

        /// <summary>
        /// Returns null, so this type supplies no package ID to the serializer.
        /// </summary>
        string IBFSerializablePackageID.PackageID {
            get { return null; }
        }

        /// <summary>
        /// Base members are written first, then Value; a null Value is omitted entirely rather than
        /// written as null.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_) {
            base.Serialize(serializer_);

            if(Value != null)  serializer_.SerializeMember("Value", Value, null, false);
        }

        /// <summary>
        /// Members are dispatched by name: only "Value" is handled here, cast directly to
        /// Expression, and every other name goes to the base so its own members are restored.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_) {
            switch(member_) {
                case "Value": Value = (Expression) value_;  break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

        #endregion


        #region Implementation of IScriptInspectable

        /// <summary>
        /// Keys are compared by their ToString() text, case-sensitively; for example "lazy" returns
        /// LazyDefault. A null or unrecognized key throws ArgumentException carrying the key text
        /// or "&lt;null&gt;".
        /// </summary>
        public object ScriptGet(object key_) {
            switch(key_ != null ? key_.ToString() : null) {
                case "admin": return Admin;
                case "cs_modify": return CsModify;
                case "depends_on": return DependsOn;
                case "friendly_description": return FriendlyDescription;
                case "friendly_name": return FriendlyName;
                case "icon": return Icon;
                case "lazy": return LazyDefault;
                case "name": return Name;
                case "on_change": return OnChange;
                case "params": return Params;
                case "shop_category": return ShopCategory;
                case "sound": return Sound;
                case "tags": return Tags;

                case "value": return Value;
            }

            throw new System.ArgumentException(key_ != null ? key_.ToString() : "<null>");
        }

        /// <summary>
        /// Returns true for exactly the keys ScriptGet accepts, even when the stored value is null,
        /// and false for any other key, including null.
        /// </summary>
        public bool ScriptIsSet(object key_) {
            switch(key_ != null ? key_.ToString() : null) {
                case "admin": return true;
                case "cs_modify": return true;
                case "depends_on": return true;
                case "friendly_description": return true;
                case "friendly_name": return true;
                case "icon": return true;
                case "lazy": return true;
                case "name": return true;
                case "on_change": return true;
                case "params": return true;
                case "shop_category": return true;
                case "sound": return true;
                case "tags": return true;

                case "value": return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts the same key set as ScriptGet, but signals an unknown key by returning false
        /// with a null result instead of throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_) {
            switch(key_ != null ? key_.ToString() : null) {
                case "admin": {
                    result_ = Admin;
                    return true;
                }
                case "cs_modify": {
                    result_ = CsModify;
                    return true;
                }
                case "depends_on": {
                    result_ = DependsOn;
                    return true;
                }
                case "friendly_description": {
                    result_ = FriendlyDescription;
                    return true;
                }
                case "friendly_name": {
                    result_ = FriendlyName;
                    return true;
                }
                case "icon": {
                    result_ = Icon;
                    return true;
                }
                case "lazy": {
                    result_ = LazyDefault;
                    return true;
                }
                case "name": {
                    result_ = Name;
                    return true;
                }
                case "on_change": {
                    result_ = OnChange;
                    return true;
                }
                case "params": {
                    result_ = Params;
                    return true;
                }
                case "shop_category": {
                    result_ = ShopCategory;
                    return true;
                }
                case "sound": {
                    result_ = Sound;
                    return true;
                }
                case "tags": {
                    result_ = Tags;
                    return true;
                }

                case "value": {
                    result_ = Value;
                    return true;
                }
            }

            result_ = null; return false;
        }

        #endregion


        #region Fields

        /// <summary>
        /// Kept as an unevaluated expression, so the dictionary it produces is built only when an
        /// instance is created.
        /// </summary>
        [ ProtoSchema("@value", As.Type) ] public Expression Value;

        #endregion


        #region Properties

        public override bool Serializable {
            get { return true; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Evaluates Value against context_ with a null second argument, requiring an IDictionary
        /// result. That dictionary is wrapped in a DictionaryValue, which Init then ties to this
        /// proto and the same context before it is returned.
        /// </summary>
        public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_) {
            var instance = new DictionaryValue(Value.EvaluateAs<IDictionary>(context_, null), null);
            instance.Init(this, context_);

            return instance;
        }

        #endregion
    }
}
