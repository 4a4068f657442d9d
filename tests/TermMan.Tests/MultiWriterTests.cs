/*
 * Checks MultiWriter through its targets' contents: which targets receive text as they are added,
 * removed and replaced, that a reused caller buffer arrives intact, and that
 * WaitForOutputToBeWritten returns true only once the targets hold the text.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace PRIRORA.TermMan.Tests {
    public class MultiWriterTests {
        [Fact]
        public void TextReachesTheTargetsListedAtEachStep() {
            StringWriter a = new StringWriter(), b = new StringWriter();
            StringWriter c = new StringWriter(), d = new StringWriter();
            var writer = new MultiWriter("test", a, b);
            void WriteAndWait(string text) {
                writer.Write(text);
                Assert.True(writer.WaitForOutputToBeWritten(5000));
            }
            WriteAndWait("1");
            writer.AddWriter(c);
            WriteAndWait("2");
            writer.RemoveWriter(a);
            WriteAndWait("3");
            writer.ReplaceWriter(b, d);
            WriteAndWait("4");
            // Trace: a gets "1" and "2" before it is removed; b gets "1", "2" and "3" before d
            // replaces it; c joins before "2"; d gets only "4".
            Assert.Equal(new[] { "12", "123", "234", "4" },
                new[] { a.ToString(), b.ToString(), c.ToString(), d.ToString() });
        }

        [Fact]
        public void ReusedBufferIsCopiedBeforeTheCallerChangesIt() {
            const string text = "The quick brown fox jumps over the lazy dog";
            var target = new StringWriter();
            var writer = new MultiWriter("test", target);
            var source = new StringReader(text);
            var buf = new char[4];
            int n;
            // Each Read overwrites buf, so the text arrives whole only if every chunk leaves buf
            // before the next Read; the 43-character text takes eleven reads, the last of three
            // characters.
            while ((n = source.Read(buf, 0, 4)) > 0) {
                writer.Write(buf, 0, n);
            }
            Assert.True(writer.WaitForOutputToBeWritten(5000));
            Assert.Equal(text, target.ToString());
        }

        [Fact]
        public void WaitReturnsTrueOnlyWhenTheTargetsHoldTheText() {
            var slow = new HookedWriter(() => Thread.Sleep(300));
            var writer = new MultiWriter("test", slow);
            writer.Write("abc");
            Assert.True(writer.WaitForOutputToBeWritten(5000));
            Assert.Equal("abc", slow.ToString());

            var gate = new ManualResetEvent(false);
            var blocked = new MultiWriter("test", new HookedWriter(() => gate.WaitOne()));
            blocked.Write("x");
            // The target blocks until gate is set, so a 300 ms wait must fail; after Set the same
            // write completes and the wait succeeds.
            Assert.False(blocked.WaitForOutputToBeWritten(300));
            gate.Set();
            Assert.True(blocked.WaitForOutputToBeWritten(5000));
        }
    }
}
