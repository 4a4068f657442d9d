/*
 * Merges several text readers into one reader. Each source gets its own background thread, which
 * reads one character at a time and pushes it into the inherited ring buffer, where a single
 * consumer reads them. Characters from different sources interleave in arrival order, so text from
 * two sources can mix mid-line. The trace source is static and shared by every instance, so it
 * should be set before any source can fail.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.TermMan {
    public class MultiReader : WriteableReader {
        private static TraceSource s_trace;
        /// <summary>
        /// Threads start at once, so reading may begin before the constructor returns; with no
        /// sources nothing is ever pushed and Read waits forever.
        /// </summary>
        public MultiReader(params TextReader[] sources) {
            foreach (TextReader source in sources) {
                var td = new ThreadData(this, source);
                var thread = new Thread(() => ReadSource(td)) {
                    IsBackground = true,
                    Name = "MultiReader TextReader Combiner"
                };
                ThreadManager.Add(thread);
                thread.Start();
            }
        }

        /// <summary>
        /// Carries the destination and the source into the thread's lambda.
        /// </summary>
        private struct ThreadData {
            public ThreadData(MultiReader dest, TextReader source) {
                Dest = dest;
                Source = source;
            }

            public MultiReader Dest { get; }
            public TextReader Source { get; }
        }

        public static void SetTraceSource(TraceSource traceSource) {
            s_trace = traceSource;
        }

        private void ReadSource(ThreadData td) {
            ThreadManager.Add(null);
            while (true) {
                try {
                    var chr = td.Source.Read();
                    // A source at its end ends its thread; the other sources go on.
                    if (chr < 0) {
                        return;
                    }
                    // Push waits while 256 characters are unread, so a slow consumer stalls every
                    // source thread.
                    td.Dest.Push((char) chr);
                }
                catch (Exception exception) {
                    s_trace?.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}",
                        exception);
                    // When exceptions are not fatal, a failing source's thread logs and ends, as
                    // at the source's end; the other sources go on.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
                        throw;
                    }
                    return;
                }
            }
        }
    }
}
