using Xunit;

namespace PageLiftLib7.Tests
{
    public unsafe class MemoryTests
    {
        [Fact]
        public void DeletedBlocksAreHandedOutAgainAndAnImpossibleSizeGivesNull()
        {
            // One process runs many detections: a deleted block serves the next @new of its size.
            // (A size no other test asks for, as the tests run side by side.)
            void* first = Module1.@new(200000000U);
            Assert.True(first != null && (long) first < int.MaxValue);
            Module1.delete(first);
            void* second = Module1.@new(190000000U);
            Assert.True(first == second);
            Module1.delete(second);

            // The size Module1 asks for when its byte count overflows.
            Assert.True(Module1.@new(uint.MaxValue) == null);
        }
    }
}
