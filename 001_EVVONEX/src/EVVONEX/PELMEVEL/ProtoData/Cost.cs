/*
 * Defines a cost loaded from data. A cost can be checked against a script context, expanded into a
 * flat list of resource/amount entries, or applied by subtracting amounts from resource values.
 * Evaluate, EvaluateCost and Apply share one shape: when Ref is set, they evaluate it to a Cost or
 * List<Cost> and hand the work to that result, using the context that GetRefContext builds, and
 * ignore their own fields. Otherwise each handles its own resource or in-app purchase entry and
 * then recurses into the nested Costs in list order. An in-app purchase cost counts as met only
 * when the context carries a verified transaction that is not yet completed and matches one of the
 * product ids; Apply then marks that transaction completed. Apply does not itself check that the
 * cost is met.
 */
using EVVONEX.Core.Serialization;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Values;
using EVVONEX.Core;
using System;
using System.Reflection;
using EVVONEX.Core.Events;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RPG;

namespace EVVONEX.PELMEVEL.ProtoData
{
  public class Cost : ProtoObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable
  {
    /// <summary>
    /// Static, so the MethodInfo found through the first instance's runtime type is reused by every
    /// later instance.
    /// </summary>
    private static MethodInfo _ScriptMethod_ScriptEvaluate_info_;
    /// <summary>
    /// Per-instance cache of the script-callable wrapper, built on first read of
    /// ScriptMethod_ScriptEvaluate.
    /// </summary>
    private ScriptFunction _ScriptMethod_ScriptEvaluate;

    public byte VERSION { get { return 0; } }
    string IBFSerializablePackageID.PackageID { get { return null; } }

    /// <summary>
    /// Writes the base members first, then only the members that are non-null. Absent members are
    /// never sent to Deserialize, so those fields keep their default null on load.
    /// </summary>
    public void Serialize(IBFMemberSerializer serializer_)
    {
      base.Serialize(serializer_);

      if (Resource != null)
        serializer_.SerializeMember("Resource", Resource);
      if (Amount != null)
        serializer_.SerializeMember("Amount", Amount);
      if (InAppPurchaseProductID != null)
        serializer_.SerializeMember("InAppPurchaseProductID", InAppPurchaseProductID, default(string));
      if (InAppPurchaseProductIDAndroid != null)
        serializer_.SerializeMember("InAppPurchaseProductIDAndroid", InAppPurchaseProductIDAndroid, default(string));
      if (InAppPurchaseProductIDGoogle != null)
        serializer_.SerializeMember("InAppPurchaseProductIDGoogle", InAppPurchaseProductIDGoogle, default(string));
      if (InAppPurchaseProductIDAmazon != null)
        serializer_.SerializeMember("InAppPurchaseProductIDAmazon", InAppPurchaseProductIDAmazon, default(string));
      if (AdIdentifier != null)
        serializer_.SerializeMember("AdIdentifier", AdIdentifier, default(string));
      if (Message != null)
        serializer_.SerializeMember("Message", Message, default(LocalizedString));
      if (Ref != null)
        serializer_.SerializeMember("Ref", Ref);
      if (RefContext != null)
        serializer_.SerializeMember("RefContext", RefContext);
      if (Optional != null)
        serializer_.SerializeMember("Optional", Optional);
      if (Params != null)
        serializer_.SerializeMember("Params", Params);
      if (Costs != null)
        serializer_.SerializeMember("Costs", Costs);
    }

