/*
 * Describes a selectable channel by number, name and two support flags; Null is one shared
 * instance with number 0, the empty-text resource as its name and both flags false.
 */
namespace CyleMex.Blackbox.Models
{
    public class ChannelSource
    {
        public static readonly ChannelSource Null = new ChannelSource(0, Resource.StringResource.EmptyText, false, false);

        public ChannelSource()
        {
        }

        public ChannelSource(
            int number,
            string name,
            bool digitalBitSupport,
            bool needObjDicSupport)
        {
            Number = number;
            Name = name;
            DigitalBitSupport = digitalBitSupport;
            NeedObjDicSupport = needObjDicSupport;
        }

        public int Number { get; set; }

        public string Name { get; set; }

        public bool DigitalBitSupport { get; set; }

        public bool NeedObjDicSupport { get; set; }
    }
}
