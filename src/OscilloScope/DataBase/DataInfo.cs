/*
 * Holds one channel's samples: Index is the channel number, and Data maps each history number to
 * that channel's point values in order. [Serializable] lets BinaryFormatter store it inside a
 * DbModel.
 */
namespace CyleMex.OscilloScope.DataBase
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class DataInfo
    {
        public DataInfo()
        {
        }

        public DataInfo(int index, Dictionary<int, List<int>> data)
        {
            Index = index;
            Data = data;
        }

        public int Index { get; set; }

        public Dictionary<int, List<int>> Data { get; set; }
    }
}