    /// <summary>
    /// Sets one field per call, keyed by member name. Names not listed go to the base class with
    /// the version. A value of the wrong type makes the cast throw InvalidCastException.
    /// </summary>
    public void Deserialize(byte version_, string member_, object value_)
    {
      switch (member_)
      {
        case "Resource":
          Resource = (Expression)value_;
          break;
        case "Amount":
          Amount = (Expression)value_;
          break;
        case "InAppPurchaseProductID":
          InAppPurchaseProductID = (string)value_;
          break;
        case "InAppPurchaseProductIDAndroid":
          InAppPurchaseProductIDAndroid = (string)value_;
          break;
        case "InAppPurchaseProductIDGoogle":
          InAppPurchaseProductIDGoogle = (string)value_;
          break;
        case "InAppPurchaseProductIDAmazon":
          InAppPurchaseProductIDAmazon = (string)value_;
          break;
        case "AdIdentifier":
          AdIdentifier = (string)value_;
          break;
        case "Message":
          Message = (LocalizedString)value_;
          break;
        case "Ref":
          Ref = (Expression)value_;
          break;
        case "RefContext":
          RefContext = (Expression)value_;
          break;
        case "Optional":
          Optional = (Expression)value_;
          break;
        case "Params":
          Params = (Dictionary<string, Expression>)value_;
          break;
        case "Costs":
          Costs = (List<Cost>)value_;
          break;
        default:
          base.Deserialize(version_, member_, value_);
          break;
      }
    }

    /// <summary>
    /// Matches the key's ToString() against the script names. A null or unknown key throws
    /// ArgumentException carrying the key text, or "&lt;null&gt;". The key "eval" returns a
    /// callable that runs ScriptEvaluate on this cost.
    /// </summary>
    public object ScriptGet( object key_ )
    {
      switch (key_ != null ? key_.ToString() : null)
      {
        case "ad_id": { return this.AdIdentifier; }
        case "amount": { return this.Amount; }
        case "costs": { return this.Costs; }
        case "eval": { return this.ScriptMethod_ScriptEvaluate; }
        case "iap": { return this.InAppPurchaseProductID; }
        case "iap_amazon": { return this.InAppPurchaseProductIDAmazon; }
        case "iap_android": { return this.InAppPurchaseProductIDAndroid; }
        case "iap_google": { return this.InAppPurchaseProductIDGoogle; }
        case "message": { return this.Message; }
        case "optional": { return this.Optional; }
        case "params": { return this.Params; }
        case "ref": { return this.Ref; }
        case "ref_context": { return this.RefContext; }
        case "resource": { return this.Resource; }
        default: { throw new ArgumentException(key_ != null ? key_.ToString() : "<null>"); }
      }
    }

    /// <summary>
    /// Returns true for every known key even when the field behind it is null. Only a null or
    /// unknown key gives false.
    /// </summary>
    public bool ScriptIsSet( object key_ )
    { if (key_ == null) { return false; }
      switch (key_.ToString())
      {
        case "ad_id": { return true; }
        case "amount": { return true; }
        case "costs": { return true; }
        case "eval": { return true; }
        case "iap": { return true; }
        case "iap_amazon": { return true; }
        case "iap_android": { return true; }
        case "iap_google": { return true; }
        case "message": { return true; }
        case "optional": { return true; }
        case "params": { return true; }
        case "ref": { return true; }
        case "ref_context": { return true; }
        case "resource": { return true; }
        default: { return false; }
      }
    }

    /// <summary>
    /// Uses the same key set as ScriptGet, but an unknown or null key yields false and a null
    /// result instead of throwing.
    /// </summary>
    public bool ScriptTryGet( object key_, out object result_ )
    { if (key_ == null) { result_ = null; return false; }
      switch (key_.ToString())
      {
        case "ad_id": { result_ = this.AdIdentifier; return true; }
        case "amount": { result_ = this.Amount; return true; }
        case "costs": { result_ = this.Costs; return true; }
        case "eval": { result_ = this.ScriptMethod_ScriptEvaluate; return true; }
        case "iap": { result_ = this.InAppPurchaseProductID; return true; }
        case "iap_amazon": { result_ = this.InAppPurchaseProductIDAmazon; return true; }
        case "iap_android": { result_ = this.InAppPurchaseProductIDAndroid; return true; }
        case "iap_google": { result_ = this.InAppPurchaseProductIDGoogle; return true; }
        case "message": { result_ = this.Message; return true; }
        case "optional": { result_ = this.Optional; return true; }
        case "params": { result_ = this.Params; return true; }
        case "ref": { result_ = this.Ref; return true; }
        case "ref_context": { result_ = this.RefContext; return true; }
        case "resource": { result_ = this.Resource; return true; }
        default: { result_ = null; return false; }
      }
    }

