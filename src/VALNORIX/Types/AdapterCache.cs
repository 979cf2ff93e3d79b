using System;
using System.Collections.Generic;
using System.Linq;
using BMS_B7;

namespace VALNORIX.Types
{
    /// <summary>
    /// The adapters shown in the main window, in view order (AdapterInfo.CompareTo), at most
    /// limit of them. Entries that compare equal keep the order they were added in, USB before
    /// network.
    /// </summary>
    public class AdapterCache
    {
        readonly int limit;
        List<AdapterInfo> list = new List<AdapterInfo>();

        public AdapterCache(int limit)
        {
            this.limit = limit;
        }

        /// <summary>
        /// Holds both lists together, sorted, and keeps the first limit entries.
        /// </summary>
        public AdapterCache(int limit, AdapterInfo[] usbInfos, AdapterInfo[] netInfos)
            : this(limit)
        {
            list.AddRange(usbInfos);
            list.AddRange(netInfos);
            Sort();
        }

        public int Count
        {
            get { return list.Count; }
        }

        public AdapterInfo this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// Gets the entry with this host name, or null when there is none. Setting replaces the
        /// entry with this host name; when there is none the cache is left as it is.
        /// </summary>
        public AdapterInfo this[string hostName]
        {
            get
            {
                int i = list.FindIndex(ai => ai.hostName == hostName);
                return i < 0 ? null : list[i];
            }
            set
            {
                int i = list.FindIndex(ai => ai.hostName == hostName);
                if (i >= 0)
                {
                    list[i] = value;
                }
            }
        }

        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Sorts into view order (a stable sort) and drops the entries beyond limit.
        /// </summary>
        public void Sort()
        {
            list = list.OrderBy(ai => ai).Take(limit).ToList();
        }
    }
}
