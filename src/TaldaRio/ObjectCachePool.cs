using System;
using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// Keeps up to a fixed number of released objects for reuse; creates new ones when empty.
    /// </summary>
    public class ObjectCachePool<T> where T : class
    {
        private readonly Stack<T> cache = new Stack<T>();
        private readonly int capacity;
        private readonly Func<T> create;

        public ObjectCachePool(int capacity, Func<T> create)
        {
            this.capacity = capacity;
            this.create = create;
        }

        public T GetInstance()
        {
            lock (cache)
            {
                if (cache.Count > 0)
                    return cache.Pop();
            }
            return create();
        }

        public void Release(T obj)
        {
            lock (cache)
            {
                if (cache.Count < capacity)
                    cache.Push(obj);
            }
        }
    }
}
