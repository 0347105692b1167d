/*
 * Checks that SpanStatistics takes max, min, mean and RMS between the cursors.
 */
using System;
using CyleMex.OscilloScope.Model;
using Xunit;

namespace CyleMex.Tests
{
    public class CursorStatisticsTests
    {
        [Fact]
        public void SpanStatistics_TakesTheValuesAtTheCursorsAndMaxMinMeanRmsBetweenThem()
        {
            int[] values = { 700, 100, -300, 400, 0, 900 };

            // The expected numbers match samples 1 to 4 divided by 100, that is 1, -3, 4, 0: max
            // 4, min -3, mean 2/4 = 0.5 and RMS sqrt((1+9+16+0)/4).
            var span = new SpanStatistics(values, 4, 1, 2);

            Assert.Equal(0, span.T1);
            Assert.Equal(1, span.T2);
            Assert.Equal(4, span.Max);
            Assert.Equal(-3, span.Min);
            Assert.Equal(0.5, span.Mean, 10);
            Assert.Equal(Math.Sqrt(26.0 / 4), span.Rms, 10);
        }
    }
}
