/*
 * Tests MultiReader and WriteableReader by reading fixed counts of characters on a worker task, so
 * a read that blocks fails the test after ten seconds instead of hanging it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace PRIRORA.TermMan.Tests {
    public class ReaderTests {
        /// <summary>
        /// Runs a blocking read with a bounded wait.
        /// </summary>
        private static T Within<T>(Func<T> read) {
            var task = Task.Run(read);
            Assert.True(task.Wait(10000), "read timed out");
            return task.Result;
        }

        private static string ReadChars(TextReader reader, int count) {
            return Within(() => {
                var text = new StringBuilder();
                for (var i = 0; i < count; i++) {
                    text.Append((char) reader.Read());
                }
                return text.ToString();
            });
        }

        [Fact]
        public void MultiReaderGivesEverySourceWholeAndInOrder() {
            var first = string.Concat(Enumerable.Range(0, 20000).Select(i => (char) ('a' + i % 26)));
            var second = string.Concat(Enumerable.Range(0, 20000).Select(i => (char) ('0' + i % 10)));
            var reader = new MultiReader(new StringReader(first), new StringReader(second));
            var text = ReadChars(reader, first.Length + second.Length);
            // One source holds only letters and the other only digits, so filtering by kind
            // recovers each one; this checks each source's order and completeness without fixing
            // how the two interleave.
            Assert.Equal(first, string.Concat(text.Where(char.IsLetter)));
            Assert.Equal(second, string.Concat(text.Where(char.IsDigit)));
            // -1 after all 40000 characters shows that both sources are used up.
            Assert.Equal(-1, reader.Peek());
        }

        [Fact]
        public void WriteableReaderGivesPushedCharactersAndLinesInOrder() {
            // 'A' + i % 58 runs from 'A' to 'z', including the six punctuation characters between
            // 'Z' and 'a', and never yields a newline, so the later ReadLine sees only the pushed
            // line.
            var text = string.Concat(Enumerable.Range(0, 1000).Select(i => (char) ('A' + i % 58)));
            var reader = new WriteableReader();
            Task.Run(() => {
                foreach (var chr in text + "a line\n") {
                    reader.Push(chr);
                }
            });
            Assert.Equal(text, ReadChars(reader, text.Length));
            Assert.Equal("a line", Within(reader.ReadLine));
        }

        [Fact]
        public void PeekGivesTheNextCharacterWithoutTakingIt() {
            var reader = new WriteableReader();
            // This Peek is called directly, not through Within, so on an empty reader it must
            // return -1 at once.
            Assert.Equal(-1, reader.Peek());
            reader.Push('x');
            Assert.Equal('x', reader.Peek());
            Assert.Equal('x', reader.Read());
            Assert.Equal(-1, reader.Peek());
        }
    }
}
