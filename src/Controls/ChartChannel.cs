/*
 * Holds one chart channel's display settings and a bounded stack of captured sample lists, with
 * the newest at history index 0. Samples stay raw integers, and GetHistoryValue divides them by 10
 * to the power Scale when read. The getters answer an out-of-range history index with an empty
 * list or zero instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace CyleMex.Controls
{
    public class ChartChannel
    {
        private int scale;
        /// <summary>
        /// Inner lists are the callers' own list objects, stored by reference. Clearing them here
        /// also empties lists that were handed to AddPoints or returned by GetHistory.
        /// </summary>
        private readonly List<List<int>> dataCache = new List<List<int>>();
        private double factor = 1;

        public ChartChannel() { }

        public ChartChannel(int index, double range, double offset, Brush brush, bool isHex)
        {
            Index = index;
            Range = range;
            Offset = offset;
            Brush = brush;
            IsHex = isHex;
            Visible = true;
        }

        /// <summary>
        /// Shared by all channels; AddPoints drops the oldest list only when the count equals this
        /// value exactly.
        /// </summary>
        public static int HistoryCountMax { get; set; } = 10;

        public int Index { get; set; }

        public double Range { get; set; }

        public double Offset { get; set; }

        public Brush Brush { get; set; }

        public bool IsHex { get; set; }

        public bool Visible { get; set; }

        public int Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                // Cached so reads only need a division: Scale 2 gives factor 100, and a raw 1234
                // then reads as 12.34.
                factor = Math.Pow(10, scale);
            }
        }

        public int HistoryCount => dataCache.Count;

        public void AddPoint(int value)
        {
            // Appends to the newest history, creating it first when the cache is empty.
            if (dataCache.Count == 0)
            {
                dataCache.Add(new List<int>());
            }
            dataCache[0].Add(value);
        }

        public void AddPoints(List<int> values)
        {
            if (dataCache.Count == HistoryCountMax)
            {
                dataCache.RemoveAt(HistoryCountMax - 1);
            }
            dataCache.Insert(0, values);
        }

        public void RemovePoints(int historyIndex)
        {
            if (dataCache.Count - 1 < historyIndex)
            {
                // History indexes past the end are ignored.
                return;
            }
            dataCache[historyIndex].Clear();
            dataCache.RemoveAt(historyIndex);
        }

        public void Clear()
        {
            foreach (var points in dataCache)
            {
                points.Clear();
            }
            dataCache.Clear();
        }

        public int GetSize()
        {
            int size = 0;
            foreach (var points in dataCache)
            {
                size += points.Count;
            }
            return size;
        }

        public List<int> GetHistory(int index)
        {
            if (index < 0 || index >= HistoryCount)
            {
                return new List<int>();
            }

            return dataCache[index];
        }

        public double GetPointCount(int historyIndex)
        {
            if (historyIndex < 0 || historyIndex >= HistoryCount)
            {
                return 0;
            }

            return dataCache[historyIndex].Count;
        }

        public double GetHistoryValue(int historyIndex, int valueIndex)
        {
            if (historyIndex < 0 || historyIndex >= HistoryCount)
            {
                return 0;
            }

            return dataCache[historyIndex][valueIndex] / factor;
        }
    }
}
