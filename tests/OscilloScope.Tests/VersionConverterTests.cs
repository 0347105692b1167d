/*
 * Every version getter shows an integer as V, the value divided by 100, a dot and the remainder as
 * two digits: 205 gives V2.05 and 1 gives V0.01.
 */
using CyleMex.OscilloScope.Model;
using Xunit;

namespace CyleMex.Tests
{
    public class VersionConverterTests
    {
        [Fact]
        public void Versions_AreShownAsHundredsDotTwoDigits()
        {
            Assert.Equal("V1.23", VersionConverter.GetSoftwareVersionString(123));
            Assert.Equal("V2.05", VersionConverter.GetHardwareVersionString(205));
            Assert.Equal("V0.01", VersionConverter.GetProtocolVersionString(1));
            Assert.Equal("V12.00", VersionConverter.GetCpldVersionString(1200));
        }
    }
}
