/*
 * Extension methods that build the serializable channel and trigger records from the current
 * view-model selections.
 */
using CyleMex.OscilloScope.Model;
using System.Linq;

namespace CyleMex.OscilloScope.DataBase
{
    public static class ModelConvert
    {
        public static SampleInfo ToSampleInfo(this AnalogChannelViewModel model)
        {
            // Analog channels keep their 32-bit flag, full function name, display class and scale.
            return new SampleInfo(model.Index, model.CurrentAxis, model.Is32Bit, model.SelectedChannelFunction.Number, model.SelectedChannelFunction.FullName, model.SelectedChannelFunction.ShowClass, model.SelectedChannelFunction.FunctionType, model.SelectedChannelFunction.Scale);
        }

        public static SampleInfo ToSampleInfo(this DigitalChannelViewModel model)
        {
            // Digital channels always store 32-bit false, the short function name, an empty class
            // and scale 0.
            return new SampleInfo(model.Index, model.CurrentAxis, false, model.SelectedChannelFunction.Number, model.SelectedChannelFunction.Name, "", model.SelectedChannelFunction.FunctionType, 0);
        }

        public static TriggerInfo ToTriggerInfo(this TriggerViewModel model)
        {
            return new TriggerInfo(model.TriggerThreshold, model.SelectedTriggerSource0, model.SelectedTriggerSource1, model.SelectedTriggerMode, model.Position);
        }
    }
}
