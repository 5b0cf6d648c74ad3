/*
 * Shows one disk's identity and feature details as key/value rows in a two-column list. The
 * constructor keeps the given DiskInformation and its drive type. On page load, InitialDefaultView
 * copies its fields into display strings, preferring values read through the protocol and falling
 * back to WMI ones. UpdateUI then turns those strings into rows, splitting the feature text from
 * Protocol.DtaOS.GetFeatureSupport on commas into one row per feature. A page built with a null
 * DiskInformation shows nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace A_SSDTOOL.PageViewModel
{
    /// <summary>
    /// Interaction logic for DeviceInfoPage_Model.xaml
    /// </summary>
    public partial class DeviceInfoPage_Model : Page
    {
        private Protocol.DtaOS dev;
        private Protocol.DiskInformation diskInfo;
        private int current_selectIndex = -1;
        private string deviceType = "";

        /// <summary>
        /// Display strings filled by InitialDefaultView and read by UpdateUI; they stay empty until
        /// the page has loaded.
        /// </summary>
        String Disk_SN = "";
        String Disk_FW = "";
        String Disk_Model = "";
        String Disk_ModelType = "";
        String Disk_InterfaceType = "";
        String Disk_Dimension = "";
        String Disk_FeaturesSupport = "";


        public DeviceInfoPage_Model(Protocol.DiskInformation diskinfo)
        {
            InitializeComponent();
            // With null input, diskInfo stays null and the other fields keep their defaults, which
            // is why Page_Loaded checks it before use.
            if (diskinfo == null) return;
            diskInfo = diskinfo;
            current_selectIndex = diskinfo.PhyDriveIndex;
            deviceType = diskinfo.deviceType;
        }
        


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (diskInfo == null) return;
            // The strings must be filled before UpdateUI builds rows from them.
            InitialDefaultView();
            UpdateUI();
        }

        private void InitialDefaultView()
        {
            
            // A protocol value that is blank after trimming, such as "   ", is replaced by the WMI
            // value; otherwise the protocol value is kept as it is, untrimmed.
            Disk_SN = diskInfo.serialNumber.Trim().Equals("") ? diskInfo.SerialNumberWmi : diskInfo.serialNumber;
            Disk_Model = diskInfo.modelName.Trim().Equals("") ? diskInfo.ModelNameWmi : diskInfo.modelName;
            Disk_FW = diskInfo.firmwareRevision.Trim().Equals("") ? diskInfo.FwRevisionWmi : diskInfo.firmwareRevision;
            Disk_Dimension = diskInfo.Dimension; // 實體硬碟大小
            Disk_ModelType = diskInfo.ModelType;
            Disk_InterfaceType = diskInfo.InterfaceType;

            Disk_FeaturesSupport = Protocol.DtaOS.GetFeatureSupport(diskInfo);
        }

        /// <summary>
        /// Builds a feature list from flags on diskInfo. NVMe drives use three boolean flags, and
        /// other drives use the BitArray made from SerialAtaFeaturesSupported. A zero mask returns
        /// an empty string.
        /// </summary>
        private string GetFeatureSupport()
        {
            string allFeatureSupport = "";
            // 取得已支援功能及啟用狀況
            if (deviceType.Equals("NVMe") || diskInfo.flagNVMe)
            {
                allFeatureSupport += (diskInfo.IsSmartSupported) ? "S.M.A.R.T. "+" ," : string.Empty;
                allFeatureSupport += (diskInfo.IsTrimSupported) ? "TRIM" + " , " : string.Empty;
                allFeatureSupport += (diskInfo.IsVolatileWriteCachePresent) ? "VolatileWriteCache" + ", " : string.Empty;

                // Cuts the text at its last comma; with SMART and TRIM set, "S.M.A.R.T.  ,TRIM , "
                // becomes "S.M.A.R.T.  ,TRIM ".
                if (!allFeatureSupport.Trim().Equals(""))
                {
                    int position = allFeatureSupport.LastIndexOf(',');
                    if (position >= 0)
                    {
                        allFeatureSupport = allFeatureSupport.Substring(0, position);
                    }
                }
            }
            else
            {
                if (diskInfo.SerialAtaFeaturesSupported == 0)
                    return "";
                // Only positions 1 to 11 are read; each set position appends its name followed by
                // ", ".
                System.Collections.BitArray bit = CYSARIA.IA.DLL.Data.ReFormat.IntTobitArray(diskInfo.SerialAtaFeaturesSupported);

                if (bit[1] == true) allFeatureSupport += "Non-zero buffer offsets in DMA Setup FIS" + ", ";
                if (bit[2] == true) allFeatureSupport += "DMA Setup Auto-Activate optimization" + ", ";
                if (bit[3] == true) allFeatureSupport += "Initiating interface power management" + ", ";
                if (bit[4] == true) allFeatureSupport += "In-order data delivery" + ", ";
                if (bit[5] == true) allFeatureSupport += "Hardware Feature Contro" + ", ";
                if (bit[6] == true) allFeatureSupport += "Software settings preservation" + ", ";
                if (bit[7] == true) allFeatureSupport += "NCQ Autosense" + ", ";
                if (bit[8] == true) allFeatureSupport += "Device Sleep" + ", ";
                if (bit[9] == true) allFeatureSupport += "Hybrid Information" + ", ";
                if (bit[10] == true) allFeatureSupport += "Device Initiated Interface Power Management Software Settings Preservation" + ", ";
                if (bit[11] == true) allFeatureSupport += "Rebuild Assist" + ", ";
            }
            return allFeatureSupport;
        }


        private void UpdateUI()
        {
            var gView = this.DeviceInfo_ListView.View as GridView;

            // Splits the list width one quarter to three quarters between the key and value
            // columns; a width of 400 gives 100 and 300.
            gView.Columns[0].Width = DeviceInfo_ListView.Width / 4 * 1;
            gView.Columns[1].Width = DeviceInfo_ListView.Width / 4 * 3;
            // Clearing first keeps rows from an earlier Loaded event from being added twice.
            DeviceInfo_ListView.Items.Clear();


            DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Serial number", Value = Disk_SN  });
            DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Firmware", Value = Disk_FW  });
            DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Model Name", Value = Disk_Model });
            DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Model Type", Value = Disk_ModelType });
            DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Interface Type", Value = Disk_InterfaceType });

            // The Dimension row is added only for NVMe drives, matched either by type name or by
            // flagNVMe.
            if (deviceType.Equals("NVMe") || diskInfo.flagNVMe)
                DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Dimension", Value = Disk_Dimension });

            // 以逗號分開各項功能
            string[] Disk_FeaturesSupport_List = Disk_FeaturesSupport.Trim().Split(',');
            bool First_check = true;
            // Only the first piece gets the "Features Support" key, and later pieces get an empty
            // key so they read as continuation rows. An empty feature string still splits into one
            // empty piece, giving a single key row with no value.
            for (int i = 0; i < Disk_FeaturesSupport_List.Count(); i++)
            {
                string finalValue = Disk_FeaturesSupport_List[i].Trim();
                if (First_check)
                {
                    First_check = false;
                    DeviceInfo_ListView.Items.Add(new MyItem() { Key = "Features Support", Value = finalValue });
                }
                else
                {
                    DeviceInfo_ListView.Items.Add(new MyItem() { Key = "", Value = finalValue });
                }
            }
        }

        /// <summary>
        /// Row data for one key/value line of the list.
        /// </summary>
        private class MyItem
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }
}
