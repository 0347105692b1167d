// A stand-in for the servo drive, a device this project does not rebuild: not the real drive.
// It keeps a register table, answers the registers OscilloScopeInternal uses, and computes the
// samples from the channels it was told to sample (odd function numbers a sine, even ones a ramp).
// 0x9E1B counts 125 us ticks (DriverInfo's SingleSamplingRate).
using System;
using System.Collections.Generic;
using System.Linq;
using CyleMex.OscilloScope.Common;

namespace CyleMex.Stubs
{
    public class DriveStandIn : IOscilloScopeClient
    {
        private const int TicksPerMillisecond = 8;
        private readonly Dictionary<ushort, ushort> registers = new Dictionary<ushort, ushort> { { 0x9E1B, 1 }, { 0x9E1D, 0x400 }, { 0x9E58, 0x200 } };
        private byte[] frame = new byte[0];
        private long sampleIndex;
        private int startTick;

        public bool IsConnected => true;

        public bool IsOnline => true;

        public uint WriteAddressValue(ushort address, ushort value, int axisIndex = 0)
        {
            registers[address] = value;
            if (address == 0x9E1A && value == 0x1BBB)
            {
                int count = registers[0x9E1D] * 2 / Math.Max(Points(0, 1).Length, 1);
                frame = Points(sampleIndex, count);
                sampleIndex += count;
            }

            if (address == 0x9E1A)
            {
                registers[0x9E14] = (ushort)(value == 0x1BBB ? 1 : 0);
                startTick = Environment.TickCount;
            }

            return 2;
        }

        public ushort ReadAddressValue(ushort address, int axisIndex = 0)
        {
            if (address == 0x9E2E)
            {
                return DigitalBits(sampleIndex);
            }

            return registers.TryGetValue(address, out ushort value) ? value : (ushort)0;
        }

        public uint WriteAddressValue32Bit(ushort address, uint value, int axisIndex = 0)
        {
            WriteAddressValue(address, (ushort)(value >> 16));
            WriteAddressValue((ushort)(address + 1), (ushort)value);
            return 4;
        }

        public uint ReadAddressValue32Bit(ushort address, int axisIndex = 0)
        {
            return (uint)ReadAddressValue(address) << 16 | ReadAddressValue((ushort)(address + 1));
        }

        public uint WriteDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0)
        {
            for (int i = 0; i < addressCount; i++)
            {
                WriteAddressValue((ushort)(address + i), (ushort)(buffer[2 * i] << 8 | buffer[2 * i + 1]));
            }

            return (uint)addressCount * 2;
        }

        public uint ReadDataBlock(ushort address, int addressCount, byte[] buffer, int axisIndex = 0)
        {
            byte[] data;
            if (address == 0x9E20)
            {
                data = Enumerable.Range(0, addressCount / 2).SelectMany(i => Bytes(Value(ReadAddressValue(ChannelAddress(i)) & 0xFFF, sampleIndex), 4)).ToArray();
                sampleIndex++;
            }
            else if (address >= 0x4000 && address < 0x9E00)
            {
                data = frame.Skip((address - 0x4000) * 2).Take(addressCount * 2).ToArray();
            }
            else
            {
                data = Enumerable.Range(address, addressCount).SelectMany(a => Bytes(ReadAddressValue((ushort)a), 2)).ToArray();
            }

            Array.Copy(data, buffer, data.Length);
            return (uint)data.Length;
        }

        public uint WriteAndReadDataBlock(ushort writeAddress, int writeAddressCount, byte[] writeBuffer, ushort readAddress, int readAddressCount, byte[] readBuffer, int axisIndex = 0)
        {
            WriteDataBlock(writeAddress, writeAddressCount, writeBuffer);
            long position = ReadAddressValue32Bit(0x9E50);
            int pointWords = Math.Max(Points(0, 1).Length / 2, 1);
            long valid = (long)(Environment.TickCount - startTick) * TicksPerMillisecond / Math.Max((int)registers[0x9E1B], 1) * pointWords - position;
            registers[0x9E54] = (ushort)Math.Min(valid, 0xFFFE);
            if (readAddress == 0x4000)
            {
                if (valid < readAddressCount)
                {
                    return 0;
                }

                frame = Points(position / pointWords, readAddressCount / pointWords);
            }

            return ReadDataBlock(readAddress, readAddressCount, readBuffer);
        }

        private static ushort ChannelAddress(int channelIndex)
        {
            return channelIndex < 4 ? (ushort)(0x9E00 + channelIndex) : (ushort)(0x9E15 + channelIndex - 4);
        }

        private IEnumerable<ushort> Setups(IEnumerable<int> addresses)
        {
            return addresses.Select(a => (ushort)a).TakeWhile(registers.ContainsKey).Select(a => registers[a]);
        }

        private byte[] Points(long first, int count)
        {
            var bytes = new List<byte>();
            for (long n = first; n < first + count; n++)
            {
                foreach (ushort setup in Setups(Enumerable.Range(0, 9).Select(i => (int)ChannelAddress(i))).Where(s => (s & 0xFFF) > 0))
                {
                    bytes.AddRange(Bytes(Value(setup & 0xFFF, n), (setup & 0x8000) != 0 ? 4 : 2));
                }

                if (Setups(Enumerable.Range(0x9E60, 16)).Any(s => (s & 0xFFF) > 0))
                {
                    bytes.AddRange(Bytes(DigitalBits(n), 2));
                }
            }

            return bytes.ToArray();
        }

        private ushort DigitalBits(long n)
        {
            return (ushort)Setups(Enumerable.Range(0x9E60, 16)).Select((s, i) => Value(s & 0xFFF, n) > 0 ? 1 << i : 0).Sum();
        }

        private int Value(int function, long n)
        {
            if (function == 0)
            {
                return 0;
            }

            double periods = (double)n * registers[0x9E1B] / TicksPerMillisecond / (20 * function);
            return (int)(function % 2 == 1 ? 1000 * Math.Sin(2 * Math.PI * periods) : 2000 * (periods % 1) - 1000);
        }

        private static IEnumerable<byte> Bytes(int value, int size)
        {
            return Enumerable.Range(0, size).Select(k => (byte)(value >> (8 * (size - 1 - k))));
        }
    }
}
