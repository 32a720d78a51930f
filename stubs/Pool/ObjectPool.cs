// Stand-in for UnityEngine.Pool.ObjectPool<T>: a stack of released objects handed out again by Get, with the create,
// get, release and destroy callbacks, the collection check and the size limit.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    /// <summary>
    /// This stub has no CountAll, CountActive, CountInactive, Clear or Dispose, which Unity's
    /// ObjectPool&lt;T&gt; provides.
    /// </summary>
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> m_Inactive;
        readonly Func<T> m_Create;
        readonly Action<T> m_OnGet;
        readonly Action<T> m_OnRelease;
        readonly Action<T> m_OnDestroy;
        readonly bool m_CollectionCheck;
        readonly int m_MaxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_Inactive = new Stack<T>(defaultCapacity);
            m_Create = createFunc;
            m_OnGet = actionOnGet;
            m_OnRelease = actionOnRelease;
            m_OnDestroy = actionOnDestroy;
            m_CollectionCheck = collectionCheck;
            m_MaxSize = maxSize;
        }

        public T Get()
        {
            T element = m_Inactive.Count == 0 ? m_Create() : m_Inactive.Pop();
            m_OnGet?.Invoke(element);
            return element;
        }

        public void Release(T element)
        {
            if (m_CollectionCheck && m_Inactive.Count > 0 && m_Inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_OnRelease?.Invoke(element);
            if (m_Inactive.Count < m_MaxSize) m_Inactive.Push(element);
            else m_OnDestroy?.Invoke(element);
        }
    }
}
