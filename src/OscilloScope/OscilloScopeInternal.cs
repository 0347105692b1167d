/*
 * Configures and runs oscilloscope captures through IOscilloScopeClient register reads and writes.
 * Channel, interval and trigger settings are packed into 16-bit register values; Sample writes
 * them, then starts one of three capture modes on a long-running task kept in sampleTask.
 * Single-frame capture waits for a device state bit, reads a whole frame buffer in blocks and
 * hands every point to the host at once. Low-precision multi-frame polls one live value per
 * channel. High-precision multi-frame streams fixed-size frames from a device buffer at a read
 * position held in the m_ fields, which InitPackageLength must set up first.
 */
using CyleMex;
using CyleMex.OscilloScope.Common;
using CyleMex.OscilloScope.Model;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using CyleMex.OscilloScope.DataBase;
using System.IO.Compression;
using System.Windows.Interop;
using System.Windows.Controls;
using CyleMex.Resource;

namespace CyleMex.OscilloScope
{
    public class OscilloScopeInternal : IDisposable
    {
        private readonly DriverInfo driverInfo;

        public IOscilloScopeClient Client { get { return client; } }
        private readonly IOscilloScopeClient client;

        private int driverSeriesCode;
        private int supportAnalogChannelCount;
        private int supportDigitalChannelCount;
        /// <summary>
        /// SingleSample multiplies this by the 0x9E1B register value to estimate how long a capture
        /// takes.
        /// </summary>
        private double singleFrameSampleInterval;
        /// <summary>
        /// For the first two modes this is the ContinueWith continuation, so it completes only
        /// after the closing 0x9E1A write.
        /// </summary>
        private Task sampleTask;

        /// <summary>
        /// Only driverInfo is checked for null. Counts, rate and driver code are copied into fields
        /// once; SetSampleInterval and the Support flags still read driverInfo on each call.
        /// </summary>
        public OscilloScopeInternal(DriverInfo driverInfo, IOscilloScopeClient client)
        {
            if (driverInfo == null) throw new ArgumentNullException("driverInfo");

            this.driverInfo = driverInfo;
            this.client = client;
            supportAnalogChannelCount = driverInfo.SupportAnalogChannelCount;
            supportDigitalChannelCount = driverInfo.SupportDigitalChannelCount;
            singleFrameSampleInterval = driverInfo.SingleSamplingRate;

            driverSeriesCode = driverInfo.DriverCode;
        }

        /// <summary>
        /// 设置通道
        /// </summary>
        public void SetChannel(AnalogChannelViewModel channel)
        {
            // Turns the view model's 1-based Index and CurrentAxis into the 0-based values the
            // overload expects; an axis of 0 becomes -1, and the overload then skips the write.
            SetChannel(channel.Index - 1, channel.SelectedChannelFunction.Number, channel.Is32Bit, channel.CurrentAxis - 1);
        }

        /// <summary>
        /// 设置通道
        /// </summary>
        public void SetChannel(int channelIndex, ushort functionCode, bool is32Bit, int axisIndex)
        {
            if (channelIndex >= supportAnalogChannelCount)
            {
                return;
            }

            if (axisIndex < 0)
            {
                return;
            }

            // 布尔类型 + 32位模式
            ushort newValue = (functionCode > 0) && is32Bit ? (ushort)(functionCode | 0x8000) : functionCode;
            // The axis is added in from bit 12 up: functionCode 5, 32-bit, axisIndex 1 gives 5 |
            // 0x8000 = 0x8005, plus 0x1000 = 0x9005.
            newValue = (ushort)(newValue + axisIndex * 0x1000);
            ushort functionAddress = GetChannelAddress(channelIndex);
            client.WriteAddressValue(functionAddress, newValue);
        }

        /// <summary>
        /// 设置数字量通道
        /// </summary>
        public void SetChannel(DigitalChannelViewModel channel)
        {
            // Axis minus one keeps three bits at 12–14 and the function number keeps twelve bits:
            // CurrentAxis 2 with function 3 gives 0x1003, written to 0x9E5F + Index, so Index 1
            // lands on 0x9E60.
            ushort newValue = (ushort)(((channel.CurrentAxis - 1) & 0x7) << 12 | (channel.SelectedChannelFunction.Number & 0xFFF));
            ushort functionAddress = (ushort)(channel.Index + 0x9E5F);
            client.WriteAddressValue(functionAddress, newValue);
        }

