/*
 * Two enumerations: the chart refresh operations, covering clear, scroll, refresh, zoom and X or Y
 * location changes, plus an In/Out direction.
 */
namespace CyleMex.Controls.Chart
{
    public enum ChartRefreshOperation
    {
        Clear,
        Scroll,
        Refresh,
        ZoomIn,
        ZoomOut,
        LocationXChanged,
        LocationYChanged,
    }

    public enum Direction
    {
        In,
        Out,
    }
}
