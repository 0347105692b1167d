/*
 * Defines serializable value–name pairs for trigger sources and modes, and the view model holding
 * a MainViewModel's trigger setup. The primary source list has one entry per axis plus,
 * optionally, a shared channel-trigger entry. The secondary list is switched between the supplied
 * default conditions and a list built from the parent's analog and digital channels, depending on
 * whether the channel-trigger entry is selected. Source, mode, threshold and position changes set
 * the parent's IsSampleConditionChanged, except a primary-source change while read-only or with no
 * selection.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// ReSharper disable once CheckNamespace
namespace CyleMex.OscilloScope.Model
{
    [Serializable]
    public class TriggerSource
    {
        public TriggerSource()
        {
        }

        public TriggerSource(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class TriggerMode
    {
        public TriggerMode()
        {
        }

        public TriggerMode(int value, string name)
        {
            Value = value;
            Name = name;
        }

        public int Value { get; set; }
        public string Name { get; set; }
    }

    public class TriggerViewModel : INotifyPropertyChanged
    {
        private readonly MainViewModel parent;
        private readonly IEnumerable<TriggerSource> triggerSources;
        /// <summary>
        /// A single static instance shared by every TriggerViewModel. Its Value 256 marks
        /// channel-trigger mode in OnSelectedTriggerSource0Changed, and each constructor call
        /// overwrites its Name with localized text.
        /// </summary>
        public static readonly TriggerSource ChannelTriggerSource = new TriggerSource(256, "通道触发");

        public TriggerViewModel()
        {
        }

        /// <summary>
        /// Rejects a null parent, source list or mode list. An axisCount of 0 or less adds no axis
        /// entries, so the primary list then holds only the channel-trigger entry, or nothing.
        /// </summary>
        public TriggerViewModel(MainViewModel parent, int axisCount,
                                IEnumerable<TriggerSource> triggerSources, IEnumerable<TriggerMode> triggerModes,
                                bool supportChannelTrigger, bool supportPositionTrigger)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            if (triggerSources == null)
            {
                throw new ArgumentNullException(nameof(triggerSources));
            }
            if (triggerModes == null)
            {
                throw new ArgumentNullException(nameof(triggerModes));
            }

            this.parent = parent;
            this.triggerSources = triggerSources;

            IsPositionValid = supportPositionTrigger;

            TriggerSources0 = new ObservableCollection<TriggerSource>();

            DefaultTriggerConditions = new ObservableCollection<TriggerSource>(triggerSources);
            ChannelTriggerConditions = new ObservableCollection<TriggerSource>();
            // Analog channels keep their index as Value. Digital channels get index + 512, so
            // digital channel 0 has Value 512 and differs from analog channel 0.
            foreach (var channel in parent.AnalogChannels)
            {
                ChannelTriggerConditions.Add(
                    new TriggerSource(channel.Index, $"{Resource.StringResource.AnalogChannelText}{channel.Index}"));
            }
            foreach (var channel in parent.DigitalChannels)
            {
                ChannelTriggerConditions.Add(
                    new TriggerSource(channel.Index + 512,
                                      $"{Resource.StringResource.DigitalChannelText}{channel.Index}"));
            }

            // The secondary list starts as the default conditions, referring to the same
            // collection instance.
            TriggerSources1 = DefaultTriggerConditions;

            TriggerModes = new ObservableCollection<TriggerMode>(triggerModes);
            TriggerThreshold = 0;
            // Position is a UInt16, so it defaults to 20 and cannot hold a negative value.
            Position = 20;

            // Axis entries are numbered from 1: with axisCount 3 the values are 1, 2, 3, followed
            // by 256 when channel trigger is supported.
            for (var i = 0; i < axisCount; i++)
            {
                TriggerSources0.Add(new TriggerSource(i + 1, $"{Resource.StringResource.AxisText} {i + 1}"));
            }

            if (supportChannelTrigger)
            {
                TriggerSources0.Add(ChannelTriggerSource);
            }

            // Each selection is made only when its list is non-empty; otherwise it stays null.
            if (TriggerSources0.Count > 0)
            {
                SelectedTriggerSource0 = TriggerSources0.FirstOrDefault();
            }

            if (TriggerSources1.Count > 0)
            {
                SelectedTriggerSource1 = TriggerSources1.FirstOrDefault();
            }

            if (TriggerModes.Count > 0)
            {
                SelectedTriggerMode = TriggerModes[0];
            }

            TriggerSourceText = Resource.StringResource.TriggerSourceText;
            TriggerModeText = Resource.StringResource.TriggerModeText;
            TriggerThresholdText = Resource.StringResource.TriggerThresholdText;
            TriggerPositionText = Resource.StringResource.TriggerPositionText;
            // Because the entry is static, this rename affects every TriggerViewModel, including
            // ones built earlier.
            ChannelTriggerSource.Name = Resource.StringResource.ChannelTriggerText;
        }

        public ObservableCollection<TriggerSource> TriggerSources0 { get; set; }
        public ObservableCollection<TriggerSource> TriggerSources1 { get; set; }
        public ObservableCollection<TriggerMode> TriggerModes { get; set; }
        public int TriggerThreshold { get; set; }

        public ObservableCollection<TriggerSource> DefaultTriggerConditions { get; set; }
        public ObservableCollection<TriggerSource> ChannelTriggerConditions { get; set; }

        /// <summary>
        /// Remembers the previous primary source, so the secondary list is swapped only when
        /// entering or leaving channel-trigger mode, or on the first selection.
        /// </summary>
        private TriggerSource _lastSelectedTriggerSource0;

        public TriggerSource SelectedTriggerSource0 { get; set; }
        public TriggerSource SelectedTriggerSource1 { get; set; }
        public TriggerMode SelectedTriggerMode { get; set; }

        public UInt16 Position { get; set; }
        public bool IsPositionValid { get; set; }

        public string TriggerSourceText { get; set; }
        public string TriggerModeText { get; set; }
        public string TriggerThresholdText { get; set; }
        public string TriggerPositionText { get; set; }

        private void OnSelectedTriggerSource0Changed()
        {
            // In read-only mode nothing happens: no list swap, no update of the remembered source,
            // and no change flag.
            if (parent == null || parent.IsReadOnly)
            {
                return;
            }

            if (SelectedTriggerSource0 == null)
            {
                return;
            }

            // Selecting the channel-trigger entry swaps in the channel list and selects its first
            // entry.
            if (SelectedTriggerSource0.Value == ChannelTriggerSource.Value)
            {
                TriggerSources1 = ChannelTriggerConditions;
                if (TriggerSources1.Count > 0)
                {
                    SelectedTriggerSource1 = TriggerSources1[0];
                }
            }
            else
            {
                // Example: going from axis 1 to axis 2 keeps the current secondary list and
                // selection. Going from channel trigger to axis 1, or making the first selection
                // ever, restores the default list and selects its first entry.
                if (_lastSelectedTriggerSource0 == null ||
                    _lastSelectedTriggerSource0.Value == ChannelTriggerSource.Value)
                {
                    TriggerSources1 = DefaultTriggerConditions;
                    if (TriggerSources1.Count > 0)
                    {
                        SelectedTriggerSource1 = TriggerSources1[0];
                    }
                }
            }

            // Updated only after the swap decision, so the check above sees the previous source.
            _lastSelectedTriggerSource0 = SelectedTriggerSource0;
            parent.IsSampleConditionChanged = true;
        }

        private void OnTriggerThresholdChanged()
        {
            parent.IsSampleConditionChanged = true;
        }

        /// <summary>
        /// A secondary change is flagged only while a primary source is selected. Unlike the
        /// primary handler, this one does not check IsReadOnly.
        /// </summary>
        private void OnSelectedTriggerSource1Changed()
        {
            if (parent == null)
            {
                return;
            }
            
            if (SelectedTriggerSource0 == null)
            {
                return;
            }
            
            parent.IsSampleConditionChanged = true;
        }

        private void OnSelectedTriggerModeChanged()
        {
            parent.IsSampleConditionChanged = true;
        }

        private void OnPositionChanged()
        {
            parent.IsSampleConditionChanged = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
