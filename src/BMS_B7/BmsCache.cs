/*
 * Caches values of type T per host name and channel, evicting in insertion order once more than
 * the limit (capped at 256) are held. A dictionary holds the values and a queue holds the key
 * order. The public methods join name and channel with a tab into one key, so "A" and 3 give
 * "A\t3", then call the private key-based helpers.
 */
using System.Collections.Generic;

namespace BMS_B7
{
	public class BmsCache<T>
	{
		private Queue<string> que;      // キューは既存のキーの入れ替えに非常に時間がかかるようだ
		private Dictionary<string, T> cacheDic;
		private int cacheCount = 0;
		private int limitCount;

		public BmsCache(int limit)
		{
			if(limit > 256) { limit = 256; }
			limitCount = limit;
			que = new Queue<string>(limitCount);
			cacheDic = new Dictionary<string, T>(limitCount);
			cacheCount = 0;
		}

		public int LimitCount { get { return limitCount; } }
		public int CacheCount { get { return cacheCount; } }

		public void Clear()
		{
			que.Clear();
			cacheDic.Clear();
			cacheCount = 0;
		}

		public T GetCache(string hname, int ch)
		{
			var key = string.Format("{0}\t{1}", hname, ch);
			return GetCache(key);
		}

		public void Add(string hname, int ch, T t)
		{
			var key = string.Format("{0}\t{1}", hname, ch);
			if(cacheDic.ContainsKey(key)) { Remove(key); }
			Add(key, t);
		}

		public void Remove(string hname, int ch)
		{
			var key = string.Format("{0}\t{1}", hname, ch);
			if(cacheDic.ContainsKey(key)) {
				Remove(key);
			}
		}

		private void Add(string key, T t)
		{
			cacheDic[key] = t;
			que.Enqueue(key);
			cacheCount++;
			while(cacheCount > limitCount) {Remove();}
		}

		private T GetCache(string key)
		{
			if(!cacheDic.ContainsKey(key)) { return default(T); }
			return cacheDic[key];
		}

		private void Remove()
		{
			if(que.Count == 0) {
				cacheDic.Clear();
				cacheCount = 0;
				return;
			}

			var key = que.Dequeue();
			cacheDic.Remove(key);
			cacheCount--;
		}

		/// <summary>
		/// Drops the key from both collections by rebuilding the queue and recounting cacheCount
		/// from it, so a re-added key moves to the back of the eviction order.
		/// </summary>
		private void Remove(string key)
		{
			cacheDic.Remove(key);
			cacheCount = 0;
			if(que.Count == 0) {
				cacheDic.Clear();
				return;
			}

			var wk = que;
			que = new Queue<string>(limitCount);
			foreach(var qk in wk) {
				if(qk != key) {
					que.Enqueue(qk);
					cacheCount++;
				}
			}
		}
	}
}
