/*
 * Tests the scope record files: saving a model through the csv and msmcsf adapters that
 * DbAdapterFactory hands out, loading msmcsf back, extracting the two entries of an .opz zip,
 * mapping type names stored under an older assembly name, and choosing adapters and file filters.
 * CreateModel builds the shared input, and each test works on a temp file with a fresh name and
 * deletes it afterwards.
 */
using CyleMex.OscilloScope;
using CyleMex.OscilloScope.DataBase;
using CyleMex.OscilloScope.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Xunit;

namespace CyleMex.Tests
{
    public class DataFileTests
    {
        /// <summary>
        /// Builds a model with two analog channels and one digital channel; history h gets analog 1
        /// values 10h+1 and 10h+2, analog 2 the single value -(10h+3), and digital h%2 then 1, so
        /// every history differs and analog 2 is one point short, which shows how a writer fills a
        /// missing point. History times are one second apart.
        /// </summary>
        private static DbModel CreateModel(SampleMode mode, int historyCount)
        {
            var db = new DbModel
            {
                DriverName = "Drive",
                DriverCode = 5,
                MainVersion = "V2.3.2",
                FirmwareVersion = 101,
                CoprocessorVersion = 102,
                CpldFpgaVersion = 103,
                HardwareVersion = 104,
                SampleMode = mode,
                SampleInterval = 0.125,
                TriggerInfo = new TriggerInfo(30, new TriggerSource(1, "Axis 1"), new TriggerSource(3, "Speed"), new TriggerMode(2, "Rise"), 20),
            };
            db.AnalogSampleInfos.Add(new SampleInfo(1, 1, true, 3, "Speed", "CLASS", FunctionType.Standard, 1));
            db.AnalogSampleInfos.Add(new SampleInfo(2, 2, false, 5, "Torque", "CLASS", FunctionType.Standard, 0));
            db.DigitalSampleInfos.Add(new SampleInfo(1, 1, false, 7, "Servo on", "", FunctionType.Digital, 0));
            db.AnalogDataInfos[1] = new DataInfo(1, new Dictionary<int, List<int>>());
            db.AnalogDataInfos[2] = new DataInfo(2, new Dictionary<int, List<int>>());
            db.DigitalDataInfos[1] = new DataInfo(1, new Dictionary<int, List<int>>());
            for (int h = 0; h < historyCount; h++)
            {
                db.HistoryInfos.Add(new Tuple<int, DateTime>(h, new DateTime(2026, 1, 2, 3, 4, 5 + h)));
                db.AnalogDataInfos[1].Data[h] = new List<int> { 10 * h + 1, 10 * h + 2 };
                db.AnalogDataInfos[2].Data[h] = new List<int> { -(10 * h + 3) };
                db.DigitalDataInfos[1].Data[h] = new List<int> { h % 2, 1 };
            }
            return db;
        }

        private static string TempFile(string extension)
        {
            // The N format gives 32 hex digits without dashes, so each call yields a path no other
            // test uses.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        private static string[] SaveCsv(DbModel db)
        {
            var path = TempFile(".csv");
            var adapter = DbAdapterFactory.Create("csv");
            adapter.Path = path;
            adapter.Save(db);
            // The lines are read into memory and the file is deleted before any assertion runs, so
            // a failing assertion leaves no file behind.
            var lines = File.ReadAllLines(path);
            File.Delete(path);
            return lines;
        }

        [Fact]
        public void ExtractScopeFile_WritesBothEntriesWithTheirExtensions()
        {
            var opz = TempFile(".opz");
            // An archive with one entry named osc and one named par, each holding a known text.
            using (var zip = ZipFile.Open(opz, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("osc").Open())) writer.Write("scope data");
                using (var writer = new StreamWriter(zip.CreateEntry("par").Open())) writer.Write("parameters");
            }

            string scopePath = null, paramPath = null;
            OscilloScopeManager.ExtractScopeFile(opz, ref scopePath, ref paramPath);

            Assert.Equal(".msmcsf", Path.GetExtension(scopePath));
            Assert.Equal(".msm", Path.GetExtension(paramPath));
            Assert.Equal("scope data", File.ReadAllText(scopePath));
            Assert.Equal("parameters", File.ReadAllText(paramPath));
            Assert.False(File.Exists(Path.ChangeExtension(scopePath, ".tmp")));
            Assert.False(File.Exists(Path.ChangeExtension(paramPath, ".tmp")));

            File.WriteAllText(opz, "not a zip archive");
            // ZipFile reports a file that is not an archive as InvalidDataException.
            Assert.Throws<InvalidDataException>(() => OscilloScopeManager.ExtractScopeFile(opz, ref scopePath, ref paramPath));
            // File.Open with FileMode.Open asks for read and write access with no sharing, so it
            // throws if the failed extraction still holds the file open.
            File.Open(opz, FileMode.Open).Dispose();
            File.Delete(opz);
            File.Delete(scopePath);
            File.Delete(paramPath);
        }

