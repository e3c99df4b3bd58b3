/*
 * Presents another IList through a view that refuses every change: all reads, including lookups,
 * copying and enumeration, pass straight to the wrapped list, while the indexer setter and every
 * add, insert, remove or clear call throws NotSupportedException. The wrapped list is held by
 * reference, so changes made to it elsewhere show through this view.
 */
using System;
using System.Collections;

namespace PlatformSupport.Collections.Specialized
{
    /// <summary>
    /// Wraps an IList to make it read-only.
    /// </summary>
    internal sealed class ReadOnlyList : IList
    {
        private readonly IList _list;

        internal ReadOnlyList(IList list)
        {
            _list = list;
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool IsFixedSize
        {
            // Reports a fixed size whatever the wrapped list says, telling callers that
            // size-changing calls will fail.
            get { return true; }
        }

        public bool IsSynchronized
        {
            get { return _list.IsSynchronized; }
        }

        public object this[int index]
        {
            get { return _list[index]; }
            set { throw new NotSupportedException(); }
        }

        public object SyncRoot
        {
            get { return _list.SyncRoot; }
        }

        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object value)
        {
            return _list.Contains(value);
        }

        public void CopyTo(Array array, int index)
        {
            _list.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration uses the wrapped list's own enumerator, so changing that list during
            // enumeration follows its rules.
            return _list.GetEnumerator();
        }

        public int IndexOf(object value)
        {
            return _list.IndexOf(value);
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
    }
}
