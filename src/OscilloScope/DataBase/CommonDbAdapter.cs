/*
 * Reads and writes a comma-separated sample file. The file holds a DeviceType line, header lines
 * keyed by their first field (device version, CHN channel definitions, sample mode, interval,
 * trigger settings, ending with ReceivePoints), HistoryNo lines, a "Time(ms)" column header, then
 * one row per sample point. Load runs four stages on one StreamReader: GetDriverInfo,
 * GetSampleInfo, GetHistoryInfo, GetPointInfo. Each stage resumes where the previous one stopped
 * and consumes the marker line that ends its part, so the order is fixed. Channel names missing
 * from the file are looked up over OLE DB through ConnectString; the command and series code are
 * cached in fields during a load. Save writes the same layout from a DbModel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;
using CyleMex.OscilloScope.Common;
using CyleMex.OscilloScope.Model;

namespace CyleMex.OscilloScope.DataBase
{
    /// <summary>
    /// common database adapter
    /// </summary>
    public class CommonDbAdapter : IDbAdapter
    {
        /// <summary>
        /// The remark
        /// </summary>
        public const string Remark = "CSV File";

        /// <summary>
        /// The suffix
        /// </summary>
        public const string Suffix = "csv";

        /// <summary>
        /// The digital offset
        /// </summary>
        public const int DigitalOffset = 512;

        /// <summary>
        /// The ms1 sampling mode of single frame
        /// </summary>
        private const string MS1SingleFrameMode = "SingleFrameHighPercision";

        /// <summary>
        /// The ms1 sampling mode of multi frame
        /// </summary>
        private const string MS1MultiFrameMode = "MultiFrameLowPercision";

        /// <summary>
        /// The series code
        /// </summary>
        private int seriesCode;

        /// <summary>
        /// The init sedries code
        /// </summary>
        private bool initSeriesCode;

        /// <summary>
        /// The channel name
        /// </summary>
        private bool initChannelName;

        /// <summary>
        /// The command
        /// </summary>
        private OleDbCommand command;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonDbAdapter"/> class.
        /// </summary>
        public CommonDbAdapter()
        {
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; set; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return Remark;
            }
        }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>The extension.</value>
        public string Extension
        {
            get
            {
                return Suffix;
            }
        }

        /// <summary>
        /// Gets or sets the connect string.
        /// </summary>
        /// <value>The connect string.</value>
        public string ConnectString { get; set; }

        /// <summary>
        /// Gets or sets the language postfix.
        /// </summary>
        /// <value>The language postfix.</value>
        public string LanguagePostfix { get; set; }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        /// <returns>DbModel.</returns>
        public DbModel Load()
        {
            // Resetting this flag makes the first nameless CHN line of this load open the new
            // connection below and query the series code again. Without the reset, a second Load
            // on the same adapter would reuse the cached command, whose connection was disposed at
            // the end of the previous load.
            this.initSeriesCode = false;
            // The connection is opened only if some CHN line lacks a name; disposing it at the end
            // closes it either way.
            using (OleDbConnection conn = new OleDbConnection(ConnectString))
            {
                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (var stream = new FileStream(this.Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Encoding.Default matches the encoding Save writes with.
                    using (var reader = new StreamReader(stream, Encoding.Default))
                    {
                        var line = 0;
                        DbModel db = new DbModel();

                        var driverName = string.Empty;
                        int driverCode = 0;
                        // Stage one consumes the DeviceType line. Every stage returns the running
                        // count of lines read, which the next stage continues from.
                        line = this.GetDriverInfo(
                            reader,
                            line,
                            out driverName,
                            out driverCode);

                        // Stage two reads header lines up to and including ReceivePoints. It fills
                        // db with the device version, both channel lists, sample mode, interval
                        // and trigger settings.
                        line = this.GetSampleInfo(
                            reader,
                            conn,
                            driverName,
                            line,
                            db);

                        // 兼容老格式改进老的格式，没有历史信息时增加一个默认项
                        line = this.GetHistoryInfo(
                            reader,
                            line,
                            db.HistoryInfos);
                        // The default entry has history number 0, which is the key the multi-frame
                        // branch of Save reads.
                        if (db.HistoryInfos.Count == 0)
                        {
                            db.HistoryInfos.Add(new Tuple<int, DateTime>(0, DateTime.Now));
                        }

                        // 初始化模拟量与开关量的结构
                        foreach (var sample in db.AnalogSampleInfos)
                        {
                            // Each channel gets an empty list for every history number before any
                            // row is read, because GetPointInfo indexes Data by history number
                            // without checking. A repeated channel index or history number makes
                            // Dictionary.Add throw ArgumentException.
                            db.AnalogDataInfos.Add(
                               sample.Index,
                               new DataInfo(sample.Index, new Dictionary<int, List<int>>()));
                            foreach (var history in db.HistoryInfos)
                            {
                                db.AnalogDataInfos[sample.Index].Data.Add(history.Item1, new List<int>());
                            }
                        }

                        // Digital channels are keyed by the index GetSampleInfo already reduced by
                        // DigitalOffset.
                        foreach (var sample in db.DigitalSampleInfos)
                        {
                            db.DigitalDataInfos.Add(
                               sample.Index,
                               new DataInfo(sample.Index, new Dictionary<int, List<int>>()));
                            foreach (var history in db.HistoryInfos)
                            {
                                db.DigitalDataInfos[sample.Index].Data.Add(history.Item1, new List<int>());
                            }
                        }

                        // Stage four reads every remaining row into the lists built above.
                        line = this.GetPointInfo(
                            reader,
                            line,
                            db.AnalogDataInfos,
                            db.DigitalDataInfos,
                            db.HistoryInfos);

                        db.DriverName = driverName;
                        // driverCode stays -1 when the DeviceType line had no third field.
                        db.DriverCode = driverCode;

                        return db;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the driver information.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="line">The line.</param>
        /// <returns>System.Int32.</returns>
        /// <exception cref="CyleMex.OscilloScope.Common.DataFileException">未能加载驱动器类型，请检查文件</exception>
        private int GetDriverInfo(StreamReader reader, int line, out string driverName, out int driverCode)
        {
            // These defaults, an empty name and code -1, are returned when no usable DeviceType
            // line is found.
            driverName = string.Empty;
            driverCode = -1;
            // Blank lines are skipped; the first non-empty line decides the result and is the only
            // other line consumed.
            while (!reader.EndOfStream)
            {
                line++;
                var content = reader.ReadLine();
                if (!string.IsNullOrEmpty(content))
                {
                    var parts = content.Split(new char[] { ',' });

                    // A line with a single field ends this stage with the defaults, and the next
                    // stage does not read that line again.
                    if (parts.Length < 2)
                    {
                        break;
                    }

                    // Any other first field throws, so after blank lines a file must begin with
                    // DeviceType.
                    if (parts[0] != "DeviceType")
                    {
                        throw new DataFileException("未能加载驱动器类型，请检查文件");
                    }

                    // For example, "DeviceType,ABC_1,3" gives name "ABC_1" and code 3, while
                    // "DeviceType,ABC_1" leaves the code at -1.
                    driverName = parts[1];
                    if (parts.Length < 3)
                    {
                        break;
                    }

                    // A code that is not numeric makes Convert.ToInt32 throw FormatException.
                    driverCode = Convert.ToInt32(parts[2]);

                    break;
                }
            }

            return line;
        }

        /// <summary>
        /// Gets the int32 value.
        /// </summary>
        /// <param name="buffer">The array.</param>
        /// <param name="index">The index.</param>
        /// <param name="fromBase">From base.</param>
        /// <returns>System.Int32.</returns>
        private int GetInt32(string[] buffer, int index, int fromBase)
        {
            // An index past the end, or a negative index, gives 0 instead of throwing, so a short
            // DeviceVersion line leaves the missing versions at 0. Text that is not a number in
            // fromBase still throws FormatException.
            if (index >= buffer.Length || index < 0)
            {
                return 0;
            }

            return Convert.ToInt32(buffer[index], fromBase);
        }

        /// <summary>
        /// Gets the string value.
        /// </summary>
        /// <param name="buffer">The array.</param>
        /// <param name="index">The index.</param>
        /// <returns>System.String.</returns>
        private string GetString(string[] buffer, int index)
        {
            // A missing field gives an empty string; for example, MainVersion on a DeviceVersion
            // line with only five fields.
            if (index >= buffer.Length || index < 0)
            {
                return string.Empty;
            }

            return buffer[index];
        }

        /// <summary>
        /// Gets the language postfix restricted to characters allowed in a table name.
        /// </summary>
        /// <returns>System.String.</returns>
        private string GetTablePostfix()
        {
            // Every other character is dropped and null becomes empty; for example, "_en-US"
            // becomes "_enUS". The result is appended to the table names of both queries in
            // GetSampleInfo.
            return new string((LanguagePostfix ?? string.Empty)
                .Where(ch => char.IsLetterOrDigit(ch) || ch == '_')
                .ToArray());
        }

        /// <summary>
        /// Parses the device version.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="model">The model.</param>
        private void ParseDeviceVersion(string[] buffer, DbModel model)
        {
            // Fields are assigned one at a time, so an exception stops at the failing field and is
            // then swallowed. For "DeviceVersion,1,x", FirmwareVersion becomes 1 while the other
            // four values keep what they held before.
            try
            {
                // Field 0 is the "DeviceVersion" key itself, so the versions start at index 1, in
                // the order Save writes them.
                model.FirmwareVersion = (short)GetInt32(buffer, 1, 10);
                model.CoprocessorVersion = (short)GetInt32(buffer, 2, 10);
                model.CpldFpgaVersion = (short)GetInt32(buffer, 3, 10);
                model.HardwareVersion = (short)GetInt32(buffer, 4, 10);
                model.MainVersion = GetString(buffer, 5);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the sample information.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="conn">The conn.</param>
        /// <param name="driverName">Name of the driver.</param>
        /// <param name="line">The line.</param>
        /// <param name="model">The model.</param>
        /// <returns>System.Int32.</returns>
        private int GetSampleInfo(
            StreamReader reader,
            OleDbConnection conn,
            string driverName,
            int line,
            DbModel model)
        {
            // The loop runs until a ReceivePoints line or the end of the file. Lines with fewer
            // than two fields and unrecognised keys are skipped, and FramePoints is matched but
            // its value is not read.
            while (!reader.EndOfStream)
            {
                line++;
                var content = reader.ReadLine();
                if (!string.IsNullOrEmpty(content))
                {
                    var parts = content.Split(new char[] { ',' });
                    if (parts.Length >= 2)
                    {
                        // Leading NUL characters are stripped from the key before it is compared.
                        var argumentName = parts[0].TrimStart('\0');
                        if (argumentName == "DeviceVersion")
                        {
                            // DeviceVersion,FirmwareVersion,CoprocessorVersion,CpldFpgaVersion,HardwareVersion,MainVersion
                            this.ParseDeviceVersion(parts, model);
                        }
                        else if (argumentName.StartsWith("CHN"))
                        {
                            // The channel number follows "CHN": "CHN3" gives 3, and "CHN515" gives
                            // 515, which the DigitalOffset test below turns into digital channel
                            // 3.
                            var index = Convert.ToInt32(argumentName.Substring(3));
                            // The function number is decimal text; text that is not a number
                            // throws FormatException.
                            var functionNumber = Convert.ToInt32(parts[1]);
                            var functionName = string.Empty;
                            var axis = 0;

                            // A name field that is present is used as it is, even when empty, so
                            // "CHN3,17,,0" gives an empty name without a database lookup.
                            if (parts.Length > 2)
                            {
                                functionName = parts[2];
                            }
                            else
                            {
                                // The first nameless channel of a load opens the connection and
                                // finds the series code once; later channels reuse that result.
                                if (!this.initSeriesCode)
                                {
                                    conn.Open();
                                    // The part of the driver name before the first underscore is
                                    // looked up with a leading underscore added, so "ABC_1"
                                    // queries ExtName "_ABC". A driver name without '_' makes
                                    // Substring throw ArgumentOutOfRangeException.
                                    var name = driverName.Substring(0, driverName.IndexOf('_'));
                                    // OLE DB binds '?' placeholders by position, so parameters
                                    // must be added in the order their placeholders appear in the
                                    // text.
                                    this.command = new OleDbCommand(
                                        string.Format("SELECT SeriesCode FROM DBExtNameTable{0} WHERE ExtName = ?",
                                            this.GetTablePostfix()),
                                        conn);
                                    var parameter = new OleDbParameter();
                                    parameter.OleDbType = OleDbType.BSTR;
                                    parameter.Value = "_" + name;
                                    this.command.Parameters.Add(parameter);
                                    // The series code stays 0 when no row matches.
                                    this.seriesCode = 0;
                                    var dataReader = this.command.ExecuteReader();
                                    if (dataReader.Read())
                                    {
                                        this.seriesCode = dataReader.GetInt32(0);
                                    }

                                    dataReader.Close();

                                    // Both flags are set together, so from here on every nameless
                                    // CHN line of this load runs the channel-name query.
                                    this.initChannelName = true;
                                    this.initSeriesCode = true;
                                }

                                if (this.initChannelName)
                                {
                                    // The series-code parameter is cleared and the same command is
                                    // pointed at the channel table; on every later call this just
                                    // rebuilds the two parameters.
                                    this.command.Parameters.Clear();
                                    this.command.CommandText = string.Format(
                                        "SELECT ChnName FROM ChannelTable{0} WHERE ChnNumber = ? AND SupportSeries = ?",
                                        this.GetTablePostfix());

                                    var parameter = new OleDbParameter();
                                    parameter.OleDbType = OleDbType.BSTR;
                                    // The first placeholder, ChnNumber, gets the function number
                                    // as upper-case hex; for example, 26 becomes "1A".
                                    parameter.Value = functionNumber.ToString("X");
                                    this.command.Parameters.Add(parameter);

                                    parameter = new OleDbParameter();
                                    parameter.OleDbType = OleDbType.BSTR;
                                    // The second placeholder, SupportSeries, gets the series code
                                    // followed by "000"; for example, 5 becomes "5000".
                                    parameter.Value = string.Format("{0}000", this.seriesCode);
                                    this.command.Parameters.Add(parameter);

                                    var dataReader = this.command.ExecuteReader();
                                    if (dataReader.Read())
                                    {
                                        // With no matching row the name stays empty.
                                        functionName = dataReader.GetString(0);
                                    }

                                    dataReader.Close();
                                }
                            }

                            // The file stores the axis zero-based and the model one-based, so file
                            // value 0 becomes Axis 1, and Save writes Axis - 1 back.
                            if (parts.Length > 3)
                            {
                                axis = Convert.ToInt32(parts[3]);
                            }

                            // Channel numbers below DigitalOffset (512) are analog; all others are
                            // digital.
                            if (index < DigitalOffset)
                            {
                                var is32Bit = true;
                                var functionClass = string.Empty;
                                var functionType = FunctionType.Standard;
                                var scale = 0;

                                if (parts.Length > 4)
                                {
                                    // Fields 4 to 6 are optional, and a missing field keeps its
                                    // default. A field that is present but rejected by TryParse
                                    // sets the value to false or 0, so "CHN3,17,Name,0,yes" gives
                                    // Is32Bit false rather than true.
                                    bool.TryParse(parts[4], out is32Bit);
                                }

                                if (parts.Length > 5)
                                {
                                    functionClass = parts[5];
                                }

                                if (parts.Length > 6)
                                {
                                    // Scale text that is not an int gives 0.
                                    int.TryParse(parts[6], out scale);
                                }

                                // Analog channels read from this file always get
                                // FunctionType.Standard.
                                model.AnalogSampleInfos.Add(new SampleInfo(
                                    index, 
                                    axis + 1, 
                                    is32Bit, 
                                    functionNumber, 
                                    functionName, 
                                    functionClass, 
                                    functionType, 
                                    scale));
                            }
                            else
                            {
                                // Digital channels are stored with DigitalOffset subtracted and
                                // fixed values for the remaining settings; any fields after the
                                // axis are ignored.
                                model.DigitalSampleInfos.Add(new SampleInfo(
                                    index - DigitalOffset, 
                                    axis + 1, 
                                    true, 
                                    functionNumber, 
                                    functionName, 
                                    string.Empty,
                                    FunctionType.Standard,
                                    0));
                            }
                        }
                        else if (argumentName == "FramePoints")
                        {
                        }
                        else if (argumentName == "SampleType")
                        {
                            SampleMode sampleType;
                            // Enum member names are tried first; this match is case-sensitive, and
                            // numeric text also parses, even a number that names no member. Then
                            // the two alternate spellings are tried, and anything else falls back
                            // to single frame with high precision.
                            if (!Enum.TryParse(parts[1], out sampleType))
                            {
                                if (parts[1] == MS1SingleFrameMode)
                                {
                                    sampleType = SampleMode.SingleFrameWithHighPrecision;
                                }
                                else if (parts[1] == MS1MultiFrameMode)
                                {
                                    sampleType = SampleMode.MultipleFrameWithLowPrecision;
                                }
                                else
                                {
                                    sampleType = SampleMode.SingleFrameWithHighPrecision;
                                }
                            }

                            model.SampleMode = sampleType;
                        }
                        else if (argumentName == "SampleInterval(ms)")
                        {
                            // The invariant culture makes "0.5" parse the same in every locale,
                            // matching Save. Text that is not a number throws FormatException.
                            model.SampleInterval = double.Parse(parts[1], CultureInfo.InvariantCulture);
                        }
                        else if (argumentName == "TriggerSource0")
                        {
                            int id;
                            // Trigger lines carry the name in field 1 and the numeric id in field
                            // 2, the order Save writes. A line without field 2 throws
                            // IndexOutOfRangeException, and an id that does not parse becomes 0.
                            int.TryParse(parts[2], out id);
                            model.TriggerInfo.TriggerSource0 = new TriggerSource(id, parts[1]);
                        }
                        else if (argumentName == "TriggerSource1")
                        {
                            int id;
                            int.TryParse(parts[2], out id);
                            model.TriggerInfo.TriggerSource1 = new TriggerSource(id, parts[1]);
                        }
                        else if (argumentName == "TriggerMode")
                        {
                            int id;
                            int.TryParse(parts[2], out id);
                            model.TriggerInfo.TriggerMode = new TriggerMode(id, parts[1]);
                        }
                        else if (argumentName == "TriggerThreshold")
                        {
                            int threshold;
                            // A threshold that does not parse becomes 0.
                            int.TryParse(parts[1], out threshold);
                            model.TriggerInfo.TriggerThreshold = threshold;
                        }
                        else if (argumentName == "TriggerPosition")
                        {
                            ushort position;
                            // A value that is not numeric or lies outside 0 to 65535 becomes 0.
                            ushort.TryParse(parts[1], out position);
                            model.TriggerInfo.Position = position;
                        }
                        else if (argumentName == "SupportTriggerPosition")
                        {
                            bool supportPositionTrigger;
                            // Only "True" or "False" parse, in any letter case; anything else
                            // gives false.
                            bool.TryParse(parts[1], out supportPositionTrigger);
                            model.SupportPositionTrigger = supportPositionTrigger;
                        }
                        else if (argumentName == "ReceivePoints")
                        {
                            // ReceivePoints ends the header. The line is consumed and its value
                            // ignored, so the history stage starts on the following line.
                            break;
                        }
                    }
                }
            }

            return line;
        }

        /// <summary>
        /// Gets the history information.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="line">The line.</param>
        /// <param name="historyInfos">The history infos.</param>
        /// <returns>System.Int32.</returns>
        private int GetHistoryInfo(
            StreamReader reader, 
            int line,
            List<Tuple<int, DateTime>> historyInfos)
        {
            // HistoryNo lines are read until the "Time(ms)" column header, which is consumed. Its
            // column names are not used, because GetPointInfo assigns values by position.
            while (!reader.EndOfStream)
            {
                line++;
                var content = reader.ReadLine();
                if (!string.IsNullOrEmpty(content))
                {
                    var parts = content.Split(new char[] { ',' });
                    if (parts.Length >= 2)
                    {
                        var argumentName = parts[0].TrimStart('\0');
                        if (argumentName == "Time(ms)")
                        {
                            break;
                        }
                        else if (argumentName.StartsWith("HistoryNo"))
                        {
                            // The history number follows the 9 characters of "HistoryNo"; for
                            // example, "HistoryNo2" gives 2.
                            var index = Convert.ToInt32(argumentName.Substring(9));
                            // Convert.ToDateTime parses with the current culture, the same culture
                            // Save's WriteLine formats with, so reading under a different culture
                            // can throw FormatException.
                            var endTime = Convert.ToDateTime(parts[1]);
                            // Histories keep their file order, and GetPointInfo relies on that
                            // order to assign columns.
                            historyInfos.Add(new Tuple<int, DateTime>(index, endTime));
                        }
                    }
                }
            }

            return line;
        }

        /// <summary>
        /// Gets the point information.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="line">The line.</param>
        /// <param name="analogInfos">The analog infos.</param>
        /// <param name="digitalInfos">The digital infos.</param>
        /// <param name="historyInfos">The history infos.</param>
        /// <returns>System.Int32.</returns>
        private int GetPointInfo(
            StreamReader reader, 
            int line,
            Dictionary<int, DataInfo> analogInfos,
            Dictionary<int, DataInfo> digitalInfos,
            List<Tuple<int, DateTime>> historyInfos)
        {
            // Every remaining row with at least two fields is split across the channels; rows
            // without a comma are skipped.
            while (!reader.EndOfStream)
            {
                line++;
                var content = reader.ReadLine();
                if (!string.IsNullOrEmpty(content))
                {
                    var parts = content.Split(new char[] { ',' });
                    if (parts.Length >= 2)
                    {
                        // Field 0 is the point index Save writes, so values start at field 1.
                        int i = 1;
                        // Columns are consumed left to right: for each history in list order, all
                        // analog channels, then all digital ones, in dictionary enumeration order.
                        // With two histories, one analog and one digital channel, row
                        // "0,10,1,11,0" adds 10 and 1 to the first history and 11 and 0 to the
                        // second.
                        foreach (var history in historyInfos)
                        {
                            foreach (var analog in analogInfos.Values)
                            {
                                // Once a short row runs out, i stays at the end, so every
                                // remaining channel and history gets no value from that row.
                                if (i >= parts.Length)
                                {
                                    break;
                                }

                                var cell = parts[i++];
                                // An empty cell adds nothing, so that channel's later values move
                                // up in its list, and the lists can end up with different lengths.
                                if (!string.IsNullOrEmpty(cell))
                                {
                                    // Analog cells may hold decimals: the text is parsed with the
                                    // current culture and rounded to nearest even, so "2.5"
                                    // becomes 2 and "3.5" becomes 4.
                                    analog.Data[history.Item1].Add(Convert.ToInt32(Convert.ToDouble(cell)));
                                }
                            }

                            foreach (var digital in digitalInfos.Values)
                            {
                                if (i >= parts.Length)
                                {
                                    break;
                                }

                                var cell = parts[i++];
                                if (!string.IsNullOrEmpty(cell))
                                {
                                    // Digital cells must be integer text; "1.0" throws
                                    // FormatException.
                                    digital.Data[history.Item1].Add(Convert.ToInt32(cell));
                                }
                            }
                        }
                    }
                }
            }

            return line;
        }

        /// <summary>
        /// Saves the specified db.
        /// </summary>
        /// <param name="db">The database.</param>
        public void Save(DbModel db)
        {
            // Any existing file is overwritten, using the Encoding.Default that Load reads with.
            using (var writer = new StreamWriter(this.Path, false, Encoding.Default))
            {
                // 保存Device类型以及设备ID
                writer.WriteLine(string.Format("DeviceType,{0},{1}", db.DriverName, db.DriverCode));
                // The version fields go out in the order ParseDeviceVersion reads them, as fields
                // 1 to 5.
                writer.WriteLine(string.Format(
                    "DeviceVersion,{0},{1},{2},{3},{4}",
                    db.FirmwareVersion,
                    db.CoprocessorVersion,
                    db.CpldFpgaVersion,
                    db.HardwareVersion,
                    db.MainVersion));
                foreach (var analog in db.AnalogSampleInfos)
                {
                    // Analog line layout: index, function number, name, zero-based axis, Is32Bit
                    // as "True" or "False", function class, then scale. These are the fields
                    // GetSampleInfo reads.
                    writer.WriteLine(string.Format("CHN{0},{1},{2},{3},{4},{5},{6}", 
                        analog.Index, 
                        analog.FunctionNumber, 
                        analog.FunctionName,
                        analog.Axis - 1,
                        analog.Is32Bit,
                        analog.FunctionClass,
                        analog.Scale));
                }

                foreach (var digital in db.DigitalSampleInfos)
                {
                    // Digital channels are written with DigitalOffset added back, so digital
                    // channel 3 becomes CHN515, and they carry only number, name and axis.
                    writer.WriteLine(string.Format("CHN{0},{1},{2},{3}",
                        digital.Index + DigitalOffset, 
                        digital.FunctionNumber, 
                        digital.FunctionName,
                        digital.Axis - 1));
                }

                // The row count is the longest point list over every channel and history of both
                // kinds; for example, analog lists of 100 and 80 plus a digital list of 120 give
                // 120.
                var count = Math.Max(this.GetPointCount(db.AnalogDataInfos), this.GetPointCount(db.DigitalDataInfos));

                // FramePoints and ReceivePoints both carry this count, but Load reads neither
                // value.
                writer.WriteLine(string.Format("FramePoints,{0}", count));
                writer.WriteLine(string.Format("SampleType,{0}", db.SampleMode));
                // The invariant culture keeps the decimal separator as '.', which Load's
                // double.Parse expects.
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "SampleInterval(ms),{0}", db.SampleInterval));
                // These TextWriter format calls require TriggerInfo and its three trigger members
                // to be non-null.
                writer.WriteLine(
                    "TriggerSource0,{0},{1}",
                    db.TriggerInfo.TriggerSource0.Name,
                    db.TriggerInfo.TriggerSource0.Value);
                writer.WriteLine(
                    "TriggerSource1,{0},{1}",
                    db.TriggerInfo.TriggerSource1.Name,
                    db.TriggerInfo.TriggerSource1.Value);
                writer.WriteLine(
                    "TriggerMode,{0},{1}",
                    db.TriggerInfo.TriggerMode.Name,
                    db.TriggerInfo.TriggerMode.Value);
                writer.WriteLine("TriggerThreshold,{0}", db.TriggerInfo.TriggerThreshold);
                writer.WriteLine("TriggerPosition,{0}", db.TriggerInfo.Position);
                writer.WriteLine("SupportTriggerPosition,{0}", db.SupportPositionTrigger);

                writer.WriteLine(string.Format("ReceivePoints,{0}", count));

                foreach (var history in db.HistoryInfos)
                {
                    // History lines are written in list order with the date in the current
                    // culture, which is the order and culture GetHistoryInfo reads them with.
                    writer.WriteLine("HistoryNo{0},{1}", history.Item1, history.Item2);
                }

                // The trailing comma keeps at least two fields on this line even with no channels,
                // so GetHistoryInfo still recognises it as the header.
                writer.Write("Time(ms),");
                // In single-frame mode the column names repeat once per history; for example, two
                // histories with CHN0 and CHN512 give "Time(ms),CHN0,CHN512,CHN0,CHN512". A mode
                // other than the three handled here writes no column names.
                if (db.SampleMode == SampleMode.SingleFrameWithHighPrecision)
                {
                    for (int time = 0; time < db.HistoryInfos.Count; time++)
                    {
                        writer.Write(string.Join(",", db.AnalogSampleInfos
                            .Select(d => string.Format("CHN{0}", d.Index))));
                        if (db.DigitalSampleInfos.Count > 0)
                        {
                            writer.Write(",");
                        }

                        writer.Write(string.Join(",", db.DigitalSampleInfos
                            .Select(d => string.Format("CHN{0}", d.Index + DigitalOffset))));

                        if (time < db.HistoryInfos.Count - 1)
                        {
                            writer.Write(",");
                        }
                    }
                }
                else if (db.SampleMode == SampleMode.MultipleFrameWithLowPrecision || 
                    db.SampleMode == SampleMode.MultipleFrameWithHighPrecision)
                {
                    // Multi-frame files carry a single group of columns.
                    writer.Write(string.Join(",", db.AnalogSampleInfos
                        .Select(d => string.Format("CHN{0}", d.Index))));
                    if (db.DigitalSampleInfos.Count > 0)
                    {
                        writer.Write(",");
                    }

                    writer.Write(string.Join(",", db.DigitalSampleInfos
                        .Select(d => string.Format("CHN{0}", d.Index + DigitalOffset))));
                }

                writer.WriteLine();
                // Each row starts with the point index, which Load skips, followed by one cell per
                // column in the header.
                for (int dataIndex = 0; dataIndex < count; dataIndex++)
                {
                    writer.Write(dataIndex);

                    if (db.SampleMode == SampleMode.SingleFrameWithHighPrecision)
                    {
                        // historyIndex counts positions 0, 1, 2…, but WriteHistoryValueText uses
                        // it as the history-number key. So values appear only for histories whose
                        // number equals their position; the others give empty cells.
                        for (int historyIndex = 0; historyIndex < db.HistoryInfos.Count; historyIndex++)
                        {
                            foreach (var sample in db.AnalogSampleInfos)
                            {
                                writer.Write(',');
                                WriteHistoryValueText(
                                    db.AnalogDataInfos,
                                    writer,
                                    dataIndex,
                                    historyIndex,
                                    sample.Index);
                            }

                            foreach (var sample in db.DigitalSampleInfos)
                            {
                                writer.Write(',');
                                WriteHistoryValueText(
                                    db.DigitalDataInfos,
                                    writer,
                                    dataIndex,
                                    historyIndex,
                                    sample.Index);
                            }
                        }
                    }
                    else if (db.SampleMode == SampleMode.MultipleFrameWithLowPrecision || 
                        db.SampleMode == SampleMode.MultipleFrameWithHighPrecision)
                    {
                        // Multi-frame rows read history key 0, the key Load adds when a file has
                        // no HistoryNo lines.
                        foreach (var sample in db.AnalogSampleInfos)
                        {
                            writer.Write(',');
                            WriteHistoryValueText(
                                db.AnalogDataInfos,
                                writer,
                                dataIndex,
                                0,
                                sample.Index);
                        }

                        foreach (var sample in db.DigitalSampleInfos)
                        {
                            writer.Write(',');
                            WriteHistoryValueText(
                                db.DigitalDataInfos,
                                writer,
                                dataIndex,
                                0,
                                sample.Index);
                        }
                    }

                    // In an unhandled sample mode each row holds only the point index.
                    writer.WriteLine();
                }
            }
        }

        /// <summary>
        /// Writes the history value text.
        /// </summary>
        /// <param name="datas">The infos.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="dataIndex">Index of the data.</param>
        /// <param name="historyIndex">Index of the history.</param>
        /// <param name="channelIndex">Index of the channel.</param>
        private static void WriteHistoryValueText(
            Dictionary<int, DataInfo> datas, 
            StreamWriter writer, 
            int dataIndex, 
            int historyIndex, 
            int channelIndex)
        {
            // A missing channel, history key or point writes nothing, leaving an empty cell after
            // the comma the caller already wrote; Load skips such cells.
            if (datas.ContainsKey(channelIndex) &&
               datas[channelIndex].Data.ContainsKey(historyIndex))
            {
                var list = datas[channelIndex].Data[historyIndex];
                if (dataIndex < list.Count)
                {
                    writer.Write(list[dataIndex].ToString());
                }
                else
                {
                    writer.Write(string.Empty);
                }
            }
            else
            {
                writer.Write(string.Empty);
            }
        }

        /// <summary>
        /// Gets the point count.
        /// </summary>
        /// <param name="datas">The datas.</param>
        /// <returns>System.Int32.</returns>
        private int GetPointCount(Dictionary<int, DataInfo> datas)
        {
            // The count starts at 0, so empty dictionaries lead Save to write no data rows.
            int count = 0;
            foreach (var data in datas.Values)
            {
                foreach (var points in data.Data.Values)
                {
                    count = Math.Max(count, points.Count);
                }
            }

            return count;
        }
    }
}
