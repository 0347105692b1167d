/*
 * Serializable records that describe one saved capture: per-channel sample settings, trigger
 * settings, and a DbModel that gathers device versions, sampling setup, channel lists and history
 * entries. Parameterless constructors let the records be created empty and filled property by
 * property. The DbModel constructor also creates every collection and the trigger record, so a
 * fresh instance has no null there.
 */
using CyleMex.OscilloScope.Model;
using CyleMex.Resource;
using System;
using System.Collections.Generic;

namespace CyleMex.OscilloScope.DataBase
{
    [Serializable]
    public class SampleInfo
    {
        public SampleInfo()
        {
        }

        /// <summary>
        /// Stores the arguments as given; ModelConvert builds these records from channel view
        /// models.
        /// </summary>
        public SampleInfo(int index, int axis, bool is32Bit, int functionNumber, string functionName, string functionClass, FunctionType functionType, int scale)
        {
            Index = index;
            Axis = axis;
            Is32Bit = is32Bit;
            FunctionNumber = functionNumber;
            FunctionName = functionName;
            FunctionClass = functionClass;
            FunctionType = functionType;
            Scale = scale;
        }

        public int Index { get; set; }
        public int Axis { get; set; }
        public bool Is32Bit { get; set; }
        public int FunctionNumber { get; set; }
        public string FunctionName { get; set; }
        public string FunctionClass { get; set; }
        public FunctionType FunctionType { get; set; }
        public int Scale { get; set; }
    }

    [Serializable]
    public class TriggerInfo
    {
        /// <summary>
        /// The empty record uses threshold 0 and position 0. Its sources and mode are set to index
        /// -1 with the undefined text rather than left null.
        /// </summary>
        public TriggerInfo() : this(0, new TriggerSource(-1, StringResource.UndefinedText), new TriggerSource(-1, StringResource.UndefinedText), new TriggerMode(-1, StringResource.UndefinedText), 0)
        {
        }

        public TriggerInfo(int triggerThreshold, TriggerSource triggerSource0, TriggerSource triggerSource1, TriggerMode triggerMode, ushort position)
        {
            TriggerThreshold = triggerThreshold;
            TriggerSource0 = triggerSource0;
            TriggerSource1 = triggerSource1;
            TriggerMode = triggerMode;
            Position = position;
        }

        public int TriggerThreshold { get; set; }
        public TriggerSource TriggerSource0 { get; set; }
        public TriggerSource TriggerSource1 { get; set; }
        public TriggerMode TriggerMode { get; set; }
        public ushort Position { get; set; }
    }

    [Serializable]
    public class DbModel
    {
        /// <summary>
        /// Without an argument, the format version is 1.0.
        /// </summary>
        public DbModel() : this("1.0")
        {
        }

        public DbModel(string version)
        {
            // Set to the local time at construction.
            Time = DateTime.Now;
            // System.Version parsing throws for text such as "1" or "abc", so the string needs at
            // least the major.minor form.
            Version = new Version(version);
            AnalogSampleInfos = new List<SampleInfo>();
            DigitalSampleInfos = new List<SampleInfo>();
            TriggerInfo = new TriggerInfo();
            SupportPositionTrigger = true;
            HistoryInfos = new List<Tuple<int, DateTime>>();
            AnalogDataInfos = new Dictionary<int, DataInfo>();
            DigitalDataInfos = new Dictionary<int, DataInfo>();
        }

        public DateTime Time { get; set; }

        public Version Version { get; set; }
        public string DriverName { get; set; }
        public int DriverCode { get; set; }
        public string MainVersion { get; set; }
        public int FirmwareVersion { get; set; }
        public short CoprocessorVersion { get; set; }
        public short CpldFpgaVersion { get; set; }
        public short HardwareVersion { get; set; }
        public SampleMode SampleMode { get; set; }
        public double SampleInterval { get; set; }

        public List<SampleInfo> AnalogSampleInfos { get; set; }
        public List<SampleInfo> DigitalSampleInfos { get; set; }
        public TriggerInfo TriggerInfo { get; set; }
        public bool SupportPositionTrigger { get; set; }
        public List<Tuple<int, DateTime>> HistoryInfos { get; set; }

        public Dictionary<int, DataInfo> AnalogDataInfos { get; set; }

        public Dictionary<int, DataInfo> DigitalDataInfos { get; set; }
    }
}
