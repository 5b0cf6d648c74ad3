using System;
using CYSARIA.IA.DLL.Data;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class ReFormatTests
    {
        [Fact]
        public void DateTimeToLong_RoundTripsInWholeSeconds()
        {
            // The time has no sub-second part, since only whole seconds survive the round trip.
            DateTime time = new DateTime(2024, 1, 5, 14, 30, 0);
            Assert.Equal(time, ReFormat.ConvertLongToDateTime(ReFormat.ConvertDateTimeToLong(time)));
        }

        [Fact]
        public void ByteArrayToString_TakesEveryCharacterOfACharArray()
        {
            // The trailing space is dropped; every other character comes through.
            Assert.Equal("SSD01", ReFormat.byteArrayToString("SSD01 ".ToCharArray()));
        }
    }
}
