using System;
using System.Collections.Generic;
using System.Text;
using CYSARIA.IA.DLL.IO;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// Reaches the disks behind a RAID volume: the SATA members through the controller's CSMI
    /// interface, an NVMe disk through Intel RST's own pass-through, and as a last resort the ATA
    /// commands through SMART_RCV_DRIVE_DATA on the volume's physical drive. Requests are byte
    /// arrays laid out as the Windows and CSMI structures, as in ATACommand.
    /// </summary>
    public class RaidCommand
    {
        /// <summary>The disk being expanded; the RST and physical-drive commands fill it in.</summary>
        public DiskInformation info;
        /// <summary>Where DoIdentifyDeviceCsmi adds the members it finds.</summary>
        public List<DiskInformation> infos;

        // SRB_IO_CONTROL: HeaderLength, Signature[8], Timeout, ControlCode, ReturnCode (offset 20),
        // Length (bytes after the header).
        private const int SRB_IO_CONTROL_SIZE = 28;
        private const uint MINIPORT_TIMEOUT = 60;

        private const string CSMI_SAS_SIGNATURE = "CSMISAS";
        private const uint CC_CSMI_SAS_GET_PHY_INFO = 20;
        private const uint CC_CSMI_SAS_STP_PASSTHRU = 25;
        private const byte CSMI_SAS_PROTOCOL_SATA = 0x01;
        private const uint CSMI_SAS_STP_READ = 0x01;
        private const uint CSMI_SAS_STP_PIO = 0x10;
        // CSMI_SAS_PHY_INFO_BUFFER: header, bNumberOfPhys and 3 reserved, then 32 entities of 64
        // bytes (Identify 28, port and link bytes 8, Attached 28).
        private const int PHY_ENTITY_SIZE = 64;
        private const int PHY_INFO_BUFFER_SIZE = SRB_IO_CONTROL_SIZE + 4 + 32 * PHY_ENTITY_SIZE;
        // CSMI_SAS_STP_PASSTHRU_BUFFER: header, Parameters (44 bytes, at 28), Status (92 bytes, at
        // 72), then the data.
        private const int STP_DATA_OFFSET = 164;

        private const string INTEL_NVM_SIGNATURE = "IntelNvm";
        /// <summary>CTL_CODE(0xF000, 0xA02, METHOD_BUFFERED, FILE_ANY_ACCESS).</summary>
        private const uint IOCTL_NVME_PASSTHROUGH = 0xF0002808;
        private const byte NVME_PASS_THROUGH_VERSION = 1;
        // NVME_IOCTL_PASS_THROUGH: header, Version, PathId, TargetId, Lun, then
        // NVME_PASS_THROUGH_PARAMETERS at 32 (command 64 bytes, IsIOCommandSet padded to 4,
        // completion 16 bytes at 100, DataBufferOffset 116, DataBufferLength 120, 10 reserved).
        private const int RST_DATA_OFFSET = 164;

        /// <summary>
        /// Lists the SATA disks on the volume's controller through CSMI and reads each one's
        /// IDENTIFY DEVICE and S.M.A.R.T. data. Every SATA disk on the port is listed, not only
        /// the volume's members. Phys whose IDENTIFY fails (ATAPI drives) are left out.
        /// </summary>
        public List<DiskInformation> DoIdentifyDeviceCsmi()
        {
            try
            {
                byte[] address = GetScsiAddress(info.PhyDriveIndex);
                if (address == null) return infos;
                int port = address[4];

                byte[] phyInfo = new byte[PHY_INFO_BUFFER_SIZE];
                if (!Csmi(port, CC_CSMI_SAS_GET_PHY_INFO, phyInfo)) return infos;

                int phys = Math.Min((int)phyInfo[SRB_IO_CONTROL_SIZE], 32);
                for (int i = 0; i < phys; i++)
                {
                    int entity = SRB_IO_CONTROL_SIZE + 4 + i * PHY_ENTITY_SIZE;
                    // Attached.bTargetPortProtocol
                    if ((phyInfo[entity + 39] & CSMI_SAS_PROTOCOL_SATA) == 0) continue;

                    byte[] sector = new byte[512];
                    if (!CsmiAtaCommand(port, phyInfo, entity, ATACommand.TaskFile(0, 1, 0xA0, ATACommand.ATA_IDENTIFY_DEVICE), sector))
                        continue;
                    var disk = new DiskInformation();
                    disk.PhyDriveIndex = info.PhyDriveIndex;
                    ATACommand.ParseIdentify(sector, disk);

                    byte[] smart = new byte[512];
                    if (CsmiAtaCommand(port, phyInfo, entity, ATACommand.SmartTaskFile(ATACommand.SMART_READ_DATA, 0xA0), smart))
                    {
                        disk.smartInfos = ATACommand.ParseSmartData(smart);
                        byte[] thresholds = new byte[512];
                        if (CsmiAtaCommand(port, phyInfo, entity, ATACommand.SmartTaskFile(ATACommand.SMART_READ_THRESHOLDS, 0xA0), thresholds))
                            ATACommand.ParseThresholds(thresholds, disk.smartInfos);
                    }
                    infos.Add(disk);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("DoIdentifyDeviceCsmi Error : " + e.Message);
                infos.Clear();
            }
            return infos;
        }

        public bool DoIdentifyDeviceNVMeIntelRst(int physicalDriveIndex)
        {
            byte[] data = IntelRstNvmeAdmin(physicalDriveIndex, NvmeCommand.NVME_ADMIN_IDENTIFY, 0, NvmeCommand.NVME_IDENTIFY_CNS_CONTROLLER, NvmeCommand.NVME_IDENTIFY_SIZE);
            if (data == null) return false;
            NvmeCommand.ParseIdentify(data, info);
            return true;
        }

        public bool GetSmartAttributeNVMeIntelRst(int physicalDriveIndex, string tag)
        {
            byte[] log = IntelRstNvmeAdmin(physicalDriveIndex, NvmeCommand.NVME_ADMIN_GET_LOG_PAGE, NvmeCommand.NVME_NSID_ALL,
                NvmeCommand.NVME_HEALTH_LOG_CDW10, NvmeCommand.NVME_HEALTH_LOG_SIZE);
            if (log == null) return false;
            info.smartInfos = NvmeSmartAttributes(log, tag);
            return true;
        }

        /// <summary>
        /// The attribute list of an NVMe SMART / Health log: "IA" (the maker's own drives) adds
        /// the five attributes those drives fill in.
        /// </summary>
        public static List<SmartAttribute> NvmeSmartAttributes(byte[] log, string tag)
        {
            return tag == "IA" ? new DtaOS().NvmeSmartProcessIA(log) : new DtaOS().NvmeSmartProcess(log);
        }

        public bool DoIdentifyDevicePd(int physicalDriveIndex, int target, ref DiskInformation info)
        {
            byte[] sector = SmartRcvDriveData(physicalDriveIndex, ATACommand.TaskFile(0, 1, (byte)target, ATACommand.ATA_IDENTIFY_DEVICE));
            if (sector == null) return false;
            ATACommand.ParseIdentify(sector, info);
            return true;
        }

        public bool GetSmartAttributePd(int physicalDriveIndex, int target, ref DiskInformation info)
        {
            byte[] data = SmartRcvDriveData(physicalDriveIndex, ATACommand.SmartTaskFile(ATACommand.SMART_READ_DATA, (byte)target));
            if (data == null) return false;
            info.smartInfos = ATACommand.ParseSmartData(data);
            byte[] thresholds = SmartRcvDriveData(physicalDriveIndex, ATACommand.SmartTaskFile(ATACommand.SMART_READ_THRESHOLDS, (byte)target));
            if (thresholds != null) ATACommand.ParseThresholds(thresholds, info.smartInfos);
            return true;
        }

        /// <summary>
        /// SCSI_ADDRESS of the physical drive (Length, PortNumber, PathId, TargetId, Lun), or null.
        /// </summary>
        private static byte[] GetScsiAddress(int physicalDriveIndex)
        {
            byte[] address = new byte[8];
            if (!DeviceIO.Control(DeviceIO.PhysicalDrivePath(physicalDriveIndex), DeviceIO.IOCTL_SCSI_GET_ADDRESS, address))
                return null;
            return address;
        }

        /// <summary>
        /// Fills the SRB_IO_CONTROL at the start of buffer and sends the whole buffer to the
        /// miniport of \\.\ScsiN:; the answer comes back in the same buffer.
        /// </summary>
        private static bool Miniport(int port, string signature, uint controlCode, byte[] buffer)
        {
            BitConverter.GetBytes(SRB_IO_CONTROL_SIZE).CopyTo(buffer, 0);
            Encoding.ASCII.GetBytes(signature).CopyTo(buffer, 4);
            BitConverter.GetBytes(MINIPORT_TIMEOUT).CopyTo(buffer, 12);
            BitConverter.GetBytes(controlCode).CopyTo(buffer, 16);
            BitConverter.GetBytes(buffer.Length - SRB_IO_CONTROL_SIZE).CopyTo(buffer, 24);
            return DeviceIO.Control(String.Format(@"\\.\Scsi{0}:", port), DeviceIO.IOCTL_SCSI_MINIPORT, buffer);
        }

        /// <summary>A CSMI request succeeds only when ReturnCode is CSMI_SAS_STATUS_SUCCESS (0).</summary>
        private static bool Csmi(int port, uint controlCode, byte[] buffer)
        {
            return Miniport(port, CSMI_SAS_SIGNATURE, controlCode, buffer) && BitConverter.ToUInt32(buffer, 20) == 0;
        }

        /// <summary>
        /// One PIO data-in ATA command to the SATA disk on the phy entity at that offset of the
        /// GET_PHY_INFO answer. taskFile is in IDEREGS order and becomes an H2D register FIS.
        /// </summary>
        private static bool CsmiAtaCommand(int port, byte[] phyInfo, int entity, byte[] taskFile, byte[] data)
        {
            byte[] buffer = new byte[STP_DATA_OFFSET + data.Length];
            buffer[28] = phyInfo[entity + 20];                       // Identify.bPhyIdentifier
            buffer[29] = phyInfo[entity + 28];                       // bPortIdentifier
            Buffer.BlockCopy(phyInfo, entity + 48, buffer, 32, 8);   // Attached.bSASAddress
            // bCommandFIS at 44: type, C bit, command, features, LBA low/mid/high, device, ..., count.
            buffer[44] = 0x27;
            buffer[45] = 0x80;
            buffer[46] = taskFile[6];
            buffer[47] = taskFile[0];
            buffer[48] = taskFile[2];
            buffer[49] = taskFile[3];
            buffer[50] = taskFile[4];
            buffer[51] = taskFile[5];
            buffer[56] = taskFile[1];
            BitConverter.GetBytes(CSMI_SAS_STP_READ | CSMI_SAS_STP_PIO).CopyTo(buffer, 64);
            BitConverter.GetBytes(data.Length).CopyTo(buffer, 68);

            if (!Csmi(port, CC_CSMI_SAS_STP_PASSTHRU, buffer))
                return false;
            // bStatusFIS starts at 76; its byte 2 is the status register, bit 0 ERR.
            if ((buffer[78] & 0x01) != 0)
                return false;
            Buffer.BlockCopy(buffer, STP_DATA_OFFSET, data, 0, data.Length);
            return true;
        }

        /// <summary>
        /// One NVMe admin command with data in, through Intel RST on the drive's port, PathId,
        /// TargetId and Lun. Returns the data, or null on failure or a non-zero completion status.
        /// </summary>
        private static byte[] IntelRstNvmeAdmin(int physicalDriveIndex, byte opcode, uint nsid, uint cdw10, int length)
        {
            byte[] address = GetScsiAddress(physicalDriveIndex);
            if (address == null) return null;

            byte[] buffer = new byte[RST_DATA_OFFSET + length];
            buffer[28] = NVME_PASS_THROUGH_VERSION;
            buffer[29] = address[5];
            buffer[30] = address[6];
            buffer[31] = address[7];
            buffer[32] = opcode;                                  // CDW0
            BitConverter.GetBytes(nsid).CopyTo(buffer, 36);       // CDW1
            BitConverter.GetBytes(cdw10).CopyTo(buffer, 72);      // CDW10
            // IsIOCommandSet (96) stays 0: the admin queue.
            BitConverter.GetBytes(RST_DATA_OFFSET).CopyTo(buffer, 116);
            BitConverter.GetBytes(length).CopyTo(buffer, 120);

            if (!Miniport(address[4], INTEL_NVM_SIGNATURE, IOCTL_NVME_PASSTHROUGH, buffer))
                return null;
            // Completion dword 3: the status field is bits 17-31.
            if ((BitConverter.ToUInt32(buffer, 112) >> 17) != 0)
                return null;
            byte[] data = new byte[length];
            Buffer.BlockCopy(buffer, RST_DATA_OFFSET, data, 0, length);
            return data;
        }

        /// <summary>
        /// SMART_RCV_DRIVE_DATA on the physical drive: SENDCMDINPARAMS (packed: cBufferSize,
        /// IDEREGS at 4, bDriveNumber at 12, 32 bytes without bBuffer) with the eight registers
        /// in regs; the 512 bytes come back after SENDCMDOUTPARAMS' 16-byte header. Null on failure.
        /// </summary>
        private static byte[] SmartRcvDriveData(int physicalDriveIndex, byte[] regs)
        {
            byte[] input = new byte[32];
            BitConverter.GetBytes(512).CopyTo(input, 0);
            Buffer.BlockCopy(regs, 0, input, 4, 8);
            input[12] = (byte)physicalDriveIndex;
            byte[] output = new byte[16 + 512];
            if (!DeviceIO.Control(DeviceIO.PhysicalDrivePath(physicalDriveIndex), DeviceIO.SMART_RCV_DRIVE_DATA, input, output))
                return null;
            // DriverStatus.bDriverError
            if (output[4] != 0)
                return null;
            byte[] data = new byte[512];
            Buffer.BlockCopy(output, 16, data, 0, 512);
            return data;
        }
    }
}
