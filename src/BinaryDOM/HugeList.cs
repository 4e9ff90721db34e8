using System;
using System.Collections;
using System.Collections.Generic;

namespace Gartalia.Collections
{
    /// <summary>
    /// A node of a HugeList. Next and Previous are null at the ends of the list. Value can be
    /// replaced without touching the links, and stays readable after the node is removed.
    /// </summary>
    [Serializable]
    public sealed class HugeListNode<T>
    {
        internal HugeListNode(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public HugeListNode<T> Next { get; internal set; }

        public HugeListNode<T> Previous { get; internal set; }
    }

    /// <summary>
    /// A doubly linked list counted with a long. Access by index walks the list from the nearer
    /// end, and searching by value compares with the default equality of T.
    /// </summary>
    [Serializable]
    public class HugeList<T> : IEnumerable<T>
    {
        private HugeListNode<T> head;
        private HugeListNode<T> tail;

        public HugeList()
        {
        }

        /// <summary>
        /// Copies the items in order; the items themselves are shared, not cloned.
        /// </summary>
        public HugeList(IEnumerable<T> collection)
        {
            AddRange(collection);
        }

        public long Count { get; private set; }

        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        public HugeListNode<T> First
        {
            get { return head; }
        }

        /// <summary>
        /// Null when the list is empty.
        /// </summary>
        public HugeListNode<T> Last
        {
            get { return tail; }
        }

        /// <summary>
        /// The live node at index, so assigning its Value replaces the item in place.
        /// </summary>
        public HugeListNode<T> this[long index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                HugeListNode<T> node;
                if (index < Count / 2)
                {
                    node = head;
                    for (long i = 0; i < index; i++)
                        node = node.Next;
                }
                else
                {
                    node = tail;
                    for (long i = Count - 1; i > index; i--)
                        node = node.Previous;
                }
                return node;
            }
        }

        /// <summary>
        /// The values in reverse order, last first.
        /// </summary>
        public IEnumerable<T> ReverseEnumerator
        {
            get
            {
                for (HugeListNode<T> node = tail; node is not null; node = node.Previous)
                    yield return node.Value;
            }
        }

        public void Add(T item)
        {
            AddLast(item);
        }

        public HugeListNode<T> AddLast(T item)
        {
            return Link(tail, new HugeListNode<T>(item));
        }

        public HugeListNode<T> AddFirst(T item)
        {
            return Link(null, new HugeListNode<T>(item));
        }

        public HugeListNode<T> AddAfter(HugeListNode<T> node, T item)
        {
            return Link(node, new HugeListNode<T>(item));
        }

        /// <summary>
        /// Inserts item right after the first occurrence of existing; throws when existing is not
        /// in the list.
        /// </summary>
        public HugeListNode<T> AddAfter(T existing, T item)
        {
            return Link(FindExisting(existing), new HugeListNode<T>(item));
        }

        /// <summary>
        /// Inserts item right before the first occurrence of existing; throws when existing is not
        /// in the list.
        /// </summary>
        public HugeListNode<T> AddBefore(T existing, T item)
        {
            return Link(FindExisting(existing).Previous, new HugeListNode<T>(item));
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items)
                AddLast(item);
        }

        /// <summary>
        /// Inserts item so that it ends up at index; index Count appends.
        /// </summary>
        public void Insert(long index, T item)
        {
            Link(index == 0 ? null : this[index - 1], new HugeListNode<T>(item));
        }

        /// <summary>
        /// Inserts the items in their order so that the first ends up at index.
        /// </summary>
        public void InsertRange(long index, IEnumerable<T> items)
        {
            HugeListNode<T> previous = index == 0 ? null : this[index - 1];
            foreach (T item in items)
                previous = Link(previous, new HugeListNode<T>(item));
        }

        /// <summary>
        /// Removes the first occurrence of item and tells whether there was one.
        /// </summary>
        public bool Remove(T item)
        {
            HugeListNode<T> node = Find(item);
            if (node is null)
                return false;
            Remove(node);
            return true;
        }

        /// <summary>
        /// Unlinks node, which must belong to this list. Its Next and Previous become null.
        /// </summary>
        public void Remove(HugeListNode<T> node)
        {
            if (node.Previous is null)
                head = node.Next;
            else
                node.Previous.Next = node.Next;
            if (node.Next is null)
                tail = node.Previous;
            else
                node.Next.Previous = node.Previous;
            node.Next = null;
            node.Previous = null;
            Count--;
        }

        public void RemoveHead()
        {
            Remove(head);
        }

        public void RemoveTail()
        {
            Remove(tail);
        }

        public void Clear()
        {
            head = null;
            tail = null;
            Count = 0;
        }

        public bool Contains(T item)
        {
            return Find(item) is not null;
        }

        /// <summary>
        /// The first node holding item, or null.
        /// </summary>
        public HugeListNode<T> Find(T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (HugeListNode<T> node = head; node is not null; node = node.Next)
            {
                if (comparer.Equals(node.Value, item))
                    return node;
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (HugeListNode<T> node = head; node is not null; node = node.Next)
                yield return node.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private HugeListNode<T> FindExisting(T existing)
        {
            HugeListNode<T> node = Find(existing);
            if (node is null)
                throw new InvalidOperationException("The item is not in the list.");
            return node;
        }

        /// <summary>
        /// Links node in after previous, or at the head when previous is null.
        /// </summary>
        private HugeListNode<T> Link(HugeListNode<T> previous, HugeListNode<T> node)
        {
            node.Previous = previous;
            node.Next = previous is null ? head : previous.Next;
            if (node.Next is null)
                tail = node;
            else
                node.Next.Previous = node;
            if (previous is null)
                head = node;
            else
                previous.Next = node;
            Count++;
            return node;
        }
    }
}
