using System.Collections.Generic;

namespace TaldaRio
{
    /// <summary>
    /// Two queues in one: items enqueued with priority leave before all the normal ones.
    /// </summary>
    public class QueueDouble<T>
    {
        private readonly Queue<T> priority = new Queue<T>();
        private readonly Queue<T> normal = new Queue<T>();

        public int Count { get { return priority.Count + normal.Count; } }

        public void Enqueue(T item, bool isPriority)
        {
            (isPriority ? priority : normal).Enqueue(item);
        }

        public T Dequeue()
        {
            return priority.Count > 0 ? priority.Dequeue() : normal.Dequeue();
        }

        public T Peek()
        {
            return priority.Count > 0 ? priority.Peek() : normal.Peek();
        }

        public void Clear()
        {
            priority.Clear();
            normal.Clear();
        }
    }

    /// <summary>
    /// Queue that drops its oldest items beyond a fixed size.
    /// </summary>
    public class FixedSizedQueue<T> : Queue<T>
    {
        public int Size { get; private set; }

        public FixedSizedQueue(int size)
        {
            Size = size;
        }

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (Count > Size)
                Dequeue();
        }
    }
}
