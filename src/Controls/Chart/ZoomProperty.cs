using System.Collections.Generic;

namespace CyleMex.Controls.Chart
{
	/// <summary>
    /// Zoomでの移動量をとるクラス
    /// </summary>
    public class ZoomProperty
    {
        /// <summary>
        /// 現在のポイントの位置
        /// </summary>
        public double LocationX { get; set; }

        /// <summary>
        /// 目盛間隔
        /// </summary>
        public double PointRange { get; set; }

        /// <summary>
        /// 各値軸の幅
        /// </summary>
        public Dictionary<int, double> ValueRanges { get; set; }

        /// <summary>
        /// 値軸の位置
        /// </summary>
        public double LocationY { get; set; }

        /// <summary>
        /// Xの倍率
        /// </summary>
        public double RateX { get; set; }

        /// <summary>
        /// Yの倍率
        /// </summary>
        public double RateY { get; set; }

        /// <summary>
        /// 初期化
        /// </summary>
        public ZoomProperty()
        {
            // Starts empty rather than null, so callers can add a width per value axis without
            // checking first. The public setter can still replace it with null or another
            // dictionary.
            ValueRanges = new Dictionary<int, double>();
        }
    }
}
