/*
 * Four function types with explicit values zero through three.
 */
namespace CyleMex.OscilloScope.Model
{
    public enum FunctionType
    {
        Standard = 0, Bus = 1, Custom = 2, Digital = 3
    }
}
