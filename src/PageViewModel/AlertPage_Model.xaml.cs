using System;
using System.Windows.Controls;
using A_SSDTOOL.Protocol;

namespace A_SSDTOOL.PageViewModel
{
    public partial class AlertPage_Model : Page
    {
        public AlertPage_Model(DiskInformation diskinfo) { throw new NotImplementedException(); }
    }
}
