using System;
using System.Collections.Generic;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// One disk as DtaOS lists it: the WMI view, what the identify and S.M.A.R.T. commands read,
    /// and the maker's part number decoded from the model. The strings start empty, since the
    /// pages call Trim and Equals on them; smartInfos stays null until a S.M.A.R.T. read fills it.
    /// </summary>
    public class DiskInformation
    {
        public bool IsSmartSupported = false;
        public bool IsSystemDrive = false;
        public bool flagNVMe = false;
        public bool IsCysariaProduct = false;
        public bool IsTrimSupported = false;
        public bool IsVolatileWriteCachePresent = false;

        // ATA security state, from IDENTIFY DEVICE word 128.
        public bool SecuritySupported = false;
        public bool SecurityEnabled = false;
        public bool SecurityLocked = false;
        public bool SecurityFrozen = false;
        public bool SecurityEnhanceErase = false;

        public UInt64 DiskSizeWmi = 0;
        public UInt64 TotalUsedCapacityWmi = 0;
        public UInt64 TotalFreeCapacityWmi = 0;
        public UInt64 TotalLba = 0;
        public UInt64 NandWritesCount = 0;

        public int PhyDriveIndex = 0;
        public int TemperatureC = 0;
        public int TemperatureF = 0;

        public uint Health = 0;
        public uint PowerOnHours = 0;
        public uint PowerOnCount = 0;

        /// <summary>IDENTIFY DEVICE word 78, the Serial ATA features supported.</summary>
        public ushort SerialAtaFeaturesSupported = 0;

        public VENDOR_ID venderId = 0;
        /// <summary>The USB bridge command that answered the identify, reused for S.M.A.R.T.</summary>
        public COMMAND_TYPE commandType = COMMAND_TYPE.CMD_TYPE_UNKNOWN;
        public IDENTIFY_DEVICE IdentifyDevice = new IDENTIFY_DEVICE();
        public List<PartitionInformation> Partitions = new List<PartitionInformation>();
        public List<SmartAttribute> smartInfos = null;

        public string TotalDiskSize = "";
        public string Caption = "";
        public string PhyDriveName = "";
        public string PNPDeviceID = "";
        public string ModelNameWmi = "";
        public string SerialNumberWmi = "";
        public string FwRevisionWmi = "";
        public string MediaType = "";
        public string StorageType = "";
        public string BusType = "";
        public string InterfaceTypeWmi = "";
        public string modelName = "";
        public string serialNumber = "";
        public string firmwareRevision = "";
        public string DiskName = "";
        public string TotalUsedCapacity = "";
        public string TotalFreeCapacity = "";
        /// <summary>"ATA", "NVMe", "USB", "SCSI", "RAID" or "" (InitProtocol.getDeviceType).</summary>
        public string deviceType = "";
        public string modelNameMapping = "";
        public string Dimension = "";
        public string Controller = "";
        public string InterfaceType = "";
        public string ModelType = "";
    }

    /// <summary>
    /// One lettered volume of a disk, from Win32_DiskPartition and Win32_LogicalDisk.
    /// </summary>
    public class PartitionInformation
    {
        public UInt64 BlockSize = 0;
        public UInt64 NumberOfBlocks = 0;
        public UInt64 StartingOffset = 0;
        public UInt64 HiddenSectors = 0;
        public UInt64 ClusterSize = 0;
        public UInt64 TotalCapacity = 0;
        public UInt64 FreeCapacity = 0;

        public string DriveName = "";
        public string FileSystem = "";
        public string VolumeName = "";

        /// <summary>The volume's size less its free space, in bytes.</summary>
        public UInt64 UsedCapacity
        {
            get { return TotalCapacity - FreeCapacity; }
        }
    }
}
