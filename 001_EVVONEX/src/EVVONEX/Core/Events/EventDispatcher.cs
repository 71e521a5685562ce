/*
 * Routes published events to handlers, where each subscription filters by an optional event name
 * and an optional scope. Handlers and subscriptions sit in two parallel lists that must keep the
 * same length and order, and AddSubscription and RemoveHandler keep this by always changing both
 * at one index. Both classes round-trip through the BF serializer by named members.
 * RegisterEventDispatcherTypes must run on the registry before a dispatcher can be read back.
 */
using System;
using System.Collections.Generic;

using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Events
{
	/// <summary>
	/// Matches by event name (null = any name) and by scope (null = published anywhere).
	/// </summary>
	public class EventSubscription : IEventSubscription, IBFSerializable
	{
		public string Name;
		public IEventScope Scope;

		/// <summary>
		/// Needed by the factory registered in RegisterEventDispatcherTypes, which builds an empty
		/// subscription and then fills it through Deserialize.
		/// </summary>
		public EventSubscription() { }

		public EventSubscription( string name_, IEventScope scope_ = null )
		{
			Name = name_;
			Scope = scope_;
		}

		public bool Match( IEventScope[] scopes_, Event event_ )
		{
			// An event can carry several names, so a subscription to "hit" matches an event named
			// {"hit", "damage"}. A scoped subscription never matches when no scopes are passed.
			return ( Name == null || Array.IndexOf( event_.Names, Name ) >= 0 )
				&& ( Scope == null || ( scopes_ != null && Array.IndexOf( scopes_, Scope ) >= 0 ) );
		}

		public override string ToString()
		{
			// A subscription with neither filter prints as "*@global".
			return ( Name ?? "*" ) + "@" + ( Scope != null ? Scope.ToString() : "global" );
		}

		public byte VERSION { get { return 0; } }

		public void Serialize( IBFMemberSerializer s )
		{
			// Null members are left out, so after Deserialize they stay null and keep their
			// match-anything meaning.
			if( Name != null ) s.SerializeMember( "name", Name );
			if( Scope != null ) s.SerializeMember( "scope", Scope );
		}

		public void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				case "name": Name = (string)value_; break;
				case "scope": Scope = (IEventScope)value_; break;
				default: throw new InvalidOperationException( "unexpected member '" + member_ + "'" );
			}
		}

		public void PreObjectSerialize() { }
		public void PostObjectDeserialize() { }
		public bool MemberDeserializationError( string member_, Exception exception_ ) { return false; }
	}

	/// <summary>
	/// Keeps (handler, subscription) pairs in subscription order and delivers each published
	/// event once to every handler with a matching subscription.
	/// </summary>
	public class EventDispatcher : IEventDispatcher, IBFSerializable
	{
		/// <summary>
		/// Entry i of _handlers belongs with entry i of _subscriptions. One handler may appear
		/// several times, each time with a different subscription.
		/// </summary>
		private List<IEventHandler> _handlers = new List<IEventHandler>();
		private List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

		public static void RegisterEventDispatcherTypes( BFSerializableTypeRegistry reg_ )
		{
			reg_.Register( typeof( EventSubscription ), () => new EventSubscription() );
			reg_.RegisterListType<IEventHandler>();
			reg_.RegisterListType<IEventSubscription>();
		}

		public void AddSubscription( IEventHandler handler_, IEventSubscription subscription_ )
		{
			if( handler_ == null ) throw new ArgumentNullException( nameof( handler_ ) );
			if( subscription_ == null ) throw new ArgumentNullException( nameof( subscription_ ) );
			_handlers.Add( handler_ );
			_subscriptions.Add( subscription_ );
		}

		public void RemoveHandler( IEventHandler handler_ )
		{
			// Walks backwards so that RemoveAt does not shift entries not yet visited. Every pair
			// for the handler goes, matched by reference.
			for( int i = _handlers.Count - 1; i >= 0; i-- )
			{
				if( ReferenceEquals( _handlers[i], handler_ ) )
				{
					_handlers.RemoveAt( i );
					_subscriptions.RemoveAt( i );
				}
			}
		}

		/// <summary>
		/// Handlers are picked before any is called; one removed by an earlier handler is skipped.
		/// Returns whether any handler received the event.
		/// </summary>
		public bool Publish( Event event_, params IEventScope[] scopes_ )
		{
			if( event_ == null ) throw new ArgumentNullException( nameof( event_ ) );
			var targets = new List<IEventHandler>();
			for( int i = 0; i < _handlers.Count; i++ )
			{
				// A handler with several matching subscriptions is added once, so it is called at
				// most once per Publish.
				if( !targets.Contains( _handlers[i] ) && _subscriptions[i].Match( scopes_, event_ ) )
				{
					targets.Add( _handlers[i] );
				}
			}
			foreach( var handler in targets )
			{
				if( _handlers.Contains( handler ) )
				{
					handler.OnEvent( scopes_, event_ );
				}
			}
			// Counts the handlers chosen, so this is still true when every chosen one was removed
			// before its turn came.
			return targets.Count > 0;
		}

		public byte VERSION { get { return 0; } }

		public void Serialize( IBFMemberSerializer s )
		{
			s.SerializeMember( "handlers", _handlers );
			s.SerializeMember( "subscriptions", _subscriptions );
		}

		public void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				// The two lists arrive as separate members, and their pairing relies on both
				// having been written together by Serialize.
				case "handlers": _handlers = (List<IEventHandler>)value_; break;
				case "subscriptions": _subscriptions = (List<IEventSubscription>)value_; break;
				default: throw new InvalidOperationException( "unexpected member '" + member_ + "'" );
			}
		}

		public void PreObjectSerialize() { }
		public void PostObjectDeserialize() { }
		public bool MemberDeserializationError( string member_, Exception exception_ ) { return false; }
	}
}