        private ushort GetChannelAddress(int channelIndex)
        {
            // Channels 0–3 map to 0x9E00–0x9E03, and channels from 4 continue at 0x9E15, so
            // channel 5 lands on 0x9E16.
            return channelIndex < 4 ? (ushort)(0x9E00 + channelIndex) : (ushort)(0x9E15 + channelIndex - 4);
        }

        /// <summary>
        /// 设置采样间隔
        /// </summary>
        public void SetSampleInterval(double interval)
        {
            // Stores the interval as a multiple of the driver's single sampling rate: interval 1
            // with SingleSamplingRate 125 gives 1000 / 125 = 8. Convert.ToUInt16 rounds to the
            // nearest integer and throws OverflowException below 0 or above 65535.
            client.WriteAddressValue(0x9E1B, Convert.ToUInt16(interval * 1000 / driverInfo.SingleSamplingRate));
        }

        /// <summary>
        /// 将设置下发到驱动器
        /// </summary>
        public void DownloadSampleConfig(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, TriggerViewModel trigger, SampleViewModel sample)
        {
            // Writes the same settings, in the same order, as the first half of Sample (channels,
            // interval, trigger, position) but starts no capture.
            foreach (var ch in analogChannels)
            {
                SetChannel(ch);
            }

            foreach (var ch in digitalChannels)
            {
                SetChannel(ch);
            }

            // Cleared so that the next packet-length computation in SingleSample or
            // InitPackageLength sets it again only if a digital channel is active.
            _enableDigitalChannel = false;
            SetSampleInterval(sample.SelectedSampleRating);

            byte triggerMode, triggerChannel, triggerBool;
            // Chooses the two-bit mode for bits 6–7. A Source0 below ChannelTriggerSource gives
            // mode 0. Otherwise a Source1 below 512 gives mode 2, and a Source1 from 512 up gives
            // mode 1 with 512 taken off, so 515 becomes channel 3.
            if (trigger.SelectedTriggerSource0.Value < TriggerViewModel.ChannelTriggerSource.Value)
            {
                triggerMode = 0x00;
                triggerChannel = (byte)trigger.SelectedTriggerSource1.Value;
            }
            else if (trigger.SelectedTriggerSource1.Value < 512)
            {
                triggerMode = 0x2;
                triggerChannel = (byte)trigger.SelectedTriggerSource1.Value;
            }
            else
            {
                triggerMode = 0x1;
                triggerChannel = (byte)(trigger.SelectedTriggerSource1.Value - 512);
            }

            // The high byte holds the trigger mode in its low nibble and Source0 - 1 in its high
            // nibble; the channel fills bits 0–5. Tracing Source0 2, mode 1 and Source1 515
            // through the third branch gives triggerBool 0x11, and the word is 0x1100 | 0x40 | 3 =
            // 0x1143.
            triggerBool = (byte)((trigger.SelectedTriggerMode.Value & 0x0F) | (trigger.SelectedTriggerSource0.Value - 1) << 4);
            client.WriteAddressValue(0x9E05, (ushort)((triggerBool << 8) | (triggerChannel & 0x3F) | (triggerMode << 6)));
            // The threshold is split into its upper 16 bits here and its lower 16 bits at 0x9E1F.
            client.WriteAddressValue(0x9E1E, (ushort)(trigger.TriggerThreshold >> 16));
            client.WriteAddressValue(0x9E1F, (ushort)(trigger.TriggerThreshold));

            if (driverInfo.SupportPositionTrigger)
            {
                client.WriteAddressValue(0x9E70, trigger.Position); 
            }
        }

