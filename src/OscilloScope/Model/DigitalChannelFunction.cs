/*
 * Names one function a digital channel can take, with a number, a display name and a type;
 * DriverInfo's defaults and DigitalChannelViewModel use it.
 */
namespace CyleMex.OscilloScope.Model {
    public class DigitalChannelFunction {
        public DigitalChannelFunction(ushort number,string name,FunctionType functionType) {
            this.Number = number;
            this.Name = name;
            this.FunctionType = functionType;
        }
        public DigitalChannelFunction() {

        }
        public ushort Number { get; set; }
        public string Name { get; set; }
        public FunctionType FunctionType { get; set; }
    }
}
