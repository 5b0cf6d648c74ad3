using System;
using System.Text;
using CYSARIA.IA.DLL.IO;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// Commands to a disk behind a USB bridge, sent as SCSI CDBs through IOCTL_SCSI_PASS_THROUGH
    /// on \\.\PhysicalDriveN: ATA commands wrapped in SAT's ATA PASS-THROUGH or a bridge maker's
    /// own CDB, and NVMe admin commands through the USB-NVMe bridges' vendor CDBs. Also runs the
    /// ATA security erase, on a SATA disk directly or behind a bridge.
    /// </summary>
    public class SCSICommand
    {
        /// <summary>The user password set before the erase; ERASE UNIT clears it again.</summary>
        private const string SECURITY_USER_PASSWORD = "A_SSDTOOL";

        private const uint COMMAND_TIMEOUT = 10;
        private const uint SECURITY_TIMEOUT = 30;
        /// <summary>ERASE UNIT returns only when the drive has finished erasing.</summary>
        private const uint ERASE_UNIT_TIMEOUT = 10800;

        private const byte SENSE_LENGTH = 32;
        private const byte SCSI_IOCTL_DATA_OUT = 0;
        private const byte SCSI_IOCTL_DATA_IN = 1;
        private const byte SCSI_IOCTL_DATA_UNSPECIFIED = 2;

        private const byte JMICRON_NVME_SET_PAYLOAD = 0;
        private const byte JMICRON_NVME_DMA_IN = 2;
        private const int JMICRON_NVME_PAYLOAD_SIZE = 512;

        public bool DoIdentifyDeviceSat(int target, COMMAND_TYPE type, ref DiskInformation info)
        {
            byte[] data = new byte[512];
            if (!AtaThroughBridge(info.PhyDriveIndex, type, ATACommand.TaskFile(0, 1, (byte)target, ATACommand.ATA_IDENTIFY_DEVICE), data, true, COMMAND_TIMEOUT)
                || IsAllZero(data))
                return false;
            ATACommand.ParseIdentify(data, info);
            info.commandType = type;
            return true;
        }

        public bool getSmartData(int target, ref DiskInformation info)
        {
            byte[] data = new byte[512];
            if (!AtaThroughBridge(info.PhyDriveIndex, info.commandType, ATACommand.SmartTaskFile(ATACommand.SMART_READ_DATA, (byte)target), data, true, COMMAND_TIMEOUT)
                || IsAllZero(data))
                return false;
            info.smartInfos = ATACommand.ParseSmartData(data);
            return true;
        }

        public bool getThresholdData(int target, ref DiskInformation info)
        {
            byte[] data = new byte[512];
            if (info.smartInfos == null
                || !AtaThroughBridge(info.PhyDriveIndex, info.commandType, ATACommand.SmartTaskFile(ATACommand.SMART_READ_THRESHOLDS, (byte)target), data, true, COMMAND_TIMEOUT))
                return false;
            ATACommand.ParseThresholds(data, info.smartInfos);
            return true;
        }

        public bool DoIdentifyDeviceNVMeRealtek(ref DiskInformation info)
        {
            byte[] data = new byte[NvmeCommand.NVME_IDENTIFY_SIZE];
            return ScsiPassThrough(info.PhyDriveIndex, RealtekNvmeCdb(NvmeCommand.NVME_ADMIN_IDENTIFY, NvmeCommand.NVME_IDENTIFY_CNS_CONTROLLER, data.Length), data, true, COMMAND_TIMEOUT)
                && FillNvmeIdentify(data, info);
        }

        public bool DoIdentifyDeviceNVMeASMedia(ref DiskInformation info)
        {
            byte[] data = new byte[NvmeCommand.NVME_IDENTIFY_SIZE];
            return ScsiPassThrough(info.PhyDriveIndex, ASMediaNvmeCdb(NvmeCommand.NVME_ADMIN_IDENTIFY, NvmeCommand.NVME_IDENTIFY_CNS_CONTROLLER), data, true, COMMAND_TIMEOUT)
                && FillNvmeIdentify(data, info);
        }

        public bool DoIdentifyDeviceNVMeJMicron(ref DiskInformation info)
        {
            byte[] data = new byte[NvmeCommand.NVME_IDENTIFY_SIZE];
            return JMicronNvmeRead(info.PhyDriveIndex, NvmeCommand.NVME_ADMIN_IDENTIFY, 0, NvmeCommand.NVME_IDENTIFY_CNS_CONTROLLER, data)
                && FillNvmeIdentify(data, info);
        }

        public bool DoIdentifyDeviceNVMe(ref DiskInformation info)
        {
            byte[] data = NvmeCommand.IdentifyController(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex));
            return data != null && FillNvmeIdentify(data, info);
        }

        public bool GetSmartAttributeNVMeRealtek(ref DiskInformation info)
        {
            byte[] log = new byte[NvmeCommand.NVME_HEALTH_LOG_SIZE];
            return ScsiPassThrough(info.PhyDriveIndex, RealtekNvmeCdb(NvmeCommand.NVME_ADMIN_GET_LOG_PAGE, NvmeCommand.NVME_HEALTH_LOG_CDW10, log.Length), log, true, COMMAND_TIMEOUT)
                && FillNvmeSmart(log, info);
        }

        public bool GetSmartAttributeNVMeASMedia(ref DiskInformation info)
        {
            byte[] log = new byte[NvmeCommand.NVME_HEALTH_LOG_SIZE];
            return ScsiPassThrough(info.PhyDriveIndex, ASMediaNvmeCdb(NvmeCommand.NVME_ADMIN_GET_LOG_PAGE, NvmeCommand.NVME_HEALTH_LOG_CDW10), log, true, COMMAND_TIMEOUT)
                && FillNvmeSmart(log, info);
        }

        public bool GetSmartAttributeNVMeJMicron(ref DiskInformation info)
        {
            byte[] log = new byte[NvmeCommand.NVME_HEALTH_LOG_SIZE];
            return JMicronNvmeRead(info.PhyDriveIndex, NvmeCommand.NVME_ADMIN_GET_LOG_PAGE, NvmeCommand.NVME_NSID_ALL, NvmeCommand.NVME_HEALTH_LOG_CDW10, log)
                && FillNvmeSmart(log, info);
        }

        /// <summary>
        /// ATA security erase with the user password: SET PASSWORD, ERASE PREPARE, ERASE UNIT
        /// (enhanced when the drive supports it). Returns 1 on success, else the step that failed:
        /// 2 set password, 3 erase prepare, 4 erase unit. A failure after step 2 leaves the
        /// password set on the drive.
        /// </summary>
        public int SecureErase(DiskInformation info)
        {
            if (!SendSecurityCommand(info, ATACommand.ATA_SECURITY_SET_PASSWORD, SecurityData(false), SECURITY_TIMEOUT))
                return 2;
            if (!SendSecurityCommand(info, ATACommand.ATA_SECURITY_ERASE_PREPARE, null, SECURITY_TIMEOUT))
                return 3;
            if (!SendSecurityCommand(info, ATACommand.ATA_SECURITY_ERASE_UNIT, SecurityData(info.SecurityEnhanceErase), ERASE_UNIT_TIMEOUT))
                return 4;
            return 1;
        }

        /// <summary>
        /// The 512-byte data of SECURITY SET PASSWORD and ERASE UNIT: word 0 bit 0 clear selects
        /// the user password, bit 1 asks ERASE UNIT for an enhanced erase; words 1-16 hold the
        /// password.
        /// </summary>
        private static byte[] SecurityData(bool enhancedErase)
        {
            byte[] data = new byte[512];
            if (enhancedErase) data[0] = 0x02;
            byte[] password = Encoding.ASCII.GetBytes(SECURITY_USER_PASSWORD);
            Buffer.BlockCopy(password, 0, data, 2, password.Length);
            return data;
        }

        /// <summary>Security commands go to the device/head 0xA0 disk.</summary>
        private static bool SendSecurityCommand(DiskInformation info, byte command, byte[] data, uint timeOut)
        {
            byte[] taskFile = ATACommand.TaskFile(0, (byte)(data == null ? 0 : 1), 0xA0, command);
            if (info.deviceType.Equals("ATA"))
                return ATACommand.PassThrough(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex), taskFile, data, false, timeOut);
            return AtaThroughBridge(info.PhyDriveIndex, info.commandType, taskFile, data, false, timeOut);
        }

        /// <summary>
        /// Sends one ATA command (taskFile in IDEREGS order) through the CDB of the bridge type
        /// names; data (null for none) is read into when dataIn, else written. timeOut is in
        /// seconds.
        /// </summary>
        private static bool AtaThroughBridge(int phyDriveIndex, COMMAND_TYPE type, byte[] taskFile, byte[] data, bool dataIn, uint timeOut)
        {
            int length = data == null ? 0 : data.Length;
            return ScsiPassThrough(phyDriveIndex, BridgeCdb(type, taskFile, length, dataIn), data, dataIn, timeOut);
        }

        /// <summary>
        /// The CDB that carries taskFile for the bridge type names. CMD_TYPE_UNKNOWN (nothing
        /// recorded yet), the ASM1352R and I-O DATA types use SAT's ATA PASS-THROUGH.
        /// </summary>
        private static byte[] BridgeCdb(COMMAND_TYPE type, byte[] taskFile, int length, bool dataIn)
        {
            switch (type)
            {
                case COMMAND_TYPE.CMD_TYPE_JMICRON:
                    return JMicronCdb(taskFile, length, dataIn);
                case COMMAND_TYPE.CMD_TYPE_SUNPLUS:
                    return SunplusCdb(taskFile, length, dataIn);
                case COMMAND_TYPE.CMD_TYPE_CYPRESS:
                    return CypressCdb(taskFile, length);
                case COMMAND_TYPE.CMD_TYPE_LOGITEC:
                    return LogitecCdb(taskFile);
                case COMMAND_TYPE.CMD_TYPE_PROLIFIC:
                    return ProlificCdb(taskFile, length, dataIn);
                default:
                    return SatCdb(taskFile, length, dataIn);
            }
        }

        /// <summary>
        /// SAT ATA PASS-THROUGH(12), A1h: byte 1 the protocol in bits 4:1 (3 non-data, 4 PIO
        /// data-in, 5 PIO data-out), byte 2 T_DIR (bit 3), BYTE_BLOCK (bit 2) and T_LENGTH = 2 (the
        /// length is the sector count, in 512-byte blocks), then features, sector count, LBA low,
        /// mid, high, device and command in bytes 3-9.
        /// </summary>
        public static byte[] SatCdb(byte[] taskFile, int length, bool dataIn)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xA1;
            if (length == 0)
            {
                cdb[1] = 3 << 1;
            }
            else
            {
                cdb[1] = (byte)((dataIn ? 4 : 5) << 1);
                cdb[2] = (byte)((dataIn ? 0x08 : 0x00) | 0x04 | 0x02);
            }
            Buffer.BlockCopy(taskFile, 0, cdb, 3, 7);
            return cdb;
        }

        /// <summary>
        /// JMicron DFh (12 bytes): byte 1 10h for data-in or no data, 00h for data-out, bytes 3-4
        /// the length (big-endian), then features, sector count, LBA low, mid, high, device and
        /// command in bytes 5-11.
        /// </summary>
        public static byte[] JMicronCdb(byte[] taskFile, int length, bool dataIn)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xDF;
            cdb[1] = (byte)(dataIn || length == 0 ? 0x10 : 0x00);
            cdb[3] = (byte)(length >> 8);
            cdb[4] = (byte)length;
            Buffer.BlockCopy(taskFile, 0, cdb, 5, 7);
            return cdb;
        }

        /// <summary>
        /// Sunplus F8h (12 bytes): byte 2 the subcommand 22h (send ATA command), byte 3 the
        /// direction (00h none, 10h in, 11h out), byte 4 the length in 512-byte blocks, then
        /// features, sector count, LBA low, mid, high, device and command in bytes 5-11.
        /// </summary>
        public static byte[] SunplusCdb(byte[] taskFile, int length, bool dataIn)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xF8;
            cdb[2] = 0x22;
            cdb[3] = (byte)(length == 0 ? 0x00 : dataIn ? 0x10 : 0x11);
            cdb[4] = (byte)(length / 512);
            Buffer.BlockCopy(taskFile, 0, cdb, 5, 7);
            return cdb;
        }

        /// <summary>
        /// Cypress ATACB (16 bytes): signature 24h and subcommand 24h, byte 2 the action select
        /// (bit 7 marks IDENTIFY so the bridge passes its data through), byte 3 the register
        /// select (FFh: write every register), byte 4 the blocks per DRQ, then device control,
        /// features, sector count, LBA low, mid, high, device and command in bytes 5-12.
        /// </summary>
        public static byte[] CypressCdb(byte[] taskFile, int length)
        {
            byte[] cdb = new byte[16];
            cdb[0] = 0x24;
            cdb[1] = 0x24;
            cdb[2] = (byte)(taskFile[6] == ATACommand.ATA_IDENTIFY_DEVICE ? 0x80 : 0x00);
            cdb[3] = 0xFF;
            cdb[4] = (byte)(length == 0 ? 0 : 1);
            Buffer.BlockCopy(taskFile, 0, cdb, 6, 7);
            return cdb;
        }

        /// <summary>
        /// Logitec E0h (10 bytes): features, sector count, LBA low, mid, high, device and command
        /// in bytes 2-8, and 4Ch in byte 9.
        /// </summary>
        public static byte[] LogitecCdb(byte[] taskFile)
        {
            byte[] cdb = new byte[10];
            cdb[0] = 0xE0;
            Buffer.BlockCopy(taskFile, 0, cdb, 2, 7);
            cdb[9] = 0x4C;
            return cdb;
        }

        /// <summary>
        /// Prolific D8h (16 bytes): byte 1 05h (28-bit command) plus 10h unless data goes out,
        /// features in byte 3, the check word 067Bh in bytes 4-5, the length (big-endian) in bytes
        /// 6-9, then sector count, LBA low, mid, high, device and command in bytes 10-15.
        /// </summary>
        public static byte[] ProlificCdb(byte[] taskFile, int length, bool dataIn)
        {
            byte[] cdb = new byte[16];
            cdb[0] = 0xD8;
            cdb[1] = (byte)(dataIn || length == 0 ? 0x15 : 0x05);
            cdb[3] = taskFile[0];
            cdb[4] = 0x06;
            cdb[5] = 0x7B;
            cdb[6] = (byte)(length >> 24);
            cdb[7] = (byte)(length >> 16);
            cdb[8] = (byte)(length >> 8);
            cdb[9] = (byte)length;
            Buffer.BlockCopy(taskFile, 1, cdb, 10, 6);
            return cdb;
        }

        /// <summary>
        /// Realtek NVMe bridge E4h (16 bytes, data-in): the length (little-endian) in bytes 1-2,
        /// the admin opcode in byte 3 and CDW10 bits 7:0 (CNS or log ID) in byte 4.
        /// </summary>
        public static byte[] RealtekNvmeCdb(byte opcode, uint cdw10, int length)
        {
            byte[] cdb = new byte[16];
            cdb[0] = 0xE4;
            cdb[1] = (byte)length;
            cdb[2] = (byte)(length >> 8);
            cdb[3] = opcode;
            cdb[4] = (byte)cdw10;
            return cdb;
        }

        /// <summary>
        /// ASMedia NVMe bridge E6h (16 bytes, data-in): the admin opcode in byte 1, CDW10 bits 7:0
        /// in byte 3 and, for Get Log Page, the dword count (CDW10 bits 31:16, big-endian) in
        /// bytes 6-7. The log offset in bytes 8-15 stays 0.
        /// </summary>
        public static byte[] ASMediaNvmeCdb(byte opcode, uint cdw10)
        {
            byte[] cdb = new byte[16];
            cdb[0] = 0xE6;
            cdb[1] = opcode;
            cdb[3] = (byte)cdw10;
            cdb[6] = (byte)(cdw10 >> 24);
            cdb[7] = (byte)(cdw10 >> 16);
            return cdb;
        }

        /// <summary>
        /// JMicron NVMe bridge A1h (12 bytes): byte 1 the protocol (0 sends the command payload,
        /// 2 reads the data) with bit 7 for an admin command, bytes 3-5 the length (big-endian).
        /// </summary>
        public static byte[] JMicronNvmeCdb(byte protocol, int length)
        {
            byte[] cdb = new byte[12];
            cdb[0] = 0xA1;
            cdb[1] = (byte)(0x80 | protocol);
            cdb[3] = (byte)(length >> 16);
            cdb[4] = (byte)(length >> 8);
            cdb[5] = (byte)length;
            return cdb;
        }

        /// <summary>
        /// The 512-byte command payload the JMicron bridge takes first: the signature "NVME", the
        /// opcode at 8, the NSID at 12 and CDW10 at 48 (little-endian); byte 72 = 0 asks the bridge
        /// to issue the command.
        /// </summary>
        public static byte[] JMicronNvmePayload(byte opcode, uint nsid, uint cdw10)
        {
            byte[] payload = new byte[JMICRON_NVME_PAYLOAD_SIZE];
            Encoding.ASCII.GetBytes("NVME").CopyTo(payload, 0);
            payload[8] = opcode;
            BitConverter.GetBytes(nsid).CopyTo(payload, 12);
            BitConverter.GetBytes(cdw10).CopyTo(payload, 48);
            return payload;
        }

        private static bool JMicronNvmeRead(int phyDriveIndex, byte opcode, uint nsid, uint cdw10, byte[] data)
        {
            return ScsiPassThrough(phyDriveIndex, JMicronNvmeCdb(JMICRON_NVME_SET_PAYLOAD, JMICRON_NVME_PAYLOAD_SIZE),
                    JMicronNvmePayload(opcode, nsid, cdw10), false, COMMAND_TIMEOUT)
                && ScsiPassThrough(phyDriveIndex, JMicronNvmeCdb(JMICRON_NVME_DMA_IN, data.Length), data, true, COMMAND_TIMEOUT);
        }

        private static bool FillNvmeIdentify(byte[] data, DiskInformation info)
        {
            if (IsAllZero(data)) return false;
            NvmeCommand.ParseIdentify(data, info);
            return true;
        }

        private static bool FillNvmeSmart(byte[] log, DiskInformation info)
        {
            if (IsAllZero(log)) return false;
            info.smartInfos = new DtaOS().NvmeSmartProcess(log);
            return true;
        }

        /// <summary>A bridge that ignores a command may still report success with nothing read.</summary>
        private static bool IsAllZero(byte[] data)
        {
            foreach (byte b in data)
            {
                if (b != 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one CDB through IOCTL_SCSI_PASS_THROUGH: data (null for none) is read into when
        /// dataIn, else written to the disk. timeOut is in seconds. Fails unless the SCSI status
        /// is GOOD.
        /// </summary>
        private static bool ScsiPassThrough(int phyDriveIndex, byte[] cdb, byte[] data, bool dataIn, uint timeOut)
        {
            // SCSI_PASS_THROUGH: DataBufferOffset is a ULONG_PTR, so SenseInfoOffset and the CDB
            // move with the pointer size, and the structure is 44 bytes (32-bit) or 56 (64-bit).
            // The sense buffer follows it, then the data, in the same buffer.
            int ptr = IntPtr.Size;
            int offsetField = ptr == 8 ? 24 : 20;
            int senseOffsetField = offsetField + ptr;
            int headerSize = ptr == 8 ? 56 : 44;
            int dataOffset = headerSize + SENSE_LENGTH;
            int length = data == null ? 0 : data.Length;
            byte[] buffer = new byte[dataOffset + length];

            BitConverter.GetBytes((ushort)headerSize).CopyTo(buffer, 0);
            buffer[6] = (byte)cdb.Length;
            buffer[7] = SENSE_LENGTH;
            buffer[8] = length == 0 ? SCSI_IOCTL_DATA_UNSPECIFIED : dataIn ? SCSI_IOCTL_DATA_IN : SCSI_IOCTL_DATA_OUT;
            BitConverter.GetBytes(length).CopyTo(buffer, 12);
            BitConverter.GetBytes(timeOut).CopyTo(buffer, 16);
            BitConverter.GetBytes(length > 0 ? dataOffset : 0).CopyTo(buffer, offsetField);
            BitConverter.GetBytes(headerSize).CopyTo(buffer, senseOffsetField);
            Buffer.BlockCopy(cdb, 0, buffer, senseOffsetField + 4, cdb.Length);
            if (length > 0 && !dataIn) Buffer.BlockCopy(data, 0, buffer, dataOffset, length);

            if (!DeviceIO.Control(DeviceIO.PhysicalDrivePath(phyDriveIndex), DeviceIO.IOCTL_SCSI_PASS_THROUGH, buffer))
                return false;
            // ScsiStatus: anything but GOOD (0) means the bridge refused the CDB or the drive
            // failed the command.
            if (buffer[2] != 0)
                return false;
            if (length > 0 && dataIn) Buffer.BlockCopy(buffer, dataOffset, data, 0, length);
            return true;
        }
    }
}
