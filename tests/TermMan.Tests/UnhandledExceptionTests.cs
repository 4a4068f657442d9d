/*
 * Tests a MultiWriter target that throws and a MultiReader source that fails, with
 * ProcessUtil.UnhandledExceptionsTerminateProcess set to false so that the exception is traced and
 * the process goes on. Each test sends the class's trace source into a StringWriter and checks
 * that log. The finally blocks restore the setting because it is process-wide and would otherwise
 * carry over to other tests.
 */
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.TermMan.Tests {
    /// <summary>
    /// The tests that set ProcessUtil.UnhandledExceptionsTerminateProcess.
    /// </summary>
    public class UnhandledExceptionTests {
        private static TraceSource TraceTo(TextWriter log) {
            var trace = new TraceSource("TermManTest", SourceLevels.All);
            trace.Listeners.Add(new TextWriterTraceListener(log));
            return trace;
        }

        [Fact]
        public void ThrowingTargetIsTracedAndLaterTextStillArrives() {
            var log = new StringWriter();
            var trace = TraceTo(log);
            MultiWriter.SetTraceSource(trace);
            var thrown = false;
            var good = new StringWriter();
            var flaky = new HookedWriter(() => {
                if (!thrown) {
                    thrown = true;
                    // Only the first write to flaky throws, so "one" never reaches flaky but still
                    // reaches good, and "two" reaches both.
                    throw new IOException("broken target");
                }
            });
            ProcessUtil.UnhandledExceptionsTerminateProcess = false;
            try {
                var writer = new MultiWriter("test", good, flaky);
                writer.Write("one");
                Assert.True(writer.WaitForOutputToBeWritten(5000));
                writer.Write("two");
                Assert.True(writer.WaitForOutputToBeWritten(5000));
                // Flush makes the listener hand its text to log before log is checked.
                trace.Flush();
                Assert.Contains("Error", log.ToString());
                Assert.Contains("broken target", log.ToString());
                Assert.Equal("onetwo", good.ToString());
                Assert.Equal("two", flaky.ToString());
            }
            finally {
                ProcessUtil.UnhandledExceptionsTerminateProcess = true;
            }
        }

        [Fact]
        public void DisposedWriterAndFailingSourceEndTheirThreads() {
            StringWriter writerLog = new StringWriter(), readerLog = new StringWriter();
            MultiWriter.SetTraceSource(TraceTo(writerLog));
            MultiReader.SetTraceSource(TraceTo(readerLog));
            ManualResetEvent writing = new ManualResetEvent(false), gate = new ManualResetEvent(false);
            ProcessUtil.UnhandledExceptionsTerminateProcess = false;
            try {
                var writer = new MultiWriter("test", new HookedWriter(() => {
                    writing.Set();
                    gate.WaitOne();
                }));
                writer.Write("x");
                // Waiting on writing ensures the target is in the middle of a write when Dispose
                // runs; gate then releases that write.
                Assert.True(writing.WaitOne(5000));
                writer.Dispose();
                gate.Set();
                var closed = new StringReader("abc");
                closed.Dispose();
                // No read is made here, yet the reader log must show one unhandled exception, so
                // the disposed source is read without any call from the test.
                new MultiReader(closed);
                Thread.Sleep(500);
                // The disposed writer must log no unhandled exception and the failing source
                // exactly one; the 500 ms sleep gives both time to finish.
                Assert.Equal(0, Regex.Matches(writerLog.ToString(), "Unhandled exception").Count);
                Assert.Equal(1, Regex.Matches(readerLog.ToString(), "Unhandled exception").Count);
            }
            finally {
                ProcessUtil.UnhandledExceptionsTerminateProcess = true;
            }
        }
    }
}
