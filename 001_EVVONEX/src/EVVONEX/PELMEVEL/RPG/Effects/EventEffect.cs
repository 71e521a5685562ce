/*
 * Holds two script effects that pass work elsewhere. EventEffect publishes a NamedEvent through a
 * dispatcher taken from its expression or the context's "event_dispatcher". It evaluates one or
 * more names and combines the literal "@*" parameters with an optional "@params" dictionary. It
 * publishes unscoped when the global flag is set or the only scope is GlobalScope.Instance, and
 * scoped otherwise. When the dispatcher, names or scopes are missing, it logs an error and
 * publishes nothing. ExecuteAbilityEffect sends each evaluated ability to a handler from its
 * expression, the context's "execute_handler", or the ability's parent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EVVONEX.Core;
using EVVONEX.Core.Events;
using EVVONEX.Core.Math;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Serialization;
using IBFSerializable = EVVONEX.Core.Serialization.IBFSerializable;
using IBFSerializablePackageID = EVVONEX.Core.Serialization.IBFSerializablePackageID;
using EVVONEX.PELMEVEL;
using EVVONEX.PELMEVEL.ProtoData;

namespace EVVONEX.PELMEVEL.RPG.Effects
{
    [ProtoName("event")]
    public class EventEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        [ProtoSchema("name", Parse.As.Type)]
        public Expression EventName;

        [ProtoSchema("scope", Parse.As.Type)]
        public Expression Scope;

        /// <summary>
        /// When true, scope evaluation is skipped and the event is published with no scope list.
        /// </summary>
        [ProtoSchema("global", Parse.As.Type)]
        public bool GlobalScope = false;

        [ProtoSchema("event_dispatcher", Parse.As.Type)]
        public Expression Dispatcher;

        /// <summary>
        /// Only scoped publishes are logged; the unscoped paths never reach the LogEffect call.
        /// </summary>
        [ProtoSchema("@log", Parse.As.Type)]
        public bool Log = false;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExpression;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        public byte VERSION
        {
            get
            {
                return 0;
            }
        }

        string IBFSerializablePackageID.PackageID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Booleans are written only when true; when they are absent on load, the false
        /// initializers remain.
        /// </summary>
        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (EventName != null)
                serializer_.SerializeMember("EventName", EventName);
            if (Scope != null)
                serializer_.SerializeMember("Scope", Scope);
            if (GlobalScope)
                serializer_.SerializeMember("GlobalScope", GlobalScope);
            if (Dispatcher != null)
                serializer_.SerializeMember("Dispatcher", Dispatcher);
            if (Log)
                serializer_.SerializeMember("Log", Log);
            if (ParamsExpression != null)
                serializer_.SerializeMember("ParamsExpression", ParamsExpression);
            if (Params != null)
                serializer_.SerializeMember("Params", Params);
        }

        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "EventName":
                    EventName = (Expression)value_;
                    break;
                case "Scope":
                    Scope = (Expression)value_;
                    break;
                case "GlobalScope":
                    GlobalScope = (bool)value_;
                    break;
                case "Dispatcher":
                    Dispatcher = (Expression)value_;
                    break;
                case "Log":
                    Log = (bool)value_;
                    break;
                case "ParamsExpression":
                    ParamsExpression = (Expression)value_;
                    break;
                case "Params":
                    Params = (Dictionary<string, Expression>)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

	    public override void Execute( IScriptInspectable context_ )
	    {
		    base.Execute(context_);
		    var dispatcher = Dispatcher.EvaluateAs<IEventDispatcher>(context_, null) ??
		                     context_.ScriptGetAs<IEventDispatcher>("event_dispatcher", null);
		    if (dispatcher != null)
		    {
			    string[] names;
			    try
			    {
				    // Any evaluation failure becomes an InvalidDataException, with the original
				    // exception as its inner exception.
				    names = EventName.EvaluateAsArray<string>(context_);
			    }
			    catch (Exception e)
			    {
				    throw new System.IO.InvalidDataException("Failed to parse Event Name.  Did you forget single-quotes?", e);
			    }
			    if (names != null && names.Length > 0)
			    {
				    // The literal @* parameters are evaluated first, and the @params dictionary is
				    // merged into them; Merge decides which side wins on a duplicate key.
				    var eventParams = Params.Evaluate(context_).Merge(ParamsExpression.EvaluateAs<Dictionary<string, object>>(context_, null));
				    var evt = new NamedEvent(names, eventParams);

				    if (GlobalScope)
				    {
					    dispatcher.Publish( evt );
				    }
					else
					{
						// The scope expression is evaluated with "global" bound to
						// GlobalScope.Instance, so script can name it. If the expression yields
						// nothing, the context's "event_scope" array is used instead.
						IEventScope[] scopes = Scope.EvaluateAsArray<IEventScope>(context_.With("global", EVVONEX.Core.Events.GlobalScope.Instance))
							?? context_.ScriptGetOrDefaultAsArray<IEventScope>("event_scope", null);
						if (scopes != null && scopes.Length > 0)
						{
							// A single global scope is handled like the global flag: it is
							// published without a scope list and is not logged.
							if (scopes.Length == 1 && scopes[0] == EVVONEX.Core.Events.GlobalScope.Instance)
							{
								dispatcher.Publish(evt);
							}
							else
							{
								dispatcher.Publish(evt, scopes);
								if (Log)
								{
									// Logs the comma-joined names with the parameters plus a
									// "scope" entry. For example, names ["a","b"] are logged as
									// "a, b".
									LogEffect.Log(LogEffect.LogType.Log, 1, true, string.Join(", ", names), eventParams.Merged("scope", scopes));
								}
							}
						}
						else
						{
							string scopeNames = string.Empty;
							// Joins the names with a trailing separator, e.g. ["a","b"] gives "a,
							// b, ".
							for (int i = 0; i < names.Length; i++) scopeNames += names[i] + ", ";
							Debug.LogError("EventEffect: scopes is null or empty. No event published. names=" + scopeNames);
						}
					}
			    }
			    else
			    {
				    Debug.LogError("EventEffect: names is null or empty. No event published.");
			    }
		    }
		    else
		    {
			    Debug.LogError("EventEffect: dispatcher is null. No event published.");
		    }
	    }
    }

    [ProtoName("execute")]
    public class ExecuteAbilityEffect : Effect, IBFSerializable, IBFSerializablePackageID
    {
        /// <summary>
        /// Context key read when the handler expression resolves to nothing.
        /// </summary>
        public const string HandlerName = "execute_handler";

        [ProtoSchema("handler", Parse.As.Type)]
        public Expression HandlerExp;

        [ProtoSchema("ability", Parse.As.Type)]
        public Expression Ability;

        [ProtoSchema("@*", Parse.As.Type)]
        public Dictionary<string, Expression> Params;

        [ProtoSchema("@params", Parse.As.Type)]
        public Expression ParamsExpression;

        /// <summary>
        /// Passed to Handler.Execute as the queue flag and defaults to true.
        /// </summary>
        [ProtoSchema("queue", Parse.As.Type)]
        public Expression Queued;

        public byte VERSION
        {
            get { return 0; }
        }

        string IBFSerializablePackageID.PackageID
        {
            get { return null; }
        }

        public void Serialize(IBFMemberSerializer serializer_)
        {
            base.Serialize(serializer_);
            if (HandlerExp != null)
                serializer_.SerializeMember("HandlerExp", HandlerExp);
            if (Ability != null)
                serializer_.SerializeMember("Ability", Ability);
            if (Params != null)
                serializer_.SerializeMember("Params", Params);
            if (ParamsExpression != null)
                serializer_.SerializeMember("ParamsExpression", ParamsExpression);
            if (Queued != null)
                serializer_.SerializeMember("Queued", Queued);
        }


        public void Deserialize(byte version_, string member_, object value_)
        {
            switch (member_)
            {
                case "HandlerExp":
                    HandlerExp = (Expression)value_;
                    break;
                case "Ability":
                    Ability = (Expression)value_;
                    break;
                case "Params":
                    Params = (Dictionary<string, Expression>)value_;
                    break;
                case "ParamsExpression":
                    ParamsExpression = (Expression)value_;
                    break;
                case "Queued":
                    Queued = (Expression)value_;
                    break;
                default:
                    base.Deserialize(version_, member_, value_);
                    break;
            }
        }

		public override void Execute( IScriptInspectable context_ )
		{
			base.Execute(context_);

			var handler = HandlerExp.EvaluateAs<Handler>(context_, null)
						  ?? context_.ScriptGetAs<Handler>(HandlerName, null);

			var abilities = Ability.EvaluateAsArray<Ability>(context_);
			// Here @params is the base and the literal @* parameters are merged into it, the
			// reverse of EventEffect's order.
			var eventParams = ParamsExpression.EvaluateAs<Dictionary<string, object>>(context_, null).Merge(Params.Evaluate(context_));
			bool queue = Queued.EvaluateAs(context_, true);
			// A null ability array runs nothing, because the null check is part of the loop
			// condition.
			for (int i = 0; abilities != null && i < abilities.Length; ++i)
			{
				// Each ability goes to the resolved handler, or, if none was resolved, to its
				// Parent cast to Handler.
				var ability = abilities[i];
				(handler ?? ability.Parent as Handler).Execute(ability, eventParams, queue);
			}
		}

        /// <summary>
        /// Contract for anything that runs abilities from this effect; queue_ defaults to true.
        /// </summary>
        public interface Handler
        {
            void Execute(Ability ability_, Dictionary<string, object> params_, bool queue_ = true);
        }
    }
}
