/*
 * Checks ChannelCache: values added under a channel index come back from Remove in the order they
 * were added, and only for indexes set by SetChannels.
 */
using CyleMex.OscilloScope;
using Xunit;

namespace CyleMex.Tests
{
    public class ChannelCacheTests
    {
        [Fact]
        public void Remove_ReturnsEachChannelsValuesInOrder_AndIgnoresUnsetIndexes()
        {
            var cache = new ChannelCache();
            cache.SetChannels(new[] { 1, 2 });
            cache.Add(1, 10);
            cache.Add(2, 20);
            cache.Add(1, 11);
            // Index 3 was never set, so this Add is dropped: GetCount(3) is 0 and Remove(3) fails.
            cache.Add(3, 30);

            int value;
            Assert.True(cache.Remove(1, out value));
            Assert.Equal(10, value);
            Assert.True(cache.Remove(1, out value));
            Assert.Equal(11, value);
            Assert.False(cache.Remove(1, out value));
            Assert.Equal(1, cache.GetCount(2));
            Assert.Equal(0, cache.GetCount(3));
            Assert.False(cache.Remove(3, out value));

            // Setting the channels again clears channel 2's pending value and leaves index 1
            // unset, so the next Add to index 1 stores nothing.
            cache.SetChannels(new[] { 2 });
            Assert.Equal(0, cache.GetCount(2));
            cache.Add(1, 12);
            Assert.Equal(0, cache.GetCount(1));
        }
    }
}
