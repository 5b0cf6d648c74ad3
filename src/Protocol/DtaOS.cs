/*
 * Enumerates the machine's physical disks through WMI and builds one DiskInformation per disk,
 * keeping RAID, ATA, USB and (on OS major version 10 or later) NVMe disks that pass its filters.
 * Follow-up calls then read identify data, SMART values, RAID members or a secure-erase result for
 * a chosen record. DevicesInitialize has to run first because it sets the fields those calls
 * branch on: deviceType, venderId, flagNVMe and the WMI names. GetSmartInfo also reads the
 * flagNVMe and commandType values left after identification. Models with the CYSARIA_ prefix, or
 * that ModelMapping maps to such a name, have their fixed-position code decoded into dimension,
 * controller, interface and form-factor text. Per-disk progress lives in instance fields such as
 * deviceInfo, interfaceType and busType, which the private helpers read and write instead of
 * taking parameters.
 */
using CYSARIA.IA.DLL.Data;
using CYSARIA.IA.DLL.IO;
using A_SSDTOOL.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// Holds per-scan state in instance fields (deviceInfo, busType, interfaceType, usbVenderId,
    /// cysariaModel). Each call overwrites them, so one instance should not run two scans at once.
    /// </summary>
    public class DtaOS
    {
        /// <summary>
        /// Set as a side effect of getStorageMediaType and copied into deviceInfo.BusType right
        /// after. It keeps the previous disk's value when a disk has no usable BusType.
        /// </summary>
        private string busType = "";
        /// <summary>
        /// Refreshed for each Win32_DiskDrive row in DevicesInitialize from the last character of
        /// its DeviceID, so \\.\PHYSICALDRIVE3 gives 3. PhyDriveIndex is taken from the Index
        /// property instead.
        /// </summary>
        private int physicalDriveId = -1;
        /// <summary>
        /// scsiPort, scsiTargetId and scsiBus are refreshed from Win32_DiskDrive for each disk,
        /// with 0 when WMI gives no value. They stay at -1 only until the first scan.
        /// </summary>
        private int scsiPort = -1;
        private int scsiTargetId = -1;
        private int scsiBus = -1;

        // 定義映射表
        private static readonly Dictionary<UInt16, string> busTypeMap = new Dictionary<UInt16, string>
        {
            { 0, "unknown" },
            { 1, "SCSI" },
            { 2, "ATAPI" },
            { 3, "ATA" },
            { 4, "IEEE 1394" },
            { 5, "SSA" },
            { 6, "Fibre Channel" },
            { 7, "USB" },
            { 8, "RAID" },
            { 9, "iSCSI" },
            { 10, "SAS" },
            { 11, "SATA" },
            { 12, "SD" },
            { 13, "MMC" },
            { 14, "reserved" },
            { 15, "File-Backed Virtual" },
            { 16, "Storage Spaces" },
            { 17, "reserved" }
        };

        /// <summary>
        /// Maps the MediaType code of MSFT_PhysicalDisk to text. Any code not listed leaves
        /// getStorageMediaType returning "". DevicesInitialize's USB filter treats "" as neither
        /// SSD nor HDD and then falls back to the WMI media text.
        /// </summary>
        private static readonly Dictionary<UInt16, string> mediaTypeMap = new Dictionary<UInt16, string>
        {
            { 0, "Unspecified" },
            { 3, "HDD" },
            { 4, "SSD" }
        };

        /// <summary>
        /// Result list of the latest DevicesInitialize or getRaidDiskInfo call. Each call assigns a
        /// new list, so a list returned earlier is not cleared by a later scan.
        /// </summary>
        public List<DiskInformation> deviceInfos;
        /// <summary>
        /// The disk currently being built. DevicesInitialize assigns a new object per WMI row, and
        /// CheckInterfaceType works on it without a parameter. CheckInterfaceType is therefore only
        /// meaningful after deviceType, InterfaceTypeWmi, ModelNameWmi and PNPDeviceID are set.
        /// GetIdentify and GetSmartInfo have a ref parameter with the same name, which hides this
        /// field inside them.
        /// </summary>
        public DiskInformation deviceInfo;

        /// <summary>
        /// Filled with the hexadecimal VID and PID by getUSBControllerDevice. usbVenderId is reset
        /// to 0 before each non-RAID disk, so a disk without a USB mass-storage match ends up with
        /// vendor 0.
        /// </summary>
        private int usbProductId = 0;
        private int usbVenderId = 0;
        /// <summary>
        /// Set per disk from deviceType in DevicesInitialize. CheckInterfaceType then overrides it
        /// from the WMI interface text, the model suffix and the PNP id.
        /// </summary>
        INTERFACE_TYPE interfaceType;

        /// <summary>
        /// Overwritten by every CheckCysariaModelRule caller, so it only holds the code decoded
        /// most recently.
        /// </summary>
        private string cysariaModel; //for CYSARIA only model name

        /// <summary>
        /// 取得作業系統版本
        /// </summary>
        /// <returns></returns>
        private String getOsVersion()
        {
            // Stays "0" when the query throws or no row has a Version. DevicesInitialize reads
            // that as major version 0, which drops NVMe disks.
            string os = "0";
            try
            {
                System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("select * from Win32_OperatingSystem");
                // Every row with a Version overwrites os, so the last such row wins.
                foreach (System.Management.ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Version"] != null)
                    {
                        os = queryObj["Version"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("DiskInitialize Error : " + e.Message);
            }

            return os;
        }

        /// <summary>
        /// 檢查此裝置有無Windows支援
        /// </summary>
        /// <param name="phyDriveIndex"></param>
        /// <returns></returns>
        public bool CheckDeviceIsValid(int phyDriveIndex)
        {
            bool returnValue = false;
            try
            {
                // The verbatim string keeps the doubled backslashes, giving \\\\.\\PHYSICALDRIVE2
                // for index 2. That is the escaped form a WQL string literal needs to match a Name
                // of \\.\PHYSICALDRIVE2.
                String deviceId = String.Format(@"\\\\.\\PHYSICALDRIVE{0}", phyDriveIndex);
                String searchString = String.Format("select * from Win32_DiskDrive Where Name = \"" + deviceId + "\"");
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(searchString))
                {
                    // Any returned row means Windows lists the drive, and the loop only raises the
                    // flag. A query error is logged to the console and yields false.
                    foreach (ManagementBaseObject physicalDisk in searcher.Get())
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("DiskInitialize Error : " + e.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// 偵測接上的ADATA裝置
        /// </summary>
        public List<DiskInformation> DevicesInitialize()
        {
            //先取得OS Version
            string devicePath = "";
            string logicalDisks = "";
            string osVersion = getOsVersion();
            // Keeps the major version before the first dot: "10.0.19045" becomes "10" and
            // "6.1.7601" becomes "6". Without a dot the substring is empty, and the next line
            // turns it into "0", so int.Parse in the NVMe filter never receives an empty string.
            osVersion = osVersion.Substring(0, osVersion.IndexOf('.') < 0 ? 0 : osVersion.IndexOf('.'));
            osVersion = osVersion.Equals("") ? "0" : osVersion;
            deviceInfos = new List<DiskInformation>();
            // One InitProtocol instance serves every disk. Its getDeviceType result on the device
            // path decides which filter branch applies at the end of the loop.
            InitProtocol init = new InitProtocol();

            try
            {
                String searchString = String.Format(@"select * from Win32_DiskDrive");

                // The Windows drive, such as "C:". It is matched as a substring of DiskName to flag
                // the system disk.
                string SystemDrive = Environment.GetEnvironmentVariable("SystemDrive");
                using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(searchString))
                {
                    // Each row yields a fresh DiskInformation in the deviceInfo field. The rest of
                    // the loop fills it, and it is added to deviceInfos only when the type filter
                    // at the end accepts it.
                    foreach (System.Management.ManagementObject physicalDisk in searcher.Get())
                    {
                        deviceInfo = new DiskInformation();
                        // The capacity totals start at zero because the partition loop below adds
                        // to them.
                        deviceInfo.IsSmartSupported = true;
                        deviceInfo.DiskSizeWmi = 0;
                        deviceInfo.TotalUsedCapacityWmi = 0;
                        deviceInfo.TotalFreeCapacityWmi = 0;
                        // TotalDiskSize first holds the raw byte count as text and is rewritten to
                        // a rounded label a few lines down.
                        deviceInfo.TotalDiskSize = physicalDisk["Size"] == null ? "0" : physicalDisk["Size"].ToString();

                        string deviceID = physicalDisk["DeviceID"] == null ? "" : physicalDisk["DeviceID"].ToString();
                        physicalDriveId = int.Parse(deviceID.Substring(deviceID.Length - 1, 1));

                        string ModelWmi = physicalDisk["Model"] == null ? "" : physicalDisk["Model"].ToString();
                        string FirmwareRevisionWmi = physicalDisk.Properties["FirmwareRevision"].Value == null ? "" : physicalDisk.Properties["FirmwareRevision"].Value.ToString().Trim();
                        string SerialNumberWmi = physicalDisk.Properties["SerialNumber"].Value == null ? "" : physicalDisk.Properties["SerialNumber"].Value.ToString();
                        // A missing SCSI address value becomes 0 here, not -1.
                        scsiPort = physicalDisk.Properties["SCSIPort"].Value == null ? 0 : int.Parse(physicalDisk.Properties["SCSIPort"].Value.ToString());
                        scsiTargetId = physicalDisk.Properties["SCSITargetId"].Value == null ? 0 : int.Parse(physicalDisk.Properties["SCSITargetId"].Value.ToString());
                        scsiBus = physicalDisk.Properties["SCSIBus"].Value == null ? 0 : int.Parse(physicalDisk.Properties["SCSIBus"].Value.ToString());

                        // MediaType is lower-cased here, so the USB filter upper-cases it again
                        // before looking for "EXTERNAL".
                        string MediaTypeWmi = physicalDisk["MediaType"] == null ? "" : physicalDisk["MediaType"].ToString().ToLower();
                        string InterfaceTypeWmi = physicalDisk["InterfaceType"] == null ? "" : physicalDisk["InterfaceType"].ToString();
                        // Upper-cased so that CheckInterfaceType can look for "NVME" in it.
                        string PNPDeviceID = physicalDisk["PNPDeviceID"] == null ? "" : physicalDisk["PNPDeviceID"].ToString().ToUpper();
                        deviceInfo.Caption = physicalDisk["Caption"] == null ? "" : physicalDisk["Caption"].ToString().ToUpper();

                        // DiskSizeWmi keeps the exact byte count, and an empty or blank Size
                        // counts as 0.
                        deviceInfo.DiskSizeWmi = Convert.ToUInt64(deviceInfo.TotalDiskSize.Trim().Equals("") ? "0" : deviceInfo.TotalDiskSize.Trim());
                        if (!String.IsNullOrEmpty(deviceInfo.TotalDiskSize))
                        {
                            // Uses decimal units. 500107862016 bytes gives 500107 MB, which is
                            // over 1000 and shows as "500 GB". 536870912 bytes gives 536 MB and
                            // shows as "536 MB". Integer division truncates, so 1000999999 bytes
                            // gives 1000, which is not over 1000 and shows as "1000 MB".
                            UInt64 sizeMB = Convert.ToUInt64(deviceInfo.TotalDiskSize) / 1000 / 1000;
                            if (sizeMB > 1000)
                            {
                                deviceInfo.TotalDiskSize = Convert.ToString(sizeMB / 1000) + " GB";
                            }
                            else
                            {
                                deviceInfo.TotalDiskSize = Convert.ToString(sizeMB) + " MB";
                            }
                        }

                        // TotalSectors from WMI, or 0 when the property is absent.
                        deviceInfo.TotalLba = physicalDisk.Properties["TotalSectors"].Value == null ? 0 : Convert.ToUInt64(physicalDisk.Properties["TotalSectors"].Value.ToString());
                        // Index is the number used by every later per-disk query: storage type,
                        // partitions, device path and RAID lookups.
                        deviceInfo.PhyDriveIndex = physicalDisk["Index"] == null ? 0 : int.Parse(physicalDisk["Index"].ToString());
                        deviceInfo.PhyDriveName = PNPDeviceID;
                        deviceInfo.PNPDeviceID = PNPDeviceID;

                        deviceInfo.ModelNameWmi = ModelWmi;
                        deviceInfo.SerialNumberWmi = SerialNumberWmi;
                        deviceInfo.FwRevisionWmi = FirmwareRevisionWmi;
                        deviceInfo.MediaType = MediaTypeWmi;
                        // getStorageMediaType has to run before the next line because it sets the
                        // busType field copied there.
                        deviceInfo.StorageType = getStorageMediaType(deviceInfo.PhyDriveIndex);
                        deviceInfo.BusType = busType;
                        deviceInfo.InterfaceTypeWmi = InterfaceTypeWmi;
                        // GetLogicalDrive returns an empty list on error or when no volume of this
                        // disk is mounted, which produces the "Unknow" label below.
                        deviceInfo.Partitions = GetLogicalDrive(deviceInfo.PhyDriveIndex);

                        // modelName starts as the WMI model with the transport suffixes removed by
                        // CheckModel, and serial and firmware start as the WMI values.
                        deviceInfo.modelName = CheckModel(ModelWmi);
                        deviceInfo.serialNumber = SerialNumberWmi;
                        deviceInfo.firmwareRevision = FirmwareRevisionWmi;

                        logicalDisks = "";
                        if (deviceInfo.Partitions.Count > 0)
                        {
                            foreach (PartitionInformation p in deviceInfo.Partitions)
                            {
                                // Drive letters are joined without a separator, so C: and D: make
                                // "C:D:". A partition without a letter adds "Unknow".
                                logicalDisks += String.IsNullOrEmpty(p.DriveName) ? "Unknow" : p.DriveName;
                                deviceInfo.TotalUsedCapacityWmi += p.UsedCapacity;
                                deviceInfo.TotalFreeCapacityWmi += p.FreeCapacity;
                            }
                        }
                        else
                        {
                            logicalDisks = "Unknow";
                        }

                        // For index 1 with D: and E: on a 500 GB disk this gives "Disk1 ( D:E: 500
                        // GB )". The same string is the sort key at the end.
                        deviceInfo.DiskName = "Disk" + deviceInfo.PhyDriveIndex.ToString() + " ( " + logicalDisks.Trim() + " " + deviceInfo.TotalDiskSize + " )";
                        // The system drive text, such as "C:", is matched anywhere in the name. A
                        // disk is therefore flagged when any of its joined letters equals it.
                        if (deviceInfo.DiskName.Contains(SystemDrive))
                            deviceInfo.IsSystemDrive = true;

                        if (deviceInfo.TotalUsedCapacityWmi > 0)
                        {
                            // Example: 120000000000 bytes used gives 120000 - 49 = 119951 MB,
                            // shown as "119 GB". Totals under 49 MB show as 0 MB.
                            UInt64 sizeMB = Math.Max(deviceInfo.TotalUsedCapacityWmi / 1000 / 1000, 49) - 49;
                            if (sizeMB > 1000)
                            {
                                deviceInfo.TotalUsedCapacity = Convert.ToString(sizeMB / 1000) + " GB";
                            }
                            else
                            {
                                deviceInfo.TotalUsedCapacity = Convert.ToString(sizeMB) + " MB";
                            }
                        }

                        if (deviceInfo.TotalFreeCapacityWmi > 0)
                        {
                            // Same conversion as the used total, including the 49 MB offset.
                            UInt64 sizeMB = Math.Max(deviceInfo.TotalFreeCapacityWmi / 1000 / 1000, 49) - 49;
                            if (sizeMB > 1000)
                            {
                                deviceInfo.TotalFreeCapacity = Convert.ToString(sizeMB / 1000) + " GB";
                            }
                            else
                            {
                                deviceInfo.TotalFreeCapacity = Convert.ToString(sizeMB) + " MB";
                            }
                        }

                        // The device type comes from a query on the device path, not from WMI
                        // InterfaceType, and every branch below keys on it.
                        devicePath = DeviceIO.PhysicalDrivePath(deviceInfo.PhyDriveIndex);
                        deviceInfo.deviceType = init.getDeviceType(devicePath);

                        // RAID disks are kept without the USB lookup or the interface checks.
                        // Their members are read later by getRaidDiskInfo.
                        if (deviceInfo.deviceType.ToUpper().Equals("RAID"))
                        {
                            deviceInfos.Add(deviceInfo);
                        }
                        else
                        {
                            // Reset here so that a non-USB disk, or a USB disk whose lookup finds
                            // nothing, gets vendor 0 instead of the previous disk's value.
                            usbVenderId = 0;
                            if (deviceInfo.deviceType.Equals("USB")) getUSBControllerDevice(PNPDeviceID);
                            deviceInfo.venderId = (VENDOR_ID)usbVenderId;
                            // Sets the starting interface per device type. "NVMe" is matched with
                            // exact casing here, while the filter below compares upper-cased text.
                            interfaceType = (deviceInfo.deviceType.Equals("ATA") ? INTERFACE_TYPE.INTERFACE_TYPE_ATA : deviceInfo.deviceType.Equals("NVMe") ? INTERFACE_TYPE.INTERFACE_TYPE_NVME : deviceInfo.deviceType.Equals("USB") ? INTERFACE_TYPE.INTERFACE_TYPE_USB : deviceInfo.deviceType.Equals("SCSI") ? INTERFACE_TYPE.INTERFACE_TYPE_SCSI : INTERFACE_TYPE.INTERFACE_TYPE_UNKNOWN);
                            // May replace that interface type, and sets or clears flagNVMe from
                            // the model and PNP id.
                            CheckInterfaceType();
                            if (deviceInfo.deviceType.ToUpper().Equals("ATA"))
                            {
                                deviceInfos.Add(deviceInfo);
                            }
                            else if (deviceInfo.deviceType.ToUpper().Equals("NVME"))
                            {
                                // NVMe disks are listed only when the OS major version is at least
                                // 10. A failed version query gives 0 and drops them.
                                if (int.Parse(osVersion) >= 10)
                                {
                                    deviceInfos.Add(deviceInfo);
                                }
                            }
                            else if (deviceInfo.deviceType.ToUpper().Equals("USB"))
                            {
                                // A USB disk is kept when the storage namespace reports SSD or HDD
                                // and the WMI media text says external. With any other storage
                                // type it needs the WMI text "external hard disk". Device types
                                // other than RAID, ATA, NVMe and USB, such as SCSI, are never
                                // added.
                                if (deviceInfo.StorageType.Equals("SSD") || deviceInfo.StorageType.Equals("HDD"))
                                {
                                    if (deviceInfo.MediaType.ToUpper().Contains("EXTERNAL"))
                                    {
                                        deviceInfos.Add(deviceInfo);
                                    }
                                }
                                else
                                {
                                    //for Cysaria IM2S3268MW
                                    if (MediaTypeWmi.ToUpper().Contains("EXTERNAL HARD DISK"))
                                    {
                                        deviceInfos.Add(deviceInfo);
                                    }
                                }
                            }
                        }
                    }//foreach
                }//using
            }
            catch (Exception e)
            {
                // An error ends the scan early. Disks added before it are still sorted and
                // returned.
                Console.WriteLine("DiskInitialize Error : " + e.Message);
            }

            // sorting the disk name.
            deviceInfos.Sort(delegate (DiskInformation x, DiskInformation y) { return x.DiskName.CompareTo(y.DiskName); });

            // The sort above compares DiskName strings, so "Disk10 ..." comes before "Disk2 ...".
            return deviceInfos;
        }

        /// <summary>
        /// Static기能 取得邏輯硬碟資訊
        /// </summary>
        /// <param name="phyDriveIndex"></param>
        /// <returns></returns>
        private List<PartitionInformation> GetLogicalDrive(int phyDriveIndex)
        {
            string partitionPath;
            string logicalDiskPath;

            List<PartitionInformation> partitions = new List<PartitionInformation>();

            try
            {
                // Only partitions that have a logical disk appear in this association, so
                // partitions without a volume are not listed.
                using (var disks = new System.Management.ManagementObjectSearcher("select * from Win32_LogicalDiskToPartition"))
                {
                    foreach (ManagementObject queryObj in disks.Get())
                    {
                        partitionPath = queryObj["Antecedent"].ToString();
                        logicalDiskPath = queryObj["Dependent"].ToString();

                        // The Antecedent path holds a DeviceID such as "Disk #1, Partition #0".
                        // The trailing comma stops index 1 from also matching "Disk #10, ...".
                        // IndexOf > 0 suffices because this text never starts the path.
                        if (partitionPath.IndexOf("Disk #" + phyDriveIndex.ToString() + ",") > 0)
                        {
                            // Antecedent is the partition (block size, offsets) and Dependent is
                            // the logical disk (letter, file system, free space).
                            ManagementObject partition = new ManagementObject(partitionPath);
                            ManagementObject logicalDisk = new ManagementObject(logicalDiskPath);

                            PartitionInformation pInfo = new PartitionInformation();
                            //Block Size
                            pInfo.BlockSize = partition["BlockSize"] == null ? 0 : Convert.ToUInt64(partition["BlockSize"].ToString());
                            //Number Of Blocks
                            pInfo.NumberOfBlocks = partition["NumberOfBlocks"] == null ? 0 : Convert.ToUInt64(partition["NumberOfBlocks"].ToString());
                            //Starting Offset
                            pInfo.StartingOffset = partition["StartingOffset"] == null ? 0 : Convert.ToUInt64(partition["StartingOffset"].ToString());
                            //Hidden Sectors
                            pInfo.HiddenSectors = partition["HiddenSectors"] == null ? 0 : Convert.ToUInt64(partition["HiddenSectors"].ToString());

                            //Device Id
                            pInfo.DriveName = logicalDisk["DeviceID"] == null ? "" : logicalDisk["DeviceID"].ToString();
                            //File System
                            pInfo.FileSystem = logicalDisk["FileSystem"] == null ? "" : logicalDisk["FileSystem"].ToString();
                            //Cluster Size
                            pInfo.ClusterSize = logicalDisk["BlockSize"] == null ? 0 : Convert.ToUInt64(logicalDisk["BlockSize"].ToString());
                            //Volume Name
                            pInfo.VolumeName = logicalDisk["VolumeName"] == null ? "" : logicalDisk["VolumeName"].ToString();
                            //Total Capacity
                            pInfo.TotalCapacity = logicalDisk["Size"] == null ? 0 : Convert.ToUInt64(logicalDisk["Size"].ToString());
                            //Free Capacity
                            pInfo.FreeCapacity = logicalDisk["FreeSpace"] == null ? 0 : Convert.ToUInt64(logicalDisk["FreeSpace"].ToString());

                            // One entry per mounted volume on the disk, in the order WMI returns
                            // the rows.
                            partitions.Add(pInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On error the partitions collected so far are returned.
                Console.WriteLine("GetLogicalDrive Error : " + e.Message);
            }

            return partitions;
        }

        /// <summary>
        /// 移除Model Name中無意義的字眼
        /// </summary>
        /// <param name="modelName"></param>
        private String CheckModel(String modelName)
        {
            //wmi所讀出的model將沒有意義的字眼移除
            return modelName.Replace(" SCSI Disk Device", "").Replace(" SATA Disk Device", "").Replace(" ATA Disk Device", "").Replace(" SCSI Device", "").Replace(" USB Device", "").Replace(" SATA Device", "").Replace(" ATA Device", "");
        }

        private void getUSBControllerDevice(String PNPDeviceID)
        {
            // Walks every USB controller-to-device association, not just the one that belongs to
            // this disk.
            ManagementObjectCollection collection = new ManagementObjectSearcher("SELECT Dependent FROM Win32_USBControllerDevice").Get();
            if (collection != null)
            {
                foreach (ManagementObject queryObj in collection)
                {
                    string str = (string)queryObj["Dependent"];
                    // Dependent is an object path ending in DeviceID="...". The part after '='
                    // keeps its quotes and escaped backslashes, so it can go straight into the
                    // WHERE clause below.
                    str = str.Split('=')[1];

                    // The disk's PNPDeviceID is only tested for being empty. Any dependent whose
                    // id contains "USB" qualifies.
                    if (String.IsNullOrEmpty(PNPDeviceID) || str.Contains("USB"))
                    {
                        // Matches text such as VID_1234&PID_5678, with four hex digits each.
                        Match match = Regex.Match(str, @"VID_[0-9|A-F]{4}[&]PID_[0-9|A-F]{4}");
                        if (match.Success)
                        {
                            ManagementObjectCollection pnpEntities = new ManagementObjectSearcher("SELECT Service, PNPDeviceID, Name, Description, Status  FROM Win32_PnPEntity WHERE DeviceID=" + str).Get();
                            if (pnpEntities != null)
                            {
                                foreach (ManagementObject queryObj2 in pnpEntities)
                                {
                                    // Only a device whose Service contains USBSTOR sets the ids,
                                    // and each such device overwrites them. After the loop they
                                    // hold the last USB mass-storage device found.
                                    if (((String)queryObj2["Service"]).Contains("USBSTOR"))
                                    {
                                        // In "VID_1234&PID_5678" the vendor digits are at index 4
                                        // to 7 and the product digits at 13 to 16. They are parsed
                                        // as base 16, giving 0x1234 and 0x5678.
                                        usbVenderId = Convert.ToUInt16(match.Value.Substring(4, 4), 16);
                                        usbProductId = Convert.ToUInt16(match.Value.Substring(13, 4), 16);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queries the Storage WMI namespace for the disk. It returns "SSD", "HDD", "Unspecified"
        /// or "" and sets busType as a side effect ("" when not found). Any error returns "".
        /// </summary>
        private string getStorageMediaType(int phyDriveIndex)
        {
            // Cleared first so that a disk missing from the storage namespace gets "" rather than
            // the previous disk's bus type.
            busType = "";
            try
            {
                var scope = new ManagementScope(@"\\.\root\microsoft\windows\storage");
                scope.Connect();
                // MSFT_PhysicalDisk uses the disk number as its DeviceID text, so the physical
                // drive index selects the same disk.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(String.Format("select * from MSFT_PhysicalDisk Where DeviceID = \"" + phyDriveIndex.ToString() + "\""));
                searcher.Scope = scope;

                ManagementObjectCollection storageDisks =
                    searcher.Get();

                string mediaType = "";
                // With several rows, the last mapped code wins. A code absent from a map leaves
                // the earlier value in place.
                foreach (var disk in storageDisks)
                {
                    if (disk["BusType"] != null)
                    {
                        ushort busCode;
                        if (ushort.TryParse(disk["BusType"].ToString(), out busCode))
                        {
                            if (busTypeMap.ContainsKey(busCode))
                            {
                                busType = busTypeMap[busCode];
                            }
                        }
                    }

                    if (disk["MediaType"] != null)
                    {
                        ushort mediaCode;
                        if (ushort.TryParse(disk["MediaType"].ToString(), out mediaCode))
                        {
                            if (mediaTypeMap.ContainsKey(mediaCode))
                            {
                                mediaType = mediaTypeMap[mediaCode];
                            }
                        }
                    }

                }
                searcher.Dispose();
                return mediaType;

            }
            catch (Exception ex)
            {
                // Any failure, such as the storage namespace being unreachable, returns "".
                // busType keeps whatever was set before the error.
                return "";
            }
        }

        private void CheckInterfaceType()
        {
            // IEEE 1394 is tested first, so a 1394 disk never reaches the NVMe checks and its
            // flagNVMe is left as it was.
            if (deviceInfo.InterfaceTypeWmi.Contains("1394") || deviceInfo.ModelNameWmi.Contains(" IEEE 1394 SBP2 Device"))
            {
                interfaceType = INTERFACE_TYPE.INTERFACE_TYPE_IEEE1394;
                //for NVMe disk from ASMedia's chipset via 1394 SBP2
                return;
            }
            else if (deviceInfo.InterfaceTypeWmi.Contains("USB") || deviceInfo.ModelNameWmi.Contains(" USB Device") || deviceInfo.deviceType.Equals("USB"))
            {
                // USB wins when the WMI interface text, the model suffix or the device type says
                // USB. An NVMe model or PNP id then only raises flagNVMe and the interface stays
                // USB. A non-NVMe USB disk leaves flagNVMe untouched.
                interfaceType = INTERFACE_TYPE.INTERFACE_TYPE_USB;
                if (deviceInfo.ModelNameWmi.Contains("NVMe") || deviceInfo.PNPDeviceID.Contains("NVME"))
                {
                    deviceInfo.flagNVMe = true;
                    return;
                }
            }
            else
            {
                // Any other disk becomes NVMe when its model or PNP id names NVMe. Otherwise
                // flagNVMe is cleared and the interface chosen in DevicesInitialize stays.
                if (deviceInfo.ModelNameWmi.Contains("NVMe") || deviceInfo.PNPDeviceID.Contains("NVME"))
                {
                    interfaceType = INTERFACE_TYPE.INTERFACE_TYPE_NVME;
                    deviceInfo.flagNVMe = true;
                    return;
                }
                deviceInfo.flagNVMe = false;
            }
        }

        /// <summary>
        /// Runs the identify commands that fit deviceType, then marks product drives and decodes
        /// their model code. Returns true when any identify command succeeded. The product fields
        /// are filled whether or not it succeeded.
        /// </summary>
        public bool GetIdentify(ref DiskInformation deviceInfo)
        {
            bool returnValue = false;
            // Device types other than ATA, NVMe and USB run no command and return false, but still
            // go through the product check below.
            if (deviceInfo.deviceType.Equals("ATA"))
            {
                ATACommand ata = new ATACommand();
                returnValue = ata.DoIdentifyDevice(ref deviceInfo);
            }
            else if (deviceInfo.deviceType.Equals("NVMe"))
            {
                NvmeCommand nvme = new NvmeCommand();
                returnValue = nvme.DoIdentifyNVMe(ref deviceInfo);
            }
            else if (deviceInfo.deviceType.Equals("USB"))
            {
                //此區段在為USB 
                //USB有一些綁定chipset的特殊指令
                //因此需要多次嘗試
                //run sat command first
                //then run jmicron command
                SCSICommand scsi = new SCSICommand();
                // returnValue is still false here, so for USB the four NVMe bridge probes run
                // first. The first probe that succeeds ends the chain and marks the disk NVMe.
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceNVMeRealtek(ref deviceInfo);
                    if (!returnValue)
                    {
                        returnValue = scsi.DoIdentifyDeviceNVMeASMedia(ref deviceInfo);
                    }
                    if (!returnValue)
                    {
                        returnValue = scsi.DoIdentifyDeviceNVMeJMicron(ref deviceInfo);
                    }
                    if (!returnValue)
                    {
                        returnValue = scsi.DoIdentifyDeviceNVMe(ref deviceInfo);
                    }
                    if (returnValue)
                    {
                        deviceInfo.flagNVMe = true;
                    }
                }
                // A model containing NVME runs the same four probes again, even after a success
                // above. The result of this second round replaces returnValue.
                if (deviceInfo.ModelNameWmi.ToUpper().Contains("NVME"))
                {
                    returnValue = scsi.DoIdentifyDeviceNVMeRealtek(ref deviceInfo);
                    if (!returnValue)
                    {
                        returnValue = scsi.DoIdentifyDeviceNVMeASMedia(ref deviceInfo);
                    }
                    if (!returnValue)
                    {
                        returnValue = scsi.DoIdentifyDeviceNVMeJMicron(ref deviceInfo);
                    }
                    if (!returnValue)
                    {
                        returnValue = scsi.DoIdentifyDeviceNVMe(ref deviceInfo);
                    }
                    if (returnValue)
                    {
                        deviceInfo.flagNVMe = true;
                    }
                }
                // If no NVMe probe worked, the ATA pass-through variants are tried in this fixed
                // order, and the first success ends the chain.
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(160, COMMAND_TYPE.CMD_TYPE_SAT, ref deviceInfo);
                }
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(160, COMMAND_TYPE.CMD_TYPE_JMICRON, ref deviceInfo);
                }
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(176, COMMAND_TYPE.CMD_TYPE_JMICRON, ref deviceInfo);
                }
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(160, COMMAND_TYPE.CMD_TYPE_SUNPLUS, ref deviceInfo);
                }
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(160, COMMAND_TYPE.CMD_TYPE_CYPRESS, ref deviceInfo);
                }
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(160, COMMAND_TYPE.CMD_TYPE_LOGITEC, ref deviceInfo);
                }
                if (!returnValue)
                {
                    returnValue = scsi.DoIdentifyDeviceSat(160, COMMAND_TYPE.CMD_TYPE_PROLIFIC, ref deviceInfo);
                }
            }

            // A model containing CYSARIA_ counts as a product outright. Any other model is looked
            // up in ModelMapping, and a non-empty mapping also makes it a product, with the mapped
            // name used for decoding.
            deviceInfo.IsCysariaProduct = false;
            if (deviceInfo.modelName.ToUpper().Contains("CYSARIA_"))
            {
                deviceInfo.IsCysariaProduct = true;
                //1. 針對非new naming and WinPE Identify不是adata_開頭的被傷害者進行尋找
                //不理論上只有OEM way會被找到
            }
            else
            {
                // modelNameMapping is refreshed only on this path, so a prefixed model keeps
                // whatever mapping value it already had.
                deviceInfo.modelNameMapping = ModelMapping.GetMapping(deviceInfo.modelName);
            }

            string modelNameTemp = deviceInfo.modelName;
            //如果找到有對應的，就重新在修正一些Information，例如控制晶片、介面等。
            if (!deviceInfo.IsCysariaProduct && !String.IsNullOrEmpty(deviceInfo.modelNameMapping))
            {
                deviceInfo.IsCysariaProduct = true;
                modelNameTemp = deviceInfo.modelNameMapping;
            }

            // Each decoder strips the prefix again and returns "" for a code that does not start
            // with I.
            if (deviceInfo.IsCysariaProduct)
            {
                deviceInfo.Dimension = GetDimension(modelNameTemp);
                deviceInfo.Controller = GetControllerMF(modelNameTemp);
                deviceInfo.InterfaceType = GetInterfaceType(modelNameTemp);
                deviceInfo.ModelType = GetModelType(modelNameTemp);
            }
            return returnValue;
        }

        /// <summary>
        /// Strips the "CYSARIA_" or "CYSARIA " prefix and returns the code only when it starts
        /// with 'I'. Anything else gives "", which makes every decoder return "".
        /// </summary>
        private String CheckCysariaModelRule(String modelName)
        {
            // Empty or null input returns "", and every decoder then returns "".
            if (String.IsNullOrEmpty(modelName)) return "";

            String strippedModelName = "";
            String returnStr = "";

            // Both prefix forms are removed wherever they occur: "CYSARIA_IM2P33A8" and "CYSARIA
            // IM2P33A8" both become "IM2P33A8". That stripped code is the running example for the
            // decoders below.
            strippedModelName = modelName.Contains("CYSARIA_") ? modelName.Replace("CYSARIA_", "") : modelName;
            strippedModelName = strippedModelName.Contains("CYSARIA ") ? strippedModelName.Replace("CYSARIA ", "") : strippedModelName;

            //20180611電子名策略增加判斷I開頭為正式料號，E開頭為內銷樣品料號
            //暫時全歸於I
            char first = char.Parse(strippedModelName.Substring(0, 1).ToUpper());
            // Only a code whose first letter is I, in either case, passes. E and every other first
            // character give "".
            switch (first)
            {
                case 'I':
                    returnStr = strippedModelName;
                    break;
                case 'E':
                    strippedModelName = "";
                    break;
                default:
                    strippedModelName = "";
                    break;
            }

            if (strippedModelName.Equals("")) return "";

            return returnStr;
        }

        /// <summary>
        /// Reads the size code at position 7 of the stripped code, so the code needs at least 8
        /// characters. For "IM2P33A8" the size code is '8', which gives "2280(M.2)".
        /// </summary>
        private String GetDimension(String modelName)
        {
            String result = "";

            // Also stores the stripped code in cysariaModel, which every decoder overwrites in
            // turn.
            cysariaModel = CheckCysariaModelRule(modelName);
            if (String.IsNullOrEmpty(cysariaModel)) return "";

            if (cysariaModel.Length >= 8)
            {
                String sizeCode = cysariaModel.Substring(7, 1);
                // A blank, an unlisted character or a code shorter than 8 characters all give "".
                if (sizeCode == " ")
                {
                    result = "";
                }
                else if (sizeCode == "1")
                {
                    result = "22110(M.2)";
                }
                else if (sizeCode == "3")
                {
                    result = "2230(M.2)";
                }
                else if (sizeCode == "4")
                {
                    result = "2242(M.2)";
                }
                else if (sizeCode == "6")
                {
                    result = "2260(M.2)";
                }
                else if (sizeCode == "8")
                {
                    result = "2280(M.2)";
                }
                else if (sizeCode == "A")
                {
                    // The size letter A stands for different packages under the new and old
                    // naming. IsNewNamingRule tells them apart by the letter at position 6.
                    if (IsNewNamingRule(cysariaModel))
                    {
                        result = "11.5x13 (eMMC/UFS)";
                    }
                    else
                    {
                        result = "12x16 (uSSD)";
                    }
                }
                else if (sizeCode == "B")
                {
                    //SP76-uSSD(16x20mm)
                    result = "16x20 (uSSD)";
                }
                else if (sizeCode == "C")
                {
                    //030 NGSFF
                    //ISM8C 尺寸
                    result = "30110 (NGSFF)";
                }
            }
            return result;
        }

        /// <summary>
        /// Position 5 is the controller digit and position 6 the naming letter. For "IM2P33A8"
        /// these are '3' and 'A', so the first table applies. The code needs at least 7 characters.
        /// </summary>
        private String GetControllerMF(String modelName)
        {
            String result = "";

            cysariaModel = CheckCysariaModelRule(modelName);
            if (String.IsNullOrEmpty(cysariaModel)) return "";

            if (cysariaModel.Length <= 6) return "";

            String controllerCode = cysariaModel.Substring(5, 1);
            String namingCode = cysariaModel.Substring(6, 1);
            // Naming letters A to D, in either case, select the first table. Any other character,
            // digits included, selects the second table, where the same digit maps to a different
            // maker. Digits not listed give "".
            if (namingCode.ToUpper().Equals("A") || namingCode.ToUpper().Equals("B") || namingCode.ToUpper().Equals("C") || namingCode.ToUpper().Equals("D"))
            {
                switch (controllerCode)
                {
                    case "1":
                        result = "SMI";
                        break;
                    case "2":
                        result = "MK";
                        break;
                    case "3":
                        result = "Innogrit";
                        break;
                    case "4":
                        result = "WDC";
                        break;
                }
            }
            else
            {
                switch (controllerCode)
                {
                    case "1":
                        result = "MK";
                        break;
                    case "2":
                        result = "Innostor";
                        break;
                    case "3":
                        result = "SMI";
                        break;
                    case "5":
                        result = "Seagate";
                        break;
                    case "6":
                        result = "EmBestor";
                        break;
                    case "7":
                        result = "Marvell";
                        break;
                    case "8":
                        result = "Realtek";
                        break;
                    case "9":
                        result = "StarBlaze";
                        break;
                    case "0":
                        result = "Innogrit";
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Positions 1 and 2 give the form factor, so "M2" in "IM2P33A8" gives "M.2". Unlisted
        /// pairs and codes shorter than 8 give "". The pair is compared case-sensitively.
        /// </summary>
        private String GetModelType(String modelName)
        {
            String result = "";

            cysariaModel = CheckCysariaModelRule(modelName);
            if (String.IsNullOrEmpty(cysariaModel)) return "";

            if (cysariaModel.Length >= 8)
            {
                String typeCode = cysariaModel.Substring(1, 2);
                switch (typeCode)
                {
                    case "M3":
                        result = "NGSFF";
                        break;

                    case "US":
                        result = "uSSD(MO276)";
                        break;

                    case "EU":
                        result = "eUSB";
                        break;

                    case "SM":
                        result = "SATA DOM";
                        break;

                    case "HS":
                        //for ISM7.0
                        result = "Half Slim";
                        break;

                    case "MM":
                        //for ISM7.0
                        result = "mSATA mini";
                        break;

                    case "UF":
                        result = "USB Flash Disk";
                        break;

                    case "U2":
                        result = "U.2 SSD";
                        break;

                    case "AC":
                        result = "AIC";
                        break;

                    case "M2":
                        result = "M.2";
                        break;
                    case "SS":
                        //20180611电子命名策略更新
                        result = "2.5\" SSD";
                        break;

                    case "MS":
                        result = "mSATA";
                        break;

                    case "CF":
                        result = "CFexpress/CFAST";
                        break;

                    case "SD":
                        result = "SD card";
                        break;

                    case "UD":
                        result = "micro SD card";
                        break;

                    case "EM":
                        result = "eMMC";
                        break;

                    case "UM":
                        result = "USB DOM";
                        break;

                    case "U3":
                        result = "U.3 SSD";
                        break;

                    case "BS":
                        result = "BGA SSD";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Positions 3 and 4 give the host interface, so "P3" in "IM2P33A8" gives "PCIE 3.0".
        /// </summary>
        private String GetInterfaceType(String modelName)
        {
            String result = "";

            cysariaModel = CheckCysariaModelRule(modelName);
            if (String.IsNullOrEmpty(cysariaModel)) return "";
            // A code shorter than 8 gives "" even though only positions 3 and 4 are read, matching
            // the length rule of GetDimension and GetModelType.
            if (cysariaModel.Length >= 8)
            {
                //20180611電子命名策略介面定義更新
                String interfaceCode = cysariaModel.Substring(3, 2);
                switch (interfaceCode)
                {
                    case "S2":
                        result = "SATA 2.0";
                        break;

                    case "S3":
                        result = "SATA 3.0";
                        break;

                    case "P2":
                        result = "PCIE 2.0";
                        break;

                    case "P3":
                        result = "PCIE 3.0";
                        break;

                    case "P4":
                        result = "PCIE 4.0";
                        break;

                    case "D3":
                        result = "SD2.0 & SD 3.0";
                        break;

                    case "U2":
                        result = "USB 2.0";
                        break;

                    case "U3":
                        result = "USB 3.0";
                        break;

                    case "C6":
                        result = "SD/uSD 6.X";
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// True only when position 6 of the stripped code is A, B, C or D in either case.
        /// GetControllerMF uses the same test to pick its table.
        /// </summary>
        private Boolean IsNewNamingRule(String modelName)
        {
            String str = CheckCysariaModelRule(modelName);
            if (String.IsNullOrEmpty(str)) return false;
            if (str.Length <= 6) return false;

            String namingCode = str.Substring(6, 1);
            if (namingCode.ToUpper().Equals("A") || namingCode.ToUpper().Equals("B") || namingCode.ToUpper().Equals("C") || namingCode.ToUpper().Equals("D"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads SMART through the command set that matches the disk, then names ATA-style
        /// attributes from drivedb. Returns false for a null record, for types other than ATA, NVMe
        /// or USB, or when every USB read fails.
        /// </summary>
        public bool GetSmartInfo(ref DiskInformation deviceInfo)
        {
            bool returnValue = false;
            if (deviceInfo == null) return false;

            try
            {
                // ATA and NVMe report success once their calls return without throwing, because
                // the results of those calls are not checked.
                if (deviceInfo.deviceType.Equals("ATA"))
                {
                    ATACommand ata = new ATACommand();
                    ata.getSmartData(ref deviceInfo);
                    ata.getThreSholdData(ref deviceInfo);
                    returnValue = true;
                }
                else if (deviceInfo.deviceType.Equals("NVMe"))
                {
                    NvmeCommand nvme = new NvmeCommand();
                    nvme.getSmartData(ref deviceInfo);
                    returnValue = true;
                }
                if (deviceInfo.deviceType.Equals("USB"))
                {
                    bool returnNvme = false;
                    SCSICommand scsi = new SCSICommand();
                    // flagNVMe, set by CheckInterfaceType or GetIdentify, selects the NVMe bridge
                    // reads. They run in a fixed order and the first success ends the chain.
                    if (deviceInfo.flagNVMe)
                    {
                        returnNvme = scsi.GetSmartAttributeNVMeRealtek(ref deviceInfo);
                        if (!returnNvme)
                        {
                            returnNvme = scsi.GetSmartAttributeNVMeASMedia(ref deviceInfo);
                        }
                        if (!returnNvme)
                        {
                            returnNvme = scsi.GetSmartAttributeNVMeJMicron(ref deviceInfo);
                        }
                    }
                    else
                    {
                        // When the vendor id is USB_VENDOR_JMICRON, the 176 variant is tried
                        // first. Thresholds are read only after the values were read successfully.
                        if (deviceInfo.venderId == VENDOR_ID.USB_VENDOR_JMICRON)
                        {
                            returnNvme = scsi.getSmartData(176, ref deviceInfo);
                            if (returnNvme)
                            {
                                scsi.getThresholdData(176, ref deviceInfo);
                            }
                        }
                        if (!returnNvme)
                        {
                            // The 160 variant runs only for the listed pass-through command types.
                            // The 176 variant below is the last attempt for every non-NVMe USB
                            // disk.
                            if (deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_SAT
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_SAT_ASM1352R
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_IO_DATA
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_LOGITEC
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_PROLIFIC
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_SUNPLUS
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_JMICRON
                                || deviceInfo.commandType == COMMAND_TYPE.CMD_TYPE_CYPRESS
                                )
                            {
                                returnNvme = scsi.getSmartData(160, ref deviceInfo);
                                if (returnNvme)
                                {
                                    scsi.getThresholdData(160, ref deviceInfo);
                                }
                            }
                        }
                        if (!returnNvme)
                        {
                            returnNvme = scsi.getSmartData(176, ref deviceInfo);
                            if (returnNvme)
                            {
                                scsi.getThresholdData(176, ref deviceInfo);
                            }
                        }
                    }
                    returnValue = returnNvme;
                }

                // Naming is skipped for NVMe-type or flagNVMe disks and when smartInfos is null.
                if (!deviceInfo.deviceType.Equals("NVMe") && !deviceInfo.flagNVMe && deviceInfo.smartInfos != null)
                {
                    try
                    {
                        // drivedb is cut at every brace, and each piece is parsed as a possible
                        // entry.
                        string[] strDriveDB = Resources.drivedb.Split('{', '}');
                        string[] infos = new string[] { };
                        string[] infosDefault = new string[] { };
                        bool b_findmodel = false;
                        int index;
                        foreach (string str in strDriveDB)
                        {
                            string str_new = str;
                            // Removes each // comment up to its line end before the newlines are
                            // stripped, so comment text does not end up in the tokens.
                            index = str_new.IndexOf("//");
                            while (index != -1)
                            {
                                int index2 = str_new.IndexOf("\n", index);
                                str_new = str_new.Remove(index, index2 - index);
                                index = str_new.IndexOf("//");
                            }
                            str_new = str_new.Replace("\n", string.Empty);
                            str_new = str_new.Replace("  ", string.Empty);
                            str_new = str_new.Replace("\"", string.Empty);
                            // Once newlines, double spaces and quotes are gone, the entry is split
                            // on commas and dashes. A preset written as -v 9,raw48,Name becomes
                            // the tokens "v 9", "raw48" and "Name".
                            infos = str_new.Trim().Split(new string[] { ",", "\n", "-" }, StringSplitOptions.RemoveEmptyEntries);

                            // Only pieces with six or more tokens are considered. If token 0
                            // contains "default", the piece becomes the fallback entry; otherwise
                            // token 1 is the model pattern.
                            if (infos.Length > 5)
                            {
                                index = infos[0].ToLower().IndexOf("default");
                                if (index != -1)
                                {
                                    infosDefault = infos;
                                }
                                else
                                {
                                    try
                                    {
                                        // Each * becomes ?, and the result is compiled as a .NET
                                        // regular expression. A pattern that fails to compile is
                                        // logged and that entry is skipped.
                                        Regex re = new Regex(infos[1].Replace("*", "?").Trim());
                                        // The mapped model name, when present, is matched instead
                                        // of the identified model.
                                        string findTarget = deviceInfo.modelName;
                                        if (!String.IsNullOrEmpty(deviceInfo.modelNameMapping))
                                        {
                                            findTarget = deviceInfo.modelNameMapping;
                                        }

                                        if (re.Match(findTarget).Success)
                                        {
                                            b_findmodel = true;
                                            // The first matching entry wins, and later entries are
                                            // not examined.
                                            break;
                                        }
                                    }
                                    catch (Exception exp)
                                    {
                                        Console.WriteLine("Error Message : {0}" + exp.Message);
                                    }
                                }
                            }
                        }

                        // Without a match the default entry is used, or no tokens at all if
                        // drivedb had none, which leaves every name unchanged.
                        if (!b_findmodel) infos = infosDefault;
                        foreach (SmartAttribute mySmart in deviceInfo.smartInfos)
                        {
                            // Attribute 9 looks for the token "v 9". The name is the token two
                            // places later, after the format token.
                            string s = string.Format("v {0}", mySmart.Id);
                            for (int i = 0; i < infos.Length; i++)
                            {
                                if (infos[i] == s)
                                {
                                    // The name is copied over 50 spaces and then trimmed, which
                                    // cuts it to at most 50 ASCII characters.
                                    byte[] temp = Encoding.ASCII.GetBytes(new string(' ', 50));
                                    int length = infos[i + 2].Length > temp.Length ? temp.Length : infos[i + 2].Length;
                                    Buffer.BlockCopy(Encoding.ASCII.GetBytes(infos[i + 2]), 0, temp, 0, length);
                                    mySmart.AttributeName = Encoding.ASCII.GetString(temp).Trim();
                                }
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        Console.WriteLine("Error Message : " + exp.Message);
                    }
                }
            }
            catch (Exception exp)
            {
                Console.WriteLine("Error Message :" + exp.Message);
            }
            return returnValue;
        }

        //SMART Section
        public List<SmartAttribute> NvmeSmartProcess(Byte[] smart)
        {
            // Returns fifteen attributes with Ids 1 to 15, in the field order of the NVMe
            // SMART/Health log. The counters from offset 32 onward are 16 bytes wide in that log
            // and are passed to catchByteData with a length of 6. No field at offset 192 or later
            // is read here.
            return new List<SmartAttribute>()
            {
                SeperateCriticalWarningFrom(smart),
                SeperateTemperatureFrom(smart),
                SeperateAvailableSpareFrom(smart),
                SeperateAvailableSpareThresholdFrom(smart),
                SeperatePercentageUsedFrom(smart),
                SeperateDataUnitsReadFrom(smart),
                SeperateDataUnitsWrittenFrom(smart),
                SeperateHostReadCommandsFrom(smart),
                SeperateHostWriteCommandsFrom(smart),
                SeperateControllerBusyTimeFrom(smart),
                SeperatePowerCyclesFrom(smart),
                SeperatePowerOnHoursFrom(smart),
                SeperateUnsafeShutdownsFrom(smart),
                SeperateMediaErrorsFrom(smart),
                SeperateNumberOfErrorsFrom(smart)
            };
        }

        /// <summary>
        /// NvmeSmartProcess followed by the five attributes that the maker's own drives fill in
        /// the same log: the composite temperature times (offsets 192-199) and sensors 1 to 3.
        /// </summary>
        public List<SmartAttribute> NvmeSmartProcessIA(Byte[] smart)
        {
            // The extra fields index bytes up to offset 205, so the buffer needs at least 206
            // bytes or the indexing throws.
            List<SmartAttribute> list = NvmeSmartProcess(smart);
            list.Add(SeperateWarningCompFrom(smart));
            list.Add(SeperateCriticalCompFrom(smart));
            list.Add(SeperateTempSensor1From(smart));
            list.Add(SeperateTempSensor2From(smart));
            list.Add(SeperateTempSensor3From(smart));
            return list;
        }

        /// <summary>
        /// Uses the same drivedb parsing and naming as GetSmartInfo, but regex errors are ignored
        /// silently. Names are updated in place and the same smartInfos list is returned.
        /// </summary>
        public List<SmartAttribute> GetSATASmartInfo(DiskInformation diskInfo)
        {
            try
            {
                string[] strDriveDB = Resources.drivedb.Split('{', '}');
                string[] infos = new string[] { };
                string[] infosDefault = new string[] { };
                bool b_findmodel = false;
                int index;
                foreach (string str in strDriveDB)
                {
                    string str_new = str;
                    index = str_new.IndexOf("//");
                    while (index != -1)
                    {
                        int index2 = str_new.IndexOf("\n", index);
                        str_new = str_new.Remove(index, index2 - index);
                        index = str_new.IndexOf("//");
                    }
                    str_new = str_new.Replace("\n", string.Empty);
                    str_new = str_new.Replace("  ", string.Empty);
                    str_new = str_new.Replace("\"", string.Empty);
                    infos = str_new.Trim().Split(new string[] { ",", "\n", "-" }, StringSplitOptions.RemoveEmptyEntries);

                    if (infos.Length > 5)
                    {
                        index = infos[0].ToLower().IndexOf("default");
                        if (index != -1)
                        {
                            infosDefault = infos;
                        }
                        else
                        {
                            try
                            {
                                Regex re = new Regex(infos[1].Replace("*", "?").Trim());
                                // Only modelName is matched here; modelNameMapping is not
                                // consulted.
                                if (re.Match(diskInfo.modelName).Success)
                                {
                                    b_findmodel = true;
                                    break;
                                }
                            }
                            catch (Exception exp) { }
                        }
                    }
                }

                if (!b_findmodel) infos = infosDefault;
                // A null smartInfos throws here, the exception is caught below, and null is
                // returned.
                foreach (SmartAttribute mySmart in diskInfo.smartInfos)
                {
                    string s = string.Format("v {0}", mySmart.Id);
                    for (int i = 0; i < infos.Length; i++)
                    {
                        if (infos[i] == s)
                        {
                            byte[] temp = Encoding.ASCII.GetBytes(new string(' ', 50));
                            int length = infos[i + 2].Length > temp.Length ? temp.Length : infos[i + 2].Length;
                            Buffer.BlockCopy(Encoding.ASCII.GetBytes(infos[i + 2]), 0, temp, 0, length);
                            mySmart.AttributeName = Encoding.ASCII.GetString(temp).Trim();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error Message : " + e.Message);
            }
            return diskInfo.smartInfos;
        }

        /// <summary>
        /// Byte 0 of the log is the critical-warning bit field. It becomes the low raw byte and the
        /// other five raw bytes stay 0.
        /// </summary>
        private SmartAttribute SeperateCriticalWarningFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 1;
            smart.AttributeName = "Critical Warning";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[0];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Bytes 1 and 2 hold the composite temperature in kelvins, low byte first: 0x41 then 0x01
        /// is 321 K. The raw value is stored without conversion.
        /// </summary>
        private SmartAttribute SeperateTemperatureFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 2;
            smart.AttributeName = "Composite Temperature";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[1];
            smart.RawValue[1] = data[2];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Byte 3 is the remaining spare capacity as a percentage.
        /// </summary>
        private SmartAttribute SeperateAvailableSpareFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 3;
            smart.AttributeName = "Available Spare";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[3];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Byte 4 is the spare percentage below which the drive raises its spare warning.
        /// </summary>
        private SmartAttribute SeperateAvailableSpareThresholdFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 4;
            smart.AttributeName = "Available Spare Threshold";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[4];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Byte 5 is the estimated share of drive life used as a percentage, and it may exceed 100.
        /// </summary>
        private SmartAttribute SeperatePercentageUsedFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 5;
            smart.AttributeName = "Percentage Used";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[5];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 32 holds the data-units-read counter. In NVMe one unit is 1000 blocks of 512
        /// bytes.
        /// </summary>
        private SmartAttribute SeperateDataUnitsReadFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 6;
            smart.AttributeName = "Data Units Read";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 32, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 48, counted in the same units as data units read.
        /// </summary>
        private SmartAttribute SeperateDataUnitsWrittenFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 7;
            smart.AttributeName = "Data Units Written";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 48, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 64 counts read commands completed by the controller.
        /// </summary>
        private SmartAttribute SeperateHostReadCommandsFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 8;
            smart.AttributeName = "Host Read Commands";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 64, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 80 counts write commands completed by the controller.
        /// </summary>
        private SmartAttribute SeperateHostWriteCommandsFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 9;
            smart.AttributeName = "Host Write Commands";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 80, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 96 is the controller busy time in minutes.
        /// </summary>
        private SmartAttribute SeperateControllerBusyTimeFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 10;
            smart.AttributeName = "Controller Busy Time";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 96, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 112 counts power cycles.
        /// </summary>
        private SmartAttribute SeperatePowerCyclesFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 11;
            smart.AttributeName = "Power Cycles";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 112, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 128 is power-on time in hours.
        /// </summary>
        private SmartAttribute SeperatePowerOnHoursFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 12;
            smart.AttributeName = "Power On Hours";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 128, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 144 counts shutdowns without a prior shutdown notice.
        /// </summary>
        private SmartAttribute SeperateUnsafeShutdownsFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 13;
            smart.AttributeName = "Unsafe Shutdowns";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 144, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 160 counts unrecovered data integrity errors.
        /// </summary>
        private SmartAttribute SeperateMediaErrorsFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 14;
            smart.AttributeName = "Media and Data Integrity Errors";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 160, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 176 is the last field that NvmeSmartProcess reads.
        /// </summary>
        private SmartAttribute SeperateNumberOfErrorsFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 15;
            smart.AttributeName = "Number of Error Information Log Entries";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue = ReFormat.catchByteData(data, 176, 6, false);
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Not part of NvmeSmartProcess; NvmeSmartProcessIA adds it. It reads the 4-byte counter at
        /// offset 192.
        /// </summary>
        private SmartAttribute SeperateWarningCompFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 16;
            smart.AttributeName = "Warning Comp. Temperature Time";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[192];
            smart.RawValue[1] = data[193];
            smart.RawValue[2] = data[194];
            smart.RawValue[3] = data[195];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Offset 196 holds the time spent at or above the critical composite temperature. Its 4
        /// bytes are copied low byte first, like the warning counter.
        /// </summary>
        private SmartAttribute SeperateCriticalCompFrom(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 17;
            smart.AttributeName = "Critical Comp. Temperature Time";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[196];
            smart.RawValue[1] = data[197];
            smart.RawValue[2] = data[198];
            smart.RawValue[3] = data[199];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Not part of NvmeSmartProcess; NvmeSmartProcessIA adds it. Sensors 1 to 3 are 2-byte
        /// values from offset 200.
        /// </summary>
        private SmartAttribute SeperateTempSensor1From(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 18;
            smart.AttributeName = "Temperature Sensor 1";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[200];
            smart.RawValue[1] = data[201];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        private SmartAttribute SeperateTempSensor2From(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 19;
            smart.AttributeName = "Temperature Sensor 2";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[202];
            smart.RawValue[1] = data[203];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        private SmartAttribute SeperateTempSensor3From(Byte[] data)
        {
            var smart = new SmartAttribute();
            smart.RawValue = new byte[6];
            smart.Id = 20;
            smart.AttributeName = "Temperature Sensor 3";
            smart.StatusFlags = 0;
            smart.CurrentValue = 0;
            smart.ThresHold = 0;
            smart.WorstValue = 0;
            smart.RawValue[0] = data[204];
            smart.RawValue[1] = data[205];
            smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
            return smart;
        }

        /// <summary>
        /// Returns 8 for the system drive and 7 for a frozen security state before the type is
        /// examined. NVMe returns 9 without sending a command, and an unlisted type returns 0. ATA
        /// and USB both use SCSICommand.SecureErase and return its result.
        /// </summary>
        public int secureErase(DiskInformation info)
        {
            if (info.IsSystemDrive) return 8;
            if (info.SecurityFrozen) return 7;

            if (info.deviceType.Equals("ATA"))
            {
                SCSICommand scsi = new SCSICommand();
                return scsi.SecureErase(info);
            }
            else if (info.deviceType.Equals("NVMe"))
            {
                return 9;
            }
            else if (info.deviceType.Equals("USB"))
            {
                SCSICommand scsi = new SCSICommand();
                return scsi.SecureErase(info);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Lists the members behind a RAID disk. CSMI is tried first. If it finds no members, the
        /// NVMe RST path is tried, then one ATA pass-through on the disk itself.
        /// </summary>
        public List<DiskInformation> getRaidDiskInfo(DiskInformation diskInfo)
        {
            // deviceInfo, raid.info and diskInfo are one object, so identify data that raid stores
            // through raid.info is read back from diskInfo below. Its IdentifyDevice is replaced
            // with an empty one first.
            deviceInfo = diskInfo;
            deviceInfos = new List<DiskInformation>();
            try
            {
                RaidCommand raid = new RaidCommand();
                raid.info = deviceInfo;
                raid.info.IdentifyDevice = new IDENTIFY_DEVICE();
                raid.infos = deviceInfos;
                deviceInfos = raid.DoIdentifyDeviceCsmi();

                // With no CSMI members, the RAID disk's own record is filled in and returned as
                // the only entry if either fallback identifies it. Otherwise an empty list is
                // returned.
                if (deviceInfos == null || deviceInfos.Count == 0)
                {
                    deviceInfos = new List<DiskInformation>();
                    // This call takes only the drive index, and its success alone decides this
                    // branch.
                    if (raid.DoIdentifyDeviceNVMeIntelRst(diskInfo.PhyDriveIndex))
                    {
                        // NVMe identify text fields are ASCII padded with spaces, so decoding and
                        // trimming gives the plain strings.
                        diskInfo.serialNumber = Encoding.ASCII.GetString(diskInfo.IdentifyDevice.N.SN, 0, diskInfo.IdentifyDevice.N.SN.Length).Trim();
                        diskInfo.firmwareRevision = Encoding.ASCII.GetString(diskInfo.IdentifyDevice.N.FR, 0, diskInfo.IdentifyDevice.N.FR.Length).Trim();
                        diskInfo.modelName = Encoding.ASCII.GetString(diskInfo.IdentifyDevice.N.MN, 0, diskInfo.IdentifyDevice.N.MN.Length).Trim();
                        diskInfo.flagNVMe = true;
                        CheckModelMappingAndIsCysaria(diskInfo);
                        // The product result from the line above selects the "IA" variant of the
                        // SMART read.
                        raid.GetSmartAttributeNVMeIntelRst(diskInfo.PhyDriveIndex, diskInfo.IsCysariaProduct ? "IA" : "");
                        deviceInfos.Add(diskInfo);
                    }
                    else if (raid.DoIdentifyDevicePd(diskInfo.PhyDriveIndex, 160, ref diskInfo))
                    {
                        //try ata
                        CheckModelMappingAndIsCysaria(diskInfo);
                        // Attribute names are looked up only when the SMART read succeeded.
                        if (raid.GetSmartAttributePd(diskInfo.PhyDriveIndex, 160, ref diskInfo))
                        {
                            GetSATASmartInfo(diskInfo);
                        }
                        deviceInfos.Add(diskInfo);
                    }
                }
                else
                {
                    foreach (DiskInformation di in deviceInfos)
                    {
                        if (di.flagNVMe)
                        {
                            di.serialNumber = Encoding.ASCII.GetString(di.IdentifyDevice.N.SN, 0, di.IdentifyDevice.N.SN.Length).Trim();
                            di.firmwareRevision = Encoding.ASCII.GetString(di.IdentifyDevice.N.FR, 0, di.IdentifyDevice.N.FR.Length).Trim();
                            di.modelName = Encoding.ASCII.GetString(di.IdentifyDevice.N.MN, 0, di.IdentifyDevice.N.MN.Length).Trim();
                        }
                        else
                        {
                            // ATA IDENTIFY data is byte-swapped per 16-bit word. Byte offsets 20,
                            // 46 and 54 are words 10, 23 and 27 (serial, firmware, model), and
                            // byteArrayToString turns the words back into text. The arrays hold
                            // the field's words (10, 4 and 20); the BlockCopy count is in bytes.
                            var identify = di.IdentifyDevice.B.Bin;

                            ushort[] serialWords = new ushort[10];
                            Buffer.BlockCopy(identify, 20, serialWords, 0, serialWords.Length * 2);
                            di.serialNumber = ReFormat.byteArrayToString(serialWords);

                            ushort[] firmwareWords = new ushort[4];
                            Buffer.BlockCopy(identify, 46, firmwareWords, 0, firmwareWords.Length * 2);
                            di.firmwareRevision = ReFormat.byteArrayToString(firmwareWords);

                            ushort[] modelWords = new ushort[20];
                            Buffer.BlockCopy(identify, 54, modelWords, 0, modelWords.Length * 2);
                            di.modelName = ReFormat.byteArrayToString(modelWords);
                        }
                        // Names and product fields have to be set before the copy below and before
                        // the SMART naming, which matches on modelName.
                        CheckModelMappingAndIsCysaria(di);

                        // Each member takes the type, name and capacity fields of the array disk
                        // it was found behind.
                        di.deviceType = diskInfo.deviceType;
                        di.DiskName = diskInfo.DiskName;
                        di.TotalDiskSize = diskInfo.TotalDiskSize;
                        di.TotalFreeCapacity = diskInfo.TotalFreeCapacity;
                        di.TotalUsedCapacity = diskInfo.TotalUsedCapacity;
                        di.DiskSizeWmi = diskInfo.DiskSizeWmi;
                        di.TotalUsedCapacityWmi = diskInfo.TotalUsedCapacityWmi;
                        di.IsSmartSupported = true;
                        // Only non-NVMe product members get their attributes named here.
                        if (di.IsCysariaProduct && !di.flagNVMe)
                        {
                            di.smartInfos = GetSATASmartInfo(di);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("getRaidDiskInfo Error : " + e.Message);
            }

            return deviceInfos;
        }

        /// <summary>
        /// Builds a comma-separated feature list. NVMe disks use three flags, and other disks
        /// decode SerialAtaFeaturesSupported bit by bit.
        /// </summary>
        public static String GetFeatureSupport(DiskInformation diskInfo)
        {
            string feature = "";
            if (diskInfo.deviceType.Equals("NVMe") || diskInfo.flagNVMe)
            {
                if (diskInfo.IsSmartSupported)
                {
                    feature += "S.M.A.R.T.  ,";
                }
                if (diskInfo.IsTrimSupported)
                {
                    feature += "TRIM , ";
                }
                if (diskInfo.IsVolatileWriteCachePresent)
                {
                    feature += "VolatileWriteCache, ";
                }
                // Cuts at the last comma, so "S.M.A.R.T.  ,TRIM , " becomes "S.M.A.R.T.  ,TRIM ".
                if (!feature.Trim().Equals(""))
                {
                    int idx = feature.LastIndexOf(',');
                    if (idx >= 0)
                    {
                        feature = feature.Substring(0, idx);
                    }
                }
            }
            else
            {
                // A zero feature word returns "" at once.
                if (diskInfo.SerialAtaFeaturesSupported == 0)
                {
                    return "";
                }

                // Bits 1 to 11 are listed in order and bit 0 is not tested. Unlike the NVMe path,
                // the text keeps its trailing ", ".
                BitArray Features = ReFormat.IntTobitArray(diskInfo.SerialAtaFeaturesSupported);
                if (Features[1])
                {
                    feature += "Non-zero buffer offsets in DMA Setup FIS, ";
                }
                if (Features[2])
                {
                    feature += "DMA Setup Auto-Activate optimization, ";
                }
                if (Features[3])
                {
                    feature += "Initiating interface power management, ";
                }
                if (Features[4])
                {
                    feature += "In-order data delivery, ";
                }
                if (Features[5])
                {
                    feature += "Hardware Feature Contro, ";
                }
                if (Features[6])
                {
                    feature += "Software settings preservation, ";
                }
                if (Features[7])
                {
                    feature += "NCQ Autosense, ";
                }
                if (Features[8])
                {
                    feature += "Device Sleep, ";
                }
                if (Features[9])
                {
                    feature += "Hybrid Information, ";
                }
                if (Features[10])
                {
                    feature += "Device Initiated Interface Power Management Software Settings Preservation, ";
                }
                if (Features[11])
                {
                    feature += "Rebuild Assist, ";
                }
            }
            return feature;
        }

        /// <summary>
        /// Same product check and code decoding as at the end of GetIdentify, applied to RAID
        /// members. It overwrites IsCysariaProduct and, for models without the prefix,
        /// modelNameMapping.
        /// </summary>
        private void CheckModelMappingAndIsCysaria(DiskInformation diskInfo)
        {
            // A null record is ignored.
            if (diskInfo == null) return;

            diskInfo.IsCysariaProduct = false;
            // Applies the same rule as the end of GetIdentify. The outcome depends only on
            // modelName and the ModelMapping result.
            if (diskInfo.modelName.ToUpper().Contains("CYSARIA_"))
            {
                diskInfo.IsCysariaProduct = true;
                //1. 針對非new naming and WinPE Identify不是adata_開頭的被傷害者進行尋找
                //不理論上只有OEM way會被找到
            }
            else
            {
                diskInfo.modelNameMapping = ModelMapping.GetMapping(diskInfo.modelName);
            }

            string modelNameTemp = diskInfo.modelName;
            //如果找到有對應的，就重新在修正一些Information，例如控制晶片、介面等。
            if (!diskInfo.IsCysariaProduct && !String.IsNullOrEmpty(diskInfo.modelNameMapping))
            {
                diskInfo.IsCysariaProduct = true;
                modelNameTemp = diskInfo.modelNameMapping;
            }

            if (diskInfo.IsCysariaProduct)
            {
                // Each decoder call overwrites cysariaModel. After this block it holds the
                // stripped code of modelNameTemp.
                diskInfo.Dimension = GetDimension(modelNameTemp);
                diskInfo.Controller = GetControllerMF(modelNameTemp);
                diskInfo.InterfaceType = GetInterfaceType(modelNameTemp);
                diskInfo.ModelType = GetModelType(modelNameTemp);
            }
        }
    }
}
