/*
 * Holds the trigger source, threshold level and edge of a blackbox record for binding, along with
 * a Visible flag that the sample condition view model switches. Source and Edge are numeric codes,
 * and OnSourceChanged and OnEdgeChanged turn them into display text by looking them up in resource
 * string arrays. When a code is out of range, the number itself is shown instead. The constructor
 * fills in the values and label texts and then runs both lookups.
 */
using PropertyChanged;
using System.ComponentModel;

namespace CyleMex.Blackbox.ViewModel
{
    public class TriggerConditionViewModel : INotifyPropertyChanged
    {
        public int Source { get; set; }
        public string SourceText { get; set; }
        public string SourceRemark { get; set; }
        public int Level { get; set; }
        public int Edge { get; set; }
        public string EdgeText { get; set; }
        public string EdgeRemark { get; set; }
        public bool Visible { get; set; }

        // resource
        public string TriggerSourceText { get; set; }
        public string TriggerThresholdText { get; set; }
        public string TriggerEdgeText { get; set; }

        public TriggerConditionViewModel()
        {
        }

        public TriggerConditionViewModel(
            int source,
            int level,
            int edge,
            bool visible,
            string sourceRemark,
            string edgeRemark)
        {
            Source = source;
            Level = level;
            Edge = edge;

            // disable visible changed
            // see OnTriggerModeChanged()
            Visible = true;
            // Visible passes through true first, so when the argument is false it still moves from
            // true to false instead of staying at the default.
            Visible = visible;

            SourceRemark = sourceRemark;
            EdgeRemark = edgeRemark;

            TriggerSourceText = CyleMex.Resource.StringResource.TriggerSourceText;
            TriggerThresholdText = CyleMex.Resource.StringResource.TriggerThresholdText;
            TriggerEdgeText = CyleMex.Resource.StringResource.TriggerEdgeText;

            // Called directly so SourceText and EdgeText are filled even when a code equals the
            // default 0 and the setter sees no change.
            OnSourceChanged();
            OnEdgeChanged();
        }

        private void OnSourceChanged()
        {
            // Guards both ends of the array; for example, if there were three trigger sources,
            // Source 3 would show "3" and Source -1 would show "-1" instead of indexing outside
            // the array.
            if(Source >= Resource.StringResource.TriggerSources.Length || Source < 0)
            {
                SourceText = Source.ToString();
            }
            else
            {
                SourceText = CyleMex.Resource.StringResource.TriggerSources[Source];
            }
        }

        private void OnEdgeChanged()
        {
            if(Edge >= Resource.StringResource.TriggerEdges.Length || Edge < 0)
            {
                EdgeText = Edge.ToString();
            }
            else
            {
                EdgeText = CyleMex.Resource.StringResource.TriggerEdges[Edge];
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
