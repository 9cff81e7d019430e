/*
 * Keeps browser-style history in a list with a cursor. currentIdx is the current entry and maxIdx
 * is the last entry reachable going forward. Add after stepping back overwrites the next slot and
 * moves maxIdx down to the cursor. Example: add a, b, c (cursor 2, max 2), step back twice to 0,
 * then add d: items become [a, d, c], with cursor and max both 1. MoveNext then stops at d, while
 * Count and enumeration still include c.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalleryDownloader
{
    public class History<T> : IEnumerable<T>, ICollection
    {
        /// <summary>
        /// Both start at -1, meaning no current entry.
        /// </summary>
        public int maxIdx = -1;
        public int currentIdx = -1;
        public List<T> items;

        public History() : this(20) { }

        public History(int capacity)
        {
            items = new List<T>(20);
        }

        public History(IEnumerable<T> collection)
        {
            // Loads all entries as reachable, but the cursor stays at -1 until MoveNext is called.
            items = new List<T>(collection);
            maxIdx = items.Count - 1;
        }

        public bool MoveNext()
        {
            if (currentIdx < maxIdx)
            {
                currentIdx++;
                return true;
            }
            return false;
        }

        public bool MovePrevious()
        {
            // Stops at index 0, so stepping back never returns the cursor to -1.
            if (currentIdx > 0)
            {
                currentIdx--;
                return true;
            }
            return false;
        }

        public T Current
        {
            // Throws ArgumentOutOfRangeException while currentIdx is still -1.
            get { return items[currentIdx]; }
        }

        public void Add(T i)
        {
            currentIdx++;
            if (currentIdx >= items.Count || items.Count == 0)
            {
                items.Add(i);
            }
            else
            {
                items[currentIdx] = i;
            }
            maxIdx = currentIdx;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            if (index >= items.Count) return;
            for (int i = index; i < items.Count; i++)
            {
                // Element i goes into array slot i, not into slot i - index plus an offset.
                array.SetValue(items[i], i);
            }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return null; }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
