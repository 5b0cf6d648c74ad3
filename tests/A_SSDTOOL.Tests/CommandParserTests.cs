using System;
using System.Text;
using A_SSDTOOL.Protocol;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class CommandParserTests
    {
        /// <summary>ATA strings are stored as words, first character in the high byte.</summary>
        private static void PutAtaString(byte[] sector, int word, int words, string text)
        {
            // Padding to words * 2 keeps ascii[i + 1] in range; longer text is cut to the field
            // length by the loop bound.
            byte[] ascii = Encoding.ASCII.GetBytes(text.PadRight(words * 2));
            for (int i = 0; i < words * 2; i += 2)
            {
                // Bytes swap within each word, so "SN" is stored as 'N', 'S' and a little-endian
                // word read puts 'S' in the high byte.
                sector[word * 2 + i] = ascii[i + 1];
                sector[word * 2 + i + 1] = ascii[i];
            }
        }

        [Fact]
        public void AtaIdentify_ReadsStringsFeaturesSecurityAndTrim()
        {
            byte[] sector = new byte[512];
            // ATA IDENTIFY layout: serial in words 10-19, firmware in 23-26, model in 27-46.
            PutAtaString(sector, 10, 10, "SN0001");
            PutAtaString(sector, 23, 4, "FW1.0");
            PutAtaString(sector, 27, 20, "CYSARIA_IM2S3268MW");
            // Word 78 holds the SATA features supported. BitConverter writes the low byte first on
            // little-endian machines, which matches the sector's word order.
            BitConverter.GetBytes((ushort)0x0148).CopyTo(sector, 78 * 2);
            // Word 128 is the security word. Bits 1 and 2 stay clear, so enabled and locked must
            // read false.
            BitConverter.GetBytes((ushort)0x0029).CopyTo(sector, 128 * 2); // supported, frozen, enhanced
            // Bit 0 of word 169 marks TRIM support; it sits in the low byte.
            sector[169 * 2] = 0x01;

            var info = new DiskInformation();
            ATACommand.ParseIdentify(sector, info);
            Assert.Equal("CYSARIA_IM2S3268MW", info.modelName);
            Assert.Equal("SN0001", info.serialNumber);
            Assert.Equal("FW1.0", info.firmwareRevision);
            Assert.Equal(0x0148, info.SerialAtaFeaturesSupported);
            Assert.True(info.SecuritySupported && info.SecurityFrozen && info.SecurityEnhanceErase);
            Assert.False(info.SecurityEnabled || info.SecurityLocked);
            Assert.True(info.IsTrimSupported);
            // The raw sector is kept byte for byte alongside the parsed fields.
            Assert.Equal(sector, info.IdentifyDevice.B.Bin);
        }

        [Fact]
        public void AtaSmart_ParsesEntriesAndThresholdsSkippingEmptyOnes()
        {
            byte[] data = new byte[512];
            // Each 12-byte entry holds the id, two flag bytes, current, worst, six raw bytes and a
            // reserved byte. The table starts at offset 2, so entry 3 lands at 38.
            byte[] entry = { 194, 0x22, 0x00, 100, 90, 0x28, 0, 0, 0, 0, 0x01, 0 };
            Buffer.BlockCopy(entry, 0, data, 2 + 3 * 12, 12); // entries 0-2 stay empty
            byte[] thresholds = new byte[512];
            // Threshold entries use the same 2 + 12 * n layout, with the id followed by its
            // threshold. Id 9 matches no attribute and must add none.
            thresholds[2] = 9; thresholds[3] = 5;               // no such attribute
            thresholds[2 + 12] = 194; thresholds[2 + 12 + 1] = 10;

            var list = ATACommand.ParseSmartData(data);
            ATACommand.ParseThresholds(thresholds, list);
            SmartAttribute smart = Assert.Single(list);
            Assert.Equal(194, smart.Id);
            Assert.Equal(0x0022, smart.StatusFlags);
            Assert.Equal(100, smart.CurrentValue);
            Assert.Equal(90, smart.WorstValue);
            Assert.Equal(10, smart.ThresHold);
            Assert.Equal(new byte[] { 0x28, 0, 0, 0, 0, 0x01 }, smart.RawValue);
            // Raw bytes are shown last byte first: 28 00 00 00 00 01 becomes "010000000028".
            Assert.Equal("010000000028", smart.StringValue);
        }

        [Fact]
        public void NvmeIdentify_ReadsStringsTrimAndWriteCache()
        {
            // NVMe Identify Controller: serial in bytes 4-23, model in 24-63, firmware in 64-71,
            // space-padded and not byte-swapped.
            byte[] data = new byte[4096];
            Encoding.ASCII.GetBytes("S123".PadRight(20)).CopyTo(data, 4);
            Encoding.ASCII.GetBytes("NVME SSD".PadRight(40)).CopyTo(data, 24);
            Encoding.ASCII.GetBytes("1.2".PadRight(8)).CopyTo(data, 64);
            // Bit 2 of byte 520 marks Dataset Management (TRIM); bit 0 of byte 525 marks a
            // volatile write cache.
            data[520] = 0x04;
            data[525] = 0x01;

            var info = new DiskInformation();
            NvmeCommand.ParseIdentify(data, info);
            Assert.Equal("S123", info.serialNumber);
            Assert.Equal("NVME SSD", info.modelName);
            Assert.Equal("1.2", info.firmwareRevision);
            // The serial bytes are kept raw, in their original order.
            Assert.Equal((byte)'S', info.IdentifyDevice.N.SN[0]);
            Assert.True(info.IsTrimSupported && info.IsVolatileWriteCachePresent);
        }
    }
}