    /// <summary>
    /// Compares the text after the last dot with the platform ids. For example, "shop.amzn.pack5"
    /// gives "pack5" and is Amazon-flagged; it is then tried against the Amazon id, then the
    /// Android id, then the generic id. A string with no dot gives LastIndexOf -1, so the whole
    /// string is compared.
    /// </summary>
    public bool MatchesAnyPlatformProductId(string fullProductId)
    {
      //No IAP platforms support specifying full product ids.
      //Easiest to assume a resource_uid.shortproductid.
      string productId = fullProductId.Substring(fullProductId.LastIndexOf(".") + 1);
      // A string containing "google" is never also treated as Amazon, because isAmazon requires
      // !isGoogle.
      bool isGoogle = fullProductId.Contains("google");
      if (isGoogle && !string.IsNullOrEmpty(InAppPurchaseProductIDGoogle) && productId == InAppPurchaseProductIDGoogle)
        return true;
      bool isAmazon = !isGoogle && fullProductId.Contains("amzn");
      if (isAmazon && !string.IsNullOrEmpty(InAppPurchaseProductIDAmazon) && productId == InAppPurchaseProductIDAmazon)
        return true;
      // The Android id is accepted for both Google and Amazon product strings, but not for strings
      // that carry neither marker.
      if (isGoogle || isAmazon)
      {
        if (!string.IsNullOrEmpty(InAppPurchaseProductIDAndroid) && productId == InAppPurchaseProductIDAndroid)
          return true;
      }
      // Fallback for every platform: the generic id must match exactly.
      return productId == this.InAppPurchaseProductID;
    }

