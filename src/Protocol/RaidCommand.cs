using System;
using System.Collections.Generic;

namespace A_SSDTOOL.Protocol
{
    public class RaidCommand
    {
        public DiskInformation info;
        public List<DiskInformation> infos;

        public List<DiskInformation> DoIdentifyDeviceCsmi() { throw new NotImplementedException(); }
        public bool DoIdentifyDeviceNVMeIntelRst(int physicalDriveIndex) { throw new NotImplementedException(); }
        public bool GetSmartAttributeNVMeIntelRst(int physicalDriveIndex, string tag) { throw new NotImplementedException(); }
        public bool DoIdentifyDevicePd(int physicalDriveIndex, int target, ref DiskInformation info) { throw new NotImplementedException(); }
        public bool GetSmartAttributePd(int physicalDriveIndex, int target, ref DiskInformation info) { throw new NotImplementedException(); }
    }
}
