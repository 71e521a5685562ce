using System;
using System.Collections.Generic;

using EVVONEX.Core.BFScript;

namespace EVVONEX.Core.Events
{
	/// <summary>
	/// Something that events are published to, besides the global scope.
	/// </summary>
	public interface IEventScope
	{
	}

	/// <summary>
	/// Decides whether an event published to the given scopes reaches its handler.
	/// </summary>
	public interface IEventSubscription
	{
		bool Match( IEventScope[] scopes_, Event event_ );
	}

	/// <summary>
	/// The scope of events published to everyone.
	/// </summary>
	public class GlobalScope : IEventScope
	{
		public static readonly GlobalScope Instance = new GlobalScope();

		private GlobalScope() { }

		public override string ToString()
		{
			return "Global";
		}
	}

	/// <summary>
	/// An event known by one or more names; scripts read "name", "names" and what subclasses add.
	/// </summary>
	public abstract class Event : IScriptInspectable
	{
		public abstract string[] Names { get; }

		public string Name { get { return Names != null && Names.Length > 0 ? Names[0] : null; } }

		public virtual object ScriptGet( object key_ )
		{
			object result;
			if( !ScriptTryGet( key_, out result ) )
			{
				throw new ArgumentException( key_ != null ? key_.ToString() : "<null>" );
			}
			return result;
		}

		public virtual bool ScriptIsSet( object key_ )
		{
			object result;
			return ScriptTryGet( key_, out result );
		}

		public virtual bool ScriptTryGet( object key_, out object result_ )
		{
			switch( key_ != null ? key_.ToString() : null )
			{
				case "name": result_ = Name; return true;
				case "names": result_ = Names; return true;
				default: result_ = null; return false;
			}
		}
	}

	/// <summary>
	/// An event with names and a parameter map read by scripts.
	/// </summary>
	public class NamedEvent : Event
	{
		private readonly string[] _names;
		private readonly Dictionary<string, object> _params;

		public NamedEvent( string name_, Dictionary<string, object> params_ = null ) : this( new[] { name_ }, params_ ) { }

		public NamedEvent( string name_, string key_, object value_ ) : this( name_, new Dictionary<string, object> { { key_, value_ } } ) { }

		/// <summary>Parameters as name/value pairs.</summary>
		public NamedEvent( string name_, params object[] pairs_ ) : this( name_, NamedValues.Create( pairs_ ) ) { }

		public NamedEvent( string[] names_, Dictionary<string, object> params_ = null )
		{
			_names = names_ ?? new string[0];
			_params = params_;
		}

		public override string[] Names { get { return _names; } }

		public Dictionary<string, object> Params { get { return _params; } }

		public override bool ScriptTryGet( object key_, out object result_ )
		{
			return base.ScriptTryGet( key_, out result_ ) || ( _params != null && key_ != null && _params.TryGetValue( key_.ToString(), out result_ ) );
		}

		public override string ToString()
		{
			return string.Join( ",", _names );
		}
	}
}
