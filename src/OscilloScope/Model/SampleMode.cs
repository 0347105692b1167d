/*
 * Three sample modes that pair single or multiple frames with high or low precision, valued zero
 * to two.
 */
namespace CyleMex.OscilloScope.Model
{
    public enum SampleMode
    {
        SingleFrameWithHighPrecision = 0,
        MultipleFrameWithLowPrecision = 1,
        MultipleFrameWithHighPrecision = 2,
    }
}
