/*
 * Checks CalculateINPTime: counting starts at the first sample after the last nonzero velocity and
 * ends at the first sample from which the error stays at or below the threshold to the end;
 * without such samples the result is -1.
 */
using CyleMex.Data.Dll;
using Xunit;

namespace CyleMex.Tests
{
    public class InteropTests
    {
        [Fact]
        public void CalculateINPTime_CountsFromTheSampleWhereTheVelocityRests()
        {
            int[] velocity = { 5, 3, 0, 2, 0, 0, 0, 0 };
            int[] error = { 90, 60, 40, 20, 12, 8, 3, 1 };

            // Velocity rests from index 4; error 12 there exceeds 10, and 8, 3, 1 follow, so 5 - 4
            // = 1. With threshold 2, the error 2 at index 1 already counts as settled.
            Assert.Equal(1, Interop.CalculateINPTime(velocity, error, 10, 8));
            Assert.Equal(0, Interop.CalculateINPTime(new int[4], new[] { 3, 2, 1, 0 }, 10, 4));
            Assert.Equal(1, Interop.CalculateINPTime(new int[4], new[] { 30, 2, 1, 0 }, 2, 4));
        }

        [Fact]
        public void CalculateINPTime_IsNegativeWhenNothingSettles()
        {
            // Error 5 is under 10 but 20 and 30 follow; velocity {0, 1, 2} never comes to rest.
            Assert.Equal(-1, Interop.CalculateINPTime(new[] { 0, 0, 0 }, new[] { 5, 20, 30 }, 10, 3));
            Assert.Equal(-1, Interop.CalculateINPTime(new[] { 0, 1, 2 }, new[] { 0, 0, 0 }, 10, 3));
        }
    }
}
