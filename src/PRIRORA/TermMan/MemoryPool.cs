/*
 * Hands out reused instances from a lock-guarded stack, last freed first, and constructs a new one
 * only when the stack is empty.
 */
using System.Collections.Generic;

namespace PRIRORA.TermMan {
    public class MemoryPool<T> where T : new() {
        private readonly Stack<T> m_items = new Stack<T>();
        private readonly object m_sync = new object();

        public MemoryPool() {
        }

        public T Get() {
            lock (m_sync) {
                if (m_items.Count == 0) {
                    return new T();
                }

                return m_items.Pop();
            }
        }

        /// <summary>
        /// Stores the item as given, without resetting it, checking for duplicates or limiting the
        /// stack's size.
        /// </summary>
        public void Free(T item) {
            lock (m_sync) {
                m_items.Push(item);
            }
        }
    }
}
