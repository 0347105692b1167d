/*
 * Holds the sampling settings of a MainViewModel: the sample mode, the intervals offered for that
 * mode, the chosen interval and the continuous-sampling flag. A mode change rebuilds
 * SampleRatings, picks a default interval, and toggles the parent's trigger setup and the
 * continuous option. An interval change recomputes the parent's time ranges and, when connected
 * and writable, sends the interval to the device. Mode and continuous changes always set the
 * parent's IsSampleConditionChanged, while interval changes set it only when the interval is sent.
 * GetSampleRatings builds the same interval lists as a static helper that touches no instance.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// ReSharper disable once CheckNamespace
namespace CyleMex.OscilloScope.Model
{
    public class SampleViewModel : INotifyPropertyChanged
    {
        public SampleViewModel()
        {
        }

        /// <summary>
        /// Rejects a null parent because the constructor and the change handlers write to it. The
        /// continuous multi-frame high-precision mode is offered only when supportContinueSample is
        /// true.
        /// </summary>
        public SampleViewModel(MainViewModel parent, bool supportContinueSample, double singleSampleRating)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            this.parent = parent;
            this.singleSampleRating = singleSampleRating;
            
            SampleRatings = new ObservableCollection<double>();
            SampleModes = new ObservableCollection<SampleMode>
            {
                SampleMode.SingleFrameWithHighPrecision,
                SampleMode.MultipleFrameWithLowPrecision
            };

            if (supportContinueSample)
            {
                SampleModes.Add(SampleMode.MultipleFrameWithHighPrecision);
            }

            // The single-frame high-precision list is built directly here. SelectedSampleRating
            // stays at 0 in this constructor.
            SelectedSampleMode = SampleMode.SingleFrameWithHighPrecision;
            parent.TriggerSetupVisible = true;

            // i / 9 is integer division, so the factor is 1 for i 0 to 8 and 10 for i 9 to 17,
            // while (i % 9) + 1 runs 1 to 9. With singleSampleRating 1000 the list is 1 to 9, then
            // 10 to 90: 18 values.
            for (var i = 0; i < 18; i++)
            {
                SampleRatings.Add(Math.Pow(10, i / 9) * ((i % 9) + 1) * singleSampleRating / 1000);
            }
            
            IsContinuousEnable = true;

            SampleModeText = Resource.StringResource.SampleModeText;
            SampleIntervalText = Resource.StringResource.SampleIntervalText;
            ContinuousSampleText = Resource.StringResource.ContinuousSampleText;
        }

        public ObservableCollection<double> SampleRatings { get; set; }
        public double SelectedSampleRating { get; set; }

        public ObservableCollection<SampleMode> SampleModes { get; set; }
        public SampleMode SelectedSampleMode { get; set; }

        public bool Continuous { get; set; }
        public bool IsContinuousEnable { get; set; }
        public string SampleModeText { get; set; }
        public string SampleIntervalText { get; set; }
        public string ContinuousSampleText { get; set; }

        /// <summary>
        /// Returns a new list for the given mode: 18 values scaled by interval / 1000 for single
        /// frame; 300 to 1500 in steps of 100 (13 values) for low-precision multi-frame; and 1 to
        /// 9, 10 to 90 and 100 to 500 (23 values) for high-precision multi-frame. Any other mode
        /// gives an empty list.
        /// </summary>
        public static IEnumerable<double> GetSampleRatings(SampleMode mode, double interval)
        {
            var ratings = new List<double>();

            switch (mode)
            {
                case SampleMode.SingleFrameWithHighPrecision:
                    for (var i = 0; i < 18; i++)
                    {
                        ratings.Add(Math.Pow(10, i / 9) * ((i % 9) + 1) * interval / 1000);
                    }
                    break;

                case SampleMode.MultipleFrameWithLowPrecision:
                    for (var i = 3; i <= 15; i++)
                    {
                        ratings.Add(i * 100);
                    }
                    break;

                case SampleMode.MultipleFrameWithHighPrecision:
                    for (var i = 1; i < 10; i++)
                    {
                        ratings.Add(i);
                    }
                    for (var i = 1; i < 10; i++)
                    {
                        ratings.Add(i * 10);
                    }
                    for (var i = 1; i < 6; i++)
                    {
                        ratings.Add(i * 100);
                    }
                    break;
            }
            
            return ratings;
        }

        /// <summary>
        /// Resets the selection to 0 first, then refills the existing SampleRatings collection in
        /// place rather than replacing it, and selects a default for the new mode.
        /// </summary>
        private void OnSelectedSampleModeChanged()
        {
            SelectedSampleRating = 0;

            switch (SelectedSampleMode)
            {
                case SampleMode.SingleFrameWithHighPrecision:
                    SampleRatings.Clear();

                    for (var i = 0; i < 18; i++)
                    {
                        SampleRatings.Add(Math.Pow(10, i / 9) * ((i % 9) + 1) * singleSampleRating / 1000);
                    }

                    // Index 7 is i = 7, factor 1 × 8, so the default is 8 × singleSampleRating /
                    // 1000; for example, 8 when singleSampleRating is 1000.
                    SelectedSampleRating = SampleRatings[7];
                    parent.TriggerSetupVisible = true;
                    break;

                case SampleMode.MultipleFrameWithLowPrecision:
                    SampleRatings.Clear();
                    
                    for (var i = 3; i <= 15; i++)
                    {
                        SampleRatings.Add(i * 100);
                    }

                    SelectedSampleRating = 300;
                    // Trigger setup is shown only in single-frame high-precision mode.
                    parent.TriggerSetupVisible = false;
                    break;

                // Covers MultipleFrameWithHighPrecision and any other mode value. It builds 1 to
                // 9, 10 to 90 and 100 to 500 and defaults to 1.
                default:
                    SampleRatings.Clear();
                    
                    for (var i = 1; i < 10; i++)
                    {
                        SampleRatings.Add(i);
                    }
                    for (var i = 1; i < 10; i++)
                    {
                        SampleRatings.Add(i * 10);
                    }
                    for (var i = 1; i < 6; i++)
                    {
                        SampleRatings.Add(i * 100);
                    }


                    SelectedSampleRating = 1;
                    parent.TriggerSetupVisible = false;
                    break;
            }

            // Continuous sampling can be enabled only in single-frame high-precision mode.
            IsContinuousEnable = SelectedSampleMode == SampleMode.SingleFrameWithHighPrecision;

            parent.IsSampleConditionChanged = true;
        }

        /// <summary>
        /// Time ranges are recomputed even when offline or read-only. The device receives the new
        /// interval, and the condition is marked changed, only while the client is connected and
        /// the model is not read-only.
        /// </summary>
        private void OnSelectedSampleRatingChanged()
        {
            parent.InitTimeRanges(SelectedSampleRating);
            if (parent.ScopeService.Client.IsConnected && !parent.IsReadOnly)
            {
                parent.ScopeService.SetSampleInterval(SelectedSampleRating);
                parent.IsSampleConditionChanged = true;
            }
        }

        private void OnContinuousChanged()
        {
            parent.IsSampleConditionChanged = true;
        }

        private readonly MainViewModel parent;
        private readonly double singleSampleRating;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
