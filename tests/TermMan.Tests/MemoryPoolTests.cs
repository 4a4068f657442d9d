/*
 * Checks that MemoryPool.Get hands back the item just freed, and a new instance once the pool
 * holds nothing.
 */
using System.Collections.Generic;
using Xunit;

namespace PRIRORA.TermMan.Tests {
    public class MemoryPoolTests {
        [Fact]
        public void GetHandsBackAFreedItemElseANewOne() {
            var pool = new MemoryPool<List<int>>();
            var item = pool.Get();
            Assert.NotNull(item);
            pool.Free(item);
            Assert.Same(item, pool.Get());
            Assert.NotSame(item, pool.Get());
        }
    }
}
