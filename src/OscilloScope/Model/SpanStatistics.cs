/*
 * Computes every statistic in one pass in the constructor and exposes the results through
 * read-only properties.
 */
using System;
using System.Collections.Generic;

namespace CyleMex.OscilloScope.Model
{
    /// <summary>
    /// The values of a history at two cursors and its max, min, mean and RMS between them.
    /// </summary>
    public class SpanStatistics
    {
        public SpanStatistics(IList<int> values, int index1, int index2, int scale)
        {
            // Raw values are divided by ten to the power of the scale: scale 3 turns 1500 into
            // 1.5.
            double factor = Math.Pow(10, scale);
            // A cursor outside the list reads as 0 rather than throwing.
            T1 = index1 >= 0 && index1 < values.Count ? values[index1] / factor : 0;
            T2 = index2 >= 0 && index2 < values.Count ? values[index2] / factor : 0;

            // The range is clamped to the list: indexes 8 and -3 over 5 values scan 0 to 4. When
            // both indexes lie beyond the end, Max, Min, Mean and Rms stay at 0.
            int start = Math.Max(Math.Min(index1, index2), 0);
            int end = Math.Min(Math.Max(index1, index2), values.Count - 1);
            if (start > end)
            {
                return;
            }

            Max = double.MinValue;
            Min = double.MaxValue;
            double sum = 0, squareSum = 0;
            for (int i = start; i <= end; i++)
            {
                double value = values[i] / factor;
                Max = Math.Max(Max, value);
                Min = Math.Min(Min, value);
                sum += value;
                squareSum += value * value;
            }
            Mean = sum / (end - start + 1);
            Rms = Math.Sqrt(squareSum / (end - start + 1));
        }

        public double T1 { get; }

        public double T2 { get; }

        public double Max { get; }

        public double Min { get; }

        public double Mean { get; }

        public double Rms { get; }
    }
}
