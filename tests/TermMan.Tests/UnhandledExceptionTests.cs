using System.Diagnostics;
using System.IO;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.TermMan.Tests {
    /// <summary>
    /// The tests that set ProcessUtil.UnhandledExceptionsTerminateProcess.
    /// </summary>
    public class UnhandledExceptionTests {
        [Fact]
        public void ThrowingTargetIsTracedAndLaterTextStillArrives() {
            var log = new StringWriter();
            var trace = new TraceSource("MultiWriterTest", SourceLevels.All);
            trace.Listeners.Add(new TextWriterTraceListener(log));
            MultiWriter.SetTraceSource(trace);
            var thrown = false;
            var good = new StringWriter();
            var flaky = new HookedWriter(() => {
                if (!thrown) {
                    thrown = true;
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
    }
}
