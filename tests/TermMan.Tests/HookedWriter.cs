using System;
using System.IO;

namespace PRIRORA.TermMan.Tests {
    /// <summary>
    /// A StringWriter target that runs the given action before each write.
    /// </summary>
    class HookedWriter : StringWriter {
        private readonly Action m_beforeWrite;

        public HookedWriter(Action beforeWrite) {
            m_beforeWrite = beforeWrite;
        }

        public override void Write(char[] buffer, int index, int count) {
            m_beforeWrite();
            base.Write(buffer, index, count);
        }
    }
}
