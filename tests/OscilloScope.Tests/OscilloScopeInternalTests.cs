/*
 * Checks the single register write that OscilloScopeInternal.SetChannel makes, through a client
 * that records writes.
 */
using CyleMex.OscilloScope;
using CyleMex.OscilloScope.Common;
using CyleMex.OscilloScope.Model;
using System;
using System.Collections.Generic;
using Xunit;

namespace CyleMex.Tests
{
    public class OscilloScopeInternalTests
    {
        /// <summary>
        /// Only WriteAddressValue is recorded; every other member throws NotSupportedException, so
        /// the test fails if SetChannel reads anything or uses a block or 32-bit write.
        /// </summary>
        private class RecordingClient : IOscilloScopeClient
        {
            public readonly List<Tuple<ushort, ushort>> Writes = new List<Tuple<ushort, ushort>>();

            public bool IsConnected => true;
            public bool IsOnline => true;

            public uint WriteAddressValue(ushort address, ushort value, int axisIndex = 0)
            {
                Writes.Add(Tuple.Create(address, value));
                return 0;
            }

            public ushort ReadAddressValue(ushort address, int axisIndex = 0) => throw new NotSupportedException();
            public uint WriteAddressValue32Bit(ushort address, uint value, int axisIndex = 0) => throw new NotSupportedException();
            public uint ReadAddressValue32Bit(ushort address, int axisIndex = 0) => throw new NotSupportedException();
            public uint WriteDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0) => throw new NotSupportedException();
            public uint ReadDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0) => throw new NotSupportedException();
            public uint WriteAndReadDataBlock(ushort writeAddress, int writeAddressCount, byte[] writeBuffer, ushort readAddress, int readAddressCount, byte[] readBuffer, int axisIndex = 0) => throw new NotSupportedException();
        }

        [Fact]
        public void SetChannel_WritesFunction32BitFlagAndAxis_AndNothingWithoutAnAxis()
        {
            var client = new RecordingClient();
            var scope = new OscilloScopeInternal(new DriverInfo { AxisCount = 2 }, client);

            scope.SetChannel(1, 5, true, 1);
            // Axis -2 is expected to produce no write at all.
            scope.SetChannel(0, 5, false, -2);

            // Channel 1 goes to 0x9E01; the value 0x9005 holds function 5 in the low 12 bits and
            // 0x8000 for the 32-bit flag, which leaves 0x1000 for axis 1.
            Assert.Equal(new[] { Tuple.Create((ushort)0x9E01, (ushort)0x9005) }, client.Writes);
        }
    }
}
