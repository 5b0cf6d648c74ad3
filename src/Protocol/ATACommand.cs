using System;
using System.Collections.Generic;
using CYSARIA.IA.DLL.Data;
using CYSARIA.IA.DLL.IO;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// ATA commands to a SATA disk through IOCTL_ATA_PASS_THROUGH, and the parsers of the ATA
    /// IDENTIFY sector and S.M.A.R.T. data that every path reading an ATA disk shares.
    /// </summary>
    public class ATACommand
    {
        public const byte ATA_IDENTIFY_DEVICE = 0xEC;
        public const byte ATA_SMART = 0xB0;
        public const byte SMART_READ_DATA = 0xD0;
        public const byte SMART_READ_THRESHOLDS = 0xD1;
        public const byte SMART_LBA_MID = 0x4F;
        public const byte SMART_LBA_HIGH = 0xC2;
        public const byte ATA_SECURITY_SET_PASSWORD = 0xF1;
        public const byte ATA_SECURITY_ERASE_PREPARE = 0xF3;
        public const byte ATA_SECURITY_ERASE_UNIT = 0xF4;

        private const ushort ATA_FLAGS_DRDY_REQUIRED = 0x01;
        private const ushort ATA_FLAGS_DATA_IN = 0x02;
        private const ushort ATA_FLAGS_DATA_OUT = 0x04;

        public bool DoIdentifyDevice(ref DiskInformation info)
        {
            byte[] data = new byte[512];
            if (!PassThrough(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex), TaskFile(0, 1, 0xA0, ATA_IDENTIFY_DEVICE), data, true, 10))
                return false;
            ParseIdentify(data, info);
            return true;
        }

        public bool getSmartData(ref DiskInformation info)
        {
            byte[] data = new byte[512];
            if (!PassThrough(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex), SmartTaskFile(SMART_READ_DATA, 0xA0), data, true, 10))
                return false;
            info.smartInfos = ParseSmartData(data);
            return true;
        }

        public bool getThreSholdData(ref DiskInformation info)
        {
            byte[] data = new byte[512];
            if (info.smartInfos == null || !PassThrough(DeviceIO.PhysicalDrivePath(info.PhyDriveIndex), SmartTaskFile(SMART_READ_THRESHOLDS, 0xA0), data, true, 10))
                return false;
            ParseThresholds(data, info.smartInfos);
            return true;
        }

        /// <summary>
        /// The eight ATA registers in IDEREGS order: features, sector count, LBA low, mid, high,
        /// device/head, command, reserved; target is the device/head register (0xA0 or 0xB0).
        /// sectorCount is 1 for a one-sector transfer: SAT takes the transfer length from it.
        /// </summary>
        public static byte[] TaskFile(byte features, byte sectorCount, byte target, byte command)
        {
            return new byte[] { features, sectorCount, 0, 0, 0, target, command, 0 };
        }

        /// <summary>SMART READ DATA / READ THRESHOLDS: the SMART command with its signature in LBA mid and high.</summary>
        public static byte[] SmartTaskFile(byte feature, byte target)
        {
            return new byte[] { feature, 1, 1, SMART_LBA_MID, SMART_LBA_HIGH, target, ATA_SMART, 0 };
        }

        /// <summary>
        /// Sends one ATA command through IOCTL_ATA_PASS_THROUGH: data (null for none) is read into
        /// when dataIn, else written to the disk. timeOut is in seconds.
        /// </summary>
        public static bool PassThrough(string devicePath, byte[] taskFile, byte[] data, bool dataIn, uint timeOut)
        {
            // ATA_PASS_THROUGH_EX: DataBufferOffset is a ULONG_PTR, so the task files move with the
            // pointer size; the data follows the structure in the same buffer.
            int ptr = IntPtr.Size;
            int offsetField = ptr == 8 ? 24 : 20;
            int headerSize = offsetField + ptr + 16;
            int length = data == null ? 0 : data.Length;
            byte[] buffer = new byte[headerSize + length];

            ushort flags = ATA_FLAGS_DRDY_REQUIRED;
            if (length > 0) flags |= dataIn ? ATA_FLAGS_DATA_IN : ATA_FLAGS_DATA_OUT;
            BitConverter.GetBytes((ushort)headerSize).CopyTo(buffer, 0);
            BitConverter.GetBytes(flags).CopyTo(buffer, 2);
            BitConverter.GetBytes(length).CopyTo(buffer, 8);
            BitConverter.GetBytes(timeOut).CopyTo(buffer, 12);
            BitConverter.GetBytes(length > 0 ? headerSize : 0).CopyTo(buffer, offsetField);
            Buffer.BlockCopy(taskFile, 0, buffer, offsetField + ptr + 8, 8);
            if (length > 0 && !dataIn) Buffer.BlockCopy(data, 0, buffer, headerSize, length);

            if (!DeviceIO.Control(devicePath, DeviceIO.IOCTL_ATA_PASS_THROUGH, buffer))
                return false;
            // Status register: bit 0 is ERR.
            if ((buffer[offsetField + ptr + 8 + 6] & 0x01) != 0)
                return false;
            if (length > 0 && dataIn) Buffer.BlockCopy(buffer, headerSize, data, 0, length);
            return true;
        }

        /// <summary>
        /// Fills info from a 512-byte IDENTIFY DEVICE sector: the byte-swapped model (words 27-46),
        /// serial (10-19) and firmware (23-26), word 78 (Serial ATA features), word 128 (security)
        /// and word 169 bit 0 (TRIM).
        /// </summary>
        public static void ParseIdentify(byte[] sector, DiskInformation info)
        {
            Buffer.BlockCopy(sector, 0, info.IdentifyDevice.B.Bin, 0, 512);
            info.serialNumber = WordsToString(sector, 10, 10);
            info.firmwareRevision = WordsToString(sector, 23, 4);
            info.modelName = WordsToString(sector, 27, 20);
            info.SerialAtaFeaturesSupported = BitConverter.ToUInt16(sector, 78 * 2);

            ushort security = BitConverter.ToUInt16(sector, 128 * 2);
            info.SecuritySupported = (security & 0x01) != 0;
            info.SecurityEnabled = (security & 0x02) != 0;
            info.SecurityLocked = (security & 0x04) != 0;
            info.SecurityFrozen = (security & 0x08) != 0;
            info.SecurityEnhanceErase = (security & 0x20) != 0;
            info.IsTrimSupported = (BitConverter.ToUInt16(sector, 169 * 2) & 0x01) != 0;
        }

        private static string WordsToString(byte[] sector, int firstWord, int words)
        {
            ushort[] text = new ushort[words];
            Buffer.BlockCopy(sector, firstWord * 2, text, 0, words * 2);
            return ReFormat.byteArrayToString(text);
        }

        /// <summary>
        /// Splits SMART READ DATA into attributes: 30 entries of 12 bytes from offset 2 (ID, status
        /// flags, current, worst, 6 raw bytes, reserved); entries with ID 0 are empty.
        /// </summary>
        public static List<SmartAttribute> ParseSmartData(byte[] data)
        {
            List<SmartAttribute> list = new List<SmartAttribute>();
            for (int i = 0; i < 30; i++)
            {
                int offset = 2 + i * 12;
                if (data[offset] == 0) continue;

                var smart = new SmartAttribute();
                smart.Id = data[offset];
                smart.StatusFlags = BitConverter.ToUInt16(data, offset + 1);
                smart.CurrentValue = data[offset + 3];
                smart.WorstValue = data[offset + 4];
                smart.RawValue = ReFormat.catchByteData(data, offset + 5, 6, false);
                smart.StringValue = ReFormat.toHexCMD(ReFormat.catchByteData(smart.RawValue, 0, 6, true));
                list.Add(smart);
            }
            return list;
        }

        /// <summary>
        /// Sets each attribute's threshold from SMART READ THRESHOLDS (ID, threshold in the same
        /// 12-byte entries), matched by ID.
        /// </summary>
        public static void ParseThresholds(byte[] data, List<SmartAttribute> smartInfos)
        {
            for (int i = 0; i < 30; i++)
            {
                int offset = 2 + i * 12;
                if (data[offset] == 0) continue;
                SmartAttribute smart = smartInfos.Find(s => s.Id == data[offset]);
                if (smart != null) smart.ThresHold = data[offset + 1];
            }
        }
    }
}
