using System;
using System.Collections;
using System.Collections.Generic;
using EVVONEX.Core.Serialization;

namespace EVVONEX.Core.Collections
{
	/// <summary>
	/// A serializable doubly linked list; a node added with callback tokens is removed when any
	/// of them is invoked. Walking with ForEach tolerates removal of the current node.
	/// </summary>
	public class BFLinkedList<T> : IEnumerable<T>, IBFSerializable
	{
		public class NodeImpl
		{
			public T Value;
			public NodeImpl Next { get; internal set; }
			public NodeImpl Previous { get; internal set; }
			public BFLinkedList<T> List { get; internal set; }
		}

		public NodeImpl First { get; private set; }
		public NodeImpl Last { get; private set; }
		public int Count { get; private set; }

		public static void RegisterTypes( BFSerializableTypeRegistry reg_ )
		{
			reg_.RegisterListType<T>();
		}

		public NodeImpl AddLast( T value_, params CallbackToken[] tokens_ )
		{
			return Insert( new NodeImpl { Value = value_ }, null, tokens_ );
		}

		public NodeImpl AddBefore( NodeImpl node_, T value_, params CallbackToken[] tokens_ )
		{
			if( node_ == null || node_.List != this )
			{
				throw new InvalidOperationException( "node is not in this list" );
			}
			return Insert( new NodeImpl { Value = value_ }, node_, tokens_ );
		}

		private NodeImpl Insert( NodeImpl node_, NodeImpl before_, CallbackToken[] tokens_ )
		{
			node_.List = this;
			node_.Next = before_;
			node_.Previous = before_ != null ? before_.Previous : Last;
			if( node_.Previous != null ) node_.Previous.Next = node_; else First = node_;
			if( before_ != null ) before_.Previous = node_; else Last = node_;
			Count++;

			for( int i = 0; tokens_ != null && i < tokens_.Length; i++ )
			{
				if( tokens_[i] != null )
				{
					tokens_[i].OnInvoke( () => Remove( node_ ) );
				}
			}
			return node_;
		}

		/// <summary>
		/// Removes the first node holding the value; false when there is none.
		/// </summary>
		public bool Remove( T value_ )
		{
			for( var n = First; n != null; n = n.Next )
			{
				if( EqualityComparer<T>.Default.Equals( n.Value, value_ ) )
				{
					Remove( n );
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unlinks the node if it is still in this list. Its Next is kept so a walk can go on.
		/// </summary>
		public void Remove( NodeImpl node_ )
		{
			if( node_ == null || node_.List != this )
			{
				return;
			}
			if( node_.Previous != null ) node_.Previous.Next = node_.Next; else First = node_.Next;
			if( node_.Next != null ) node_.Next.Previous = node_.Previous; else Last = node_.Previous;
			node_.List = null;
			Count--;
		}

		public void ForEach( Action<T> action_ )
		{
			for( var n = First; n != null; )
			{
				var next = n.Next;
				action_( n.Value );
				n = next;
			}
		}

		public void Clear()
		{
			for( var n = First; n != null; n = n.Next )
			{
				n.List = null;
			}
			First = Last = null;
			Count = 0;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for( var n = First; n != null; n = n.Next )
			{
				yield return n.Value;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IBFSerializable
		private List<T> _loaded;

		public byte VERSION { get { return 0; } }

		public void Serialize( IBFMemberSerializer s )
		{
			if( Count > 0 )
			{
				s.SerializeMember( "items", new List<T>( this ) );
			}
		}

		public void Deserialize( byte version_, string member_, object value_ )
		{
			switch( member_ )
			{
				case "items": _loaded = (List<T>)value_; break;
				default:
					throw new InvalidOperationException( "unexpected member '" + member_ + "'" );
			}
		}

		public void PreObjectSerialize() { }
		/// <summary>
		/// Nodes are built once references inside the loaded items have been resolved.
		/// </summary>
		public void PostObjectDeserialize()
		{
			if( _loaded != null )
			{
				Clear();
				_loaded.ForEach( item => AddLast( item ) );
				_loaded = null;
			}
		}
		public bool MemberDeserializationError( string member_, Exception exception_ ) { return false; }
		#endregion
	}
}
