namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// One S.M.A.R.T. attribute. ATA attributes carry their own ID, flags, values and threshold;
    /// the NVMe health log is split into numbered attributes by DtaOS.NvmeSmartProcess.
    /// </summary>
    public class SmartAttribute
    {
        public byte Id;
        public ushort StatusFlags;
        public byte CurrentValue;
        public byte WorstValue;
        public byte ThresHold;
        public string AttributeName;
        /// <summary>Six raw bytes, least significant first.</summary>
        public byte[] RawValue = new byte[6];
        /// <summary>The raw value as hex digits, most significant first.</summary>
        public string StringValue;
    }
}