    /// <summary>
    /// Binds ScriptEvaluate to this instance once and then returns the cached ScriptFunction.
    /// </summary>
    private ScriptFunction ScriptMethod_ScriptEvaluate { get {
      _ScriptMethod_ScriptEvaluate_info_ = _ScriptMethod_ScriptEvaluate_info_ ?? this.GetType().GetMethod<Func<IScriptInspectable, bool>>("ScriptEvaluate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      _ScriptMethod_ScriptEvaluate = _ScriptMethod_ScriptEvaluate ?? ScriptFunction.Create(this, _ScriptMethod_ScriptEvaluate_info_, false, false);
      return _ScriptMethod_ScriptEvaluate;
    } }

    /// <summary>
    /// Flattens this cost and its nested costs into Data entries and does not test affordability.
    /// Entries are appended to list_ in depth-first order: each cost's own entry comes before its
    /// children's entries.
    /// </summary>
    public List<Data> EvaluateCost(IScriptInspectable context_, List<Data> list_ = null)
    {
      // if reference the other cost and bypass your own costs.
      if (Ref != null )
      {
        var refContext = GetRefContext( context_ );
        var costRef = Ref.Evaluate( context_ );

        var cost = costRef as Cost;
        var costs = costRef as List<Cost>;
        if ( cost != null )
        {
          return cost.EvaluateCost(refContext, list_);
        }
        else if ( costs != null )
        {
          // A referenced list is flattened in the ref context into the same list_.
          return costs.EvaluateCosts( refContext, list_ ); 
        }
        else if ( Ref as OptionalExpression == null )
        {
          throw new InvalidOperationException( "Cost.Ref is not a Cost or List<Cost>" );
        }
        // Reached only when Ref is an OptionalExpression that resolved to neither type. This
        // returns null rather than list_; when called from a parent's Costs loop, that return
        // value is ignored.
        return null;
      }
      // The capacity counts one own entry plus one per direct child; deeper children may grow the
      // list past it.
      list_ = list_ ?? new List<Data>(1 + (Costs != null ? Costs.Count : 0));
      // In-app purchase entries carry only IapId. Resource and Amount are left null because the
      // purchase, not a resource balance, pays the cost.
      if (!InAppPurchaseProductID.IsNullOrEmpty() || this.Resource != null || this.Amount != null)
      {
        list_.Add(new Data
        {
          Resource = InAppPurchaseProductID.IsNullOrEmpty() ? this.Resource.EvaluateAs<IValue>(context_) : null,
          Amount = InAppPurchaseProductID.IsNullOrEmpty() ? this.Amount.Evaluate(context_) : null,
          IapId = InAppPurchaseProductID,
          Cost = this
        });
      }
      if (Costs != null)
      {
        for (int i = 0; i < Costs.Count; ++i)
        {
          Costs[i].EvaluateCost(context_, list_);
        }
      }
      return list_;
    }

    /// <summary>
    /// With RefContext set, builds a Context from the evaluated RefContext object and the caller's
    /// context; otherwise the caller's context is used unchanged.
    /// </summary>
    private IScriptInspectable GetRefContext(IScriptInspectable context_)
    {
      return RefContext != null ?
        new Context(RefContext.EvaluateAs<IScriptInspectable>(context_), context_) : context_;
    }

    /// <summary>
    /// Returns whether the whole cost tree is met. When messages_ is given, it appends one message
    /// for each unmet cost that has a message available.
    /// </summary>
    public bool Evaluate(IScriptInspectable context_, List<LocalizedString> messages_ = null)
    {
      //first 'cost' found with a 'ref' will process and ignore everything else.
      if ( Ref != null )
      {
        var refContext = GetRefContext( context_ );
        var costRef = Ref.Evaluate( context_ );

        var cost = costRef as Cost;
        var costs = costRef as List<Cost>;
        if ( cost != null )
        {
          return cost.Evaluate(refContext, messages_);
        }
        else if ( costs != null )
        {
          return costs.EvaluateAll( refContext, messages_ ); 
        }
        else if ( Ref as OptionalExpression == null )
        {
          throw new InvalidOperationException( "Cost.Ref is not a Cost or List<Cost>" );
        }
        // An optional Ref that resolved to nothing counts as met.
        return true;
      }
      // Exposes this cost as "cost" to the expressions and the message evaluated below.
      var evalContext = new Context(context_, new Dictionary<string, object>{ { "cost", this } });
      if (!string.IsNullOrEmpty(InAppPurchaseProductID))
      {
        // Nested Costs are not evaluated when this cost is an in-app purchase; the result rests on
        // the purchase check alone.
        return EvaluateIAPPurchase(evalContext, messages_);
      }
      // A cost with no Resource is met on its own part and only its children can fail it.
      bool met = true;
      if (Resource != null)
      {
        var resourceValue = Resource.EvaluateAs<IValue>(evalContext);
        if (resourceValue != null)
        {
          object amountValue;
          var evalErrors = new List<string>();
          // A failed Amount evaluation is reported through Hammer and counted as unmet instead of
          // throwing, so sibling costs are still checked.
          if (Amount.TryEvaluate(evalContext, out amountValue, evalErrors))
            met = ScriptFunctions.GreaterThanOrEqualTo(resourceValue, amountValue);
          else
          {
            Hammer.Hammer.SendClientException("Cost Amount evaluate failed: " + string.Join("\n", evalErrors),
              null, null, false, true);
            met = false;
          }
        }
        else
          met = Optional.EvaluateAs(evalContext, false);
      }
      if (!met && messages_ != null)
      {
        var message = Message;
        if (message == null)
        {
          // Fallback message: the "default_cost_message" string from the "proto" RPGData in the
          // caller's context, if both exist.
          var proto = context_.ScriptGetAs<RPGData>( "proto" );
          if (proto != null)
            message = proto.Strings.GetOrDefault( "default_cost_message" );
        }
        if (message != null)
        {
          messages_.Add(message.Evaluate(evalContext));
        }
      }
      if (Costs != null)
      {
        for (int i = 0; i < Costs.Count; ++i)
        {
          // The child is called before "&& met", so every child runs and adds its messages even
          // after an earlier part already failed.
          met = Costs[i].Evaluate(context_, messages_) && met;
        }
      }
      return met;
    }

    /// <summary>
    /// Returns the action's iap_transaction_id only when the player has not completed it and has it
    /// verified with a product id matching this cost; otherwise returns null.
    /// </summary>
    private string GetIAPTransactionIDToComplete( IScriptInspectable context_ )
    {
      string iapTransactionId = null;
      var action = context_.ScriptGetOrDefault<RPG.Action>("action");
      var player = context_.ScriptGetOrDefault<Player>("player");
      if (action != null)
      {
        iapTransactionId = action.ScriptGetAs<string>("iap_transaction_id");
      }
      else
      {
        // When "action" is not an RPG.Action, the id is read from a dictionary form instead, under
        // action["params"]["iap_transaction_id"].
        var actionWrapper = context_.ScriptGetOrDefault<Dictionary<string, object>>("action");
        if ( actionWrapper != null )
        {
          var actionParams = actionWrapper.GetOrDefaultAs<Dictionary<string, object>>("params");
          if ( actionParams != null )
          {
            iapTransactionId = actionParams.GetOrDefaultAs<string>("iap_transaction_id");
          }
        }
      }
      if ( !iapTransactionId.IsNullOrEmpty() && !player.CompletedIAPTransactions.Contains(iapTransactionId) )
      {
        // The empty default makes an unverified transaction fail the IsNullOrEmpty test below.
        var verifiedProductId = player.VerifiedIAPTransactions.GetOrDefault(iapTransactionId, string.Empty);
        if ( !verifiedProductId.IsNullOrEmpty() && MatchesAnyPlatformProductId( verifiedProductId ) )
        {
          return iapTransactionId;
        }
      }
      return null;
    }

    /// <summary>
    /// Context value "ignore_iap_cost" short-circuits the purchase check. Otherwise the cost is met
    /// only while a matching, not yet completed transaction exists.
    /// </summary>
    private bool EvaluateIAPPurchase(IScriptInspectable context_, List<LocalizedString> messages_)
    {
      var ignoreIAPCost = context_.ScriptGetOrDefault<bool>("ignore_iap_cost");
      if ( ignoreIAPCost )
        return true;

      var iapTransactionId = GetIAPTransactionIDToComplete( context_ );
      if ( !iapTransactionId.IsNullOrEmpty() )
        return true;

      if ( messages_ != null )
      {
        if ( Message != null )
          messages_.Add( Message.Evaluate( context_ ) );
        else
          messages_.Add( LocalizedString.Invalid( "Failed to meet IAP cost '" + this.InAppPurchaseProductID + "'" ) );
      }
      return false;
    }
    /// <summary>
    /// Record of one subtraction made by Apply: the resource changed and the amount taken. Scripts
    /// can read it under "resource" and "amount".
    /// </summary>
    public class AppliedCost : IScriptInspectable
    {
      public IValue Resource;
      public object Amount;

      public object ScriptGet( object key_ )
      {
        switch (key_ != null ? key_.ToString() : null)
        {
          case "amount": { return this.Amount; }
          case "resource": { return this.Resource; }
          default: { throw new ArgumentException(key_ != null ? key_.ToString() : "<null>"); }
        }
      }

      public bool ScriptIsSet( object key_ )
      { if (key_ == null) { return false; }
        switch (key_.ToString())
        {
          case "amount": { return true; }
          case "resource": { return true; }
          default: { return false; }
        }
      }

      public bool ScriptTryGet( object key_, out object result_ )
      { if (key_ == null) { result_ = null; return false; }
        switch (key_.ToString())
        {
          case "amount": { result_ = this.Amount; return true; }
          case "resource": { result_ = this.Resource; return true; }
          default: { result_ = null; return false; }
        }
      }
    }

    /// <summary>
    /// Carries out the cost: subtracts each amount from its resource, marks a matching purchase
    /// transaction completed, then applies nested costs in order. When applied_ is given, it
    /// receives one AppliedCost per subtraction.
    /// </summary>
    public void Apply(IScriptInspectable context_, List<AppliedCost> applied_ = null)
    {
      if ( Ref != null )
      {
        var refContext = GetRefContext( context_ );
        var costRef = Ref.Evaluate( context_ );

        var cost = costRef as Cost;
        var costs = costRef as List<Cost>;
        if ( cost != null )
        {
          cost.Apply(refContext, applied_);
        }
        else if ( costs != null )
        {
          costs.ApplyAll( refContext, applied_ );
        }
        else if ( Ref as OptionalExpression == null )
        {
          throw new InvalidOperationException( "Cost.Ref is not a Cost or List<Cost>" );
        }
        return;
      }
      var evalContext = new Context(context_, new Dictionary<string, object>{ { "cost", this } });
      // Evaluated even for purchase costs. A null resource value skips the subtraction, the
      // AppliedCost and the event.
      var resourceValue = Resource.EvaluateAs<IValue>(evalContext);
      if (resourceValue != null)
      {
        var amountValue = Amount.Evaluate(evalContext);
        // The new value is computed with ScriptFunctions.Sub and written back through Set; nothing
        // here stops the result going below the amount required.
        resourceValue.Set(ScriptFunctions.Sub(resourceValue, amountValue));
        if (applied_ != null)
          applied_.Add(new AppliedCost { Resource = resourceValue, Amount = amountValue });

        // A "resource_spent" event is published only when the context holds an RPGSim and the
        // resource is a BaseValue, whose proto name is sent.
        var sim = evalContext.ScriptGetOrDefault<RPGSim>("sim");
        if ( sim != null )
        {
          var resource = resourceValue as BaseValue;
          if ( resource != null )
          {
            sim.Publish( new NamedEvent( "resource_spent", new Dictionary<string, object>
            {
              { "resource", resource.Proto.Name },
              { "amount", amountValue },
            }));
          }
        }
      }
      if (!string.IsNullOrEmpty(InAppPurchaseProductID))
      {
        var iapTransactionId = GetIAPTransactionIDToComplete(evalContext);
        var player = context_.ScriptGetAs<Player>("player");
        if (player != null && !iapTransactionId.IsNullOrEmpty())
        {
          // After this, GetIAPTransactionIDToComplete no longer returns this id, so the same
          // transaction cannot satisfy a later Evaluate.
          player.CompletedIAPTransactions.Add(iapTransactionId);
        }
      }
      if (Costs != null)
      {
        for (int i = 0; i < Costs.Count; ++i)
        {
          // Unlike Evaluate, Apply continues into nested Costs even for a purchase cost.
          Costs[i].Apply(context_, applied_);
        }
      }
    }

    /// <summary>
    /// Script entry point reached through the "eval" key. No messages are collected.
    /// </summary>
    public bool ScriptEvaluate(IScriptInspectable context_)
    {
      return Evaluate(context_);
    }

    /// <summary>
    /// Returns null when the resource is not a BaseValue.
    /// </summary>
    public ProtoValue GetResourceProto(IScriptInspectable context_)
    {
      var resource = Resource.EvaluateAs<BaseValue>(context_);
      return resource != null ? resource.Proto : null;
    }

    /// <summary>
    /// Looks for a "shop_items" entry first in this cost's Params, then in the Params of the
    /// resource's proto.
    /// </summary>
    public bool HasShopItems(IScriptInspectable context_)
    {
      if (context_ == null)
        throw new ArgumentNullException("context_");
      var shopItems = Params.GetOrDefault("shop_items", (Expression)null);
      if (shopItems == null)
      {
        var resource = Resource.EvaluateAs<BaseValue>(context_);
        if (resource != null && resource.Proto != null)
          shopItems = resource.Proto.Params.GetOrDefault("shop_items", (Expression)null);
      }
      return !(shopItems == null);
    }

    /// <summary>
    /// Expression for the resource value to test and reduce. The schema keys on these fields match
    /// the script keys used by ScriptGet.
    /// </summary>
    [ ProtoSchema( "resource", Parse.As.Type )]
    public Expression Resource;

    /// <summary>
    /// Required whenever Resource evaluates to a value; Evaluate and Apply compare and subtract it.
    /// </summary>
    [ ProtoSchema( "amount", Parse.As.Type )]
    public Expression Amount;

    /// <summary>
    /// When non-empty, Evaluate treats the cost as a purchase and EvaluateCost emits an IapId
    /// entry.
    /// </summary>
    [ ProtoSchema( "iap", Parse.As.Type )]
    public string InAppPurchaseProductID;

    [ ProtoSchema( "iap_android", Parse.As.Type )]
    public string InAppPurchaseProductIDAndroid;

    [ ProtoSchema( "iap_google", Parse.As.Type )]
    public string InAppPurchaseProductIDGoogle;

    [ ProtoSchema( "iap_amazon", Parse.As.Type )]
    public string InAppPurchaseProductIDAmazon;

    [ ProtoSchema( "ad_id", Parse.As.Type )]
    public string AdIdentifier;

    [ ProtoSchema( "message", Parse.As.Type )]
    public LocalizedString Message;

    /// <summary>
    /// When set, Evaluate, EvaluateCost and Apply hand all work to what this evaluates to and
    /// ignore every other field here.
    /// </summary>
    [ ProtoSchema( "ref", Parse.As.Type )]
    public Expression Ref;

    [ ProtoSchema( "ref_context", Parse.As.Type )]
    public Expression RefContext;

    /// <summary>
    /// Read only when Resource evaluates to null; it then decides whether this part counts as met.
    /// </summary>
    [ ProtoSchema( "@optional", Parse.As.Type )]
    public Expression Optional;

    [ ProtoSchema( "@*", Parse.As.Type )]
    public Dictionary<string, Expression> Params;

    /// <summary>
    /// Nested costs, handled after this cost's own part by each operation.
    /// </summary>
    [ ProtoSchema( ".*", Parse.As.Type )]
    public List<Cost> Costs;

    /// <summary>
    /// One flattened entry from EvaluateCost. Its script-inspection members expose no keys:
    /// ScriptGet always throws and the others report nothing set.
    /// </summary>
    public struct Data : IScriptInspectable
    {
      public IValue Resource;
      public object Amount;
      public string IapId;
      public Cost Cost;
      public object ScriptGet(object key_)
      {
        throw new ArgumentException(key_ != null ? key_.ToString() : "<null>");
      }

      public bool ScriptIsSet(object key_)
      {
        return false;
      }

      public bool ScriptTryGet(object key_, out object result_)
      {
        result_ = null;
        return false;
      }

      /// <summary>
      /// Purchase entries always report met here; for the others, both values must be present and
      /// Resource &gt;= Amount.
      /// </summary>
      public bool CostMet { get {
        if ( !IapId.IsNullOrEmpty() )
          return true;
        return Resource != null && Amount != null && ScriptFunctions.GreaterThanOrEqualTo(Resource, Amount);
      } }

      public ProtoValue GetResourceProto()
      {
        var resource = Resource as BaseValue;
        return resource != null ? resource.Proto : null;
      }

      /// <summary>
      /// Builds markup text for one entry. For example, an unmet amount 5 on a BaseValue resource
      /// with icon "gem" gives "[sprite gem] [color red]5[/color]"; without a BaseValue it gives
      /// "[color red]5[/color]".
      /// </summary>
      public string GetCostText()
      {
        var resource = Resource as BaseValue;
        var goldOrRed = CostMet ? "gold" : "red";
        return resource == null ?
          string.Format("[color {0}]{1}[/color]", goldOrRed, Amount) :
          string.Format("[sprite {0}] [color {1}]{2}[/color]", resource.Proto.Icon, goldOrRed, Amount);
      }
    }
  }
}
