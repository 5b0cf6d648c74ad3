using System;
using System.Text;
using CYSARIA.IA.DLL.IO;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// NVMe Identify Controller and the SMART / Health log through Windows' own NVMe driver
    /// (IOCTL_STORAGE_QUERY_PROPERTY with the protocol-specific property), and the parser of the
    /// Identify Controller data that the USB bridge and RST paths share.
    /// </summary>
    public class NvmeCommand
    {
        public const int NVME_IDENTIFY_CNS_CONTROLLER = 1;
        public const int NVME_LOG_PAGE_HEALTH_INFO = 2;
        public const byte NVME_ADMIN_GET_LOG_PAGE = 0x02;
        public const byte NVME_ADMIN_IDENTIFY = 0x06;
        public const int NVME_IDENTIFY_SIZE = 4096;
        public const int NVME_HEALTH_LOG_SIZE = 512;
        public const uint NVME_NSID_ALL = 0xFFFFFFFF;
        /// <summary>
        /// Get Log Page CDW10 for the SMART / Health log: log ID 2 in bits 7:0 and the 0's based
        /// dword count (NVME_HEALTH_LOG_SIZE / 4 - 1) in bits 31:16.
        /// </summary>
        public const uint NVME_HEALTH_LOG_CDW10 = NVME_LOG_PAGE_HEALTH_INFO | ((NVME_HEALTH_LOG_SIZE / 4 - 1) << 16);

        private const int StorageAdapterProtocolSpecificProperty = 49;
        private const int StorageDeviceProtocolSpecificProperty = 50;
        private const int ProtocolTypeNvme = 3;
        private const int NVMeDataTypeIdentify = 1;
        private const int NVMeDataTypeLogPage = 2;

        public bool DoIdentifyNVMe(ref DiskInformation info)
        {
            byte[] data = IdentifyController(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex));
            if (data == null) return false;
            ParseIdentify(data, info);
            return true;
        }

        public bool getSmartData(ref DiskInformation info)
        {
            byte[] data = QueryProtocolData(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex), StorageDeviceProtocolSpecificProperty,
                NVMeDataTypeLogPage, NVME_LOG_PAGE_HEALTH_INFO, NVME_HEALTH_LOG_SIZE);
            if (data == null) return false;
            info.smartInfos = new DtaOS().NvmeSmartProcess(data);
            return true;
        }

        /// <summary>The Identify Controller data through the storage query, or null.</summary>
        public static byte[] IdentifyController(string devicePath)
        {
            return QueryProtocolData(devicePath, StorageAdapterProtocolSpecificProperty, NVMeDataTypeIdentify, NVME_IDENTIFY_CNS_CONTROLLER, NVME_IDENTIFY_SIZE);
        }

        /// <summary>
        /// STORAGE_PROPERTY_QUERY (property, standard query) followed by
        /// STORAGE_PROTOCOL_SPECIFIC_DATA (40 bytes) and room for the answer, which comes back at
        /// the same offset 48 of the STORAGE_PROTOCOL_DATA_DESCRIPTOR. Returns null on failure.
        /// </summary>
        private static byte[] QueryProtocolData(string devicePath, int propertyId, int dataType, int requestValue, int length)
        {
            byte[] buffer = new byte[48 + length];
            BitConverter.GetBytes(propertyId).CopyTo(buffer, 0);
            BitConverter.GetBytes(ProtocolTypeNvme).CopyTo(buffer, 8);
            BitConverter.GetBytes(dataType).CopyTo(buffer, 12);
            BitConverter.GetBytes(requestValue).CopyTo(buffer, 16);
            BitConverter.GetBytes(40).CopyTo(buffer, 24);
            BitConverter.GetBytes(length).CopyTo(buffer, 28);

            if (!DeviceIO.Control(devicePath, DeviceIO.IOCTL_STORAGE_QUERY_PROPERTY, buffer))
                return null;
            byte[] data = new byte[length];
            Buffer.BlockCopy(buffer, 48, data, 0, length);
            return data;
        }

        /// <summary>
        /// Fills info from Identify Controller data: SN (bytes 4-23), MN (24-63), FR (64-71), TRIM
        /// from ONCS bit 2 (Dataset Management, bytes 520-521) and VWC bit 0 (byte 525).
        /// </summary>
        public static void ParseIdentify(byte[] data, DiskInformation info)
        {
            Buffer.BlockCopy(data, 4, info.IdentifyDevice.N.SN, 0, 20);
            Buffer.BlockCopy(data, 24, info.IdentifyDevice.N.MN, 0, 40);
            Buffer.BlockCopy(data, 64, info.IdentifyDevice.N.FR, 0, 8);
            info.serialNumber = Encoding.ASCII.GetString(info.IdentifyDevice.N.SN).Trim();
            info.modelName = Encoding.ASCII.GetString(info.IdentifyDevice.N.MN).Trim();
            info.firmwareRevision = Encoding.ASCII.GetString(info.IdentifyDevice.N.FR).Trim();
            info.IsTrimSupported = (BitConverter.ToUInt16(data, 520) & 0x04) != 0;
            info.IsVolatileWriteCachePresent = (data[525] & 0x01) != 0;
        }
    }
}