        [Fact]
        public void CsvSave_SingleFrame_WritesOneColumnGroupAHistory()
        {
            var db = CreateModel(SampleMode.SingleFrameWithHighPrecision, 2);

            var lines = SaveCsv(db);

            // One column group per history: the first row holds 1,-3,0 from history 0 and 11,-13,1
            // from history 1, and the second row leaves CHN2 empty because analog 2 has one point
            // per history. The first column counts the rows 0 and 1, and the digital channel is
            // headed CHN513.
            var expected = new[]
            {
                "DeviceType,Drive,5",
                "DeviceVersion,101,102,103,104,V2.3.2",
                "CHN1,3,Speed,0,True,CLASS,1",
                "CHN2,5,Torque,1,False,CLASS,0",
                "CHN513,7,Servo on,0",
                "FramePoints,2",
                "SampleType,SingleFrameWithHighPrecision",
                "SampleInterval(ms),0.125",
                "TriggerSource0,Axis 1,1",
                "TriggerSource1,Speed,3",
                "TriggerMode,Rise,2",
                "TriggerThreshold,30",
                "TriggerPosition,20",
                "SupportTriggerPosition,True",
                "ReceivePoints,2",
                string.Format("HistoryNo0,{0}", db.HistoryInfos[0].Item2),
                string.Format("HistoryNo1,{0}", db.HistoryInfos[1].Item2),
                "Time(ms),CHN1,CHN2,CHN513,CHN1,CHN2,CHN513",
                "0,1,-3,0,11,-13,1",
                "1,2,,1,12,,1",
            };
            Assert.Equal(expected, lines);
        }

        [Fact]
        public void CsvSave_MultiFrame_WritesOneColumnGroup()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so finding 0.125 in the file shows the interval
            // is not written with the thread culture; the finally block restores the old culture
            // for later tests on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            string[] lines;
            try
            {
                lines = SaveCsv(CreateModel(SampleMode.MultipleFrameWithLowPrecision, 1));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal("SampleType,MultipleFrameWithLowPrecision", lines[6]);
            Assert.Equal("SampleInterval(ms),0.125", lines[7]);
            // With one history the data part is a single column group: the header and two rows.
            Assert.Equal(new[] { "Time(ms),CHN1,CHN2,CHN513", "0,1,-3,0", "1,2,,1" }, lines.Skip(lines.Length - 3));
        }

