namespace CyleMex.OscilloScope.Model {
    public class DigitalChannelFunction {
        public DigitalChannelFunction(ushort number,string name,FunctionType funtionType) {
            this.Number = number;
            this.Name = name;
            this.FuntionType = funtionType;
        }
        public DigitalChannelFunction() {

        }
        public ushort Number { get; set; }
        public string Name { get; set; }
        public FunctionType FuntionType { get; set; }
    }
}
