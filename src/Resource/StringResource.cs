/*
 * Holds the application's user-visible texts as static members, initialised with Chinese texts and
 * overwritten by LanguageResource.Update when a language is loaded. It also carries the
 * application name, the current language id and the two file extensions. Some texts are
 * auto-properties and others plain public fields; both can be changed from anywhere. No change
 * event is raised, so texts the UI has already read stay as they were after a later update.
 */
using System;
using System.Data.OleDb;

namespace CyleMex.Resource
{
    /// <summary>
    /// Static-only holder; an instance carries no state of its own.
    /// </summary>
    public class StringResource
    {
        public const String AppName = "CyleMex";
        /// <summary>
        /// Set by LanguageResource.Update to its langId argument; it is 0 until then.
        /// </summary>
        public static short LangId = 0;
        /// <summary>
        /// Both extensions are stored without a leading dot.
        /// </summary>
        public const String ParameterFileExtension = "msm";
        public const String SampleFileExtension = "msmcsf";

        /// <summary>
        /// These initial texts apply only until Update runs. Afterwards each member holds the table
        /// text, its Update fallback, or an empty string when the key is missing and no fallback is
        /// given.
        /// </summary>
        public static String OpenFileFail { get; set; } = "打开文件失败";
        public static String UndefinedText { get; set; } = "未定义";

        // 采样设置
        public static String SampleSetupTabText { get; set; } = "采样设置";
        public static String SampleSetupText { get; set; } = "采样帧与精度";
        public static String SampleModeText { get; set; } = "模式";
        public static String SampleIntervalText { get; set; } = "采样间隔";
        public static String ContinuousSampleText { get; set; } = "连续采样";
        public static String TriggerConditionText { get; set; } = "触发条件";
        public static String TriggerSourceText { get; set; } = "触发源";
        public static String TriggerModeText { get; set; } = "触发模式";
        public static String TriggerThresholdText { get; set; } = "触发阈值";
        public static String TriggerPositionText { get; set; } = "触发位置";

        // 通道设置
        public static String AnalogChannelText { get; set; } = "模拟通道";
        public static String DigitalChannelText { get; set; } = "数字通道";
        public static String ShowScaleText { get; set; } = "显示刻度";
        public static String ScaleText { get; set; } = "分度值";
        public static String OffsetText { get; set; } = "偏移量";

        // 其他tab
        public static String ChannelSetupTabText { get; set; } = "通道设置";
        public static String HistorySampleText { get; set; } = "历史波形";
        public static String OverlapScopeText { get; set; } = "重叠波形";

        // 历史数据
        public static String NumberText { get; set; } = "编号";
        public static String TimeText { get; set; } = "时间";
        public static String RemarkText { get; set; } = "备注";
        public static String ClearText { get; set; } = "清空";
        public static String DeleteText { get; set; } = "删除";

        public static String ValueScaleChText { get; set; } = "刻度CH";
        public static String TimeRangeText { get; set; } = "时间轴范围";

        public static String SampleText { get; set; } = "采集";
        public static String CursorText { get; set; } = "游标";
        public static String ResetSampleSetupText { get; set; } = "重置采样设置";
        public static String AutoAdaptText { get; set; } = "自适应";
        public static String KeepChannelScaleText { get; set; } = "保持通道显示比例";
        public static String AxisText { get; set; } = "轴";
        public static String ChannelTriggerText { get; set; } = "通道触发";


        public static String SingleFrameHighPrecisionText { get; set; } = "单帧高精度";
        public static String MultiFrameLowPrecisionText { get; set; } = "多帧低精度";
        public static String MultiFrameHighPrecisionText { get; set; } = "多帧高精度";
        public static String StopText { get; set; } = "停止";
        public static String CursorViewTitle { get; set; } = "示波器游标";
        public static String HorizontalAxisCursorText { get; set; } = "横坐标游标";
        public static String VerticalAxisCursorText { get; set; } = "纵坐标游标";

        // 数据表头
        public static String NameText { get; set; } = "名称";
        public static String AnalogText { get; set; } = "模拟量";
        public static String DigitalText { get; set; } = "数字量";
        public static String Max { get; set; } = "最大值";
        public static String Min { get; set; } = "最小值";
        public static String Mean { get; set; } = "平均值";
        public static String EffectiveValue { get; set; } = "有效值";

        /// <summary>
        /// From here on most texts are plain fields rather than properties; WPF Binding paths need
        /// properties, while {x:Static} can reach either.
        /// </summary>
        public static String ErrorText = "错误";
        /// <summary>
        /// Starts with the same text as ErrorText until Update loads the warning key.
        /// </summary>
        public static String WarningText = "错误";

        public static String RamMutexTip = "正在读取数据，请稍后采集数据";

        public static String New = "新建";
        public static String Open = "打开";
        public static String Save = "保存";
        public static String SaveAs = "另存";
        public static String ConfigurationName = "配置名称";
        public static String Comment = "描述";
        public static String SampleConditions = "采样条件";
        public static String SampleMode = "采样模式";
        public static String SampleConfiguration = "采样配置";
        public static String Default = "默认";
        public static String Settings = "配置";

        public static String CursorTip = "打开游标后，如果需要进行缩放可使用ALT+框选进行缩放";
        public static String SettingTime = "整定时间";
        public static String Compute = "计算";
        public static String InPlaceRange = "到位范围";

        /// <summary>
        /// Update passes fallbacks equal to these initial texts for this group and NameRepeatTips,
        /// so they keep their Chinese text when a key is missing.
        /// </summary>
        public static String CpldVersion = "CPLD/FPGA版本";
        public static String ExpandSideBar = "展开侧边栏";
        public static String FoldSideBar = "折叠侧边栏";
        public static String HardwareVersion = "硬件版本";
        public static String OpenFile = "打开波形文件";
        public static String ProductVersion = "调试软件版本";
        public static String ProtocolVersion = "协议处理器版本";
        public static String SaveFile = "保存波形文件";
        public static String SoftwareVersion = "驱动器软件版本";
        public static String OscConfigFile = "示波器配置文件";
        public static String SaveSampleConfigTips = "是否保存对采样配置的更改?";

        public static String NameRepeatTips = "当前名称已存在，请重新输入名称";

        public static String GlobalSelectAxis { get; set; } = "快速切换轴";
        public static String UpdateConfig { get; set; } = "更新";
        public static String ResetConfig { get; set; } = "重置";
        public static String ImportQuickConfig { get; set; } = "导入快速设定配置";
        public static String Sample = "采样";
        public static String UploadParameter = "配套参数读取";
        public static String LoadParameterFile = "打开参数文件";
        public static String ExportCSVFile = "CSV 导出";
        /// <summary>
        /// Update passes no fallback for Clone, SampleChannelQuickConfig or QuickConfig, so these
        /// initial texts are lost if their keys are missing.
        /// </summary>
        public static String Clone = "克隆";
        public static String SampleChannelQuickConfig = "采样通道快速设置";
        public static String QuickConfig = "快速设定";
        public static String Tips = "提示";

        public static String TriggerEdgeText = "触发边沿";
        public static String DataCoverModeText = "数据覆盖模式";
        public static String ErrorCodeText = "指定故障码";
        public static String EmptyText = "空";


        /// <summary>
        /// Empty until Update assigns 11 trigger source texts and 3 trigger edge texts; indexing
        /// either array before then throws IndexOutOfRangeException.
        /// </summary>
        public static String[] TriggerSources { get; set; } = new String[0];
        public static String[] TriggerEdges { get; set; } = new String[0];
    }
}
