/*
 * Two user kinds, Common at zero and Admin at one.
 */
namespace CyleMex.OscilloScope.Model
{
    public enum User
    {
        Common = 0, Admin = 1
    }
}