        [Fact]
        public void Msmcsf_SavesAndLoadsTheSameModel()
        {
            var db = CreateModel(SampleMode.MultipleFrameWithHighPrecision, 2);
            var path = TempFile(".msmcsf");
            var adapter = DbAdapterFactory.Create("msmcsf");
            adapter.Path = path;
            // Filling the path with 1 MiB of zeros first and checking the size afterwards shows
            // that Save replaces the file's contents instead of writing over its start.
            File.WriteAllBytes(path, new byte[1 << 20]);
            adapter.Save(db);
            Assert.True(new FileInfo(path).Length < 1 << 20);

            // The reader is chosen from the file's extension with the dot trimmed, which gives
            // msmcsf.
            var reader = DbAdapterFactory.Create(Path.GetExtension(path).TrimStart('.'));
            reader.Path = path;
            var loaded = reader.Load();
            File.Delete(path);

            Assert.Equal(db.SampleMode, loaded.SampleMode);
            Assert.Equal(db.DriverName, loaded.DriverName);
            Assert.Equal(new[] { "Speed", "Torque" }, loaded.AnalogSampleInfos.Select(s => s.FunctionName));
            Assert.Equal(db.AnalogSampleInfos.Select(s => s.Axis), loaded.AnalogSampleInfos.Select(s => s.Axis));
            Assert.Equal("Servo on", loaded.DigitalSampleInfos.Single().FunctionName);
            Assert.Equal(3, loaded.TriggerInfo.TriggerSource1.Value);
            Assert.Equal(2, loaded.TriggerInfo.TriggerMode.Value);
            // Tuple equality compares items, so every history number and time has to come back
            // unchanged.
            Assert.Equal(db.HistoryInfos, loaded.HistoryInfos);
            Assert.Equal(db.AnalogDataInfos[1].Data[1], loaded.AnalogDataInfos[1].Data[1]);
            Assert.Equal(db.DigitalDataInfos[1].Data[0], loaded.DigitalDataInfos[1].Data[0]);
        }

        [Fact]
        public void Msmcsf_BindsTypesSavedUnderTheOldAssemblyName()
        {
            var binder = new BinaryDbAdapter.RenameBinder();

            Assert.Equal(typeof(DbModel), binder.BindToType("CyleMex.OscilloScope, Version=1.0.0.0", "CyleMex.OscilloScope.DataBase.DbModel"));
            Assert.Equal(typeof(List<SampleInfo>), binder.BindToType("mscorlib",
                "System.Collections.Generic.List`1[[CyleMex.OscilloScope.DataBase.SampleInfo, CyleMex.OscilloScope, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]]"));
            Assert.Throws<SerializationException>(() => binder.BindToType("mscorlib", "System.IO.FileInfo"));
            Assert.Throws<SerializationException>(() => binder.BindToType("mscorlib", "System.Collections.Generic.List`1[[System.IO.FileInfo, mscorlib]]"));
        }

        [Fact]
        public void AdapterFactory_ChoosesByExtensionAndSampleMode()
        {
            // Extension matching ignores case, an unknown extension returns the one
            // DbAdapterFactory.None object (Assert.Same checks identity), and by sample mode low
            // precision gives the csv adapter while multiple-frame high precision gives the binary
            // one.
            Assert.IsType<CommonDbAdapter>(DbAdapterFactory.Create("CSV"));
            Assert.IsType<BinaryDbAdapter>(DbAdapterFactory.Create("msmcsf"));
            Assert.Same(DbAdapterFactory.None, DbAdapterFactory.Create("txt"));
            Assert.IsType<CommonDbAdapter>(DbAdapterFactory.Create(SampleMode.MultipleFrameWithLowPrecision));
            Assert.IsType<BinaryDbAdapter>(DbAdapterFactory.Create(SampleMode.MultipleFrameWithHighPrecision));

            // Filters depend on mode and user: single-frame high precision offers only csv even to
            // Admin, and multiple-frame high precision offers msmcsf to Common and msmcsf then csv
            // to Admin.
            Assert.Equal(new[] { "*.csv" }, DbAdapterFactory.GetFileTypes(SampleMode.SingleFrameWithHighPrecision, User.Admin));
            Assert.Equal(new[] { "*.msmcsf" }, DbAdapterFactory.GetFileTypes(SampleMode.MultipleFrameWithHighPrecision, User.Common));
            Assert.Equal(new[] { "*.msmcsf", "*.csv" }, DbAdapterFactory.GetFileTypes(SampleMode.MultipleFrameWithHighPrecision, User.Admin));
        }
    }
}