        /// <summary>
        /// 开始采样
        /// </summary>
        public void Sample(IOscilloScopeHost scopeHost, IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, TriggerViewModel trigger, SampleViewModel sample, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // Returns with no signal when disconnected or while the previous task, including its
            // closing continuation, is still running.
            if (!client.IsConnected)
            {
                return;
            }

            if (sampleTask != null && !sampleTask.IsCompleted)
            {
                return;
            }

            // Same register writes as DownloadSampleConfig, so the device holds the current
            // settings before capture begins.
            foreach (var ch in analogChannels)
            {
                SetChannel(ch);
            }

            foreach (var ch in digitalChannels)
            {
                SetChannel(ch);
            }

            _enableDigitalChannel = false;
            SetSampleInterval(sample.SelectedSampleRating);

            byte triggerMode, triggerChannel;
            if (trigger.SelectedTriggerSource0.Value < TriggerViewModel.ChannelTriggerSource.Value)
            {
                triggerMode = 0x00;
                triggerChannel = (byte)trigger.SelectedTriggerSource1.Value;
            }
            else if (trigger.SelectedTriggerSource1.Value < 512)
            {
                triggerMode = 0x2;
                triggerChannel = (byte)trigger.SelectedTriggerSource1.Value;
            }
            else
            {
                triggerMode = 0x1;
                triggerChannel = (byte)(trigger.SelectedTriggerSource1.Value - 512);
            }

            byte triggerBool = (byte)((trigger.SelectedTriggerMode.Value & 0x0F) | (trigger.SelectedTriggerSource0.Value - 1) << 4);
            client.WriteAddressValue(0x9E05, (ushort)((triggerBool << 8) | (triggerChannel & 0x3F) | (triggerMode << 6)));
            client.WriteAddressValue(0x9E1E, (ushort)(trigger.TriggerThreshold >> 16));
            client.WriteAddressValue(0x9E1F, (ushort)(trigger.TriggerThreshold));

            if (driverInfo.SupportPositionTrigger)
            {
                client.WriteAddressValue(0x9E70, trigger.Position); 
            }

            // Each branch assigns sampleTask; any other mode starts nothing and leaves the old
            // task in place.
            if (sample.SelectedSampleMode == SampleMode.SingleFrameWithHighPrecision)
            {
                sampleTask = Task.Factory.StartNew(() => 
                {
                    bool owned;
                    // owned is the createdNew result. It is true only when this call created the
                    // named mutex, which is also the only case where ownership is granted, so
                    // ReleaseMutex runs only then. If the mutex already exists, the capture still
                    // runs without waiting.
                    System.Threading.Mutex mutex = new System.Threading.Mutex(true, MainViewModel.MutexName, out owned); 
                    try
                    {
                        // Continuous and IsContinuousEnable are re-read after each frame, so
                        // clearing either from another thread ends the loop once the current frame
                        // is done.
                        do
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                return;
                            }

                            Thread.Sleep(20); //确认驱动器处理完成
                            client.WriteAddressValue(0x9E1A, 0x1BBB);
                            SingleSample(analogChannels, digitalChannels, sample, trigger, scopeHost, progress, cancellationToken);
                        } while (sample.Continuous && sample.IsContinuousEnable);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from SingleSample ends the loop and is shown to the user
                        // instead of faulting the task.
                        scopeHost.ShowWarning(ex.Message);
                    }
                    finally
                    {
                        if (owned)
                        {
                            mutex.ReleaseMutex();
                        }
                        mutex.Dispose();
                    }
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current).ContinueWith(t =>
                {
                    // ContinueWith with no options runs after completion, fault or cancellation,
                    // even when the token was cancelled before the task started, so 0x1EEE is
                    // written in every case.
                    return client.WriteAddressValue(0x9E1A, 0x1EEE);
                });
            }
            else if (sample.SelectedSampleMode == SampleMode.MultipleFrameWithLowPrecision)
            {
                // This mode has no mutex and no catch: an exception from MultiSample faults the
                // task, and the continuation still writes 0x1EEE.
                sampleTask = Task.Factory.StartNew(() =>
                {
                    MultiSample(analogChannels, digitalChannels, sample, scopeHost, cancellationToken);
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current).ContinueWith(t =>
                {
                    return client.WriteAddressValue(0x9E1A, 0x1EEE);
                });
            }
            else if (sample.SelectedSampleMode == SampleMode.MultipleFrameWithHighPrecision)
            {
                // InitPackageLength sizes the device frames and resets the read position. With no
                // active channel it returns 0, no task starts, and sampleTask stays as it was.
                if (InitPackageLength(analogChannels, digitalChannels) < 1)
                {
                    return;
                }

                // Unlike the single-frame mode, whose 0x1BBB write happens inside the task, this
                // write runs on the caller's thread before the task starts.
                client.WriteAddressValue(0x9E1A, 0x1AAA);

                sampleTask = Task.Factory.StartNew(() =>
                {
                    bool owned;
                    System.Threading.Mutex mutex = new System.Threading.Mutex(true, MainViewModel.MutexName, out owned);
                    try
                    {
                        HighPrecisionScopeMultiSample(analogChannels, digitalChannels, sample, scopeHost, cancellationToken);
                    }
                    catch (BufferIsFullException ex)
                    {
                        // Thrown when the device reports 65535 ready registers. It is shown to the
                        // user, while other errors are only traced.
                        scopeHost.ShowWarning(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError(ex.ToString());
                    }
                    finally
                    {
                        if (owned)
                        {
                            mutex.ReleaseMutex();
                        }
                        mutex.Dispose();
                        // The closing write sits in finally rather than in a continuation, so
                        // sampleTask here is the capture task itself.
                        client.WriteAddressValue(0x9E1A, 0x1EEE);
                    }
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Current);
            }
        }

        //通讯合集3
        private void SingleSample(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, SampleViewModel sample, TriggerViewModel trigger, IOscilloScopeHost scopeHost, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // channelFunctions holds analog numbers first and digital ones after, so index
            // supportAnalogChannelCount + k is digital channel k. Both lists need at least the
            // supported counts of items, or indexing throws.
            int channelsCount = supportAnalogChannelCount + supportDigitalChannelCount;
            int[] channelFunctions = new int[channelsCount];
            bool[] is32BitArray = new bool[supportAnalogChannelCount];

            Dictionary<int, List<int>> analogPoints = new Dictionary<int, List<int>>();
            Dictionary<int, List<int>> digitalPoints = new Dictionary<int, List<int>>();

            for (int i = 0; i < supportAnalogChannelCount; i++)
            {
                channelFunctions[i] = analogChannels[i].SelectedChannelFunction.Number;
                is32BitArray[i] = analogChannels[i].Is32Bit;
                // Point lists are keyed by each channel's own Index, not its position, and one
                // list is made even for an inactive channel.
                analogPoints[analogChannels[i].Index] = new List<int>(512);
            }

            for (int i = supportAnalogChannelCount; i < channelsCount; i++)
            {
                channelFunctions[i] = digitalChannels[i - supportAnalogChannelCount].SelectedChannelFunction.Number;
                digitalPoints[digitalChannels[i - supportAnalogChannelCount].Index] = new List<int>(512);
            }

            // Bytes per frame are 4 per active 32-bit analog channel and 2 per active 16-bit one,
            // plus 2 shared by all digital channels. One 32-bit, one 16-bit and any digital
            // channel give 4 + 2 + 2 = 8.
            int packageLength = 0;
            for (int i = 0; i < supportAnalogChannelCount; i++)
            {
                if (channelFunctions[i] > 0)
                {
                    packageLength += is32BitArray[i] ? 4 : 2;
                }
            }
            for (int i = 0; i < supportDigitalChannelCount; i++)
            {
                if (digitalChannels[i].SelectedChannelFunction.Number != 0)
                {
                    packageLength += 2;
                    _enableDigitalChannel = true;
                    break;
                }
            }

            // With nothing active, it returns before reading any register, and the host gets no
            // points.
            if (packageLength == 0)
            {
                return;
            }

            int frameSizeInWord = client.ReadAddressValue(0x9E1D);
            // The frame size is in words, with a floor of 0x258. For 600 words and 8-byte packets,
            // bytesInFrame 1200 gives frameCount 150 and totalPoints 600 words; bytes that do not
            // fill a whole packet are dropped.
            if (frameSizeInWord < 0x258) frameSizeInWord = 0x258;
            int bytesInFrame = frameSizeInWord * 2;
            int frameCount = bytesInFrame / packageLength;
            int totalPoints = (frameCount * packageLength) >> 1;//以字为单位
            ushort ratingValue = client.ReadAddressValue(0x9E1B);
            // The wait budget in milliseconds is the interval times the rate register per frame,
            // plus 3000: 125 * 8 / 1000 * 150 + 3000 = 3150.
            int singleSampleDelay = (int)(this.singleFrameSampleInterval * ratingValue / 1000.0 * frameCount + 3000);//根据采样长度，计算等待时间
            // Packs Source1's low byte and the trigger mode's low byte. Any value above zero makes
            // QueryState keep waiting past the budget until the state bit appears or the token is
            // cancelled.
            short usTriggerChannel = (short)((trigger.SelectedTriggerSource1.Value & 0xFF) | ((trigger.SelectedTriggerMode.Value & 0xff) << 8));

            //判断采样是否结束
            if (!QueryState(1, singleSampleDelay, usTriggerChannel, cancellationToken))
                return;

            // Words per block read: the 0x9E58 value (at least 64) when continuous sampling is
            // supported, otherwise 64, and 16 for the two driver codes below.
            int readPackageCount;
            if (driverInfo.SupportContinueSample)
            {
                readPackageCount = client.ReadAddressValue(0x9E58);
                readPackageCount = (readPackageCount < 64) ? 64 : readPackageCount;
            }
            else
            {
                readPackageCount = 64;
            }

            if ((0x5000 == driverSeriesCode) || (0x7000 == driverSeriesCode))  //DA25或DS25的采样功能锁止最大包个数为16
            {
                readPackageCount = 16;
            }

            // Ceiling division: 600 words in blocks of 64 is 9 full blocks plus 24 words, so 10
            // reads, the last asking for 24 words.
            int readRegCount = 0;
            if ((totalPoints % readPackageCount) > 0)
            {
                readRegCount = totalPoints / readPackageCount + 1;
            }
            else
            {
                readRegCount = totalPoints / readPackageCount;
            }

            byte[] buffer = new byte[bytesInFrame];
            // Each block lands here first, so a block must fit in 4096 bytes, which is 2048 words.
            byte[] tmpBuffer = new byte[4096];

            uint count = 0;
            int packageCount = 0;
            int addrOffset = 0;
            for (int i = 0; i < readRegCount; i++)
            {
                if (cancellationToken.IsCancellationRequested) return;
                if (!client.IsConnected) return;

                if ((i + 1) * readPackageCount <= totalPoints)
                { 
                    packageCount = readPackageCount; 
                }
                else
                {
                    packageCount = totalPoints - i * readPackageCount;
                }

                // Device data starts at 0x4000, and addrOffset counts words. A short reply is not
                // copied and leaves that slice of buffer zero, but the offset still advances, so
                // later blocks stay in place.
                count = client.ReadDataBlock((ushort)(0x4000 + addrOffset), packageCount, tmpBuffer);
                if (count == packageCount * 2)
                {
                    Array.Copy(tmpBuffer, 0, buffer, 2 * addrOffset, (int)count);
                }
                // Progress runs from 1/readRegCount up to exactly 1.0 after the last block.
                progress.Report((i + 1.0) / readRegCount);

                addrOffset = addrOffset + packageCount;
                Thread.Sleep(10);
            }

            // Frames are decoded in order as big-endian fields in the same channel order used for
            // packageLength: active analog channels by position, then one digital word. The
            // segment only moves forward.
            ArraySegment<byte> segment = new ArraySegment<byte>(buffer);

            for (int i = 0; i < frameCount; i++)
            {
                int p;
                for (int j = 0; j < supportAnalogChannelCount; j++)
                {
                    if (channelFunctions[j] > 0)
                    {
                        if (is32BitArray[j])
                        {
                            p = segment.Array[segment.Offset] << 24 | segment.Array[segment.Offset + 1] << 16 | segment.Array[segment.Offset + 2] << 8 | segment.Array[segment.Offset + 3];
                            segment = new ArraySegment<byte>(segment.Array, segment.Offset + 4, segment.Array.Length - segment.Offset - 4);
                        }
                        else
                        {
                            // 16-bit values pass through Int16 for sign extension, so bytes FF FE
                            // decode as -2; 32-bit values are read directly as a signed int.
                            p = (Int16)(segment.Array[segment.Offset] << 8 | segment.Array[segment.Offset + 1]);
                            segment = new ArraySegment<byte>(segment.Array, segment.Offset + 2, segment.Array.Length - segment.Offset - 2);
                        }

                        analogPoints[analogChannels[j].Index].Add(p);
                    }
                }

                if (_enableDigitalChannel)
                {
                    // The digital word is not sign-extended. Bit k feeds the k-th digital channel,
                    // and an inactive channel still uses up its bit.
                    p = segment.Array[segment.Offset] << 8 | segment.Array[segment.Offset + 1];
                    segment = new ArraySegment<byte>(segment.Array, segment.Offset + 2, segment.Array.Length - segment.Offset - 2);
                    int bit = 0;
                    for (int i_cnt = supportAnalogChannelCount; i_cnt < channelsCount; i_cnt++, bit++)
                    {
                        if (channelFunctions[i_cnt] > 0)
                        {
                            digitalPoints[digitalChannels[i_cnt - supportAnalogChannelCount].Index].Add((p >> bit) & 0x01);
                        }
                    }
                }
            }

            // The host receives all frames in a single AddPoints call after the whole buffer is
            // decoded.
            scopeHost.AddPoints(analogPoints, digitalPoints);
        }

        /// <param name="askState"> 发1，等待采样完成；发2，等待存储完成</param>
        private bool QueryState(short askState, int waitTime, short usTriggerChannel, CancellationToken cancellationToken)
        {
            // Polls 0x9E14 every 200 ms until every bit of askState is set. The time limit applies
            // only when usTriggerChannel is zero or below; otherwise only the state or
            // cancellation ends the wait. False means timeout or cancellation.
            bool success = false;
            int t_start = Environment.TickCount;

            while ((Environment.TickCount - t_start < waitTime) || (usTriggerChannel > 0))
            {
                if ((client.ReadAddressValue(0x9E14) & askState) == askState)
                {
                    success = true;
                    break;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                Thread.Sleep(200);
            }
            return success;
        }

        //通讯合集4
        private void MultiSample(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, SampleViewModel sample, IOscilloScopeHost scopeHost, CancellationToken cancellationToken)
        {
            // Each poll reads a 4-byte slot per analog channel from 0x9E20, whatever the channel
            // width, and passes one point per active channel straight to the host.
            int analogChannelCount = supportAnalogChannelCount;
            int digitalChannelCount = supportDigitalChannelCount;
            int readByteCountPerFrame = analogChannelCount * 4;
            bool[] is32BitArray = new bool[analogChannelCount];

            for (int i = 0; i < analogChannelCount; i++)
            {
                is32BitArray[i] = analogChannels[i].Is32Bit;
            }

            // Returns before any read when the driver has no analog channels; the 255-byte buffer
            // fits at most 63 slots.
            if (readByteCountPerFrame == 0 || analogChannelCount == 0)
            {
                return;
            }

            ushort[] functionCodes = new ushort[analogChannelCount];
            for (int i = 0; i < analogChannelCount; i++)
            {
                functionCodes[i] = analogChannels[i].SelectedChannelFunction.Number;
            }

            ushort[] digitalFunctionCodes = new ushort[digitalChannelCount];
            for (int i = 0; i < digitalChannelCount; i++)
            {
                digitalFunctionCodes[i] = digitalChannels[i].SelectedChannelFunction.Number;
            }

            byte[] buffer = new byte[255];

            int readRegCount = readByteCountPerFrame / 2;
            while (client.IsConnected && !cancellationToken.IsCancellationRequested)
            {
                uint count = client.ReadDataBlock(0x9E20, readRegCount, buffer);

                ArraySegment<byte> segment = new ArraySegment<byte>(buffer);

                // A reply of any other length ends the capture loop for good.
                if (count != readByteCountPerFrame)
                    break;

                int point;
                for (int i = 0; i < analogChannelCount; i++)
                {
                    if (is32BitArray[i])
                    {
                        point = segment.Array[segment.Offset] << 24 | segment.Array[segment.Offset + 1] << 16 | segment.Array[segment.Offset + 2] << 8 | segment.Array[segment.Offset + 3];
                    }
                    else
                    {
                        // A 16-bit value is the last two bytes of its slot (offsets 2 and 3),
                        // sign-extended through Int16.
                        point = (Int16)(segment.Array[segment.Offset + 2] << 8 | segment.Array[segment.Offset + 3]);

                    }

                    if (functionCodes[i] > 0)
                    {
                        scopeHost.AddPoint(analogChannels[i].Index, point);
                    }

                    // The slot is skipped even for an inactive channel so that the next channel
                    // stays aligned.
                    segment = new ArraySegment<byte>(segment.Array, segment.Offset + 4, segment.Array.Length - segment.Offset - 4);
                }

                // The rate value is used directly as the pause in milliseconds between polls,
                // truncated to int.
                Thread.Sleep((int)sample.SelectedSampleRating);
                if (digitalChannelCount != 0)
                {
                    // One register holds all digital states, with bit i belonging to digital
                    // channel i.
                    point = client.ReadAddressValue(0x9E2E);
                    for (int i = 0; i < digitalChannelCount; i++)
                    {
                        if (digitalFunctionCodes[i] > 0)
                        {
                            scopeHost.AddPoint(digitalChannels[i].Index, (point >> i) & 0x01, false);
                        }
                    }
                }
            }
        }

        private int InitPackageLength(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels)
        {
            // Counts 16-bit registers per point: 2 per active 32-bit analog channel and 1 per
            // active 16-bit one, plus 1 if any digital channel is active. Here the digital check
            // runs over the whole digitalChannels list, not the supported count.
            int regLengthPerPoint = 0;

            for (int i = 0; i < supportAnalogChannelCount; i++)
            {
                if (analogChannels[i].SelectedChannelFunction.Number != 0)
                {
                    if (analogChannels[i].Is32Bit) { regLengthPerPoint += 2; }
                    else { regLengthPerPoint += 1; }
                }
            }

            for (int i = 0; i < digitalChannels.Count; i++)
            {
                if (digitalChannels[i].SelectedChannelFunction.Number != 0)
                {
                    regLengthPerPoint += 1;
                    _enableDigitalChannel = true;
                    break;
                }
            }

            m_iRegLengthPerPoint = regLengthPerPoint;
            if (m_iRegLengthPerPoint == 0)
                return 0;

            // Fits as many whole points as the 0x9E58 size allows. 1000 registers at 3 per point
            // give 333 points and a 999-register frame, which is written to 0x9E52.
            int bufferSize = client.ReadAddressValue(0x9E58);
            m_iPointCountPerGiantFrame = bufferSize / m_iRegLengthPerPoint;
            m_iRegLengthPerGiantFrame = m_iPointCountPerGiantFrame * m_iRegLengthPerPoint;
            client.WriteAddressValue(0x9E52, (ushort)m_iRegLengthPerGiantFrame);

            // Each new capture starts reading at position 0; HighPrecisionScopeMultiSample
            // advances it.
            m_uReadRegTotal = 0;
            client.WriteAddressValue32Bit(0x9E50, (ushort)m_uReadRegTotal);

            return m_iRegLengthPerPoint;
        }

        private int GetValidDataRegCount(uint uDataPointIndex)
        {
            // Sends the read position as four big-endian bytes into the two registers at 0x9E50
            // and, in the same exchange, reads the ready-register count from 0x9E54. Any reply
            // other than 2 bytes returns 0, which the caller treats like an empty buffer.
            byte[] WriteData = new byte[4];
            WriteData[0] = Convert.ToByte((uDataPointIndex >> 24) & 0xFF);
            WriteData[1] = Convert.ToByte((uDataPointIndex >> 16) & 0xFF);
            WriteData[2] = Convert.ToByte((uDataPointIndex >> 8) & 0xFF);
            WriteData[3] = Convert.ToByte((uDataPointIndex >> 0) & 0xFF);

            byte[] countBytes = new byte[2];
            if (client.WriteAndReadDataBlock(0x9E50, 2, WriteData, 0x9E54, 1, countBytes) != 2)
            {
                return 0;
            }

            return (countBytes[0] << 8 | countBytes[1]);
        }

        private int ReadValidData(uint uDataPointIndex, int iDataRegCount, byte[] buffer)
        {
            // Same position write, then reads iDataRegCount registers from 0x4000. It returns that
            // count only if all 2 * iDataRegCount bytes arrive, otherwise 0.
            byte[] WriteData = new byte[4];
            WriteData[0] = Convert.ToByte((uDataPointIndex >> 24) & 0xFF);
            WriteData[1] = Convert.ToByte((uDataPointIndex >> 16) & 0xFF);
            WriteData[2] = Convert.ToByte((uDataPointIndex >> 8) & 0xFF);
            WriteData[3] = Convert.ToByte((uDataPointIndex >> 0) & 0xFF);

            if (client.WriteAndReadDataBlock(0x9E50, 2, WriteData, 0x4000, iDataRegCount, buffer) != (iDataRegCount * 2))
            {
                return 0;
            }

            return iDataRegCount;
        }

        private void HighPrecisionScopeMultiSample(IList<AnalogChannelViewModel> analogChannels, IList<DigitalChannelViewModel> digitalChannels, SampleViewModel sample, IOscilloScopeHost scopeHost, CancellationToken cancellationToken)
        {
            int iChannelCount = supportAnalogChannelCount + supportDigitalChannelCount;
            // Every read covers one whole frame of m_iRegLengthPerGiantFrame registers.
            int iSamplePerCycle = m_iRegLengthPerGiantFrame;
            int iReadRegCount = iSamplePerCycle;
            m_iScopeFrameTotal = iSamplePerCycle / m_iRegLengthPerPoint;

            int[] function_code = new int[iChannelCount];

            bool[] is32BitArray = new bool[supportAnalogChannelCount];
            for (int i = 0; i < supportAnalogChannelCount; i++)
            {
                function_code[i] = analogChannels[i].SelectedChannelFunction.Number;
                is32BitArray[i] = analogChannels[i].Is32Bit;
            }
            for (int i = supportAnalogChannelCount; i < iChannelCount; i++)
            {
                function_code[i] = digitalChannels[i - supportAnalogChannelCount].SelectedChannelFunction.Number;
            }

            int zero_cnt = 0;
            byte[] buffer = new byte[iReadRegCount * 2];
            // The pause between polls is the rate value in milliseconds, with a minimum of 10.
            int sleepMilliseconds = (int)(sample.SelectedSampleRating) >= 10 ? (int)sample.SelectedSampleRating : 10;

            int bit;
            int point;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (!client.IsConnected)
                {
                    return;
                }

                // Eleven zero counts since the last frame read stop the capture through the host.
                // Counts between 1 and one frame neither add to the counter nor reset it.
                if (zero_cnt > 10)
                {
                    scopeHost.StopSample();
                    break;
                }

                int validCount = GetValidDataRegCount(m_uReadRegTotal); //读取缓冲区是否还有数据

                //可修改读取寄存器个数
                if (validCount == 65535)
                {
                    // A count of 65535 is taken as a full device buffer, and the capture ends with
                    // an exception that Sample shows to the user.
                    Trace.TraceError("Buffer is full : {0}.", validCount);
                    throw new BufferIsFullException("缓冲区已满，请减少采样通道或增加采样间隔");
                }
                else if (validCount == 0)
                {
                    zero_cnt++;
                }

                // Waits until a whole frame is ready and never reads a partial one.
                if (validCount < iReadRegCount)
                {
                    Thread.Sleep(sleepMilliseconds);
                    continue;
                }

                // Once a frame is ready, frames are read back to back without checking the count
                // again. The loop ends only on cancellation or a read that returns less than a
                // frame.
                while (!cancellationToken.IsCancellationRequested)
                {
                    zero_cnt = 0;

                    Thread.Sleep(1);

                    int readRegCount = ReadValidData(m_uReadRegTotal, iSamplePerCycle, buffer);

                    ArraySegment<byte> segment = new ArraySegment<byte>(buffer);
                    // A short read leaves m_uReadRegTotal unchanged, so the outer loop polls the
                    // same position again.
                    if (iReadRegCount != readRegCount)  //返回数据个数不匹配
                    {
                        break;
                    }

                    // Uses the same layout as SingleSample: active analog fields in order,
                    // big-endian, then one digital word when _enableDigitalChannel is set.
                    for (int iCnt = 0; iCnt < m_iPointCountPerGiantFrame; iCnt++)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            break;

                        for (int i = 0; i < supportAnalogChannelCount; i++)
                        {
                            if (function_code[i] > 0)
                            {
                                if (is32BitArray[i])
                                {
                                    point = segment.Array[segment.Offset] << 24 | segment.Array[segment.Offset + 1] << 16 | segment.Array[segment.Offset + 2] << 8 | segment.Array[segment.Offset + 3];
                                    segment = new ArraySegment<byte>(segment.Array, segment.Offset + 4, segment.Array.Length - segment.Offset - 4);
                                }
                                else
                                {
                                    point = (Int16)(segment.Array[segment.Offset] << 8 | segment.Array[segment.Offset + 1]);
                                    segment = new ArraySegment<byte>(segment.Array, segment.Offset + 2, segment.Array.Length - segment.Offset - 2);
                                }
                                scopeHost.AddPoint(analogChannels[i].Index, point);
                            }
                        }

                        if (_enableDigitalChannel)
                        {
                            point = segment.Array[segment.Offset] << 8 | segment.Array[segment.Offset + 1];
                            segment = new ArraySegment<byte>(segment.Array, segment.Offset + 2, segment.Array.Length - segment.Offset - 2);
                            bit = 0;
                            for (int i = supportAnalogChannelCount; i < iChannelCount; i++, bit++)
                            {
                                if (function_code[i] > 0)
                                {
                                    scopeHost.AddPoint(digitalChannels[i - supportAnalogChannelCount].Index, (point >> bit) & 0x01, false);
                                }
                            }
                        }
                    }

                    // The position moves forward by one frame per full read, even if cancellation
                    // stopped decoding partway through it.
                    m_uReadRegTotal += (uint)iReadRegCount;
                }
            }
        }

        public void Wait(int delay)
        {
            // Blocks for up to delay milliseconds and returns whether or not the task has
            // finished; does nothing if no capture was ever started.
            sampleTask?.Wait(delay);
        }

        /// <summary>
        /// Releases nothing; a running capture stops only through the token given to Sample.
        /// </summary>
        public void Dispose()
        {

        }

        #region 采样相关定义
        /// <summary>
        /// InitPackageLength sets these and HighPrecisionScopeMultiSample reads them; they describe
        /// only the current high-precision capture.
        /// </summary>
        private int m_iRegLengthPerPoint = 0; //1点的长度
        private int m_iPointCountPerGiantFrame = 0; //每个大帧的点数
        private int m_iRegLengthPerGiantFrame = 0; //每个大帧的长度
        /// <summary>
        /// Read position in registers, sent big-endian to 0x9E50 before each count query and each
        /// block read.
        /// </summary>
        private uint m_uReadRegTotal = 0; //从缓冲器读取的总长度
        private int m_iScopeFrameTotal = 0; //采样帧总数
        #endregion
        /// <summary>
        /// Tells both frame decoders whether each frame ends with a digital word; only SingleSample
        /// and InitPackageLength set it true.
        /// </summary>
        bool _enableDigitalChannel = false;
    }
}
