/*
 * Wraps a List<T> behind both the generic and non-generic list interfaces and raises the OnChange
 * weak event after each call that changes the contents, so bound listeners learn of edits. Reads,
 * searches and copies pass straight through without notifying. Serialization writes only the inner
 * list, and deserialization swaps it in wholesale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;
using EVVONEX.Core.Values;
using EVVONEX.Core.Weak;

namespace EVVONEX.Core.Collections
{
	public class BindableList<T> : IList<T>, IList, IBindable, IBFSerializable
	{
		private List<T> _list;
		
		public BindableList( int capacity_ )
		{
			_list = new List<T>( capacity_ );
			OnChange = new WeakEvent ();
		}
		
		public BindableList( IEnumerable<T> items_ )
		{
			_list = new List<T> ( items_ );
			OnChange = new WeakEvent ();
		}
		
		public BindableList()
		{
			_list = new List<T>();
			OnChange = new WeakEvent ();
		}
		
		public WeakEvent OnChange
		{ get; set; }
		
		/// <summary>
		/// Hooks this list's OnChange into value_.OnChange with +=, so changes there are chained to
		/// this list's listeners; RemoveDependency unhooks it with -=, and a null value_ is ignored
		/// by both.
		/// </summary>
		public void AddDependency( IBindable value_ )
		{
			if( value_!=null )
			{
				value_.OnChange += OnChange;
			}
		}
		
		public void RemoveDependency( IBindable value_ )
		{
			if( value_!=null )
			{
				value_.OnChange -= OnChange;
			}
		}
		
		public int Count{ get { return _list.Count; } }
		public bool IsReadOnly { get { return ( _list as ICollection<T> ).IsReadOnly; } }
		
		public bool IsFixedSize{ get { return ( _list as IList ).IsFixedSize; } }
		public bool IsSynchronized{ get { return ( _list as ICollection ).IsSynchronized; } }
		public object SyncRoot { get { return ( _list as ICollection ).SyncRoot; } }
		
		object IList.this[int index]{ get { return _list[index]; } set { ( _list as IList )[index] = value; OnChange.Invoke(); } }
		/// <summary>
		/// Both indexer setters notify even when the stored value is unchanged.
		/// </summary>
		public T this[int index]{ get { return _list[index]; } set{ _list[index] = value; OnChange.Invoke(); } }
		
		public int IndexOf( T item ){ return _list.IndexOf(item); }
		public void Insert( int index, T item ){ _list.Insert( index, item ); OnChange.Invoke(); }
		public void RemoveAt( int index ){ _list.RemoveAt( index ); OnChange.Invoke(); }
		public void Add( T item ){ _list.Add( item ); OnChange.Invoke(); }
		public void Clear()
		{
			// Clearing an already empty list raises nothing.
			if( _list.Count>0 ){ _list.Clear(); OnChange.Invoke(); }
		}
		public bool Contains( T item ){ return _list.Contains( item ); }
		public void CopyTo( T[] array, int arrayIndex ){ _list.CopyTo( array, arrayIndex ); }
		/// <summary>
		/// Notifies only if an element was removed; an absent item returns false silently.
		/// </summary>
		public bool Remove( T item ){ bool ret = _list.Remove( item ); if( ret ){ OnChange.Invoke (); } return ret; }
		public IEnumerator<T> GetEnumerator(){ return ( _list as IEnumerable<T> ).GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator(){ return ( _list as IEnumerable ).GetEnumerator(); }
		
		public int Add( object value ){ int ret = ( _list as IList ).Add ( value ); OnChange.Invoke (); return ret; }
		public bool Contains( object value ){ return ( _list as IList ).Contains ( value ); }
		public int IndexOf( object value ){ return ( _list as IList ).IndexOf ( value ); }
		public void Insert( int index, object value ){ ( _list as IList ).Insert( index, value ); OnChange.Invoke (); }
		/// <summary>
		/// Unlike the generic Remove, this overload notifies even when value was not found.
		/// </summary>
		public void Remove( object value ){ ( _list as IList ).Remove( value ); OnChange.Invoke (); }
		public void CopyTo( Array array, int index ){ ( _list as ICollection ).CopyTo( array, index ); }
		
		#region IBFSerializable implementation
		public byte VERSION{ get{ return 0; } }
		
		public void Serialize (IBFMemberSerializer s)
		{
			// An empty list is written as no member at all.
			if( _list.Count>0 )
			{
				s.SerializeMember( "list", _list );
			}
		}
		
		public void Deserialize (byte version_, string member_, object value_)
		{
			switch( member_ )
			{
			case "list":
				// Replaces the inner list without raising OnChange; a value that is not a List<T>
				// makes the cast throw.
				_list = (List<T>)value_;
				break;
			
			default:
				// Unknown member names are rejected rather than skipped.
				throw new InvalidOperationException ( "unexpected member '" + member_ + "'" );
			}
			
		}
		
		public void PostObjectDeserialize ()
		{
		}
		
		public void PreObjectSerialize ()
		{
		}
		
		public bool MemberDeserializationError (string member_, Exception exception_)
		{
			return false;
		}
		#endregion
	}
}
