using System;
using System.Collections.Generic;

namespace VALNORIX.Tools
{
    /// <summary>
    /// A list that several threads can add to at once; ToArray gives a copy of what it holds.
    /// </summary>
    public class SyncList<T>
    {
        readonly object syncRoot = new object();
        readonly List<T> list = new List<T>();

        public void Add(T item)
        {
            lock (syncRoot)
            {
                list.Add(item);
            }
        }

        public T[] ToArray()
        {
            lock (syncRoot)
            {
                return list.ToArray();
            }
        }
    }
}
