/*
 * Holds a list of nodes plus its own cursor, which is separate from the enumerator that
 * GetEnumerator hands out.
 */
using System;
using System.Collections;

namespace Gartalia.BinaryDOM {
	public class BinPathNodeIterator : ICloneable, IEnumerable {
		long position;
		public BinPathNodeIterator( ) {
			List = new( );
			// -1 means before the first node; Current is null until MoveNext succeeds.
			position = -1;
		}
		public BinPathNodeIterator( BinPathNodeIterator other ) {
			// The cursor is not carried over, so a clone starts before its first node.
			List = new( other.List );
			position = -1;
		}

		public void Add( BinNode item ) {
			if( item != null )
				List.Add( item );
		}
		public void AddUnique( BinNode item ) {
			if( item != null && !List.Contains( item ) )
				List.Add( item );
		}

		public BinNodeList List { get; internal set; }

		public object Clone( ) {
			return new BinPathNodeIterator( this );
		}
		public IEnumerator GetEnumerator( ) {
			return List.GetEnumerator( );
		}

		public long Count { get { return List.Count; } }
		public BinPathNavigator Current { get { return position == -1 ? null : List[ position ].Value.CreateNavigator( ); } }
		/// <summary>
		/// One-based: 0 before the first MoveNext, 1 on the first node.
		/// </summary>
		public long CurrentPosition { get { return position + 1; } }
		public bool MoveNext( ) {
			// At the end the cursor does not move, so after a false return Current still gives the
			// last node.
			if( position + 1 >= List.Count )
				return false;
			position++;
			return true;
		}
		public void Reset( ) {
			position = -1;
		}

		public BinNode this[ long index ] {
			get { return List[ index ].Value; }
			set { List[ index ].Value = value; }
		}
	}
}
