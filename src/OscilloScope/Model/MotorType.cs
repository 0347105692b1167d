/*
 * Two motor types, Rot and Lin, fixed at zero and one.
 */
namespace CyleMex.OscilloScope.Model
{
    public enum MotorType
    {
        Rot = 0, Lin = 1
    }
}
