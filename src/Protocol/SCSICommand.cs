using System;

namespace A_SSDTOOL.Protocol
{
    public class SCSICommand
    {
        public bool DoIdentifyDeviceSat(int target, COMMAND_TYPE type, ref DiskInformation info) { throw new NotImplementedException(); }
        public bool getSmartData(int target, ref DiskInformation info) { throw new NotImplementedException(); }
        public bool getThresholdData(int target, ref DiskInformation info) { throw new NotImplementedException(); }
        public bool DoIdentifyDeviceNVMeRealtek(ref DiskInformation info) { throw new NotImplementedException(); }
        public bool DoIdentifyDeviceNVMeASMedia(ref DiskInformation info) { throw new NotImplementedException(); }
        public bool DoIdentifyDeviceNVMeJMicron(ref DiskInformation info) { throw new NotImplementedException(); }
        public bool DoIdentifyDeviceNVMe(ref DiskInformation info) { throw new NotImplementedException(); }
        public bool GetSmartAttributeNVMeRealtek(ref DiskInformation info) { throw new NotImplementedException(); }
        public bool GetSmartAttributeNVMeASMedia(ref DiskInformation info) { throw new NotImplementedException(); }
        public bool GetSmartAttributeNVMeJMicron(ref DiskInformation info) { throw new NotImplementedException(); }
        public int SecureErase(DiskInformation info) { throw new NotImplementedException(); }
    }
}
