namespace A_SSDTOOL.Protocol
{
    public enum INTERFACE_TYPE
    {
        INTERFACE_TYPE_UNKNOWN = 0,
        INTERFACE_TYPE_ATA,
        INTERFACE_TYPE_NVME,
        INTERFACE_TYPE_USB,
        INTERFACE_TYPE_SCSI,
        INTERFACE_TYPE_IEEE1394
    }

    /// <summary>
    /// How an ATA command reaches a disk behind a USB bridge: SAT's ATA PASS-THROUGH or a bridge
    /// maker's own command.
    /// </summary>
    public enum COMMAND_TYPE
    {
        CMD_TYPE_UNKNOWN = 0,
        CMD_TYPE_SAT,
        CMD_TYPE_SAT_ASM1352R,
        CMD_TYPE_IO_DATA,
        CMD_TYPE_LOGITEC,
        CMD_TYPE_PROLIFIC,
        CMD_TYPE_SUNPLUS,
        CMD_TYPE_JMICRON,
        CMD_TYPE_CYPRESS
    }

    /// <summary>USB vendor IDs of the bridges that need their own handling.</summary>
    public enum VENDOR_ID
    {
        USB_VENDOR_JMICRON = 0x152D
    }
}
