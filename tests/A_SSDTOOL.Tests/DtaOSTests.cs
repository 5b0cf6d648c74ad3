using System.Collections.Generic;
using A_SSDTOOL.Protocol;
using Xunit;

namespace A_SSDTOOL.Tests
{
    public class DtaOSTests
    {
        [Fact]
        public void GetFeatureSupport_ListsNvmeFlags()
        {
            var disk = new DiskInformation { deviceType = "NVMe", IsSmartSupported = true, IsTrimSupported = true };
            Assert.Equal("S.M.A.R.T.  ,TRIM ", DtaOS.GetFeatureSupport(disk));
        }
    }
}
