using System.Linq;
using A_SSDTOOL.Protocol;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class RaidCommandTests
    {
        /// <summary>A made-up SMART / Health log: offsets 192-205 hold their own offset (0xC0-0xCD).</summary>
        private static byte[] HealthLog()
        {
            byte[] log = new byte[512];
            // Each byte equals its own offset, so every StringValue shows which bytes it took.
            for (int i = 192; i <= 205; i++) log[i] = (byte)i;
            return log;
        }

        [Fact]
        public void NvmeSmartAttributes_IaTag_AddsTheMakersFiveAttributes()
        {
            var list = RaidCommand.NvmeSmartAttributes(HealthLog(), "IA");

            Assert.Equal(Enumerable.Range(1, 20).Select(i => (byte)i), list.Select(s => s.Id));
            // Attributes 16 and 17 take four bytes each (192-199); 18-20 take two each (200-205).
            // All are shown highest byte first and zero-filled to six bytes.
            Assert.Equal(new[] { "0000C3C2C1C0", "0000C7C6C5C4", "00000000C9C8", "00000000CBCA", "00000000CDCC" },
                list.Skip(15).Select(s => s.StringValue));
        }

        [Fact]
        public void NvmeSmartAttributes_OtherTag_GivesThePlainList()
        {
            // Any tag other than "IA" gives only the 15 standard attributes.
            var list = RaidCommand.NvmeSmartAttributes(HealthLog(), "");

            Assert.Equal(Enumerable.Range(1, 15).Select(i => (byte)i), list.Select(s => s.Id));
        }
    }
}
