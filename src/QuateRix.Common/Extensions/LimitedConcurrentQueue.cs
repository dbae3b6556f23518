/*
 * Bounds a ConcurrentQueue by dropping the oldest items after each Enqueue; with Size 3, enqueuing
 * 1, 2, 3 and 4 leaves 2, 3 and 4.
 */
using System.Collections.Concurrent;

namespace QuateRix.Common.Extensions
{
    /// <summary>A concurrent queue that keeps the last Size items.</summary>
    public class LimitedConcurrentQueue<T> : ConcurrentQueue<T>
    {
        public LimitedConcurrentQueue(int size)
        {
            Size = size;
        }

        public int Size { get; }

        /// <summary>
        /// This method hides the base Enqueue instead of overriding it, so a call made through a
        /// ConcurrentQueue&lt;T&gt; reference skips the trimming.
        /// </summary>
        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (Count > Size)
            {
                TryDequeue(out _);
            }
        }

        public void Clear()
        {
            while (TryDequeue(out _)) { }
        }
    }
}
