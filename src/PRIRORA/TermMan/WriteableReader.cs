using System;
using System.IO;
using System.Threading;

namespace PRIRORA.TermMan
{
    /// <summary>
    /// A single-consumer ring buffer: the semaphore count equals the number of unread characters.
    /// A second semaphore counts the free slots, and Push is safe for several writers.
    /// </summary>
    public class WriteableReader : TextReader {
        /// <summary>
        /// Byte heads wrap from 255 to 0, matching the 256-slot array with no modulo. More than 256
        /// unread characters make Push wait.
        /// </summary>
        private byte m_wrHead;
        private byte m_rdHead;
        private readonly char[] m_chrArr = new char[256];
        private readonly Semaphore m_signalCharReady = new Semaphore(0, Int32.MaxValue);
        private readonly Semaphore m_signalSlotFree = new Semaphore(256, 256);

        public WriteableReader() {
        }

        public void Push(char chr) {
            m_signalSlotFree.WaitOne();
            lock (m_chrArr) {
                m_chrArr[m_wrHead++] = chr;
            }
            m_signalCharReady.Release();
        }

        public override int Peek() {
            // Does not wait for data: -1 when nothing is unread.
            if (!m_signalCharReady.WaitOne(0)) {
                return -1;
            }
            m_signalCharReady.Release();
            return m_chrArr[m_rdHead];
        }

        public override int Read() {
            m_signalCharReady.WaitOne();
            var chr = m_chrArr[m_rdHead++];
            m_signalSlotFree.Release();
            return chr;
        }

        protected override  void Dispose(bool disposing) {
            if (disposing) {
                m_signalCharReady?.Dispose();
                m_signalSlotFree?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
