/*
 * Describes a number built from a Base expression with an optional minimum and maximum, and turns
 * that description into a live ModifiedValue when a simulation asks for an instance. Each bound
 * can come from a child ProtoValue (".min"/".max") or from an attribute expression
 * ("@min"/"@max"). When both are present, the child is used. Serialization and script access
 * follow the same member-name pattern as other proto types. Script access also reads members
 * inherited from ProtoValue, such as name, tags and params. CanEvaluateDependencies adds a trial
 * evaluation of Base to the base class's check.
 */
using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;

namespace EVVONEX.PELMEVEL.RPG
{
    [ProtoName("mod")]
    public class ProtoModifiedValue : ProtoValue, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        /// <summary>
        /// Must be set before CreateValueInstance or CanEvaluateDependencies runs, because both use
        /// it without a null check.
        /// </summary>
        [ProtoSchema("base", Parse.As.Type)]
        public Expression Base;

        /// <summary>
        /// Used only when MinChild is null. It is evaluated once, when an instance is created.
        /// </summary>
        [ProtoSchema("@min", Parse.As.Type)]
        public Expression MinAttrib;

        [ProtoSchema("@max", Parse.As.Type)]
        public Expression MaxAttrib;

        /// <summary>
        /// Takes precedence over MinAttrib. It is turned into its own value instance with the same
        /// context, simulation and dependency token.
        /// </summary>
        [ProtoSchema(".min", Parse.As.Type)]
        public ProtoValue MinChild;

        [ProtoSchema(".max", Parse.As.Type)]
        public ProtoValue MaxChild;

        public byte VERSION => 0;

        string IBFSerializablePackageID.PackageID => null;

        /// <summary>
        /// Both forms of each bound are written when set, even though CreateValueInstance will read
        /// only the child form.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);

            if (Base != null)
            {
                serializer_.SerializeMember("Base", Base);
            }

            if (MinAttrib != null)
            {
                serializer_.SerializeMember("MinAttrib", MinAttrib);
            }

            if (MaxAttrib != null)
            {
                serializer_.SerializeMember("MaxAttrib", MaxAttrib);
            }

            if (MinChild != null)
            {
                serializer_.SerializeMember("MinChild", MinChild);
            }

            if (MaxChild != null)
            {
                serializer_.SerializeMember("MaxChild", MaxChild);
            }

        }

        /// <summary>
        /// Unknown member names fall through to ProtoValue. Casts throw if a stored value has
        /// another type.
        /// </summary>
        public void Deserialize(byte version_, string member_, object value_)
        {
            switch(member_)
            {
                case "Base":
                    Base = (Expression)value_;
                break;
                case "MinAttrib":
                    MinAttrib = (Expression)value_;
                break;
                case "MaxAttrib":
                    MaxAttrib = (Expression)value_;
                break;
                case "MinChild":
                    MinChild = (ProtoValue)value_;
                break;
                case "MaxChild":
                    MaxChild = (ProtoValue)value_;
                break;
                default:
                    base.Deserialize(version_, member_, value_);
                break;
            }
        }

        public object ScriptGet(object key_)
        {
            switch(key_?.ToString())
            {
                case "@max":
                    return MaxAttrib;
                case "@min":
                    return MinAttrib;
                case "admin":
                    return Admin;
                case "base":
                    return Base;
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
                // The script key "lazy" reads the inherited LazyDefault field.
                case "lazy":
                    return LazyDefault;
                case "max":
                    return MaxChild;
                case "min":
                    return MinChild;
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
                case "tags":
                    return Tags;
                default:
                    throw new System.ArgumentException(key_?.ToString() ?? "<null>");
            }
        }

        /// <summary>
        /// True for each known key whether or not its value is null, and false otherwise.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch(key_?.ToString())
            {
                case "@max":
                    return true;
                case "@min":
                    return true;
                case "admin":
                    return true;
                case "base":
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
                case "max":
                    return true;
                case "min":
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
                case "tags":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same key table as ScriptGet but returns false with a null result instead of
        /// throwing.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch(key_?.ToString())
            {
                case "@max":
                    result_ = MaxAttrib;
                    return true;
                case "@min":
                    result_ = MinAttrib;
                    return true;
                case "admin":
                    result_ = Admin;
                    return true;
                case "base":
                    result_ = Base;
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
                case "max":
                    result_ = MaxChild;
                    return true;
                case "min":
                    result_ = MinChild;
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
                case "tags":
                    result_ = Tags;
                    return true;
                default:
                    result_ = null;
                    return false;
            }
        }

        public override bool Serializable => true;

        public override IGettable CreateValueInstance(IScriptInspectable context_, Simulation simulation_, CallbackToken dependencyToken_)
        {
            // Base is evaluated against the caller's context, so the same definition can yield
            // different bases for different contexts.
            var baseObj = Base.Evaluate(context_);
            // A bindable result is used as is. A plain FixedPointNumber is instead wrapped in a
            // getter whose lambda returns the captured value. For example, if Base evaluates to 3,
            // the getter returns 3 on every read.
            if(!baseObj.TryCastToType(out IBindable<FixedPointNumber> baseValue))
            {
                if(baseObj.TryCastToType(out FixedPointNumber baseFPN))
                {
                    baseValue = new BindableGetter<FixedPointNumber>(() => baseFPN);
                }
            }
            // If neither cast produced a base, an InvalidOperationException is thrown that
            // includes the Base expression text.
            if(baseValue == null)
            {
                throw new System.InvalidOperationException($"Base value {Base}({baseValue}) is not a Bindable<FixedPointNumber>");
            }
            // The bound is the child instance if there is one. Otherwise it is a VarValue holding
            // the attribute's value at creation time. If neither is set, it is null. For example,
            // "@min" evaluating to 0 with no ".min" child gives a VarValue fixed at 0.
            var minimum = MinChild != null ? (IBindable<FixedPointNumber>)MinChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_) : (MinAttrib != null ? new VarValue<FixedPointNumber>(MinAttrib.EvaluateAs<FixedPointNumber>(context_)) : null);
            // Built by the same precedence as the minimum: child, then attribute, then null.
            var maximum = MaxChild != null ? (IBindable<FixedPointNumber>)MaxChild.CreateValueInstance<FixedPointNumber>(context_, simulation_, dependencyToken_) : (MaxAttrib != null ? new VarValue<FixedPointNumber>(MaxAttrib.EvaluateAs<FixedPointNumber>(context_)) : null);
            var modifiedValue = new ModifiedValue<FixedPointNumber>(baseValue, minimum, maximum);
            // Init receives this definition and the context before the instance is returned, so
            // callers always get an initialised value.
            modifiedValue.Init(this, context_);
            return modifiedValue;
        }

        public override bool CanEvaluateDependencies(IScriptInspectable context_)
        {
            // The && stops Base from being tried when the base check fails. Neither bound is
            // checked here, so a bound that cannot evaluate surfaces only in CreateValueInstance.
            return base.CanEvaluateDependencies(context_) && Base.TryEvaluate(context_, out var obj_, null);
        }
    }
}
