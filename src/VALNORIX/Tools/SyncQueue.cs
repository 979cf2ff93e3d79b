using System;
using System.Collections.Generic;

namespace VALNORIX.Tools
{
    /// <summary>
    /// A first-in first-out queue that several threads can use at once. It holds at most
    /// capacity items; when it is full the oldest item is dropped to make room.
    /// </summary>
    public class SyncQueue<T>
    {
        readonly object syncRoot = new object();
        readonly Queue<T> queue;
        readonly int capacity;

        public SyncQueue(int capacity)
        {
            this.capacity = capacity;
            queue = new Queue<T>(capacity);
        }

        public void Enqueue(T item)
        {
            lock (syncRoot)
            {
                while (queue.Count >= capacity)
                {
                    queue.Dequeue();
                }
                queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Takes the oldest item; returns false, with item set to its default, when the queue is
        /// empty.
        /// </summary>
        public bool Dequeue(out T item)
        {
            lock (syncRoot)
            {
                if (queue.Count == 0)
                {
                    item = default(T);
                    return false;
                }
                item = queue.Dequeue();
                return true;
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                queue.Clear();
            }
        }
    }
}
