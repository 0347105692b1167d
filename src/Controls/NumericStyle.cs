/*
 * Three numeric styles with explicit values zero, one and two.
 */
namespace CyleMex.Controls
{
    public enum NumericStyle
    {
		Float = 0, HexNumber = 1, Integer = 2
	}
}
