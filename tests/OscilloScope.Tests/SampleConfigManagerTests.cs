/*
 * Checks that SampleConfigManager stores configs in a folder, keyed by series and bus type, and
 * that a new manager on the same folder reads them back.
 */
using CyleMex.Wave;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CyleMex.Tests
{
    public class SampleConfigManagerTests
    {
        [Fact]
        public void Save_KeepsConfigsBySeriesAndBusType_WithoutTheQuickConfig()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var manager = new SampleConfigManager(folder);
            // A folder that does not exist yet gives an empty list.
            Assert.Empty(manager.GetSampleConfig(3, 1));

            var config = new SampleConfig("Tuning", 2, 1) { SampleMode = 1, SampleInteval = 4, TriggerThreshold = 30, TriggerPostion = 20 };
            config.AnalogConfig[1].Function = 73;
            config.AnalogConfig[1].Is32Bit = true;
            config.DigitalConfig[0].Axis = 2;
            // QuickConfig is passed first, but Single on the reload shows that only Tuning was
            // stored.
            manager.Save(new[] { SampleConfig.QuickConfig, config }, 3, 1);

            var loaded = new SampleConfigManager(folder).GetSampleConfig(3, 1).Single();
            Assert.Equal("Tuning", loaded.Name);
            Assert.Equal(1, loaded.SampleMode);
            Assert.Equal(4, loaded.SampleInteval);
            Assert.Equal(30, loaded.TriggerThreshold);
            Assert.Equal(20, loaded.TriggerPostion);
            // Entries left untouched come back with function 0 and axis 1, next to the changed
            // ones.
            Assert.Equal(new[] { 0, 73 }, loaded.AnalogConfig.Select(c => c.Function));
            Assert.True(loaded.AnalogConfig[1].Is32Bit);
            Assert.Equal(new[] { 1, 1 }, loaded.AnalogConfig.Select(c => c.Axis));
            Assert.Equal(2, loaded.DigitalConfig.Single().Axis);
            // Other series or bus type numbers see none of what was saved under 3 and 1.
            Assert.Empty(manager.GetSampleConfig(3, 2));
            Assert.Empty(manager.GetSampleConfig(4, 1));
            Directory.Delete(folder, true);
        }
    }
}
