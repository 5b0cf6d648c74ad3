namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// The raw identify data of a disk: N holds the NVMe Identify Controller strings and B the
    /// 512-byte ATA IDENTIFY DEVICE sector.
    /// </summary>
    public class IDENTIFY_DEVICE
    {
        public NVME_IDENTIFY N = new NVME_IDENTIFY();
        public ATA_IDENTIFY B = new ATA_IDENTIFY();
    }

    public class NVME_IDENTIFY
    {
        /// <summary>Serial number, bytes 4-23 of Identify Controller.</summary>
        public byte[] SN = new byte[20];
        /// <summary>Model number, bytes 24-63.</summary>
        public byte[] MN = new byte[40];
        /// <summary>Firmware revision, bytes 64-71.</summary>
        public byte[] FR = new byte[8];
    }

    public class ATA_IDENTIFY
    {
        public byte[] Bin = new byte[512];
    }
}
