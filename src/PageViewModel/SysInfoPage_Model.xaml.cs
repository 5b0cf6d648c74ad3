/*
 * Collects the machine's operating system, processor, memory, graphics and baseboard details and
 * shows them as label/value rows in a two-column list view. On page load, GetSystemInfoData runs
 * each collector in a fixed order, and then UpdateUI reads the results. Each collector writes its
 * result into one of the string fields, so the fields are the only link between collection and
 * display. Most collectors query WMI classes through ManagementObjectSearcher, and the processor
 * name comes from the registry. A failed lookup is caught and its field set to "unknow" rather
 * than stopping the page.
 */
using A_SSDTOOL.SharingTool;
using CYSARIA.IA.DLL.IO;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Management;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using TaskDialogInterop;
using System.ComponentModel;

namespace A_SSDTOOL.PageViewModel
{
    public partial class SysInfoPage_Model : Page
    {
        /// <summary>
        /// Collector results waiting to be displayed; each starts empty, so a collector that finds
        /// nothing leaves an empty cell in the list.
        /// </summary>
        String SystemVersion = "";
        String BIOS = "";
        String CPU = "";
        String RAM = "";
        String GPU = "";
        String Motherboard_Full = "";
        String Motherboard_Company = "";
        String Motherboard_Product = "";

        public SysInfoPage_Model()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Collection must finish before UpdateUI, which only copies whatever is in the fields
            // at that moment.
            GetSystemInfoData();
            UpdateUI();
        }

        private void GetSystemInfoData()
        {
            GetOperatingSystemInfo();
            GetProcessorInfo();
            // GetRAM must run before GetRAM_Info, because GetRAM sets RAM to the installed total
            // and GetRAM_Info appends the usable amount to it, giving for example "16.0 GB (15.9
            // GB usable)".
            GetRAM();
            GetRAM_Info();
            GetMotherboard_Info();
            GetGPU_Info();
        }

        /// <summary>
        /// Multiple Win32_OperatingSystem instances would leave the last non-null caption and
        /// architecture.
        /// </summary>
        private void GetOperatingSystemInfo()
        {
            Console.WriteLine("Displaying operating system info....\n");
            try
            {
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");

                string caption = "";
                string architecture = "";

                foreach (ManagementObject obj in objSearcher.Get())
                {
                    if (obj["Caption"] != null)
                    {
                        caption = obj["Caption"].ToString();
                    }
                    if (obj["OSArchitecture"] != null)
                    {
                        architecture = obj["OSArchitecture"].ToString();
                    }
                }

                // With both values found this reads as caption, a space, then architecture; if
                // neither property is present the result is a single space.
                String ver = string.Format("{0} {1}", caption, architecture);
                SystemVersion = ver;
                Console.WriteLine("組合完的系統版本 = " + ver);
            }
            catch (Exception)
            {
                SystemVersion = "unknow";
            }
        }

        private void GetProcessorInfo()
        {

            Console.WriteLine("\n\nDisplaying Processor Name....");
            try
            {
                using RegistryKey processor_name = Registry.LocalMachine.OpenSubKey(@"Hardware\Description\System\CentralProcessor\0", RegistryKeyPermissionCheck.ReadSubTree);   //This registry entry contains entry for processor info.  

                string temp = "";
                // A missing key or value leaves CPU as an empty string rather than "unknow"; only
                // an exception produces "unknow".
                if (processor_name != null)
                {
                    if (processor_name.GetValue("ProcessorNameString") != null)
                    {
                        temp = processor_name.GetValue("ProcessorNameString").ToString();
                    }
                }
                CPU = temp;
                Console.WriteLine("CPU : " + CPU);
            }
            catch (Exception)
            {
                CPU = "unknow";
            }

        }

        private void GetRAM_Info()
        {
            Console.WriteLine("\n\nDisplaying RAM Size....");

            try
            {
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("select * from Win32_ComputerSystem");

                String temp = "";
                foreach (ManagementObject obj in objSearcher.Get())
                {
                    if (obj["TotalPhysicalMemory"] != null)
                    {
                        temp = obj["TotalPhysicalMemory"].ToString();
                    }
                }

                // If no instance reported TotalPhysicalMemory, temp is still "" and ulong.Parse
                // throws, so the catch replaces RAM, including the installed total GetRAM set,
                // with "unknow".
                double gb_RAM = ulong.Parse(temp);
                gb_RAM = gb_RAM / Math.Pow(1024, 3);

                // Appends rather than assigns, e.g. 17071734784 bytes / 1024^3 ≈ 15.9 gives "
                // (15.9 GB usable)" after GetRAM's text.
                RAM += " (" + string.Format("{0} GB", gb_RAM.ToString("#0.0")) + " usable)";
                Console.WriteLine("TotalPhysicalMemory = {0}", RAM);
            }
            catch (Exception)
            {
                RAM = "unknow";
            }
        }


