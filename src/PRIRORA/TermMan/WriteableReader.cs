using System;
using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// A single-consumer ring buffer: the semaphore count equals the number of unread characters.
    /// </summary>
    public class WriteableReader : TextReader {
        /// <summary>
        /// Byte heads wrap from 255 to 0, matching the 256-slot array with no modulo. More than 256
        /// unread characters overwrite the oldest ones.
        /// </summary>
        private byte m_wrHead;
        private byte m_rdHead;
        private readonly char[] m_chrArr = new char[256];
        private readonly Semaphore m_signalCharReady = new Semaphore(0, Int32.MaxValue);

        public WriteableReader() {
        }

        public void Push(char chr) {
            m_chrArr[m_wrHead++] = chr;
            m_signalCharReady.Release();
        }

        public override int Peek() {
            // Does not wait for data, so with nothing pushed it returns whatever the slot already
            // holds.
            return m_chrArr[m_rdHead];
        }

        public override int Read() {
            m_signalCharReady.WaitOne();
            return m_chrArr[m_rdHead++];
        }

        protected override  void Dispose(bool disposing) {
            if (disposing) {
                m_signalCharReady?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
