using System;

namespace CyleMex.Controls.Chart
{
	/// <summary>
    /// ズーム変更時に用いるイベント引数です。
    /// </summary>
    public class ZoomChangedEventArgs : EventArgs
    {
        /// <summary>
        /// オーバーフローいずれかの発動チェック
        /// </summary>
        public Direction Direction { get; set; }

        /// <summary>
        /// Zoomの情報
        /// </summary>
        public ZoomProperty ZoomProperty { get; set; }

        /// <summary>
        /// 生成
        /// </summary>
        public ZoomChangedEventArgs() { }

        /// <summary>
        /// 生成
        /// </summary>
        public ZoomChangedEventArgs(Direction direct, ZoomProperty prop)
        {
            // The parameterless constructor leaves ZoomProperty null, so handlers cannot assume it
            // is set. This one stores both arguments as given, with no null check.
            this.Direction = direct;
            this.ZoomProperty = prop;
        }
    }
}
