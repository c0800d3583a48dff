/*
 * A concurrent queue capped at Size items: each Enqueue through this type adds the item and then,
 * under a lock, drops the oldest items until Count is at most Size, so with Size 3 a fourth item
 * evicts the first.
 */
using System.Collections.Concurrent;

namespace Detect3D.Optimization
{
    internal class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        internal int Size { get; private set; }
        private readonly object syncObject = new object();

        internal FixedSizedQueue(int size)
        {
            Size = size;
        }

        internal new void Enqueue(T obj)
        {
            base.Enqueue(obj);
            lock (syncObject)
            {
                while (base.Count > Size)
                {
                    T outObj;
                    TryDequeue(out outObj);
                }
            }
        }
    }
}
