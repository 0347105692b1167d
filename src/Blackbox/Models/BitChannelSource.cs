namespace CyleMex.Blackbox.Models
{
    public class BitChannelSource : ChannelSource
    {
        /// <summary>
        /// Shared placeholder built with the empty-text resource name. All users get the same
        /// object, and its setters stay public, so any change shows everywhere.
        /// </summary>
        public static readonly BitChannelSource Null = new BitChannelSource(0, Resource.StringResource.EmptyText, false, false, 0, 0);

        public BitChannelSource()
        {
        }

        public BitChannelSource(
            int number,
            string name,
            bool digitalBitSupport,
            bool needObjDicSupport,
            int bitIndex,
            int displayIndex)
            : base(number, name, digitalBitSupport, needObjDicSupport)
        {
            // Stored as given; the 0 to 7 range is not checked.
            BitIndex = bitIndex;
            DisplayIndex = displayIndex;
        }

        /// <summary>
        /// DisplayIndex property.
        /// <para>Get or set the index of displayed when selected.</para>
        /// </summary>
        public int DisplayIndex { get; set; }

        /// <summary>
        /// BitIndex property.
        /// <para>Get or set bit index of this channel.</para>
        /// <para>From 0 to 7.</para>
        /// </summary>
        public int BitIndex { get; set; }

        public override string ToString()
        {
            // Renders as Name and DisplayIndex joined by '>', e.g. "Speed>2". BitIndex is not part
            // of the text.
            return string.Format("{0}>{1}", Name, DisplayIndex);
        }
    }
}
