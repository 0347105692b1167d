/*
 * Keeps one concurrent FIFO of int values per channel index given to SetChannels, which must run
 * first and replaces all queues after emptying the old ones. Add, GetCount and Remove ignore any
 * index outside that set, giving 0 or false.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace CyleMex.OscilloScope
{
    public class ChannelCache
    {
        /// <summary>
        /// Only the queues are concurrent; the dictionary is not, so SetChannels must not overlap
        /// with Add, GetCount or Remove on other threads.
        /// </summary>
        readonly Dictionary<int, ConcurrentQueue<int>> _cache = new Dictionary<int, ConcurrentQueue<int>>();

        /// <summary>
        /// 设置有效通道数
        /// </summary>
        public void SetChannels(IEnumerable<int> indexArray)
        {
            Clear();
            _cache.Clear();
            // A repeated index just gets one fresh empty queue.
            foreach (var item in indexArray)
            {
                _cache[item] = new ConcurrentQueue<int>();
            }
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        public void Add(int index, int value)
        {
            if (_cache.ContainsKey(index))
            {
                _cache[index].Enqueue(value);
            }
        }

        public int GetCount(int index)
        {
            if (_cache.ContainsKey(index))
            {
                return _cache[index].Count;
            }
            return 0;
        }

        public bool Remove(int index, out int value)
        {
            value = 0;
            if (_cache.ContainsKey(index))
            {
                return _cache[index].TryDequeue(out value);
            }

            return false;
        }

        public void Clear()
        {
            foreach (var item in _cache.Values)
            {
                int value;
                while (item.TryDequeue(out value))
                { }
            }
        }
    }
}
