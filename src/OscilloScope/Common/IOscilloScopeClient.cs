/*
 * Client contract that reports connection and online state and reads or writes 16-bit and 32-bit
 * values at ushort addresses. It also moves blocks of data through caller-supplied byte buffers,
 * including a combined write and read call.
 */
namespace CyleMex.OscilloScope.Common
{
    public interface IOscilloScopeClient
    {
        bool IsConnected { get; }
        bool IsOnline { get; }

        /// <summary>
        /// Every call takes an axis index that defaults to zero. C# takes a default value from the
        /// type the call is made through, so callers using this interface get zero whatever an
        /// implementation declares.
        /// </summary>
        uint WriteAddressValue(ushort address, ushort value, int axisIndex = 0);
        ushort ReadAddressValue(ushort address, int axisIndex = 0);
        uint WriteAddressValue32Bit(ushort address, uint value, int axisIndex = 0);
        uint ReadAddressValue32Bit(ushort address, int axisIndex = 0);
        uint WriteDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0);
        uint ReadDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0);
        uint WriteAndReadDataBlock(ushort writeAddress, int writeAddressCount, byte[] writeBuffer, ushort readAddress, int readAddressCount, byte[] readBuffer, int axisIndex = 0);
    }
}
