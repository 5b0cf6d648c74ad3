using A_SSDTOOL.Protocol;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class SCSICommandTests
    {
        [Fact]
        public void SecureErase_RefusesBeforeTouchingTheDevice()
        {
            var dta = new DtaOS();
            // Every code here must come from checks made before any command is sent. The ATA disk
            // has both system drive and frozen set.
            Assert.Equal(8, dta.secureErase(new DiskInformation { deviceType = "ATA", IsSystemDrive = true, SecurityFrozen = true }));
            Assert.Equal(7, dta.secureErase(new DiskInformation { deviceType = "USB", SecurityFrozen = true }));
            Assert.Equal(9, dta.secureErase(new DiskInformation { deviceType = "NVMe" }));
            Assert.Equal(0, dta.secureErase(new DiskInformation { deviceType = "SCSI" }));
        }

        [Fact]
        public void SatCdb_SmartReadData_CarriesTheAtaRegisters()
        {
            // SMART READ DATA transfers one 512-byte sector from the drive.
            byte[] cdb = SCSICommand.SatCdb(ATACommand.SmartTaskFile(ATACommand.SMART_READ_DATA, 0xA0), 512, true);

            // A 12-byte SAT ATA PASS-THROUGH: features in byte 3, LBA mid and high in 6 and 7,
            // device in 8, command in 9.
            Assert.Equal(12, cdb.Length);
            Assert.Equal(0xA1, cdb[0]);            // ATA PASS-THROUGH(12)
            Assert.Equal(4, (cdb[1] >> 1) & 0x0F); // protocol: PIO data-in
            Assert.Equal(0x0E, cdb[2]);            // T_DIR in, BYTE_BLOCK, T_LENGTH = sector count
            Assert.Equal(0xD0, cdb[3]);            // features
            // SMART commands require the 4Fh/C2h signature in LBA mid/high, and D0h in features
            // selects READ DATA.
            Assert.Equal(0x4F, cdb[6]);            // LBA mid
            Assert.Equal(0xC2, cdb[7]);            // LBA high
            Assert.Equal(0xA0, cdb[8]);            // device = target
            Assert.Equal(0xB0, cdb[9]);            // command: SMART
        }
    }
}
