/*
 * Loads translated UI texts from a database table over OLE DB and copies them into the static
 * members of StringResource. The connection string is fixed at construction. Each Update call
 * opens a connection and reads every row of LanguageTable into an id-to-text map, using the column
 * named by the language argument. It then assigns each StringResource member from that map by
 * numeric id. Ids absent from the table fall back to a per-call default, which is an empty string
 * unless a Chinese text is passed. Trigger source and edge texts are read from consecutive id
 * ranges into arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.OleDb;

namespace CyleMex.Resource
{
    /// <summary>
    /// The integer constants are LanID keys of rows in LanguageTable. Each one selects the text for
    /// the StringResource member that Update pairs it with.
    /// </summary>
    public class LanguageResource
    {
        // 通用
        public const int IDSTR_UnDefine = 39050;
        public const int IDSTR_OpenFileFail = 40603;

        // 采样设置
        public const int IDSTR_SampleSetupTabText = 41125;
        public const int IDSTR_SampleSetupText = 41126;
        public const int IDSTR_SampleModeText = 41127;
        public const int IDSTR_SampleIntervalText = 41120;
        public const int IDSTR_ContinuousSampleText = 41128;
        public const int IDSTR_TriggerConditionText = 41129;
        public const int IDSTR_TriggerSourceText = 41116;
        public const int IDSTR_TriggerModeText = 41117;
        public const int IDSTR_TriggerThresholdText = 41118;
        public const int IDSTR_TriggerPositionText = 41130;

        // 通道设置
        public const int IDSTR_AnalogChannelText = 41131;
        public const int IDSTR_DigitalChannelText = 41132;
        public const int IDSTR_ShowScaleText = 41133;
        public const int IDSTR_ScaleText = 41134;
        public const int IDSTR_OffsetText = 41135;

        // 其他tab
        public const int IDSTR_ChannelSetupTabText = 41136;
        public const int IDSTR_HistorySampleText = 41137;
        public const int IDSTR_OverlapScopeText = 41138;

        // 历史数据
        public const int IDSTR_NumberText = 41139;
        public const int IDSTR_TimeText = 41140;
        public const int IDSTR_Remark = 41141;
        public const int IDSTR_ClearText = 41142;
        public const int IDSTR_DeleteText = 39055;

        public const int IDSTR_ValueScaleChText = 41143;
        public const int IDSTR_TimeRangeText = 41144;

        // 采集
        public const int IDSTR_SampleText = 41145;
        public const int IDSTR_CursorText = 41146;
        public const int IDSTR_ResetSampleSetupText = 41147;
        public const int IDSTR_AutoAdaptText = 41148;
        public const int IDSTR_KeepChannelScaleText = 41149;
        public const int IDSTR_AxisText = 39063;
        public const int IDSTR_ChannelTriggerText = 41150;


        public const int IDSTR_SingleFrameHighPrecisionText = 41151;
        public const int IDSTR_MultiFrameLowPrecisionText = 41152;
        public const int IDSTR_MultiFrameHighPrecisionText = 41153;
        public const int IDSTR_StopText = 40706;
        public const int IDSTR_CursorViewTitle = 41154;
        public const int IDSTR_HorizontalAxisCursorText = 41155;
        public const int IDSTR_VerticalAxisCursorText = 41156;

        // 数据表头
        public const int IDSTR_NameText = 40301;
        public const int IDSTR_AnalogText = 41157;
        public const int IDSTR_DigitalText = 41158;
        public const int IDSTR_MaxText = 41159;
        public const int IDSTR_MinText = 41160;
        public const int IDSTR_MeanText = 41161;
        public const int IDSTR_EffectiveValueText = 41162;
        public const int IDSTR_ErrorText = 45250;
        public const int IDSTR_WarningText = 45251;

        public const int IDSTR_RamMutexTip = 41163;
        public const int IDSTR_OpenFile = 40500;

        public const int IDSTR_New = 41165;
        public const int IDSTR_Save = 39030;
        public const int IDSTR_Restore = 39031;
        public const int IDSTR_SaveAsShort = 43983;
        public const int IDSTR_ConfigurationName = 41166;
        public const int IDSTR_Comment = 39022;
        public const int IDSTR_SampleConditions = 41167;
        /// <summary>
        /// Holds 41127, the same key as IDSTR_SampleModeText, so Update gives SampleMode and
        /// SampleModeText the same text.
        /// </summary>
        public const int IDSTR_SampleMode = 41127;
        public const int IDSTR_SampleConfiguration = 41168;
        public const int IDSTR_Default = 41169;
        public const int IDSTR_Settings = 41170;

        public const int IDSTR_InPlaceRange = 45528;
        public const int IDSTR_CursorTip = 41171;
        public const int IDSTR_SettingTime = 41172;
        public const int IDSTR_Compute = 41173;

        public const int IDSTR_ProductVersion = 40576;
        public const int IDSTR_CoprocessorVersion = 44638;
        public const int IDSTR_CpldFpgaVersion = 44639;
        public const int IDSTR_FirmwareVersion = 44634;
        public const int IDSTR_SoftwareVersion = 44635;
        public const int IDSTR_HardwareVersion = 44640;

        public const int IDSTR_ExpandSideBar = 41174;
        public const int IDSTR_FoldSideBar = 41175;
        public const int IDSTR_OpenOscFile = 41176;
        public const int IDSTR_SaveOscFile = 41177;
        public const int IDSTR_OscConfigFile = 41178;
        public const int IDSTR_SaveSampleConfigTips = 41179;
        public const int IDSTR_NameRepeatTips = 41180;

        public const int IDSTR_QUICKSWITCHAXIS = 41181;
        public const int IDSTR_UPDATE = 41182;
        public const int IDSTR_IMPORTQUICKCONFIG = 41183;
        public const int IDSTR_SAMPLE = 41184;
        public const int IDSTR_READRELEVANTPARAMETER = 41185;
        public const int IDSTR_EXPORTCSV = 41186;
        public const int IDSTR_CLONE = 41187;
        public const int IDSTR_SAMPLECHANNEL_QUICKCONFIG = 41188;
        public const int IDSTR_QUICKCONFIG = 41189;
        public const int IDSTR_LoadParameter = 40555;
        public const int IDSTR_Tips = 39160;

        // 触发源，触发边沿，数据覆盖模式，指定故障码
        public const int IDSTR_TriggerSource0 = 90000;
        /// <summary>
        /// Base of a run of 3 keys, 90020 through 90022, that Update reads into
        /// StringResource.TriggerEdges.
        /// </summary>
        public const int IDSTR_TriggerMode0_Rising = 90020;
        public const int IDSTR_TriggerEdgeText = 45612;
        public const int IDSTR_DataCoverModeText = 45609;
        public const int IDSTR_ErrorCodeText = 45608;

        // 空白
        public const int IDSTR_BlankText = 41164;

        /// <summary>
        /// OLE DB connection string kept from the constructor; a new connection is opened with it
        /// on every Update call.
        /// </summary>
        private string _connectString;

        /// <summary>
        /// Stores the connection string only; no database access happens until Update.
        /// </summary>
        public LanguageResource(string connectString)
        {
            _connectString = connectString;
        }

        /// <summary>
        /// lang must name a column of LanguageTable holding one language's texts. langId is stored
        /// in StringResource.LangId before anything is read, so if the query throws, LangId has
        /// already changed while every text keeps its previous value.
        /// </summary>
        public void Update(String lang, short langId)
        {
            StringResource.LangId = langId;

            // Built afresh on each call; nothing from an earlier call is reused.
            Dictionary<int, String> map = new Dictionary<int, string>();

            // The using block closes the connection once all rows are copied into the map, before
            // any StringResource member is set.
            using (OleDbConnection conn = new OleDbConnection(_connectString))
            {
                conn.Open();

                // Every column is fetched, though only LanID and the column named by lang are read
                // below.
                OleDbCommand thisCommand = new OleDbCommand(
                                    "Select * from LanguageTable", conn);

                OleDbDataAdapter thisAdapter = new OleDbDataAdapter();
                thisAdapter.SelectCommand = thisCommand;
                DataTable thisData = new DataTable();
                // The connection is already open, so Fill uses it as is and loads all rows into
                // memory in one pass.
                thisAdapter.Fill(thisData);

                foreach(DataRow row in thisData.Rows)
                {
                    // Add throws ArgumentException if two rows share a LanID, aborting the whole
                    // update. Field<int> throws if LanID is null, and Field<String> throws if no
                    // column is named lang. A null text cell is stored as null and later returned
                    // as null rather than the default. Example: with lang "English", a row with
                    // LanID 41125 maps 41125 to that row's English cell.
                    map.Add(row.Field<int>("LanID"), row.Field<String>(lang));
                }
            }

            // This call and a few later ones pass a Chinese fallback. The rest use the
            // empty-string default, so an id missing from the table blanks that member instead of
            // keeping its initial StringResource text.
            StringResource.OpenFileFail = this.GetValueOrDefault(map, IDSTR_OpenFileFail, "打开文件失败");
            StringResource.UndefinedText = GetValueOrDefault(map, IDSTR_UnDefine);
            StringResource.SampleSetupTabText = GetValueOrDefault(map, IDSTR_SampleSetupTabText);
            StringResource.SampleSetupText = GetValueOrDefault(map, IDSTR_SampleSetupText);
            StringResource.SampleModeText = GetValueOrDefault(map, IDSTR_SampleModeText);
            StringResource.SampleIntervalText = GetValueOrDefault(map, IDSTR_SampleIntervalText);
            StringResource.ContinuousSampleText = GetValueOrDefault(map, IDSTR_ContinuousSampleText);
            StringResource.TriggerConditionText = GetValueOrDefault(map, IDSTR_TriggerConditionText);
            StringResource.TriggerSourceText = GetValueOrDefault(map, IDSTR_TriggerSourceText);
            StringResource.TriggerModeText = GetValueOrDefault(map, IDSTR_TriggerModeText);
            StringResource.TriggerThresholdText = GetValueOrDefault(map, IDSTR_TriggerThresholdText);
            StringResource.TriggerPositionText = GetValueOrDefault(map, IDSTR_TriggerPositionText);
            StringResource.AnalogChannelText = GetValueOrDefault(map, IDSTR_AnalogChannelText);
            StringResource.DigitalChannelText = GetValueOrDefault(map, IDSTR_DigitalChannelText);
            StringResource.ShowScaleText = GetValueOrDefault(map, IDSTR_ShowScaleText);
            StringResource.ScaleText = GetValueOrDefault(map, IDSTR_ScaleText);
            StringResource.OffsetText = GetValueOrDefault(map, IDSTR_OffsetText);
            StringResource.ChannelSetupTabText = GetValueOrDefault(map, IDSTR_ChannelSetupTabText);
            StringResource.HistorySampleText = GetValueOrDefault(map, IDSTR_HistorySampleText);
            StringResource.OverlapScopeText = GetValueOrDefault(map, IDSTR_OverlapScopeText);
            StringResource.NumberText = GetValueOrDefault(map, IDSTR_NumberText);
            StringResource.TimeText = GetValueOrDefault(map, IDSTR_TimeText);
            StringResource.RemarkText = GetValueOrDefault(map, IDSTR_Remark);
            StringResource.ClearText = GetValueOrDefault(map, IDSTR_ClearText);
            StringResource.DeleteText = GetValueOrDefault(map, IDSTR_DeleteText);
            StringResource.ValueScaleChText = GetValueOrDefault(map, IDSTR_ValueScaleChText);
            StringResource.TimeRangeText = GetValueOrDefault(map, IDSTR_TimeRangeText);
            StringResource.SampleText = GetValueOrDefault(map, IDSTR_SampleText);
            StringResource.CursorText = GetValueOrDefault(map, IDSTR_CursorText);
            StringResource.ResetSampleSetupText = GetValueOrDefault(map, IDSTR_ResetSampleSetupText);
            StringResource.AutoAdaptText = GetValueOrDefault(map, IDSTR_AutoAdaptText);
            StringResource.KeepChannelScaleText = GetValueOrDefault(map, IDSTR_KeepChannelScaleText);
            StringResource.AxisText = GetValueOrDefault(map, IDSTR_AxisText);
            StringResource.ChannelTriggerText = GetValueOrDefault(map, IDSTR_ChannelTriggerText);

            StringResource.SingleFrameHighPrecisionText = GetValueOrDefault(map, IDSTR_SingleFrameHighPrecisionText);
            StringResource.MultiFrameLowPrecisionText = GetValueOrDefault(map, IDSTR_MultiFrameLowPrecisionText);
            StringResource.MultiFrameHighPrecisionText = GetValueOrDefault(map, IDSTR_MultiFrameHighPrecisionText);
            StringResource.StopText = GetValueOrDefault(map, IDSTR_StopText);
            StringResource.CursorViewTitle = GetValueOrDefault(map, IDSTR_CursorViewTitle);
            StringResource.HorizontalAxisCursorText = GetValueOrDefault(map, IDSTR_HorizontalAxisCursorText);
            StringResource.VerticalAxisCursorText = GetValueOrDefault(map, IDSTR_VerticalAxisCursorText);
            StringResource.NameText = GetValueOrDefault(map, IDSTR_NameText);
            StringResource.AnalogText = GetValueOrDefault(map, IDSTR_AnalogText);
            StringResource.DigitalText = GetValueOrDefault(map, IDSTR_DigitalText);
            StringResource.Max = GetValueOrDefault(map, IDSTR_MaxText);
            StringResource.Min = GetValueOrDefault(map, IDSTR_MinText);
            StringResource.Mean = GetValueOrDefault(map, IDSTR_MeanText);
            StringResource.EffectiveValue = GetValueOrDefault(map, IDSTR_EffectiveValueText);
            StringResource.ErrorText = GetValueOrDefault(map, IDSTR_ErrorText);
            StringResource.WarningText = GetValueOrDefault(map, IDSTR_WarningText);

            StringResource.RamMutexTip = GetValueOrDefault(map, IDSTR_RamMutexTip);

            StringResource.New = GetValueOrDefault(map, IDSTR_New);
            // Open takes its text from IDSTR_OpenFile, whereas the OpenFile member below takes
            // IDSTR_OpenOscFile, so key and member names do not pair by name.
            StringResource.Open = GetValueOrDefault(map, IDSTR_OpenFile, "打开");
            StringResource.Save = GetValueOrDefault(map, IDSTR_Save);
            // SaveAs is read from IDSTR_SaveAsShort, not from a key named after it.
            StringResource.SaveAs = GetValueOrDefault(map, IDSTR_SaveAsShort);
            StringResource.ConfigurationName = GetValueOrDefault(map, IDSTR_ConfigurationName, "配置名称");
            StringResource.Comment = GetValueOrDefault(map, IDSTR_Comment);
            StringResource.SampleConditions = GetValueOrDefault(map, IDSTR_SampleConditions);
            StringResource.SampleMode = GetValueOrDefault(map, IDSTR_SampleMode);
            StringResource.SampleConfiguration = GetValueOrDefault(map, IDSTR_SampleConfiguration);
            StringResource.Default = GetValueOrDefault(map, IDSTR_Default);
            StringResource.Settings = GetValueOrDefault(map, IDSTR_Settings);

            StringResource.CursorTip = GetValueOrDefault(map, IDSTR_CursorTip);
            StringResource.SettingTime = GetValueOrDefault(map, IDSTR_SettingTime);
            StringResource.Compute = GetValueOrDefault(map, IDSTR_Compute);
            StringResource.InPlaceRange = GetValueOrDefault(map, IDSTR_InPlaceRange);

            StringResource.ExpandSideBar = GetValueOrDefault(map, IDSTR_ExpandSideBar, "展开侧边栏");
            StringResource.FoldSideBar = GetValueOrDefault(map, IDSTR_FoldSideBar, "折叠侧边栏");
            StringResource.OpenFile = GetValueOrDefault(map, IDSTR_OpenOscFile, "打开波形文件");
            StringResource.SaveFile = GetValueOrDefault(map, IDSTR_SaveOscFile, "保存波形文件");
            StringResource.CpldVersion = GetValueOrDefault(map, IDSTR_CpldFpgaVersion, "CPLD/FPGA版本");
            StringResource.HardwareVersion = GetValueOrDefault(map, IDSTR_HardwareVersion, "硬件版本");
            StringResource.ProductVersion = GetValueOrDefault(map, IDSTR_ProductVersion, "调试软件版本");
            // ProtocolVersion is filled from the IDSTR_CoprocessorVersion key.
            StringResource.ProtocolVersion = GetValueOrDefault(map, IDSTR_CoprocessorVersion, "协议处理器版本");
            StringResource.SoftwareVersion = GetValueOrDefault(map, IDSTR_SoftwareVersion, "驱动器软件版本");
            StringResource.OscConfigFile = GetValueOrDefault(map, IDSTR_OscConfigFile, "示波器配置文件");
            StringResource.SaveSampleConfigTips = GetValueOrDefault(map, IDSTR_SaveSampleConfigTips, "是否保存对采样配置的更改?");
            StringResource.NameRepeatTips = GetValueOrDefault(map, IDSTR_NameRepeatTips, "当前名称已存在，请重新输入名称");

            // Several members here read keys with other names: GlobalSelectAxis from
            // IDSTR_QUICKSWITCHAXIS, ResetConfig from IDSTR_Restore and UploadParameter from
            // IDSTR_READRELEVANTPARAMETER. A search by member name will not find their key.
            StringResource.GlobalSelectAxis = GetValueOrDefault(map, IDSTR_QUICKSWITCHAXIS, "快速切换轴");
            StringResource.UpdateConfig = GetValueOrDefault(map, IDSTR_UPDATE, "更新");
            StringResource.ResetConfig = GetValueOrDefault(map, IDSTR_Restore, "重置");
            StringResource.ImportQuickConfig = GetValueOrDefault(map, IDSTR_IMPORTQUICKCONFIG, "导入快速设定配置");
            StringResource.Sample = GetValueOrDefault(map, IDSTR_SAMPLE, "采样");
            StringResource.UploadParameter = GetValueOrDefault(map, IDSTR_READRELEVANTPARAMETER, "配套参数读取");
            StringResource.ExportCSVFile = GetValueOrDefault(map, IDSTR_EXPORTCSV, "CSV 导出");
            // These three pass no fallback, so a missing key leaves Clone,
            // SampleChannelQuickConfig and QuickConfig empty.
            StringResource.Clone = GetValueOrDefault(map, IDSTR_CLONE);
            StringResource.SampleChannelQuickConfig = GetValueOrDefault(map, IDSTR_SAMPLECHANNEL_QUICKCONFIG);
            StringResource.QuickConfig = GetValueOrDefault(map, IDSTR_QUICKCONFIG);
            StringResource.LoadParameterFile = GetValueOrDefault(map, IDSTR_LoadParameter, "打开参数文件");
            StringResource.Tips = GetValueOrDefault(map, IDSTR_Tips, "提示");
            // A new 11-slot array replaces the previous one on each call. Slot i reads key
            // IDSTR_TriggerSource0 + i, so slot 3 gets the text of key 90003, and a missing key
            // leaves that slot empty.
            StringResource.TriggerSources = new string[11];
            for (int i = 0; i <= 10; i++)
            {
                StringResource.TriggerSources[i] = GetValueOrDefault(map, IDSTR_TriggerSource0 + i);
            }
            // Likewise 3 slots from IDSTR_TriggerMode0_Rising + i: slot 0 reads 90020 and slot 2
            // reads 90022.
            StringResource.TriggerEdges = new string[3];
            for (int i = 0; i <= 2; i++)
            {
                StringResource.TriggerEdges[i] = GetValueOrDefault(map, IDSTR_TriggerMode0_Rising + i);
            }
            StringResource.TriggerEdgeText = GetValueOrDefault(map, IDSTR_TriggerEdgeText);
            StringResource.DataCoverModeText = GetValueOrDefault(map, IDSTR_DataCoverModeText);
            StringResource.ErrorCodeText = GetValueOrDefault(map, IDSTR_ErrorCodeText);

            // EmptyText comes from IDSTR_BlankText, key 41164.
            StringResource.EmptyText = GetValueOrDefault(map, IDSTR_BlankText);
        }

        /// <summary>
        /// Returns the mapped text when id is present, even if that text is null, and defaultValue
        /// otherwise; the key is looked up twice, once to test and once to read. Example: with the
        /// map holding only 41125, id 41126 returns defaultValue, which is "" unless the caller
        /// passed one.
        /// </summary>
        private String GetValueOrDefault(Dictionary<int, String> map, int id, String defaultValue="")
        {
            if (map.ContainsKey(id))
            {
                return map[id];
            }

            return defaultValue;
        }
    }
}
