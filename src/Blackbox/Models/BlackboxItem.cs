/*
 * Holds one blackbox record as plain settable properties: the sample cycle and its precision, the
 * data cover, trigger and error codes with their remark strings, the trigger source, level, edge
 * and position, and the captured data as a jagged int array.
 */
using System.Collections.Generic;
using CyleMex.Blackbox.ViewModel;

namespace CyleMex.Blackbox.Models
{
    public class BlackboxItem
    {
        public BlackboxItem()
        {
        }

        /// <summary>
        /// Copies every argument straight into the matching property with no checks, so null
        /// strings, a null data set or out-of-range codes are kept as given.
        /// </summary>
        public BlackboxItem(
            double cycle,
            int cyclePrecision,
            int dataCoverMode,
            int triggerMode,
            int errorCode,
            int source,
            int level,
            int edge,
            int position,
            int[][] dataSet,
            string dataCoverModeRemark,
            string triggerModeRemark,
            string sourceRemark,
            string edgeRemark)
        {
            Cycle = cycle;
            CyclePrecision = cyclePrecision;
            DataCoverMode = dataCoverMode;
            TriggerMode = triggerMode;
            ErrorCode = errorCode;
            Source = source;
            Level = level;
            Edge = edge;
            Position = position;
            // Arrays are reference types, so this stores the caller's array itself rather than a
            // copy, and later changes to it show through DataSet.
            DataSet = dataSet;

            // Each remark is stored beside its numeric code, and nothing here checks that the two
            // agree.
            DataCoverModeRemark = dataCoverModeRemark;
            TriggerModeRemark = triggerModeRemark;
            SourceRemark = sourceRemark;
            EdgeRemark = edgeRemark;
        }

        /// <summary>
        /// Cycle property.
        /// Get or set sample cycle.
        /// </summary>
        public double Cycle { get; set; }

        public int CyclePrecision { get; set; }

        /// <summary>
        /// DataCoverMode
        /// </summary>
        public int DataCoverMode { get; set; }
        public string DataCoverModeRemark { get; set; }

        /// <summary>
        /// TriggerMode
        /// </summary>
        public int TriggerMode { get; set; }
        public string TriggerModeRemark { get; set; }

        /// <summary>
        /// ErrorCode
        /// </summary>
        public int ErrorCode { get; set; }

        public int Source { get; set; }
        public string SourceRemark { get; set; }

        public int Level { get; set; }

        public int Edge { get; set; }
        public string EdgeRemark { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// DataSet property.
        /// <para>Get or set blackbox List*.</para>
        /// </summary>
        public int[][] DataSet { get; set; }
    }
}
