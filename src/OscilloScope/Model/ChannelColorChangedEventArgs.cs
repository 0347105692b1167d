/*
 * Carries a channel's index, its new brush and whether the channel is digital to handlers of a
 * channel color change; DigitalChannelViewModel builds one with IsDigital set to true.
 */
using System;
using System.Windows.Media;

namespace CyleMex.OscilloScope.Model {
    public class ChannelColorChangedEventArgs:EventArgs {
        public ChannelColorChangedEventArgs() {

        }
        public ChannelColorChangedEventArgs(int index,Brush brush,bool isDigital) {
            this.Index = index;
            this.Brush = brush;
            this.IsDigital = isDigital;
        }
        ~ChannelColorChangedEventArgs() {
        }
        public int Index { get; set; }
        public Brush Brush { get; set; }
        public bool IsDigital { get; set; }
    }
}
