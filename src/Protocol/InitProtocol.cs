using System;
using CYSARIA.IA.DLL.IO;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// Tells which command family reaches a disk, from the bus type that Windows reports in
    /// STORAGE_DEVICE_DESCRIPTOR.
    /// </summary>
    public class InitProtocol
    {
        /// <summary>
        /// "ATA" (ATA, SATA), "NVMe", "USB", "SCSI" (SCSI, SAS), "RAID", or "" when the drive
        /// can't be opened or sits on another bus.
        /// </summary>
        public string getDeviceType(string devicePath)
        {
            // STORAGE_PROPERTY_QUERY: StorageDeviceProperty (0), PropertyStandardQuery (0).
            byte[] query = new byte[12];
            byte[] descriptor = new byte[1024];
            if (!DeviceIO.Control(devicePath, DeviceIO.IOCTL_STORAGE_QUERY_PROPERTY, query, descriptor))
                return "";

            // STORAGE_DEVICE_DESCRIPTOR.BusType sits at offset 28.
            switch (BitConverter.ToInt32(descriptor, 28))
            {
                case 3:  // BusTypeAta
                case 11: // BusTypeSata
                    return "ATA";
                case 17: // BusTypeNvme
                    return "NVMe";
                case 7:  // BusTypeUsb
                    return "USB";
                case 1:  // BusTypeScsi
                case 10: // BusTypeSas
                    return "SCSI";
                case 8:  // BusTypeRAID
                    return "RAID";
                default:
                    return "";
            }
        }
    }
}
