using System;
using System.Collections.Generic;
using EVVONEX.Core.Events;

namespace EVVONEX.PELMEVEL.Sim
{
    /// <summary>
    /// A callback subscribed to a dispatcher under one or more names and scopes. Each event
    /// published to any of them calls the callback once.
    /// </summary>
    public class EventAction : IEventHandler
    {
        private readonly IEventDispatcher _dispatcher;
        private readonly Action<IEventScope[], Event> _action;
        private readonly List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

        public EventAction(IEventDispatcher dispatcher_, Action<IEventScope[], Event> action_)
        {
            if (dispatcher_ == null) throw new ArgumentNullException("dispatcher_");
            _dispatcher = dispatcher_;
            _action = action_;
        }

        public IEnumerable<IEventSubscription> Subscriptions { get { return _subscriptions; } }

        /// <summary>
        /// A null name matches every event; a null scope, events published anywhere.
        /// </summary>
        public void Subscribe(string name_ = null, IEventScope scope_ = null)
        {
            var subscription = new EventSubscription(name_, scope_);
            _subscriptions.Add(subscription);
            _dispatcher.AddSubscription(this, subscription);
        }

        public void Subscribe(IEventScope scope_)
        {
            Subscribe(null, scope_);
        }

        public void Dispatch(IEventScope[] scopes_, Event event_)
        {
            if (_action != null) _action(scopes_, event_);
        }

        public void Unsubscribe()
        {
            _dispatcher.RemoveHandler(this);
            _subscriptions.Clear();
        }

        void IEventHandler.OnEvent(IEventScope[] scopes_, Event event_)
        {
            Dispatch(scopes_, event_);
        }
    }
}
