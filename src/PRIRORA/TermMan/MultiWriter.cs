/*
 * Broadcasts written text to a changeable list of target writers from one background thread. Write
 * copies the characters into a pooled message, counts it as pending and queues it. The writer
 * thread takes messages in order, writes and flushes each to every target under the list lock,
 * then lowers the pending count and returns the message to the pool. WaitForOutputToBeWritten
 * polls that count, so callers can wait until everything queued has reached the targets. Targets
 * can be added, removed or replaced while the thread runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan {
    public class MultiWriter : TextWriter {
        private static TraceSource s_trace;
        private readonly MemoryPool<Message> m_pool = new MemoryPool<Message>();
        private readonly List<TextWriter> m_outputTargets = new List<TextWriter>();

        private readonly BlockingCollection<Message> m_queue = new
            BlockingCollection<Message>();
        /// <summary>
        /// Messages queued but not yet through the writer thread; raised in Write before queueing,
        /// lowered after the targets.
        /// </summary>
        private int m_pending;
        private volatile bool m_disposed;

        public MultiWriter(
            string name, params TextWriter[] targets) {
            m_outputTargets.AddRange(targets);
            var th = new Thread(WriteThread) { Name = name, IsBackground = true };
            th.Start();
            ThreadManager.Add(th);
        }

        public static void SetTraceSource(TraceSource traceSource) {
            s_trace = traceSource;
        }

        /// <summary>
        /// Polls every 100 ms; with timeoutMs 250 and output still pending, it checks at about 0,
        /// 100, 200 and 300 ms, then returns false. The int subtraction stays correct when
        /// TickCount wraps.
        /// </summary>
        public bool WaitForOutputToBeWritten(int timeoutMs) {
            var initialTickCount = Environment.TickCount;
            // A message counts as pending until the writer thread has written it to every target.
            while (Volatile.Read(ref m_pending) > 0 &&
                Environment.TickCount - initialTickCount < timeoutMs) {
                Thread.Sleep(100);
            }
            return Volatile.Read(ref m_pending) == 0;
        }

        private void WriteThread() {
            ThreadManager.Add(null);
            while (true) {
                try {
                    Message msg = m_queue.Take();
                    try {
                        // Holding the lock through the writes makes AddWriter, RemoveWriter and
                        // ReplaceWriter wait for the current message; a target added mid-stream
                        // gets only later messages.
                        lock (m_outputTargets) {
                            foreach (TextWriter outputTarget in m_outputTargets) {
                                // A target that throws stops the remaining targets from getting
                                // this message; the exception reaches the outer catch.
                                outputTarget.Write(msg.Buf, msg.Index, msg.Count);
                                outputTarget.Flush();
                            }
                        }
                    }
                    finally {
                        // A message whose write threw counts as done too.
                        Interlocked.Decrement(ref m_pending);
                    }
                    // Dropping the buffer reference before pooling stops the pooled message from
                    // keeping its copy of the characters alive.
                    msg.Clear();
                    m_pool.Free(msg);
                }
                catch (Exception exception) {
                    // Once the writer is disposed, its queue fails every Take: the thread ends.
                    if (m_disposed) {
                        return;
                    }
                    s_trace?.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}",
                        exception);
                    // Otherwise the loop goes on with the next message.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                }
            }
        }

        public void AddWriter(TextWriter target) {
            lock (m_outputTargets) {
                m_outputTargets.Add(target);
            }
        }

        public void RemoveWriter(TextWriter target) {
            lock (m_outputTargets) {
                // Removes only the first occurrence; a writer added twice received each message
                // twice.
                m_outputTargets.Remove(target);
            }
        }

        public void ReplaceWriter(TextWriter existing, TextWriter replacement) {
            lock (m_outputTargets) {
                int index = m_outputTargets.IndexOf(existing);
                if (index >= 0) {
                    // Replacement keeps the target's position; an unknown writer leaves the list
                    // unchanged.
                    m_outputTargets[index] = replacement;
                }
            }
        }

        /// <summary>
        /// AsSpan rejects an index and count outside the buffer by throwing, before anything is
        /// counted or queued.
        /// </summary>
        public override void Write(char[] buffer, int index, int count) {
            Message msg = m_pool.Get();
            // The characters are copied, so the caller may reuse its buffer at once.
            msg.Buf = buffer.AsSpan(index, count).ToArray();
            msg.Index = 0;
            msg.Count = count;
            Interlocked.Increment(ref m_pending);
            m_queue.Add(msg);
        }

        public override void Write(char value) {
            // Each single character becomes its own message, costing one queue entry and one flush
            // per target.
            Write(new[] { value }, 0, 1);
        }

        public override Encoding Encoding {
            get {
                lock (m_outputTargets) {
                    // The first target decides the encoding; with no targets the indexer throws.
                    return m_outputTargets[0].Encoding;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                // Set before CompleteAdding, so the writer thread's catch already sees it when
                // Take fails.
                m_disposed = true;
                // Wakes the writer thread if it waits in Take.
                m_queue?.CompleteAdding();
                m_queue?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Reused through the pool; Index is always 0 because Write copies only the requested
        /// characters.
        /// </summary>
        private class Message {
            public char[] Buf { get; set; }
            public int Index { get; set; }
            public int Count { get; set; }

            public void Clear() {
                Buf = null;
                Index = 0;
                Count = 0;
            }
        }
    }
}
