using System;
using System.Collections.Generic;
using System.IO;
using A_SSDTOOL.Protocol;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class DtaOSTests
    {
        [Fact]
        public void GetIdentify_DecodesTheMakersPartNumber()
        {
            // "SCSI" has no command branch, so only the decoding runs.
            var disk = new DiskInformation { deviceType = "SCSI", modelName = "CYSARIA_IM2S3268MW" };
            // False only says no command was sent; the fields below still come from the model
            // name.
            Assert.False(new DtaOS().GetIdentify(ref disk));
            Assert.True(disk.IsCysariaProduct);
            Assert.Equal("2280(M.2)", disk.Dimension);
            Assert.Equal("Innostor", disk.Controller);
            Assert.Equal("SATA 3.0", disk.InterfaceType);
            Assert.Equal("M.2", disk.ModelType);
        }

        [Fact]
        public void GetIdentify_MapsOemModelsThroughTheMappingFile()
        {
            // The mapping file is shared by every test run from this directory, so it is restored
            // in finally.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelMapping.txt");
            string shipped = File.ReadAllText(path);
            try
            {
                // A mapping line reads model=part number, one per line.
                File.WriteAllText(path, shipped + "OEM SSD 512GB=CYSARIA_IM2P4358MW\n");
                var mapped = new DiskInformation { deviceType = "SCSI", modelName = "OEM SSD 512GB" };
                new DtaOS().GetIdentify(ref mapped);
                Assert.True(mapped.IsCysariaProduct);
                Assert.Equal("CYSARIA_IM2P4358MW", mapped.modelNameMapping);
                Assert.Equal("PCIE 4.0", mapped.InterfaceType);
                Assert.Equal("SMI", mapped.Controller);

                var other = new DiskInformation { deviceType = "SCSI", modelName = "OTHER SSD" };
                new DtaOS().GetIdentify(ref other);
                Assert.False(other.IsCysariaProduct);
                // A model that neither maps nor decodes leaves Dimension as "", not null.
                Assert.Equal("", other.Dimension);
            }
            finally
            {
                File.WriteAllText(path, shipped);
            }
        }

        [Fact]
        public void GetFeatureSupport_NvmeFlagsAndSataFeatureWord()
        {
            var nvme = new DiskInformation { deviceType = "NVMe", IsSmartSupported = true, IsTrimSupported = true };
            // The exact spacing and separators are part of the expected result.
            Assert.Equal("S.M.A.R.T.  ,TRIM ", DtaOS.GetFeatureSupport(nvme));

            // Bit 0 is reserved and never listed; bits 1 and 8 are.
            var sata = new DiskInformation { deviceType = "ATA", SerialAtaFeaturesSupported = 0x0103 };
            Assert.Equal("Non-zero buffer offsets in DMA Setup FIS, Device Sleep, ", DtaOS.GetFeatureSupport(sata));
            // A zero feature word gives an empty string.
            Assert.Equal("", DtaOS.GetFeatureSupport(new DiskInformation { deviceType = "ATA" }));
        }

        [Fact]
        public void NvmeSmartProcess_SplitsTheHealthLog()
        {
            byte[] log = new byte[512];
            BitConverter.GetBytes((ushort)310).CopyTo(log, 1); // 310 K
            log[5] = 7;                                          // percentage used
            BitConverter.GetBytes(12345L).CopyTo(log, 128);     // power-on hours

            List<SmartAttribute> list = new DtaOS().NvmeSmartProcess(log);
            // The log yields 15 attributes: index 1 is temperature (310 = 0x136), index 4
            // percentage used, and index 11 power-on hours with Id 12.
            Assert.Equal(15, list.Count);
            Assert.Equal("Composite Temperature", list[1].AttributeName);
            Assert.Equal("000000000136", list[1].StringValue);
            Assert.Equal(7, list[4].RawValue[0]);
            Assert.Equal(12, list[11].Id);
            // Only the low four raw bytes are read here; 12345 fits in them.
            Assert.Equal(12345, BitConverter.ToInt32(list[11].RawValue, 0));
        }

        [Fact]
        public void GetSATASmartInfo_NamesAttributesFromTheDriveDatabase()
        {
            // Names are looked up by attribute id. Id 250 has no entry, so its name stays null.
            var disk = new DiskInformation { modelName = "SOME SATA SSD" };
            disk.smartInfos = new List<SmartAttribute> { new SmartAttribute { Id = 9 }, new SmartAttribute { Id = 194 }, new SmartAttribute { Id = 250 } };
            new DtaOS().GetSATASmartInfo(disk);
            Assert.Equal("Power_On_Hours", disk.smartInfos[0].AttributeName);
            Assert.Equal("Temperature_Celsius", disk.smartInfos[1].AttributeName);
            Assert.Null(disk.smartInfos[2].AttributeName);
        }
    }
}