        private void GetRAM()
        {
            Console.WriteLine("\n\nDisplaying RAM Size....");
            try
            {
                double total_RAM_Capacity = 0;
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("select * from Win32_PhysicalMemory");
                // Sums the Capacity of every memory module, e.g. two modules of 8589934592 bytes
                // give 17179869184, which divided by 1024^3 is "16.0 GB".
                foreach (ManagementObject obj in objSearcher.Get())
                {
                    if (obj["Capacity"] != null)
                    {
                        total_RAM_Capacity += obj["Capacity"] == null ? 0 : double.Parse(obj["Capacity"].ToString());
                    }
                }

                // With no module capacities reported, RAM is left untouched, so GetRAM_Info's
                // appended text stands alone in the row.
                if (total_RAM_Capacity == 0)
                {
                    return;
                }

                total_RAM_Capacity = total_RAM_Capacity / Math.Pow(1024, 3);
                RAM = string.Format("{0} GB", total_RAM_Capacity.ToString("#0.0"));
                Console.WriteLine("TotalPhysicalMemory = {0}", RAM);
            }
            catch (Exception)
            {
                RAM = "unknow";
            }
        }

        /// <summary>
        /// Only the last baseboard's non-null Manufacturer and Product survive the loop. On failure
        /// the motherboard rows show "unknow".
        /// </summary>
        private void GetMotherboard_Info()
        {
            Console.WriteLine("\n\nDisplaying BIOS Name....");

            try
            {
                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("select * from Win32_BaseBoard ");

                string manufacturer = "";
                string product = "";

                foreach (ManagementObject obj in objSearcher.Get())
                {
                    if (obj["Manufacturer"] != null)
                    {
                        manufacturer = obj["Manufacturer"].ToString();
                        Motherboard_Company = manufacturer;
                    }
                    if (obj["Product"] != null)
                    {
                        product = obj["Product"].ToString();
                        Motherboard_Product = product;
                    }
                }

                String ver = string.Format("{0} {1}", manufacturer, product);

                Motherboard_Full = ver;
                Console.WriteLine("Motherboard : " + ver);
            }
            catch (Exception)
            {
                BIOS = "unknow";
                Motherboard_Company = "unknow";
                Motherboard_Product = "unknow";
            }
        }

        /// <summary>
        /// 獲取指定網路連線類型的IP位址
        /// </summary>
        private string GetLocalIPv4(NetworkInterfaceType _type)
        {
            // Returns "" when no interface of the requested type is up or none has an IPv4
            // address.
            string output = "";

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())//索引網卡

            {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)//查詢網卡的連線型別和網路狀態    

                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)//索引網卡的多個單播組器地位址(一個網絡卡可以有多個IP地址)    
                    {
                        if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)//查詢IPv4的地址    

                        {
                            // Each match overwrites the previous one, so the result is the last
                            // IPv4 address of the last matching interface enumerated.
                            output = ip.Address.ToString();
                        }
                    }
                }
            }

            return output;
        }

        private void GetGPU_Info()
        {
            // A controller with no Description is skipped; a WMI failure shows "unknow".
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", @"SELECT * FROM Win32_VideoController");
                String str = "";
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Description"] == null) continue;
                    // Multiple adapters are joined with " / ", e.g. two controllers give "first /
                    // second"; with none found GPU becomes "".
                    if (str.Length == 0)
                    {
                        str += queryObj["Description"].ToString();
                    }
                    else
                    {
                        str += string.Format(" / {0}", queryObj["Description"].ToString());
                    }
                }
                GPU = str;
                Console.WriteLine("GPU : " + str);
            }
            catch (Exception)
            {
                GPU = "unknow";
            }
        }

        private void UpdateUI()
        {
            GridView gridView = (GridView)SysInfo_ListView.View;
            // Splits the list's width one third to the key column and two thirds to the value
            // column, e.g. a width of 600 gives 200 and 400.
            gridView.Columns[0].Width = (SysInfo_ListView.Width / 3) * 1;
            gridView.Columns[1].Width = (SysInfo_ListView.Width / 3) * 2;

            // Clearing first means a repeated load replaces the rows instead of appending a second
            // set.
            SysInfo_ListView.Items.Clear();
            SysInfo_ListView.Items.Add(new MyItem() { Key = "Computer Name", Value = Environment.MachineName });
            SysInfo_ListView.Items.Add(new MyItem() { Key = "Operating System", Value = SystemVersion });
            SysInfo_ListView.Items.Add(new MyItem() { Key = "CPU", Value = CPU });
            SysInfo_ListView.Items.Add(new MyItem() { Key = "RAM", Value = RAM });
            SysInfo_ListView.Items.Add(new MyItem() { Key = "Graphics", Value = GPU });
            SysInfo_ListView.Items.Add(new MyItem() { Key = "Motherboard Company", Value = Motherboard_Company });
            SysInfo_ListView.Items.Add(new MyItem() { Key = "Motherboard Product", Value = Motherboard_Product });
        }

        /// <summary>
        /// Row object for the list view: Key holds the label text, Value the collected string.
        /// </summary>
        private class MyItem
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
    }
}
