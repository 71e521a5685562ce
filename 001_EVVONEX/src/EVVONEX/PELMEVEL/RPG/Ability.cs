/*
 * Abilities are simulation objects attached to a parent SimObject and driven by their
 * ProtoAbility's Stack, Add and Execute actions. Add decides whether a new ability merges into
 * matching abilities already on the parent or is attached itself, dispatching pre and post actions
 * around each step. It cancels the ability when the ability does not end up on its parent. Scripts
 * reach an ability by key through ScriptGet, ScriptIsSet and ScriptTryGet, which expose fixed
 * properties, lazily built callable wrappers and time getter/setters, and fall back to the Values
 * store for any other key. Nested event classes carry the ability, parent and action data for
 * added and removed notifications. Serialization stores only the instigator on top of the base
 * members.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using EVVONEX.Core;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Localization;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Time;
using EVVONEX.Core.Values;

using EVVONEX.PELMEVEL.ProtoData;
using EVVONEX.PELMEVEL.Sim;


namespace EVVONEX.PELMEVEL.RPG
{

   /// <summary>
   /// Beyond SimObject, the only per-instance state is the instigator; everything else comes from
   /// the ProtoAbility and the inherited context, params, values and tags.
   /// </summary>
   public class Ability : SimObject, IBFSerializable, IBFSerializablePackageID, IScriptInspectable, IEventHandler
   {
      /// <summary>
      /// The ability found under "ability" in the instigating action's context when Add runs; null
      /// when there was no instigator or that entry held no Ability.
      /// </summary>
      private Ability _instigator;
      /// <summary>
      /// Null when Proto is not a ProtoAbility; most members here dereference it without a check,
      /// so an Ability expects a ProtoAbility proto.
      /// </summary>
      public ProtoAbility ProtoAbility { get { return this.Proto as ProtoAbility; } }
      public Ability       Instigator    { get { return _instigator; }                                                 }

      /// <summary>
      /// Format version 0; Deserialize receives it but does not branch on it.
      /// </summary>
      public       byte VERSION      { get { return 0;   } }
      string IBFSerializablePackageID.PackageID { get { return null; } }
      /// <summary>
      /// Base members are written first. The instigator is written only when set, so a missing
      /// member on load leaves the field null.
      /// </summary>
      public void Serialize(IBFMemberSerializer serializer_)
      {
         // Chain Members from root class to ours, so that the most base members
         // are serialized first, and the most derived members last.
         base.Serialize(serializer_);

         // Members.
         if (_instigator != null) { serializer_.SerializeMember("_instigator", _instigator, null                          ,                     false); }
      }
      /// <summary>
      /// Only "_instigator" is handled here; every other member name is forwarded to the base
      /// class.
      /// </summary>
      public void Deserialize(byte version_, string member_, object value_)
      {
         // Chain Deserialization from the least derived class to the most-derived.
         if (member_ == "_instigator") _instigator = (Ability)value_;
         else base.Deserialize(version_, member_, value_);
      }

      /// <summary>
      /// When cloning from root_, an instigator that lies outside the cloned subtree is added to
      /// the excludes so it is not copied with the clone; an instigator inside the subtree is left
      /// to the normal clone.
      /// </summary>
      protected override List<object> GetCloneExcludes(SimObject root_, List<object> excludes_)
      {
         List<object> result = base.GetCloneExcludes(root_, excludes_);

         if (_instigator != null && !root_.IsAncestorOf(_instigator)) { result.Add(_instigator); }

         return result;
      }

      // ScriptMethods /////////////////////////////////////////////////////////
      private const System.Reflection.BindingFlags ScriptMethodBindingFlags =
         System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy;

      // ScriptIsValid.
      private static System.Reflection.MethodInfo _ScriptMethod_ScriptIsValid_info_;
      /// <summary>
      /// Per-instance callable wrapper around ScriptIsValid, built on first access through
      /// ScriptMethod_ScriptIsValid and reused afterwards.
      /// </summary>
      private  EVVONEX.Core.BFScript.ScriptFunction    _ScriptMethod_ScriptIsValid;
      private  EVVONEX.Core.BFScript.ScriptFunction ScriptMethod_ScriptIsValid
      {
         get
         {
            // The MethodInfo is static. It is looked up once, by name and Func signature, on the
            // runtime type of the first instance that asks, and is then shared by every instance.
            _ScriptMethod_ScriptIsValid_info_ = _ScriptMethod_ScriptIsValid_info_
               ?? EVVONEX.Core.MemberReferenceExtensions.GetMethod<
                      Func<EVVONEX.PELMEVEL.Sim.SimObject, System.Boolean>               // type of the method, including the return type (which is the last parameter).
                  >(
                      this.GetType(),
                      "ScriptIsValid",                                         // name of the method.
                      ScriptMethodBindingFlags                                 // flags for binding to the method.
                  );
            // The wrapper is created once per instance and bound to it, so scripts holding
            // "valid_target" call back into this particular ability.
            _ScriptMethod_ScriptIsValid = _ScriptMethod_ScriptIsValid
               ?? Core.BFScript.ScriptFunction.Create(
                      this,                                                    // bind the method to this SimObject.
                      _ScriptMethod_ScriptIsValid_info_,                       // static information for the method.
                      true,
                      false
                  );
            return _ScriptMethod_ScriptIsValid;
         }
      }


      /// <summary>
      /// Script entry exposed as "valid_target"; forwards to IsValidTarget without an error list.
      /// </summary>
      public  bool ScriptIsValid(EVVONEX.PELMEVEL.Sim.SimObject target_){ return IsValidTarget(target_); }


      /// <summary>
      /// False when the proto has no Execute action; otherwise the Execute action judges target_ in
      /// this ability's context. For example, a proto whose Execute is null makes every target
      /// invalid.
      /// </summary>
      public bool IsValidTarget(EVVONEX.PELMEVEL.Sim.SimObject target_, List<string> errors_ = null)
      {
         return ProtoAbility.Execute != null && ProtoAbility.Execute.IsValidTarget(Context, target_);
      }


      // ScriptCanExecuteAny.
      private static System.Reflection.MethodInfo _ScriptMethod_ScriptCanExecuteAny_info_;
      private  EVVONEX.Core.BFScript.ScriptFunction    _ScriptMethod_ScriptCanExecuteAny;
      private  EVVONEX.Core.BFScript.ScriptFunction ScriptMethod_ScriptCanExecuteAny
      {
         get
         {
            // Same lazy lookup as ScriptIsValid, here for a method taking a string-to-object
            // dictionary and returning bool, exposed to scripts as "can_execute_any".
            _ScriptMethod_ScriptCanExecuteAny_info_ = _ScriptMethod_ScriptCanExecuteAny_info_
               ?? EVVONEX.Core.MemberReferenceExtensions.GetMethod<
                      Func<
                         System.Collections.Generic.Dictionary<
                            System.String,
                            System.Object
                         >,                                                    // params...
                         System.Boolean
                      >                                                        // type of the method, including the return type (which is the last parameter).
                  >(
                      this.GetType(),
                      "ScriptCanExecuteAny",                                   // name of the method.
                      ScriptMethodBindingFlags                                 // flags for binding to the method.
                  );
            _ScriptMethod_ScriptCanExecuteAny = _ScriptMethod_ScriptCanExecuteAny
               ?? Core.BFScript.ScriptFunction.Create(
                      this,                                                    // bind the method to this SimObject.
                      _ScriptMethod_ScriptCanExecuteAny_info_,                 // static information for the method.
                      true,
                      false
                  );
            return _ScriptMethod_ScriptCanExecuteAny;
         }
      }
      // ScriptEvaluateRequirement.
      private static System.Object[]              _ScriptMethod_EvaluateRequirement_default_params_ = new object[1];
      /// <summary>
      /// Resolved by the name "EvaluateRequirement" as a method taking a string and a dictionary
      /// and returning bool; scripts reach it as "eval_req".
      /// </summary>
      private static System.Reflection.MethodInfo _ScriptMethod_EvaluateRequirement_info_;
      private  EVVONEX.Core.BFScript.ScriptFunction    _ScriptMethod_EvaluateRequirement;
      private  EVVONEX.Core.BFScript.ScriptFunction ScriptMethod_EvaluateRequirement
      {
         get
         {
            _ScriptMethod_EvaluateRequirement_info_ = _ScriptMethod_EvaluateRequirement_info_
               ?? EVVONEX.Core.MemberReferenceExtensions.GetMethod<
                      Func<  System.String,
                             System.Collections.Generic.Dictionary<
                                System.String,
                                System.Object
                             >,
                             System.Boolean
                      >                                                        // type of the method, including the return type (which is the last parameter).
                  >(
                      this.GetType(),
                      "EvaluateRequirement",                                   // name of the method.
                      ScriptMethodBindingFlags                                 // flags for binding to the method.
                  );
            // Unlike the other two wrappers, this one also receives the one-element default
            // parameter array that all instances share.
            _ScriptMethod_EvaluateRequirement = _ScriptMethod_EvaluateRequirement
               ?? Core.BFScript.ScriptFunction.Create(
                      this,
                      _ScriptMethod_EvaluateRequirement_info_,                 // static information for the method.
                      _ScriptMethod_EvaluateRequirement_default_params_,
                      true,
                      false
                  );
            return _ScriptMethod_EvaluateRequirement;
         }
      }
      // ////////////////////////////////////////////////////////////////////////

      private GetterSetter<System.TimeSpan?> _RemainingTime_GetterSetter;
      /// <summary>
      /// Wraps RemainingTime as a getter/setter pair in the simulation's value scope and creates it
      /// on first use. Scripts reading "remaining_time" therefore get an object that reads and
      /// writes the live property rather than a value taken once.
      /// </summary>
      private GetterSetter<System.TimeSpan?> RemainingTime_GetterSetter
      {
         get
         {
            return _RemainingTime_GetterSetter
               ?? (_RemainingTime_GetterSetter = new GetterSetter<TimeSpan?>(() => this.RemainingTime, (System.TimeSpan? v) =>
               {
                  // Incoming script values are converted with CastToType before they are stored.
                  this.RemainingTime = v.CastToType<System.TimeSpan?>();
               }, this.Sim.ValueScope, true));
         }
      }
      private GetterSetter<System.DateTime?> _RemoveTime_GetterSetter;
      /// <summary>
      /// Same pattern for RemoveTime, exposed as "remove_time".
      /// </summary>
      private GetterSetter<System.DateTime?> RemoveTime_GetterSetter
      {
         get
         {
            return _RemoveTime_GetterSetter
               ?? (_RemoveTime_GetterSetter = new GetterSetter<DateTime?>(() => this.RemoveTime, (System.DateTime? v) =>
               {
                  this.RemoveTime = v.CastToType<System.DateTime?>();
               }, this.Sim.ValueScope, true));
         }
      }
      //This gets called when retrieving variables from this object in scripts.
      // --> Handle special references first, then, default to our Variables.
      public object ScriptGet(object key_)
      {
         // A null key becomes a null string and falls to the default branch. Keys are matched
         // exactly, so "Proto" with a capital letter is looked up in Values instead of returning
         // the proto.
         switch (key_?.ToString())
         {
            case "abilities": return this.Abilities;

            // Callable wrappers are returned, not invoked; scripts call them later with their own
            // arguments.
            case "can_execute_any": return this.ScriptMethod_ScriptCanExecuteAny;

            case "children": return this.Children;

            case "class_name": return this.ClassName;

            case "components": return this.Components;

            case "context": return this.Context;

            case "eval_req": return this.ScriptMethod_EvaluateRequirement;

            case "generated": return this._generated;

            case "id": return this.InstanceID;

            case "instigator": return this._instigator;

            case "params": return this.Params;

            case "parent": return this.Parent;

            case "proto": return this.Proto;

            case "queued_actions": return this.QueuedActions;

            // Time properties return the getter/setter wrapper rather than the current value, so
            // assignments made through it reach the property.
            case "remaining_time":
               {
                   return this.RemainingTime_GetterSetter;
               }

            case "remove_time":
               {
                   return this.RemoveTime_GetterSetter;
               }


            case "removing": return this.Removing;

            case "script_name": return this.ScriptName;

            case "sim": return this.Sim;

            case "tags": return this.Tags;

            case "token": return this.Token;

            case "valid_target": return this.ScriptMethod_ScriptIsValid;

            case "values": return this.Values;

            // Any other key is looked up in Values; when AsScriptInspectable gives null, the
            // result is null.
            default: return this.Values.AsScriptInspectable()?.ScriptGet(key_);
         }
      }
      /// <summary>
      /// Uses the same key set as ScriptGet. Every named key counts as set even when its current
      /// value is null.
      /// </summary>
      public bool ScriptIsSet(object key_)
      {
         switch (key_?.ToString())
         {
            case "remaining_time":
            case "remove_time":
            case "abilities":

            case "can_execute_any":

            case "children":

            case "class_name":

            case "components":

            case "context":

            case "eval_req":

            case "generated":

            case "id":

            case "instigator":

            case "params":

            case "parent":

            case "proto":

            case "queued_actions":

            case "removing":

            case "script_name":

            case "sim":

            case "tags":

            case "token":

            case "valid_target":

            case "values": return true;

            // With no Values, unknown keys report unset.
            default: return this.Values != null && this.Values.AsScriptInspectable().ScriptIsSet(key_);
         }
      }
      /// <summary>
      /// Same keys and results as ScriptGet, but also reports whether a value was found.
      /// </summary>
      public bool ScriptTryGet(object key_, out object result_)
      {
         switch (key_?.ToString())
         {
            case "abilities": result_ = this.Abilities; return true;

            case "can_execute_any": result_ = this.ScriptMethod_ScriptCanExecuteAny; return true;

            case "children": result_ = this.Children; return true;

            case "class_name": result_ = this.ClassName; return true;

            case "components": result_ = this.Components; return true;

            case "context": result_ = this.Context; return true;

            case "eval_req": result_ = this.ScriptMethod_EvaluateRequirement; return true;

            case "generated": result_ = this._generated; return true;

            case "id": result_ = this.InstanceID; return true;

            case "instigator": result_ = this._instigator; return true;

            case "params": result_ = this.Params; return true;

            case "parent": result_ = this.Parent; return true;

            case "proto": result_ = this.Proto; return true;

            case "queued_actions": result_ = this.QueuedActions; return true;

            case "remaining_time":
               {
                  result_ = this.RemainingTime_GetterSetter;
                  return true;
               }

            case "remove_time":
               {
                  result_ = this.RemoveTime_GetterSetter;
                  return true;
               }

            case "removing": result_ = this.Removing; return true;

            case "script_name": result_ = this.ScriptName; return true;

            case "sim": result_ = this.Sim; return true;

            case "tags": result_ = this.Tags; return true;

            case "token": result_ = this.Token; return true;

            case "valid_target": result_ = this.ScriptMethod_ScriptIsValid; return true;

            case "values": result_ = this.Values; return true;

            default:
               {
                   // Unknown keys go to Values. When Values gives no inspectable view, the key is
                   // reported missing with a null result.
                   IScriptInspectable obj = this.Values.AsScriptInspectable();
                   if (obj != null) { return obj.ScriptTryGet(key_, out result_); }
                   else { result_ = null; return false; }
               }
         }
      }

      /// <summary>
      /// Name that scripts use for this object type.
      /// </summary>
      public override string ScriptName { get { return "ability"; } }
      /// <summary>
      /// Published by Cleanup when an ability goes away; scripts can read its ability, action,
      /// targets, trigger and parent fields.
      /// </summary>
      public class EventRemoved : EventChanged, IScriptInspectable
      {
         public EventRemoved(SimObject parent_, Ability ability_) : base(parent_, ability_){}

         public object ScriptGet(System.Object key_)
         {
            switch (key_?.ToString())
            {
               case "ability": return this.ability;

               case "action": return this.action;

               case "targets": return this.targets;

               case "trigger": return this.trigger;

               case "parent": return this.parent;

               // Unlike ScriptTryGet, which returns false, an unknown key here throws an
               // ArgumentException naming the key, or "<null>" for a null key.
               default: throw new ArgumentException(key_?.ToString() ?? "<null>");
            }
         }

         public bool ScriptIsSet(System.Object key_)
         {
            switch (key_?.ToString())
            {
               case "ability":
               case "action":
               case "targets":
               case "trigger":
               case "parent": return true;

               default: return false;
            }
         }
         public bool ScriptTryGet(object key_, out System.Object result_)
         {
            switch (key_?.ToString())
            {
               case "ability": result_ = this.ability; return true;
               case "action": result_ = this.action; return true;
               case "targets": result_ = this.targets; return true;
               case "trigger": result_ = this.trigger; return true;
               case "parent": result_ = this.parent; return true;

               default: result_ = null; return false;
            }
         }

         /// <summary>
         /// The names include the shared "EventAbilityChanged"/"ability_changed" entries as well as
         /// the removal-specific ones.
         /// </summary>
         private static string[] _names_ = { "SimEvent", "EventAbilityChanged", "EventAbilityRemoved", "ability_changed", "ability_removed" };
         public override string[] Names { get { return _names_; } }
         /// <summary>
         /// Parent is printed as "&lt;null&gt;" when it is missing.
         /// </summary>
         public override string ToString() { return string.Format("Ability.EventRemoved: {0} REMOVED from {1}", this.ability, this.parent?.ToString() ?? "<null>"); }
      }

      /// <summary>
      /// Added counterpart of EventRemoved, with the same fields readable from scripts.
      /// </summary>
      public class EventAdded : EventChanged, IScriptInspectable
      {
         /// <summary>
         /// Stores parent and ability through EventChanged; action, targets and trigger stay null
         /// unless they are assigned later.
         /// </summary>
         public EventAdded(SimObject parent_, Ability ability_) : base(parent_, ability_){}
         public object ScriptGet(System.Object key_)
         {
            switch (key_?.ToString())
            {
               case "ability": return this.ability;

               case "action": return this.action;

               case "targets": return this.targets;

               case "trigger": return this.trigger;

               case "parent": return this.parent;

               // Same throwing rule for unknown keys as EventRemoved.
               default: throw new ArgumentException(key_?.ToString() ?? "<null>");
            }
         }

         public bool ScriptIsSet(System.Object key_)
         {
            switch (key_?.ToString())
            {
               case "ability":
               case "action":
               case "targets":
               case "trigger":
               case "parent": return true;

               default: return false;
            }
         }
         public bool ScriptTryGet(object key_, out System.Object result_)
         {
            switch (key_?.ToString())
            {
               case "ability": result_ = this.ability; return true;
               case "action": result_ = this.action; return true;
               case "targets": result_ = this.targets; return true;
               case "trigger": result_ = this.trigger; return true;
               case "parent": result_ = this.parent; return true;

               default: result_ = null; return false;
            }
         }

         /// <summary>
         /// Adds "EventAbilityAdded"/"ability_added" to the shared changed names.
         /// </summary>
         private static string[] _names_ = { "SimEvent", "EventAbilityChanged", "EventAbilityAdded", "ability_changed", "ability_added" };
         public override string[] Names { get { return _names_; } }
         public override string ToString() { return string.Format("Ability.EventChanged: {0} ADDED to {1}", this.ability, this.parent?.ToString() ?? "<null>"); }
      }

      /// <summary>
      /// Base for the added and removed events, recording the SimObject the ability was added to or
      /// removed from.
      /// </summary>
      public abstract class EventChanged : EventAbility
      {
         public SimObject parent;
         public EventChanged(SimObject parent_, Ability ability_)
         {
            this.parent = parent_;
            this.ability       = ability_;
         }

         private static string[] _names_ = { "SimEvent", "EventAbilityChanged", "ability_changed" };
         public override string[] Names { get { return _names_; } }
      }

      /// <summary>
      /// Fields shared by ability events. Action, targets and trigger are public fields that no
      /// constructor here assigns.
      /// </summary>
      public abstract class EventAbility : Event
      {
         public Ability               ability;
         public ProtoAction           action;
         public List<SimObject>       targets;
         public Event                 trigger;
      }


      ////////////////////////////////////////////////////////////////////////////

      public Ability()
      {
      }
      public Ability(ProtoAbility proto_, SimObject owner_, Dictionary<string, object> params_) : base(null, proto_, owner_, null, params_)
      {
      }

      /// <summary>
      /// Attaches the ability to its parent. Stacking is chosen over a normal add when the proto
      /// has a Stack action and at least one existing ability matches. Parent must be set, because
      /// both the stacking loop and the add path without an Add action read it without a check.
      /// </summary>
      public void Add(Action instigator_)
      {
         // instigator_ is an Action. The "ability" entry of its context, if it holds an Ability,
         // becomes the instigator.
         this._instigator = instigator_ != null ? EVVONEX.Core.BFScript.BFScriptInspectableExtensions.ScriptGetOrDefault<Ability>(instigator_.Context, "ability", null) : null;

         // Stack checks run in a new Context built from this ability's context, and "existing" is
         // set on that new context.
         EVVONEX.Core.BFScript.Context context_ = new EVVONEX.Core.BFScript.Context(this.Context);

         // Captured up front and used to publish the cancel event below.
         Simulation sim = this.Sim;
         bool addedByStacking = false;
         // If we stack, try to do so.
         if (ProtoAbility.Stack != null)
         {
            List<Ability> existingAbilities = new List<Ability>();
            // Each of the parent's abilities is bound as "existing" and kept when
            // TargetRequirement is null or passes. With no TargetRequirement, every ability on the
            // parent matches.
            for (int ct = 0; ct < Parent.NumAbilities; ct++)
            {
               Ability existing = Parent.GetAbility(ct);
               {
                  context_.Set("existing", existing);

                  if (ProtoAbility.Stack.TargetRequirement == null || ProtoAbility.Stack.TargetRequirement.Evaluate(context_))
                  {
                     existingAbilities.Add(existing);
                  }
               }
            }
            // Example: a parent with two abilities and no TargetRequirement gives a list of two,
            // so "existing" is rebound to that list and the stack path is taken.
            if (existingAbilities.Count > 0)
            {
               // From here on, "existing" means the list of matches rather than a single ability.
               context_.Set("existing", existingAbilities);
               {
                  if(ProtoAbility.Stack.ActionRequirement == null || ProtoAbility.Stack.ActionRequirement.Evaluate(context_))
                  {
                     // Stack.Execute and its pre_stack and post_stack actions run only when the
                     // action requirement and all costs pass.
                     if(ProtoAbility.Stack.Costs.EvaluateAll(context_))
                     {
                        DispatchAction("pre_stack", null);
                        ProtoAbility.Stack.Execute(this, context_);
                        DispatchAction("post_stack", null);
                     }
                  }
               }
               // This flag is set whenever matches exist, even when the requirement or costs
               // failed, so the normal add path below is skipped. The ability then counts as added
               // only if the stack step put it on the parent; otherwise the check below cancels
               // it.
               addedByStacking = true;
            }
         }

         if (!addedByStacking)
         {
            if (ProtoAbility.Add != null)
            {
               // When CanExecute fails, nothing is added and the ability is cancelled below.
               if (ProtoAbility.Add.CanExecute(this.Context))
               {
                  DispatchAction("pre_add", null);
                  ProtoAbility.Add.Execute(this, this.Context);

                  // If add failed, don't proceed.
                  if (Parent != null)
                  {
                     // Add directly instead of using AddAction below since that causes events to fire twice.
                     Parent.AddAbility(this);
                     // post_add fires only once the parent actually holds the ability.
                     DispatchAction("post_add", null);
                  }
               }
            }
            else
            {
               // With no Add action, the ability goes straight onto the parent, with no pre_add or
               // post_add dispatch.
               Parent.AddAbility(this);
            }
         }

         // If we failed to fully add the ability, cancel and destroy it.
         if (Parent == null || !Parent.ContainsAbility(this))
         {
            // Any path that leaves the ability off its parent publishes "ability_add_cancelled"
            // carrying the ability.
            sim.Publish(new NamedEvent(new string[] { "ability_add_cancelled" }, new Dictionary<string, object>
            {
               { "ability", this }
            }), this);
            // Removal from the sim happens only while a parent is still attached; with no parent,
            // only the event is published.
            if (Parent != null) { RemoveFromSim(); }
         }
         else
         {
            // Parent tags are added under this ability's Token. This happens only when the proto
            // has tags and the "add_tags_to_parent" param is not false; a missing param counts as
            // true.
            if (ProtoAbility.Tags != null && Params.GetOrDefaultAs<bool>("add_tags_to_parent", true)) { Parent.Tags.Add(ProtoAbility.Tags, Token); }
         }
      }
      /// <summary>
      /// Deserialized abilities do not go through Add, so parent tags are applied here under the
      /// same rule.
      /// </summary>
      public override void PostDeserialize()
      {
         base.PostDeserialize();

         // ADD TAGS
         if (ProtoAbility.Tags != null && Params.GetOrDefaultAs<bool>("add_tags_to_parent", true)) { Parent.Tags.Add(ProtoAbility.Tags, Token); }
      }
      /// <summary>
      /// Does nothing unless the ability has a Token. Sim is read before base.Cleanup runs, and
      /// EventRemoved is then published with the current Parent as both the event parent and a
      /// publish argument.
      /// </summary>
      public override void Cleanup()
      {
         if (Token != null)
         {
            Simulation sim = Sim;
               base.Cleanup();

               sim.Publish(new EventRemoved(Parent, this), Parent, this);
         }
      }

      // Internal /////////////////////////////////////////////////////////////////
      //
      protected override void InitParentTags ( Dictionary<string, object> initParams_, bool create_)
      {
      }

      ////////////////////////////////////////////////////////////////////////////

      public static System.Collections.IList ScriptValidTargets(System.Object action_, System.Collections.IEnumerable targets_)
      {
         // A null target set returns the shared empty array rather than null.
         if (targets_ == null) { return Ability.NO_TARGETS; }
         // action_ may be a ProtoAction, which is used with the ambient script context. It may
         // also be an Ability, whose Execute action and own context are used instead. Anything
         // else yields no targets.
         ProtoAction proto = action_.CastOrDefault<ProtoAction>();
         EVVONEX.Core.BFScript.Context context = EVVONEX.Core.BFScript.ScriptFunctions.Context;
         if (proto == null)
         {
            Ability instigator = action_.CastOrDefault<Ability>();
            if(instigator != null && instigator.ProtoAbility.Execute != null)
            {
               proto = instigator.ProtoAbility.Execute;
               context = instigator.Context;
            }
         }
         System.Collections.IList result = null;
         if (proto != null)
         {
            // Values that are not SimObjects are skipped. Example: for targets [a, "x", b] where
            // only the SimObject a passes, the result is a list holding just a.
            foreach (System.Object value in targets_)
            {
               if (value is SimObject && proto.IsValidTarget(context, value as SimObject))
               {
                  // The list is allocated only on the first match, so an all-invalid input
                  // allocates nothing and returns NO_TARGETS.
                  result = result ?? (new System.Collections.Generic.List<System.Object>(9));
                  result.Add(value);
               }
            }
         }
         return result ?? Ability.NO_TARGETS;
      }
      /// <summary>
      /// One shared zero-length array serves every empty result, so callers get the same instance
      /// each time.
      /// </summary>
      private static readonly System.Object[] NO_TARGETS = new System.Object[0];

      /// <summary>
      /// Script entry exposed as "can_execute_any"; no error list is collected.
      /// </summary>
      public bool ScriptCanExecuteAny(Dictionary<string,object> params_)
      {
         return CanExecute(params_);
      }

      /// <summary>
      /// Delegates to the Execute action in this ability's context. With no Execute action, it
      /// returns false and, if errors_ is given, appends a "No Execute Action" message.
      /// </summary>
      public bool CanExecute(Dictionary<string, object> params_, List<LocalizedString> errors_ = null)
      {
         if(ProtoAbility.Execute != null)
         {
            return ProtoAbility.Execute.CanExecute(this.Context, params_, errors_);
         }

         if(errors_ != null)
         {
            errors_.Add(LocalizedString.Invalid("No Execute Action"));
         }

         return false;
      }

      /// <summary>
      /// Does nothing when the proto has no Execute action. Any exception from the dispatches or
      /// the action is rethrown wrapped, with the proto name in the message.
      /// </summary>
      public void Execute(Dictionary<string, object> params_)
      {
         if (ProtoAbility.Execute != null)
         {
            try
            {
               DispatchAction("pre_execute", params_);
               {
                  ProtoAbility.Execute.Execute(this, this.Context, params_, null);
               }
               // post_execute is skipped when the ability no longer has a simulation after
               // executing.
               if(this.Sim != null)
               {
                  DispatchAction("post_execute", params_);
               }
            }
            catch (Exception e)
            {
               throw new Exception("Failed to execute Ability: " + Proto.Name, e);
            }
         }
      }
   }
}
