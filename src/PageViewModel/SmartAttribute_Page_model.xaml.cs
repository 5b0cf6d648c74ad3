/*
 * Lists a disk's SMART attributes, one row per attribute with id, name, current, worst, threshold
 * and raw value. Rows are built on page load and rebuilt whenever the HEX/DEC button flips
 * _hexMode. That flag decides whether the raw value shows as its stored hex text or converted to
 * decimal.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace A_SSDTOOL.PageViewModel
{
    /// <summary>
    /// Interaction logic for SmartAttribute_Page_model.xaml
    /// </summary>
    public partial class SmartAttribute_Page_model : Page
    {
        private Protocol.DiskInformation diskInfo;
        private int current_selectIndex = -1;
        private string deviceType = "";

        // toggle state: true = HEX, false = DEC(十進位)
        private bool _hexMode = true;

        public SmartAttribute_Page_model(Protocol.DiskInformation diskinfo)
        {
            _hexMode = true; // 預設顯示 HEX
            InitializeComponent();

            // 初始按鈕文字
            HexSwitch.Content = _hexMode ? "HEX" : "DEC";

            // With null input, diskInfo stays null, and both Page_Loaded and the toggle handler
            // skip drawing.
            if (diskinfo == null) return;
            diskInfo = diskinfo;
            current_selectIndex = diskinfo.PhyDriveIndex;
            deviceType = diskinfo.deviceType;
           
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (diskInfo == null) return;
            if (diskInfo.smartInfos == null) return;
            UpdateUI();
        }

        private void UpdateUI()
        {
            SMART_Info_ListView.Items.Clear();

            foreach (Protocol.SmartAttribute item in diskInfo.smartInfos)
            {
                // NVMe ids are padded to two digits and others to three: 5 becomes "05" or "005",
                // while 194 stays "194". Only deviceType is checked here, not flagNVMe.
                String id = deviceType.Equals("NVMe") ? item.Id.ToString().PadLeft(2, '0') : item.Id.ToString().PadLeft(3, '0');
                String itemName = string.IsNullOrEmpty(item.AttributeName) ? "Vendor_Specific" : item.AttributeName;
                String currentValue = item.CurrentValue.ToString();
                String worstValue = item.WorstValue.ToString();
                String thresholdValue = item.ThresHold.ToString();
                String rawValue = item.StringValue;

                if (!_hexMode)
                {
                    // Decimal mode parses StringValue as hexadecimal into a 64-bit integer, so
                    // "1A2B" becomes "6699"; text that is not hex or does not fit makes Convert
                    // throw.
                    rawValue = Convert.ToInt64(item.StringValue, 16).ToString();
                }

                SMART_Info_ListView.Items.Add(new MyItem()
                {
                    ID = id,
                    AttributeName = itemName,
                    CurrentValue = currentValue,
                    WorstValue = worstValue,
                    ThresholdValue = thresholdValue,
                    RawValues = rawValue
                });
            }
        }

        // Click handler for the HEX/DEC toggle button
        private void HexSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The label is switched before the data check, so the button toggles even when there
            // is nothing to redraw.
            _hexMode = !_hexMode;
            HexSwitch.Content = _hexMode ? "HEX" : "DEC";
            if (diskInfo == null || diskInfo.smartInfos == null) return;
            UpdateUI(); // re-render raw values
        }

        private class MyItem
        {
            public string ID { get; set; }
            public string AttributeName { get; set; }
            public string CurrentValue { get; set; }
            public string WorstValue { get; set; }
            public string ThresholdValue { get; set; }
            public string RawValues { get; set; }
        }
    }
}
