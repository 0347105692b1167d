/*
 * Answers every IOscilloScopeClient call with fixed values: both status flags are false, and every
 * read and write returns 0 without any I/O. The block reads leave the caller's buffers as they
 * were.
 */
using CyleMex.OscilloScope.Common;

namespace CyleMex.OscilloScope
{
    /// <summary>
    /// The client of a scope opened from a file: no drive behind it.
    /// </summary>
    public class MockClient : IOscilloScopeClient
    {
        public bool IsConnected => false;

        public bool IsOnline => false;

        public uint WriteAddressValue(ushort address, ushort value, int axisIndex = 0)
        {
            return 0;
        }

        public ushort ReadAddressValue(ushort address, int axisIndex = 0)
        {
            return 0;
        }

        public uint WriteAddressValue32Bit(ushort address, uint value, int axisIndex = 0)
        {
            return 0;
        }

        public uint ReadAddressValue32Bit(ushort address, int axisIndex = 0)
        {
            return 0;
        }

        /// <summary>
        /// No data is sent or received; for writes and reads alike, the returned 0 is the only
        /// result.
        /// </summary>
        public uint WriteDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0)
        {
            return 0;
        }

        public uint ReadDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0)
        {
            return 0;
        }

        public uint WriteAndReadDataBlock(ushort writeAddress, int writeAddressCount, byte[] writeBuffer, ushort readAddress, int readAddressCount, byte[] readBuffer, int axisIndex = 0)
        {
            return 0;
        }
    }
}
