using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib {
    /// <summary>
    /// Keeps every thread that is added, each once; null stands for the calling thread.
    /// </summary>
    public static class ThreadManager {
        private static readonly HashSet<Thread> s_threads = new HashSet<Thread>();

        public static void Add(Thread thread) {
            lock (s_threads) {
                s_threads.Add(thread ?? Thread.CurrentThread);
            }
        }
    }
}
