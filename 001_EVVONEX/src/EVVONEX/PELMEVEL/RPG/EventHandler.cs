/*
 * Turns a prototype's event handlers into live subscriptions on an event dispatcher and runs them
 * when events arrive. The prototype holds either effect handlers or action handlers. A public
 * constructor first checks the prototype's subscription requirement. It then subscribes once: it
 * evaluates a default scope and walks both the keyed handlers and the expression-defined handlers.
 * Each handler becomes one EventAction, subscribed by its event names in its scope. When an event
 * arrives, a child context holding "scopes" and "event" is built over the shared context. Effect
 * handlers then queue it, and action handlers evaluate parameters, check CanExecute and then
 * execute. Unsubscribe tears every subscription down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVONEX.Core.BFScript;
using EVVONEX.Core.Events;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.Sim;
using Expression = EVVONEX.Core.BFScript.Expression;
using Object = System.Object;

namespace EVVONEX.PELMEVEL.RPG
{
    public class EventHandler : IScriptInspectable
    {
        /// <summary>
        /// This is the shared base context for every evaluation, built in the private constructor.
        /// Each dispatch gets its own child context on top of it.
        /// </summary>
        private Context _context;
        /// <summary>
        /// This is set only by the action-handler constructor. Effect handlers leave it null.
        /// </summary>
        private SimObject _parent;
        private ProtoActionHandlers _actions;
        private ProtoEffectHandlers _effects;
        /// <summary>
        /// A non-null value marks the handler as subscribed. It is never cleared, even by
        /// Unsubscribe.
        /// </summary>
        private IEventDispatcher _dispatcher;
        private IEventScope _defaultScope;

        /// <summary>
        /// This stays null until the first handler subscribes, and is null again after Unsubscribe.
        /// </summary>
        private List<EventAction> _subscriptions;

        /// <summary>
        /// If the prototype is null or its requirement evaluates false, nothing is subscribed.
        /// Dispatch and Unsubscribe then do nothing. The requirement is evaluated against the raw
        /// context_, not the wrapped _context.
        /// </summary>
        public EventHandler(ProtoEffectHandlers proto_, IScriptInspectable context_, IEventDispatcher dispatcher_, IEventScope defaultScope_ = null) : this(context_)
        {
            if (proto_ != null && (proto_.SubscriptionRequirement == null || proto_.SubscriptionRequirement.Evaluate(context_, null)))
            {
                _effects = proto_;
                Subscribe(dispatcher_, proto_.DefaultScope, defaultScope_);
            }
        }

        public EventHandler(SimObject parent_, ProtoActionHandlers proto_, IScriptInspectable context_, IEventDispatcher dispatcher_, IEventScope defaultScope_ = null) : this(context_)
        {
            if (proto_ != null && (proto_.SubscriptionRequirement == null || proto_.SubscriptionRequirement.Evaluate(context_, null)))
            {
                _parent = parent_;
                _actions = proto_;
                Subscribe(dispatcher_, proto_.DefaultScope, defaultScope_);
            }
        }

        /// <summary>
        /// Wraps the given inspectable in a new Context and binds "global" to GlobalScope.Instance,
        /// so that handler expressions can name the global scope.
        /// </summary>
        private EventHandler(IScriptInspectable context_)
        {
            _context = new Context(new[] { context_ });
            _context.Set("global", GlobalScope.Instance);
        }

        public object ScriptGet(object key_)
        {
            switch (key_?.ToString())
            {
                case "context":
                    return _context;
                case "dispatcher":
                    return _dispatcher;
                case "parent":
                    return _parent;
                case "subscriptions":
                    return SubscriptionsString;
                default:
                    throw new ArgumentException(key_?.ToString() ?? "<null>");
            }
        }

        public bool ScriptIsSet(object key_)
        {
            switch (key_?.ToString())
            {
                case "context":
                    return true;
                case "dispatcher":
                    return true;
                case "parent":
                    return true;
                case "subscriptions":
                    return true;
                default:
                    return false;
            }
        }

        public bool ScriptTryGet(object key_, out object result_)
        {
            switch (key_?.ToString())
            {
                case "context":
                    result_ = _context;
                    return true;
                case "dispatcher":
                    result_ = _dispatcher;
                    return true;
                case "parent":
                    result_ = _parent;
                    return true;
                case "subscriptions":
                    result_ = SubscriptionsString;
                    return true;
                default:
                    result_ = null;
                    return false;
            }
        }

        /// <summary>
        /// Builds a new flat list each call from every EventAction's Subscriptions. It returns an
        /// empty list when nothing is subscribed.
        /// </summary>
        public List<IEventSubscription> SubscriptionsString
        {
            get
            {
                if (_subscriptions == null)
                {
                    return new List<IEventSubscription>();
                }

                return _subscriptions
                    .SelectMany(s => s.Subscriptions)
                    .ToList();
            }
        }

        /// <summary>
        /// The null check sits in the loop condition and is re-tested on each pass. If a handler
        /// calls Unsubscribe mid-dispatch, the loop stops instead of indexing a nulled list.
        /// </summary>
        public void Dispatch(IEventScope[] scopes_, Core.Events.Event event_)
        {
            for (var i = 0; _subscriptions != null && i < _subscriptions.Count; ++i)
            {
                _subscriptions[i].Dispatch(scopes_, event_);
            }
        }

        /// <summary>
        /// Only the subscriptions are released. _dispatcher stays set, so the guard in Subscribe
        /// still refuses a second subscription.
        /// </summary>
        public void Unsubscribe()
        {
            if (_subscriptions != null)
            {
                for (var i = 0; i < _subscriptions.Count; ++i)
                {
                    _subscriptions[i].Unsubscribe();
                }

                _subscriptions = null;
            }
        }

        /// <summary>
        /// The "already subscribed" check runs before the null check on the dispatcher. Effect
        /// handlers take precedence over actions here, though each public constructor sets only one
        /// of them.
        /// </summary>
        private void Subscribe(IEventDispatcher dispatcher_, Expression defaultScopeExpression_, IEventScope defaultScope_ = null)
        {
            if (_dispatcher != null)
            {
                throw new InvalidOperationException("Subscribing an EventHandler multiple times");
            }

            if (dispatcher_ == null)
            {
                throw new ArgumentNullException("dispatcher_");
            }

            if (_effects != null || _actions != null)
            {
                _dispatcher = dispatcher_;
                // The default scope is evaluated once, here. Every handler without its own Scope
                // expression reuses it.
                _defaultScope = defaultScopeExpression_.EvaluateAs<IEventScope>(_context, defaultScope_);

                if (_effects != null)
                {
                    if (_effects.EventHandlers != null)
                    {
                        foreach (var pair in _effects.EventHandlers)
                        {
                            Subscribe(pair);
                        }
                    }

                    if (_effects.ExpressionHandlers != null)
                    {
                        for (var i = 0; i < _effects.ExpressionHandlers.Count; ++i)
                        {
                            Subscribe(_effects.ExpressionHandlers[i]);
                        }
                    }
                }
                else if (_actions != null)
                {
                    if (_actions.EventHandlers != null)
                    {
                        foreach (var pair in _actions.EventHandlers)
                        {
                            Subscribe(pair);
                        }
                    }

                    if (_actions.ExpressionHandlers != null)
                    {
                        for (var i = 0; i < _actions.ExpressionHandlers.Count; ++i)
                        {
                            Subscribe(_actions.ExpressionHandlers[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The event name list, the subscribe condition, the scope and the callback are combined
        /// into one EventAction, which is added only if the condition holds. A null scope is
        /// tolerated only when the scope expression is an OptionalExpression. A null scope_
        /// together with a null default scope is not an OptionalExpression, so it throws.
        /// </summary>
        private void Subscribe(string[] names_, Expression subscribeIf_, Expression scope_, Action<IEventScope[], Core.Events.Event> action_)
        {
            if (subscribeIf_.EvaluateAs<bool>(_context, true))
            {
                var scope = scope_ != null ? scope_.EvaluateAs<IEventScope>(_context, null) : _defaultScope;

                if (scope == null)
                {
                    if (scope_ is OptionalExpression)
                    {
                        return;
                    }
                    else
                    {
                        throw new InvalidOperationException("Scope cannot be null");
                    }
                }

                var subscription = new EventAction(_dispatcher, action_);

                // The global scope subscribes without a scope argument, while any other scope is
                // passed along. For example, names ["a", "b"] make two Subscribe calls on the same
                // EventAction, and null names use the name-less overload.
                if (scope is GlobalScope)
                {
                    if (names_ != null)
                    {
                        for (var i = 0; i < names_.Length; ++i)
                        {
                            subscription.Subscribe(names_[i]);
                        }
                    }
                    else
                    {
                        subscription.Subscribe();
                    }
                }
                else
                {
                    if (names_ != null)
                    {
                        for (var i = 0; i < names_.Length; ++i)
                        {
                            subscription.Subscribe(names_[i], scope);
                        }
                    }
                    else
                    {
                        subscription.Subscribe(scope);
                    }
                }

                // The list is created on first use, so handlers whose condition is false never
                // allocate it.
                _subscriptions = _subscriptions ?? new List<EventAction>();
                _subscriptions.Add(subscription);
            }
        }

        /// <summary>
        /// Handlers with no effects are skipped before any expression is evaluated.
        /// </summary>
        private void Subscribe(ProtoEffectHandler handler_)
        {
            if (handler_.Effects != null && handler_.Effects.Count > 0)
            {
                var names = handler_.Event.EvaluateAsArray<string>(_context);

                // Null names are skipped when the event expression is an OptionalExpression.
                // Otherwise they go through, and Subscribe then uses the name-less overload.
                if (names != null || !(handler_.Event is OptionalExpression))
                {
                    Subscribe(names, handler_.SubscribeIf, handler_.Scope, (scopes, e) => Dispatch(scopes, e, handler_));
                }
            }
        }

        /// <summary>
        /// A keyed entry uses its key as the single event name, with no evaluation.
        /// </summary>
        private void Subscribe(KeyValuePair<string, ProtoEffectHandler> handler_)
        {
            if (handler_.Value.Effects != null && handler_.Value.Effects.Count > 0)
            {
                Subscribe(new[] { handler_.Key }, handler_.Value.SubscribeIf, handler_.Value.Scope, (scopes, e) => Dispatch(scopes, e, handler_.Value));
            }
        }

        /// <summary>
        /// This mirrors the effect-handler overload. Empty handlers are skipped, and null names are
        /// dropped only for an OptionalExpression.
        /// </summary>
        private void Subscribe(ProtoActionHandler handler_)
        {
            if (handler_.Effects != null && handler_.Effects.Count > 0)
            {
                var names = handler_.Event.EvaluateAsArray<string>(_context);

                if (names != null || !(handler_.Event is OptionalExpression))
                {
                    Subscribe(names, handler_.SubscribeIf, handler_.Scope, (scopes, e) => Dispatch(scopes, e, handler_));
                }
            }
        }

        /// <summary>
        /// The key is taken as the event name, just as for keyed effect handlers.
        /// </summary>
        private void Subscribe(KeyValuePair<string, ProtoActionHandler> handler_)
        {
            if (handler_.Value.Effects != null && handler_.Value.Effects.Count > 0)
            {
                Subscribe(new[] { handler_.Key }, handler_.Value.SubscribeIf, handler_.Value.Scope, (scopes, e) => Dispatch(scopes, e, handler_.Value));
            }
        }

        private void Dispatch(IEventScope[] scopes_, Core.Events.Event event_, ProtoEffectHandler handler_)
        {
            // An event is ignored once the parent has no Sim. Effect handlers never set _parent,
            // so this check never skips them.
            if (_parent != null && _parent.Sim == null)
            {
                return;
            }

            // The per-event child keeps "scopes" and "event" out of the shared _context. This way
            // one dispatch cannot leave values behind for the next.
            var context = new Context(new[] { _context });

            context.Set("scopes", scopes_);
            context.Set("event", event_);

            handler_.Queue(context);
        }

        /// <summary>
        /// The same Sim check and child context as the effect path are used. Here the result runs
        /// immediately instead of being queued.
        /// </summary>
        private void Dispatch(IEventScope[] scopes_, Core.Events.Event event_, ProtoActionHandler handler_)
        {
            if (_parent != null && _parent.Sim == null)
            {
                return;
            }

            //! Create the context
            var context = new Context(new[] { _context });

            context.Set("scopes", scopes_);
            context.Set("event", event_);

            //! Evaluate the expression -> parameter dictionary first
            var parameters = handler_.Params.Evaluate(context);

            //! Then, if allowed, execute the action
            if (handler_.CanExecute(context, parameters, null))
            {
                // Execute receives the same parameter set that CanExecute approved, so the check
                // and the execution always see identical values.
                handler_.Execute(_parent, context, parameters, event_);
            }
        }
    }
}
