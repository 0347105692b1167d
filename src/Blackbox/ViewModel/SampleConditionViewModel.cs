/*
 * Presents the sampling conditions of a blackbox record for binding: numeric settings with their
 * remarks, plus label texts loaded from the string resources. The PropertyChanged library imported
 * here weaves change notification into the auto-properties and calls OnTriggerModeChanged when
 * TriggerMode changes. That hook switches the error-code field and the parent's trigger condition
 * panel. The parent BlackboxViewModel is fixed at construction and is only reached through its
 * TriggerCondition.
 */
using PropertyChanged;
using System;
using System.ComponentModel;

namespace CyleMex.Blackbox.ViewModel
{
    public class SampleConditionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Cycle property.
        /// Get or set sample cycle.
        /// </summary>
        public double Cycle { get; set; }

        /// <summary>
        /// DataCoverMode
        /// </summary>
        public int DataCoverMode { get; set; }

        /// <summary>
        /// DataCoverModeRemark
        /// </summary>
        public string DataCoverModeRemark { get; set; }

        /// <summary>
        /// TriggerMode
        /// </summary>
        public int TriggerMode { get; set; }

        /// <summary>
        /// TriggerModeRemark
        /// </summary>
        public string TriggerModeRemark { get; set; }

        /// <summary>
        /// ErrorCode
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// ErrorCodeVisible
        /// </summary>
        public bool ErrorCodeVisible { get; set; }

        public int TriggerPosition { get; set; }

        // resource
        public string SampleIntervalText { get; set; }
        public string DataCoverModeText { get; set; }
        public string TriggerModeText { get; set; }
        public string ErrorCodeText { get; set; }
        public string TriggerPositionText { get; set; }

        public SampleConditionViewModel()
        {
        }

        public SampleConditionViewModel(
            BlackboxViewModel parent,
            double cycle,
            int dataCoverMode,
            int triggerMode,
            int errorCode,
            string dataCoverModeRemark,
            string triggerModeRemark,
            bool errorCodeVisible,
            int triggerPosition)
        {
            // A parent is required here because OnTriggerModeChanged reaches the trigger condition
            // through it; only the parameterless constructor leaves it null.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            // Parent is assigned before TriggerMode so that the change hook fired by that setter
            // can already see it.
            this.parent = parent;

            Cycle = cycle;
            DataCoverMode = dataCoverMode;
            TriggerMode = triggerMode;
            ErrorCode = errorCode;
            DataCoverModeRemark = dataCoverModeRemark;
            TriggerModeRemark = triggerModeRemark;
            // Set after TriggerMode, so the passed value replaces whatever the trigger mode hook
            // derived.
            ErrorCodeVisible = errorCodeVisible;
            TriggerPosition = triggerPosition;

            // resource
            SampleIntervalText = CyleMex.Resource.StringResource.SampleIntervalText;
            DataCoverModeText = CyleMex.Resource.StringResource.DataCoverModeText;
            TriggerModeText = CyleMex.Resource.StringResource.TriggerModeText;
            ErrorCodeText = CyleMex.Resource.StringResource.ErrorCodeText;
            TriggerPositionText = CyleMex.Resource.StringResource.TriggerPositionText;
        }

        protected virtual void OnTriggerModeChanged()
        {
            // Returns early for a parameterless instance or while the parent has no trigger
            // condition, and in that case ErrorCodeVisible is also left unchanged.
            if (parent == null || parent.TriggerCondition == null)
                return;

            // 指定Bitで始動の場合、トリガー条件を表示
            parent.TriggerCondition.Visible = TriggerMode == 3;

            // ドライバ供給CHでErrorCodeを表示
            ErrorCodeVisible = TriggerMode == 2;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly BlackboxViewModel parent;
    }
}
