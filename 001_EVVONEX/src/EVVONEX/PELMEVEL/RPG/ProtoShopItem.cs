/*
 * ProtoShopItem is a shop entry loaded from proto data. Its fields are filled from the snake_case
 * keys in the ProtoSchema attributes. They are written and read back by member name through
 * Serialize and Deserialize, and scripts read them by the same snake_case keys through the
 * IScriptInspectable methods. At runtime the class checks requirements and costs against the
 * shared simulation context, always adding itself as "shop_item". It builds cost text for the UI
 * and runs purchases, either directly or through confirmation, mini-shop and message-box dialogs.
 * Outcomes go back through optional PurchaseStatus callbacks. The class needs PurchaseAction set
 * before most of these runtime methods are called, because they use it without checking for null.
 */
namespace EVVONEX.PELMEVEL.RPG
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using EVVONEX.Core;
    using EVVONEX.Core.BFScript;
    using EVVONEX.Core.Serialization;
    using EVVONEX.Core.Values;
    using EVVONEX.PELMEVEL.ProtoData;
    using EVVONEX.Core.Localization;
    using EVVONEX.PELMEVEL.Sim;
    using EVVONEX.Server;

    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class ProtoShopItem : ProtoSimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
    {
        #region Enums

        /// <summary>
        /// Visual style of the entry. Textured is the default and is not serialized. In
        /// AttemptPurchase, Bundle, Subscription and Details open the bundle confirmation dialog,
        /// and Subscription also gets its own message when requirements fail.
        /// </summary>
        public enum IconTypes
        {
            Textured,
            Bundle,
            Token,
            Subscription,
            Details,
            Character,
        }

        /// <summary>
        /// Result passed to purchase callbacks. Code in this class itself only produces Succeeded
        /// and Failed; Canceled reaches a caller only when the mini-shop callback forwards it.
        /// </summary>
        public enum PurchaseStatus
        {
            Succeeded,
            Failed,
            Canceled,
        }

        #endregion Enums

        #region Fields

        [ProtoSchema("icon_name", Parse.As.Type)]
        public string IconName;

        [ProtoSchema("banner_name", Parse.As.Type)]
        public string BannerName;

        /// <summary>
        /// Stored as an Expression. During deserialization a plain value is wrapped in a
        /// LiteralExpression by MemberDeserialize.
        /// </summary>
        [ProtoSchema("position", Parse.As.Type)]
        public Expression Position;

        [ProtoSchema("description", Parse.As.Type)]
        public LocalizedString Description;

        [ProtoSchema("friendly_name", Parse.As.Type)]
        public LocalizedString FriendlyNameDirect;

        [ProtoSchema("consumable_name", Parse.As.Type)]
        public string ConsumableName;

        /// <summary>
        /// Like Position, a plain deserialized value is wrapped in a LiteralExpression, so readers
        /// can always evaluate it as an expression.
        /// </summary>
        [ProtoSchema("quantity", Parse.As.Type)]
        public Expression Quantity;

        [ProtoSchema("base_quantity", Parse.As.Type)]
        public Expression BaseQuantity;

        [ProtoSchema("hidden", Parse.As.Type)]
        public Expression Hidden;

        [ProtoSchema("enabled", Parse.As.Type)]
        public Expression Enabled;

        [ProtoSchema("quantity_description", Parse.As.Type)]
        public LocalizedString QuantityDescription;

        [ProtoSchema("included_in_purchase_incentive", Parse.As.Type)]
        public bool IncludedInPurchaseIncentive;

        [ProtoSchema("included_in_vip_bonus", Parse.As.Type)]
        public bool IncludedInVIPBonus;

        [ProtoSchema("categories", Parse.As.Type)]
        public string[] ShopCategories;

        /// <summary>
        /// Checked by PrePurchaseRequirementsMet with "shop_item" set in the context. A null value
        /// counts as met.
        /// </summary>
        [ProtoSchema("prepurchase_requirement", Parse.As.Type)]
        [RecursiveImport(true)]
        public Requirement PrePurchaseRequirement;

        /// <summary>
        /// Central to every purchase path. Its Costs drive the ad, in-app and resource cost logic,
        /// its ActionRequirement drives RequirementsMet, and its CanExecute gates OnPurchase.
        /// </summary>
        [ProtoSchema(".purchase", Parse.As.Type)]
        public ProtoAction PurchaseAction;

        /// <summary>
        /// Evaluated as a ProtoSimObject only when FriendlyNameDirect is null, so that its UX
        /// friendly name can be used instead.
        /// </summary>
        [ProtoSchema("proto_sim_object", Parse.As.Type)]
        public Expression ItemProto;

        [ProtoSchema("hide_success_toaster", Parse.As.Type)]
        public bool HideSuccessToaster;

        /// <summary>
        /// Parsed from a string by the proto loader, unlike the other fields, which are parsed by
        /// type.
        /// </summary>
        [ProtoSchema("icon_type", Parse.As.String)]
        public IconTypes IconType;

        /// <summary>
        /// Resource protos compared with a cost's resource in ModifiesCostResource.
        /// </summary>
        [ProtoSchema("modifies_resources", Parse.As.Type)]
        public ProtoValue[] ModifiesResources;

        [ProtoSchema("vip_points", Parse.As.Type)]
        public int VIPPoints;

        [ProtoSchema("sale_base_item", Parse.As.Type)]
        public ProtoShopItem SaleBaseItem;

        [ProtoSchema("repress_item", Parse.As.Type)]
        public ProtoShopItem RepressItem;

        [ProtoSchema("lifetime_purchase_limit", Parse.As.Type)]
        public int LifetimePurchaseLimit;

        [ProtoSchema("lifetime_purchase_limit_soft", Parse.As.Type)]
        public int LifetimePurchaseLimitSoft;

        [ProtoSchema("limited_offer_text", Parse.As.Type)]
        public LocalizedString LimitedOfferText;

        [ProtoSchema("sales_pitch_text", Parse.As.Type)]
        public LocalizedString SalesPitchText;

        [ProtoSchema("sales_pitch_thalia", Parse.As.Type)]
        public string SalesPitchThalia;

        [ProtoSchema("special_text", Parse.As.Type)]
        public LocalizedString SpecialText;

        [ProtoSchema("vip_bonus_text", Parse.As.Type)]
        public LocalizedString VIPBonusText;

        [ProtoSchema("requires_stock_to_show", Parse.As.Type)]
        public bool RequiresStockToShow;
        #endregion Fields

        #region IBFSerializable

        /// <summary>
        /// Deserialize receives this value but does not branch on it, so adding or renaming members
        /// needs no version-specific handling here.
        /// </summary>
        public byte VERSION { get { return 1; } }

        /// <summary>
        ///   Include the contents of this class in serializations.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            // The base members are written first, then only the members that differ from their
            // defaults. Null references, false flags, zero integers and IconTypes.Textured are
            // skipped, so a missing member on read simply leaves the field at that same default.
            base.Serialize(serializer_);
            if (IconName != null) serializer_.SerializeMember("IconName", IconName);
            if (BannerName != null) serializer_.SerializeMember("BannerName", BannerName);
            if (Position != null) serializer_.SerializeMember("Position", Position);
            if (Description != null) serializer_.SerializeMember("Description", Description);
            if (FriendlyNameDirect != null) serializer_.SerializeMember("FriendlyNameDirect", FriendlyNameDirect);
            if (ConsumableName != null) serializer_.SerializeMember("ConsumableName", ConsumableName);
            if (Quantity != null) serializer_.SerializeMember("Quantity", Quantity);
            if (BaseQuantity != null) serializer_.SerializeMember("BaseQuantity", BaseQuantity);
            if (Hidden != null) serializer_.SerializeMember("Hidden", Hidden);
            if (Enabled != null) serializer_.SerializeMember("Enabled", Enabled);
            if (QuantityDescription != null) serializer_.SerializeMember("QuantityDescription", QuantityDescription);
            if (IncludedInPurchaseIncentive) serializer_.SerializeMember("IncludedInPurchaseIncentive", IncludedInPurchaseIncentive);
            if (IncludedInVIPBonus) serializer_.SerializeMember("IncludedInVIPBonus", IncludedInVIPBonus);
            if (ShopCategories != null) serializer_.SerializeMember("ShopCategories", ShopCategories);
            if (PrePurchaseRequirement != null) serializer_.SerializeMember("PrePurchaseRequirement", PrePurchaseRequirement);
            if (PurchaseAction != null) serializer_.SerializeMember("PurchaseAction", PurchaseAction);
            if (ItemProto != null) serializer_.SerializeMember("ItemProto", ItemProto);
            if (HideSuccessToaster) serializer_.SerializeMember("HideSuccessToaster", HideSuccessToaster);
            // An enum is compared against its default rather than null, because a value type can
            // never be null.
            if (IconType != IconTypes.Textured) serializer_.SerializeMember("IconType", IconType);
            if (ModifiesResources != null) serializer_.SerializeMember("ModifiesResources", ModifiesResources);
            if (VIPPoints != 0) serializer_.SerializeMember("VIPPoints", VIPPoints);
            if (SaleBaseItem != null) serializer_.SerializeMember("SaleBaseItem", SaleBaseItem);
            if (RepressItem != null) serializer_.SerializeMember("RepressItem", RepressItem);
            if (LifetimePurchaseLimit != 0) serializer_.SerializeMember("LifetimePurchaseLimit", LifetimePurchaseLimit);
            if (LifetimePurchaseLimitSoft != 0) serializer_.SerializeMember("LifetimePurchaseLimitSoft", LifetimePurchaseLimitSoft);
            if (LimitedOfferText != null) serializer_.SerializeMember("LimitedOfferText", LimitedOfferText);
            if (SalesPitchText != null) serializer_.SerializeMember("SalesPitchText", SalesPitchText);
            if (SalesPitchThalia != null) serializer_.SerializeMember("SalesPitchThalia", SalesPitchThalia);
            if (SpecialText != null) serializer_.SerializeMember("SpecialText", SpecialText);
            if (VIPBonusText != null) serializer_.SerializeMember("VIPBonusText", VIPBonusText);
            if (RequiresStockToShow) serializer_.SerializeMember("RequiresStockToShow", RequiresStockToShow);
        }

        #region Deserializers

        /// <param name="version_"> The serialization version. </param>
        /// <param name="member_">  Name of the serialized member. </param>
        /// <param name="value_">   Member value. </param>
        public void Deserialize(byte version_, string member_, object value_)
        {
            // Member names must match the strings used in Serialize exactly. A name this class
            // does not recognise is passed to the base class, so inherited members still load.
            switch (member_)
            {
                // Direct casts throw InvalidCastException if the stored value has a different
                // runtime type. Only the integer members below go through Convert.ToInt32.
                case "IconName": IconName = (string)value_; break;
                case "BannerName": BannerName = (string)value_; break;
                case "Description": Description = (LocalizedString)value_; break;
                case "FriendlyNameDirect": FriendlyNameDirect = (LocalizedString)value_; break;
                case "ConsumableName": ConsumableName = (string)value_; break;
                case "BaseQuantity": BaseQuantity = (Expression)value_; break;
                case "Hidden": Hidden = (Expression)value_; break;
                case "Enabled": Enabled = (Expression)value_; break;
                case "QuantityDescription": QuantityDescription = (LocalizedString)value_; break;
                case "IncludedInPurchaseIncentive": IncludedInPurchaseIncentive = (bool)value_; break;
                case "IncludedInVIPBonus": IncludedInVIPBonus = (bool)value_; break;
                case "ShopCategories": ShopCategories = (string[])value_; break;
                case "PrePurchaseRequirement": PrePurchaseRequirement = (Requirement)value_; break;
                case "PurchaseAction": PurchaseAction = (ProtoAction)value_; break;
                case "ItemProto": ItemProto = (Expression)value_; break;
                case "HideSuccessToaster": HideSuccessToaster = (bool)value_; break;
                case "IconType": IconType = (IconTypes)value_; break;
                case "ModifiesResources": ModifiesResources = (ProtoValue[])value_; break;
                // Convert.ToInt32 accepts any boxed numeric type the serializer may produce, and
                // turns a null value into 0.
                case "VIPPoints": VIPPoints = Convert.ToInt32(value_); break;
                case "SaleBaseItem": SaleBaseItem = (ProtoShopItem)value_; break;
                case "RepressItem": RepressItem = (ProtoShopItem)value_; break;
                case "LifetimePurchaseLimit": LifetimePurchaseLimit = Convert.ToInt32(value_); break;
                case "LifetimePurchaseLimitSoft": LifetimePurchaseLimitSoft = Convert.ToInt32(value_); break;
                case "LimitedOfferText": LimitedOfferText = (LocalizedString)value_; break;
                case "SalesPitchText": SalesPitchText = (LocalizedString)value_; break;
                case "SalesPitchThalia": SalesPitchThalia = (string)value_; break;
                case "SpecialText": SpecialText = (LocalizedString)value_; break;
                case "VIPBonusText": VIPBonusText = (LocalizedString)value_; break;
                case "RequiresStockToShow": RequiresStockToShow = (bool)value_; break;
                // Position and Quantity go through MemberDeserialize so that literal values can be
                // wrapped into expressions.
                case "Position": MemberDeserialize(version_, member_, value_); break;
                case "Quantity": MemberDeserialize(version_, member_, value_); break;
                default: base.Deserialize(version_, member_, value_); break;
            }
        }

        #endregion Deserializers

        #endregion IBFSerializable

        #region IBFSerializablePackageID
        /// <summary>
        /// This specifies a package proto ID that has to be resolved before continuing deserialization of this object
        /// If null, no check is performed, otherwise, it becomes a dependency of this object and will wait for the dependency to be resolved first.
        /// </summary>
        string IBFSerializablePackageID.PackageID { get { return null; } }
        #endregion IBFSerializablePackageID


        #region IBFSerializable
        /// <summary>
        /// Keeps Expression values as they are and wraps anything else in a LiteralExpression. For
        /// example, a stored Quantity of 5 becomes a LiteralExpression of 5. A null value also gets
        /// wrapped, because the as-cast yields null. Any other name is ignored.
        /// </summary>
        public void MemberDeserialize(byte version_, string name_, object value_)
        {
            switch (name_)
            {
                case "Position":
                    Position = value_ as Expression ?? new LiteralExpression(value_);
                    break;
                case "Quantity":
                    Quantity = value_ as Expression ?? new LiteralExpression(value_);
                    break;
            }
        }
        #endregion IBFSerializable

        #region IScriptInspectable

        /// <summary>
        /// Maps each script key to a field, an inherited member or a computed property. The key is
        /// matched on its ToString form. Keys with no match, including a null key, fall back to the
        /// inspectable behind _scriptDefault, and the result is null if that gives nothing. The key
        /// lists in ScriptGet, ScriptIsSet and ScriptTryGet must be kept in sync.
        /// </summary>
        public object ScriptGet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities": return Abilities;
                case "actions": return Actions;
                case "ad_identifier": return AdIdentifier;
                case "banner_name": return BannerName;
                case "base_quantity": return BaseQuantity;
                case "categories": return ShopCategories;
                case "child_added": return ChildAdded;
                case "child_removed": return ChildRemoved;
                case "children": return Children;
                case "components": return Components;
                case "consumable_name": return ConsumableName;
                case "create": return Create;
                case "default_action_handler": return DefaultActionHandler;
                case "description": return Description;
                case "dispatch_parent_actions": return DispatchParentActions;
                case "enabled": return Enabled;
                case "events": return EventHandlers;
                case "hidden": return Hidden;
                case "hide_success_toaster": return HideSuccessToaster;
                case "icon_name": return IconName;
                case "icon_type": return IconType;
                // Computed keys such as this one run their property getter on every lookup, so the
                // result reflects the current PurchaseAction costs.
                case "in_app_purchase_product_id": return InAppPurchaseProductID;
                case "in_app_purchase_product_idamazon": return InAppPurchaseProductIDAmazon;
                case "in_app_purchase_product_idandroid": return InAppPurchaseProductIDAndroid;
                case "in_app_purchase_product_idgoogle": return InAppPurchaseProductIDGoogle;
                case "included_in_purchase_incentive": return IncludedInPurchaseIncentive;
                case "included_in_vip_bonus": return IncludedInVIPBonus;
                case "is_in_app_purchase": return IsInAppPurchase;
                case "is_in_app_purchase_available": return IsInAppPurchaseAvailable;
                case "lifetime_purchase_limit": return LifetimePurchaseLimit;
                case "lifetime_purchase_limit_soft": return LifetimePurchaseLimitSoft;
                case "limited_offer_text": return LimitedOfferText;
                case "modifies_resources": return ModifiesResources;
                case "name": return Name;
                case "named_effects": return NamedEffects;
                case "params": return Params;
                case "persisted_params": return PersistedParams;
                case "position": return Position;
                case "prepurchase_requirement": return PrePurchaseRequirement;
                case "proto_id": return ProtoID;
                case "proto_sim_object": return ItemProto;
                case "proto_values": return ProtoValues;
                case "purchase": return PurchaseAction;
                case "quantity": return Quantity;
                case "quantity_description": return QuantityDescription;
                case "remove": return Remove;
                case "repress_item": return RepressItem;
                case "requirements": return Requirements;
                case "requires_stock_to_show": return RequiresStockToShow;
                case "sale_base_item": return SaleBaseItem;
                case "sales_pitch_text": return SalesPitchText;
                case "sales_pitch_thalia": return SalesPitchThalia;
                case "script_name": return ScriptName;
                // Evaluating this key runs the "poll" expression from Params against the
                // simulation context.
                case "should_poll_updates": return ShouldPollUpdates;
                case "special_text": return SpecialText;
                case "tables": return Tables;
                case "tags": return Tags;
                case "ux": return UX;
                case "values": return Values;
                case "vip_bonus_text": return VIPBonusText;
                case "vip_points": return VIPPoints;
                case "friendly_name": return FriendlyNameDirect;
            }
            // The null-conditional stops the lookup when no inspectable default is available.
            return _scriptDefault.AsScriptInspectable()?.ScriptGet(key_);
        }

        /// <summary>
        /// Every known key reports true even when its field currently holds null or a default
        /// value. Only unknown keys depend on _scriptDefault, and they report false when it is
        /// null.
        /// </summary>
        public bool ScriptIsSet(object key_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities": return true;
                case "actions": return true;
                case "ad_identifier": return true;
                case "banner_name": return true;
                case "base_quantity": return true;
                case "categories": return true;
                case "child_added": return true;
                case "child_removed": return true;
                case "children": return true;
                case "components": return true;
                case "consumable_name": return true;
                case "create": return true;
                case "default_action_handler": return true;
                case "description": return true;
                case "dispatch_parent_actions": return true;
                case "enabled": return true;
                case "events": return true;
                case "hidden": return true;
                case "hide_success_toaster": return true;
                case "icon_name": return true;
                case "icon_type": return true;
                case "in_app_purchase_product_id": return true;
                case "in_app_purchase_product_idamazon": return true;
                case "in_app_purchase_product_idandroid": return true;
                case "in_app_purchase_product_idgoogle": return true;
                case "included_in_purchase_incentive": return true;
                case "included_in_vip_bonus": return true;
                case "is_in_app_purchase": return true;
                case "is_in_app_purchase_available": return true;
                case "lifetime_purchase_limit": return true;
                case "lifetime_purchase_limit_soft": return true;
                case "limited_offer_text": return true;
                case "modifies_resources": return true;
                case "name": return true;
                case "named_effects": return true;
                case "params": return true;
                case "persisted_params": return true;
                case "position": return true;
                case "prepurchase_requirement": return true;
                case "proto_id": return true;
                case "proto_sim_object": return true;
                case "proto_values": return true;
                case "purchase": return true;
                case "quantity": return true;
                case "quantity_description": return true;
                case "remove": return true;
                case "repress_item": return true;
                case "requirements": return true;
                case "requires_stock_to_show": return true;
                case "sale_base_item": return true;
                case "sales_pitch_text": return true;
                case "sales_pitch_thalia": return true;
                case "script_name": return true;
                case "should_poll_updates": return true;
                case "special_text": return true;
                case "tables": return true;
                case "tags": return true;
                case "ux": return true;
                case "values": return true;
                case "vip_bonus_text": return true;
                case "vip_points": return true;
                case "friendly_name": return true;
                default: return _scriptDefault != null && _scriptDefault.AsScriptInspectable().ScriptIsSet(key_);
            }
        }

        /// <summary>
        /// Returns true for every known key, whatever its value. For other keys it defers to the
        /// default inspectable when there is one; otherwise it sets result_ to null and returns
        /// false, as the out contract requires.
        /// </summary>
        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_ != null ? key_.ToString() : null)
            {
                case "abilities": result_ = Abilities; return true;
                case "actions": result_ = Actions; return true;
                case "ad_identifier": result_ = AdIdentifier; return true;
                case "banner_name": result_ = BannerName; return true;
                case "base_quantity": result_ = BaseQuantity; return true;
                case "categories": result_ = ShopCategories; return true;
                case "child_added": result_ = ChildAdded; return true;
                case "child_removed": result_ = ChildRemoved; return true;
                case "children": result_ = Children; return true;
                case "components": result_ = Components; return true;
                case "consumable_name": result_ = ConsumableName; return true;
                case "create": result_ = Create; return true;
                case "default_action_handler": result_ = DefaultActionHandler; return true;
                case "description": result_ = Description; return true;
                case "dispatch_parent_actions": result_ = DispatchParentActions; return true;
                case "enabled": result_ = Enabled; return true;
                case "events": result_ = EventHandlers; return true;
                case "hidden": result_ = Hidden; return true;
                case "hide_success_toaster": result_ = HideSuccessToaster; return true;
                case "icon_name": result_ = IconName; return true;
                case "icon_type": result_ = IconType; return true;
                case "in_app_purchase_product_id": result_ = InAppPurchaseProductID; return true;
                case "in_app_purchase_product_idamazon": result_ = InAppPurchaseProductIDAmazon; return true;
                case "in_app_purchase_product_idandroid": result_ = InAppPurchaseProductIDAndroid; return true;
                case "in_app_purchase_product_idgoogle": result_ = InAppPurchaseProductIDGoogle; return true;
                case "included_in_purchase_incentive": result_ = IncludedInPurchaseIncentive; return true;
                case "included_in_vip_bonus": result_ = IncludedInVIPBonus; return true;
                case "is_in_app_purchase": result_ = IsInAppPurchase; return true;
                case "is_in_app_purchase_available": result_ = IsInAppPurchaseAvailable; return true;
                case "lifetime_purchase_limit": result_ = LifetimePurchaseLimit; return true;
                case "lifetime_purchase_limit_soft": result_ = LifetimePurchaseLimitSoft; return true;
                case "limited_offer_text": result_ = LimitedOfferText; return true;
                case "modifies_resources": result_ = ModifiesResources; return true;
                case "name": result_ = Name; return true;
                case "named_effects": result_ = NamedEffects; return true;
                case "params": result_ = Params; return true;
                case "persisted_params": result_ = PersistedParams; return true;
                case "position": result_ = Position; return true;
                case "prepurchase_requirement": result_ = PrePurchaseRequirement; return true;
                case "proto_id": result_ = ProtoID; return true;
                case "proto_sim_object": result_ = ItemProto; return true;
                case "proto_values": result_ = ProtoValues; return true;
                case "purchase": result_ = PurchaseAction; return true;
                case "quantity": result_ = Quantity; return true;
                case "quantity_description": result_ = QuantityDescription; return true;
                case "remove": result_ = Remove; return true;
                case "repress_item": result_ = RepressItem; return true;
                case "requirements": result_ = Requirements; return true;
                case "requires_stock_to_show": result_ = RequiresStockToShow; return true;
                case "sale_base_item": result_ = SaleBaseItem; return true;
                case "sales_pitch_text": result_ = SalesPitchText; return true;
                case "sales_pitch_thalia": result_ = SalesPitchThalia; return true;
                case "script_name": result_ = ScriptName; return true;
                case "should_poll_updates": result_ = ShouldPollUpdates; return true;
                case "special_text": result_ = SpecialText; return true;
                case "tables": result_ = Tables; return true;
                case "tags": result_ = Tags; return true;
                case "ux": result_ = UX; return true;
                case "values": result_ = Values; return true;
                case "vip_bonus_text": result_ = VIPBonusText; return true;
                case "vip_points": result_ = VIPPoints; return true;
                case "friendly_name": result_ = FriendlyNameDirect; return true;
                default:
                    var inspectable = _scriptDefault.AsScriptInspectable();
                    if (inspectable != null) return inspectable.ScriptTryGet(key_, out result_);
                    result_ = null;
                    return false;
            }
        }
        #endregion IScriptInspectable

        #region Properties
        /// <summary>
        /// Resolves in order: FriendlyNameDirect evaluated with this item as "shop_item", then the
        /// UX friendly name of the ProtoSimObject produced by ItemProto, then null. The setter only
        /// writes FriendlyNameDirect, so once a value has been assigned, later reads take the first
        /// branch.
        /// </summary>
        public LocalizedString FriendlyName
        {
            get
            {
                // The context is built before the branch so that both the direct name and the
                // ItemProto expression can refer to this item.
                var ctx = Hammer.Hammer.Sim.Context.With("shop_item", this);

                if (FriendlyNameDirect != null)
                {
                    return FriendlyNameDirect.Evaluate(ctx);
                }

                var itemproto = ItemProto.EvaluateAs<ProtoSimObject>(ctx);
                if (itemproto != null && itemproto.UX != null)
                {
                    return itemproto.UX.FriendlyName;
                }

                return null;
            }
            set
            {
                FriendlyNameDirect = value;
            }
        }
        /// <summary>
        /// Returns the first cost with a non-empty ad identifier, in cost order. If one is found,
        /// GetCostString shows the watch-ad text, and AttemptPurchase skips the confirmation dialog
        /// and the affordability check.
        /// </summary>
        public string AdIdentifier
        {
            get
            {
                if (PurchaseAction == null || PurchaseAction.Costs == null)
                {
                    return null;
                }

                foreach (var entry_cost in PurchaseAction.Costs)
                {
                    // IsNullOrEmpty skips empty identifiers and keeps searching, unlike the in-app
                    // product getters, which stop at the first non-null value.
                    if (!String.IsNullOrEmpty(entry_cost.AdIdentifier))
                    {
                        return entry_cost.AdIdentifier;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// An empty product id counts as not in-app. The getter below stops at a non-null empty
        /// string, so such an item reports false here.
        /// </summary>
        public bool IsInAppPurchase
        {
            get { return !String.IsNullOrEmpty(InAppPurchaseProductID); }
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so CanStartInAppPurchase is only asked about a non-empty
        /// product id.
        /// </summary>
        public bool IsInAppPurchaseAvailable
        {
            get
            {
                var result = IsInAppPurchase;

                result = result && Hammer.Hammer.CanStartInAppPurchase(InAppPurchaseProductID);

                return result;
            }
        }

        /// <summary>
        /// Scans the costs in order and returns the first non-null product id. The
        /// platform-specific getters below follow the same pattern, each with its own per-cost
        /// property.
        /// </summary>
        public string InAppPurchaseProductID
        {
            get
            {
                if (PurchaseAction == null || PurchaseAction.Costs == null)
                {
                    return null;
                }

                foreach (var entry_cost in PurchaseAction.Costs)
                {
                    if (entry_cost.InAppPurchaseProductID != null)
                    {
                        return entry_cost.InAppPurchaseProductID;
                    }
                }

                return null;
            }
        }

        public string InAppPurchaseProductIDAndroid
        {
            get
            {
                if (PurchaseAction == null || PurchaseAction.Costs == null)
                {
                    return null;
                }

                foreach (var entry_cost in PurchaseAction.Costs)
                {
                    if (entry_cost.InAppPurchaseProductIDAndroid != null)
                    {
                        return entry_cost.InAppPurchaseProductIDAndroid;
                    }
                }

                return null;
            }
        }

        public string InAppPurchaseProductIDGoogle
        {
            get
            {
                if (PurchaseAction == null || PurchaseAction.Costs == null)
                {
                    return null;
                }

                foreach (var entry_cost in PurchaseAction.Costs)
                {
                    if (entry_cost.InAppPurchaseProductIDGoogle != null)
                    {
                        return entry_cost.InAppPurchaseProductIDGoogle;
                    }
                }

                return null;
            }
        }

        public string InAppPurchaseProductIDAmazon
        {
            get
            {
                if (PurchaseAction == null || PurchaseAction.Costs == null)
                {
                    return null;
                }

                foreach (var entry_cost in PurchaseAction.Costs)
                {
                    if (entry_cost.InAppPurchaseProductIDAmazon != null)
                    {
                        return entry_cost.InAppPurchaseProductIDAmazon;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// True if any cost reports a match for the given id; the LINQ Any call stops at the first
        /// match. With no action or no costs the result is false.
        /// </summary>
        public bool MatchesAnyPlatformProductId(string fullProductId)
        {
            if (PurchaseAction == null || PurchaseAction.Costs == null)
            {
                return false;
            }

            return PurchaseAction.Costs.Any(x => x.MatchesAnyPlatformProductId(fullProductId));
        }

        /// <summary>
        /// Reads an optional "poll" expression from Params. If the entry is absent, the result is
        /// false. If present, it is evaluated as a bool against the plain simulation context,
        /// without "shop_item" set.
        /// </summary>
        public bool ShouldPollUpdates
        {
            get
            {
                bool result = false;
                Expression expr = Params.GetOrDefault<string, Expression>("poll");
                result = expr != null && expr.EvaluateAs<bool>(Hammer.Hammer.Sim.Context);
                return result;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Checks CanExecute in a copy of the simulation context that has this item set as
        /// "shop_item". On success it queues a "shop_purchase" command carrying this item's
        /// ProtoID, and reports Succeeded from the command's completion delegate, not immediately.
        /// Otherwise it reports Failed at once.
        /// </summary>
        public void OnPurchase(Action<PurchaseStatus> callback)
        {
            // The context is copied so that setting "shop_item" here does not change the shared
            // simulation context.
            var ctx = new Context(Hammer.Hammer.Sim.Context);
            ctx.Set("shop_item", this);
            if (PurchaseAction.CanExecute(ctx))
            {
                Hammer.Hammer.UX.QueueUserCommand(
                    new NamedCommand("shop_purchase", "item_id", ProtoID), () =>
                    {
                        callback.SafeInvoke(PurchaseStatus.Succeeded);
                    });
            }
            else
            {
                callback.SafeInvoke(PurchaseStatus.Failed);
            }
        }

        /// <summary>
        /// With no costs the result is true and errors stays unchanged. Otherwise every cost is
        /// evaluated and any failures are added to errors.
        /// </summary>
        public bool CanAfford(List<LocalizedString> errors)
        {
            if (PurchaseAction.Costs == null || PurchaseAction.Costs.Count < 1)
                return true;

            bool canAfford = true;

            var ctx = new Context(Hammer.Hammer.Sim.Context);
            // This flag lets evaluation treat real-money costs as not blocking affordability, so
            // the check only covers costs the player pays from their resources.
            ctx.Set("ignore_iap_cost", true);
            ctx.Set("shop_item", this);
            canAfford = PurchaseAction.Costs.EvaluateAll(ctx, errors);
            return canAfford;
        }

        /// <summary>
        /// A missing pre-purchase requirement counts as met. Failure messages are added to errors,
        /// which the caller supplies.
        /// </summary>
        public bool PrePurchaseRequirementsMet(List<LocalizedString> errors)
        {
            if (PrePurchaseRequirement == null)
                return true;

            var ctx = new Context(Hammer.Hammer.Sim.Context);
            ctx.Set("shop_item", this);
            return PrePurchaseRequirement.Evaluate(ctx, errors);
        }

        /// <summary>
        /// Same pattern as PrePurchaseRequirementsMet, but for the purchase action's own
        /// requirement.
        /// </summary>
        public bool RequirementsMet(List<LocalizedString> errors)
        {
            if (PurchaseAction.ActionRequirement == null)
                return true;

            var ctx = new Context(Hammer.Hammer.Sim.Context);
            ctx.Set("shop_item", this);
            return PurchaseAction.ActionRequirement.Evaluate(ctx, errors);
        }

        /// <summary>
        /// Formats the amount with the standard "n0" format, which gives group separators and no
        /// decimals; 12345 becomes "12,345" in a culture that groups with commas. The result is
        /// wrapped in gold colour markup with no icon. CastOrDefault is called with 1 as its
        /// default.
        /// </summary>
        private static string DetermineCostStringNoResourceIcon(Cost.Data costDatum)
        {
            var amount = costDatum.Amount.CastOrDefault(1);
            var amountStr = amount.ToString("n0");
            return "[color gold]" + amountStr + "[/color]";
        }

        /// <summary>
        /// Formats the amount through LocalizedString.FormatNumber and puts a sprite tag in front
        /// when the resource is a BaseValue whose proto has a non-empty Icon. For example, an icon
        /// named gem with an amount of 50 gives the sprite tag for gem, then a space, then 50 in
        /// gold. Without an icon the leading space stays.
        /// </summary>
        private static string DetermineCostStringWithResourceIcon(Cost.Data costDatum)
        {
            var amount = costDatum.Amount.CastOrDefault(1);
            var amountStr = LocalizedString.FormatNumber(amount);
            var resourceProto = costDatum.Resource as BaseValue;
            var resourceIconStr = resourceProto != null ? resourceProto.Proto.Icon : null;
            resourceIconStr = !string.IsNullOrEmpty(resourceIconStr) ? "[sprite \"" + resourceIconStr + "\"]" : string.Empty;
            return resourceIconStr + " [color gold]" + amountStr + "[/color]";
        }

        /// <summary>
        /// Joins the names of the evaluated cost resources with two spaces. Costs whose resource is
        /// not a BaseValue give null, which String.Join writes as an empty entry. Evaluation uses
        /// the plain simulation context, without "shop_item" set.
        /// </summary>
        public string GetCostResource()
        {
            var costInfo = PurchaseAction.Costs.EvaluateCosts(Hammer.Hammer.Sim.Context);
            return String.Join("  ", costInfo.BFSelect(DetermineCostResource).ToArray());
        }

        private static string DetermineCostResource(Cost.Data costDatum)
        {
            var resourceProto = costDatum.Resource as BaseValue;
            return resourceProto != null ? resourceProto.Proto.Name : null;
        }

        /// <summary>
        /// Checks in this order: no costs gives null, an ad cost gives the localized watch-ad text,
        /// and an in-app cost gives the store price in gold. Only after those does it evaluate the
        /// resource costs and join them with two spaces. includeIcon only affects that last case.
        /// </summary>
        public string GetCostString(bool includeIcon = true)
        {

            if (PurchaseAction.Costs == null)
                return null;
            
            if (!string.IsNullOrEmpty(AdIdentifier))
                return (string)RPGData.LocString("shop_watch_ad");
            
            if (!string.IsNullOrEmpty(InAppPurchaseProductID))
            {
                // When the platform returns no price, the localized "money" text is shown instead,
                // so the button is never empty.
                var price = Hammer.Hammer.GetInAppPurchasePrice(InAppPurchaseProductID) ?? (string)RPGData.LocString("money");
                return "[color gold]" + price + "[/color]";
            }

            // Unlike GetCostResource, costs here are evaluated with this item as "shop_item", so
            // cost expressions can depend on the item.
            var item_context = Hammer.Hammer.Sim.Context.With("shop_item", this);
            var costInfo = PurchaseAction.Costs.EvaluateCosts(item_context);
            
            if (includeIcon)
            {
                return String.Join("  ", costInfo.BFSelect(DetermineCostStringWithResourceIcon).ToArray());
            }
            else
            {
                return String.Join("  ", costInfo.BFSelect(DetermineCostStringNoResourceIcon).ToArray());
            }
        }

        /// <summary>
        /// Runs the full purchase flow. If the requirements fail it shows an error. Ad items
        /// execute directly. Other items open a confirmation dialog, and its OK handler either
        /// executes the purchase or sends the player to buy the missing resource.
        /// prePurchaseCallback can veto any execution by returning false, in which case
        /// purchaseCallback is not invoked.
        /// </summary>
        public void AttemptPurchase(IScriptInspectable context, Action<PurchaseStatus> purchaseCallback = null, string openingDialog_ = null, Func<bool> prePurchaseCallback = null)
        {
            var requirementErrors = new List<LocalizedString>();
            var preRequirementErrors = new List<LocalizedString>();
            // The && short-circuits: when RequirementsMet fails, the pre-purchase check is not run
            // and preRequirementErrors stays empty.
            var allReqsMet = RequirementsMet(requirementErrors) && PrePurchaseRequirementsMet(preRequirementErrors);

            if (allReqsMet)
            {
                if (String.IsNullOrEmpty(AdIdentifier))
                {
                    Cost.Data costData;
                    // Costs are evaluated against the context passed by the caller, with this item
                    // added, not against the simulation context.
                    var ctx = context.With("shop_item", this);
                    // Affordability and the first unaffordable cost are worked out once, before
                    // the dialog is shown. The OK handler uses these captured values even if
                    // resources change while the dialog is open.
                    var cannotAfford = PurchaseAction.Costs.FindFirstUnaffordableCost(ctx, out costData);

                    var dialogSetup = new ShopConfirmationDialog.SetupState
                    {
                        OpeningDialog = openingDialog_,
                        shopItemProto = this,
                        okCb = () =>
                        {
                            if (cannotAfford)
                            {
                                var resourceProto = costData.GetResourceProto();
                                if (resourceProto != null)
                                {
                                    // Looks for shop items that sell the missing cost's resource.
                                    // If there are any, a mini shop is offered; otherwise a plain
                                    // insufficient-resource message is shown.
                                    var shopItems = RPGUIHelpers.GetShopItems(costData.Cost, ctx);
                                    if (shopItems != null && shopItems.Count > 0)
                                    {
                                        var miniShopSetup = new MiniShopDialog.SetupState
                                        {
                                            Message = RPGData.LocStringFormat("shop_insufficient_resource", resourceProto.FriendlyName),
                                            ShopItems = shopItems,
                                            Context = ctx,
                                            CostResource = costData.Resource as BaseValue,
                                            PurchaseCallback = (purchaseStatus) =>
                                            {
                                                // After the resource is bought successfully, the
                                                // original item's purchase is run again through the
                                                // same prePurchaseCallback gate. Any other status is
                                                // forwarded unchanged, and that is how Canceled can
                                                // reach the caller.
                                                if (purchaseStatus == PurchaseStatus.Succeeded)
                                                {
                                                    if (prePurchaseCallback == null || prePurchaseCallback.Invoke())
                                                    {
                                                        Hammer.Hammer.ExecuteShopItemPurchase(this, purchaseCallback);
                                                    }
                                                }
                                                else if (purchaseCallback != null)
                                                {
                                                    purchaseCallback(purchaseStatus);
                                                }
                                            }
                                        };
                                        UIManager.Instance.PushDialog<MiniShopDialog>(miniShopSetup);
                                    }
                                    else
                                    {
                                        // Used as both message-box callbacks, so closing the box
                                        // in either way reports Failed.
                                        System.Action showCancelCb = () =>
                                        {
                                            if (purchaseCallback != null)
                                            {
                                                purchaseCallback.Invoke(ProtoShopItem.PurchaseStatus.Failed);
                                            }
                                        };
                                        var str = (string)RPGData.LocStringFormat("shop_insufficient_resource", resourceProto.FriendlyName);
                                        UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, RPGData.LocString("shop_insufficient_resource_title"), str, showCancelCb, showCancelCb);
                                    }
                                }
                                else if (purchaseCallback != null)
                                {
                                    purchaseCallback.Invoke(ProtoShopItem.PurchaseStatus.Failed);
                                }
                            }
                            else
                            {
                                if (prePurchaseCallback == null || prePurchaseCallback.Invoke())
                                {
                                    Hammer.Hammer.ExecuteShopItemPurchase(this, purchaseCallback);
                                }
                            }
                        },
                        cancelCb = null,
                    };

                    // Bundle, Subscription and Details items get the larger bundle confirmation
                    // dialog; all other icon types get the standard one.
                    if (IconType == ProtoShopItem.IconTypes.Bundle || IconType == IconTypes.Subscription || IconType == IconTypes.Details)
                        UIManager.Instance.PushDialog<ShopBundleConfirmationDialog>(dialogSetup);
                    else
                        UIManager.Instance.PushDialog<ShopConfirmationDialog>(dialogSetup);
                }
                else
                {
                    // Ad-backed items skip the confirmation dialog and the affordability check and
                    // go straight to execution.
                    if (prePurchaseCallback == null || prePurchaseCallback.Invoke())
                    {
                        Hammer.Hammer.ExecuteShopItemPurchase(this, purchaseCallback);
                    }
                }
            }
            else
            {
                // Subscription items that fail their requirements get an information message,
                // formatted with the configured repurchase remainder, instead of the generic
                // error.
                if (IconType == IconTypes.Subscription)
                {
                    UIManager.Instance.ShowMessageBox(new MessageBox.SetupState(true)
                    {
                        title = (string)RPGData.LocString("gem_sub_info_title"),
                        message = (string)RPGData.LocStringFormat("gem_sub_info_message", RPGData.LoadedData.GemSubscriptionRepurchaseRemainder),
                        btnState = MessageBox.ButtonState.CheckOnly
                    });
                }
                else
                {
                    BFAudioManager.PlaySound("ui_error");
                    var title = RPGData.LocString("you_are_good");
                    var message = RPGData.LocString("item_limit_hit");
                    var str = (string)message;
                    // Only the first purchase-requirement error is shown. When that list is empty,
                    // for example because only the pre-purchase check failed, the generic
                    // item-limit text is used.
                    if (requirementErrors.Count > 0)
                        str = (string)requirementErrors[0];
                    UIManager.Instance.ShowMessageBox(MessageBox.ButtonState.CheckOnly, title, str);
                }
            }
        }

        /// <summary>
        /// True only when the cost's resource proto, resolved in the given context, is non-null and
        /// appears in ModifiesResources. The LINQ Contains call compares with default equality, and
        /// a null ModifiesResources gives false.
        /// </summary>
        public bool ModifiesCostResource(Cost entryCost, IScriptInspectable context)
        {
            var entryCostResourceProto = entryCost.GetResourceProto(context);
            return entryCostResourceProto != null && ModifiesResources != null && ModifiesResources.Contains(entryCostResourceProto);
        }
        #endregion Methods
    }
}
