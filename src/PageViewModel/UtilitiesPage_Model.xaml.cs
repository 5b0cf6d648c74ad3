/*
 * Drives a per-disk utilities page that offers a security erase and a text log export for the disk
 * passed in. The constructor stores the disk, decides from the stored tool drive, the frozen flag
 * and the device type whether the erase button is enabled, and creates the DtaOS instance the
 * erase uses. Page_Loaded attaches the button handlers and rewrites the disk's power-on and write
 * counters from its SMART attributes, which the log export later reads back. Both button actions
 * first call ShowProcessGif(true), which detaches the handlers so nothing re-enters while busy,
 * and must end with ShowProcessGif(false) to reattach them. The erase itself runs on a
 * BackgroundWorker, and the log is built on the UI thread and saved through a file dialog.
 */
using A_SSDTOOL.SharingTool;
using CYSARIA.IA.DLL.Data;
using CYSARIA.IA.DLL.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using A_SSDTOOL.Protocol;
using TaskDialogInterop;
using System.Management;
using System.ComponentModel;
using System.Windows.Threading;

namespace A_SSDTOOL.PageViewModel
{
    /// <summary>
    /// Interaction logic for UtilitiesPage_Model.xaml
    /// </summary>
    public partial class UtilitiesPage_Model : Page
    {
        /// <summary>
        /// Physical drive index of the disk; -1 until the constructor receives a disk, and both
        /// click handlers return immediately while it is negative.
        /// </summary>
        int current_selectIndex = -1;
        DtaOS dta;
        String deviceType = "";

        DiskInformation diskInfo;

        public UtilitiesPage_Model(DiskInformation diskinfo)
        {
            InitializeComponent();

            // Holds a value such as "C:", matched against the upper-cased tool drive string below.
            string os_drive = Environment.GetEnvironmentVariable("SystemDrive");

            // With no disk, the index stays -1 and dta stays null, so the page shows but neither
            // button does anything.
            if (diskinfo == null)
            {
                return;
            }

            diskInfo = diskinfo;
            current_selectIndex = diskinfo.PhyDriveIndex;
            deviceType = diskinfo.deviceType;

            AlertMsg.Text = "";
            object selectedDrive = Application.Current.Properties["SSDTOOL_DRIVE"];
            // Returning here skips all button styling and leaves dta null.
            if (selectedDrive == null)
            {
                return;
            }

            // Erase is disabled when the stored tool drive string contains the Windows drive letter,
            // or when the drive reports security frozen. Frozen takes precedence in the alert
            // text.
            if (selectedDrive.ToString().ToUpper().Contains(os_drive) || diskinfo.SecurityFrozen)
            {
                ImageBrush secureErase_brush = new ImageBrush();
                secureErase_brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(
                new Uri("ImageResource/utilities_btn_03.png", UriKind.Relative));
                Erase_Button.Background = secureErase_brush;
                Erase_Button.IsEnabled = false;
                securityFrozen.Visibility = Visibility.Visible;
                if (diskinfo.SecurityFrozen)
                {
                    AlertMsg.Text = "Security Frozen";
                }
                else
                {
                    AlertMsg.Text = "System Drive";
                }
            }
            else
            {               
                ImageBrush secureErase_brush = new ImageBrush();
                // Neither NVMe nor RAID disks can take the erase, so the button is greyed with the
                // same image as the frozen and system-drive cases and "Not Supported" shown.
                if (deviceType.Equals("NVMe") || deviceType.Equals("RAID"))
                {
                    secureErase_brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(
                                        new Uri("ImageResource/utilities_btn_03.png", UriKind.Relative));
                    Erase_Button.Background = secureErase_brush;
                    Erase_Button.IsEnabled = false;
                    securityFrozen.Visibility = Visibility.Visible;
                    AlertMsg.Text = "Not Supported";
                }
                else
                {
                    secureErase_brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(
                        new Uri("ImageResource/utilities_btn_01.png", UriKind.Relative));
                    Erase_Button.Background = secureErase_brush;
                    Erase_Button.IsEnabled = true;
                    securityFrozen.Visibility = Visibility.Collapsed;
                }

            }
            dta = new DtaOS();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Erase_Button.Click += Erase_Button_Click;
            LogOutput_Button.Click += LogOutput_Button_Click;
            InitalDefaultValue();
        }

        private void InitalDefaultValue()
        {
            // Without SMART data the counters on diskInfo keep whatever values they already had.
            if (diskInfo == null || diskInfo.smartInfos == null)
            {
                return;
            }

            // Results are written back into diskInfo, where GenerateDeviceLogInfo later reads
            // PowerOnHours, PowerOnCount and NandWritesCount; device types that match neither
            // branch, such as RAID, leave them unchanged.
            foreach (SmartAttribute item in diskInfo.smartInfos)
            {
                // Padding to three digits and parsing back does not change the number, so every
                // comparison below is on the plain attribute ID.
                string id = item.Id.ToString().PadLeft(3, '0');

                // The flagNVMe check sends any disk flagged NVMe here even when deviceType says
                // otherwise.
                if (deviceType == "NVMe" || diskInfo.flagNVMe) //NVMe
                {
                    //Host_Sectors_Written(NVMe)
                    if (int.Parse(id) == 0x09)
                    {
                        // GetBytesValue returns an int: it is read as unsigned, so counters from
                        // 2^31 on do not turn negative and overflow the conversion.
                        double val = (uint)ReFormat.GetBytesValue(item.RawValue, 0, 6, false);
                        diskInfo.NandWritesCount = Convert.ToUInt64(val);
                    }


                    //Power on_Count(NVMe)
                    if (int.Parse(id) == 0x0B)
                    {
                        double val = (uint)ReFormat.GetBytesValue(item.RawValue, 0, 6, false);
                        diskInfo.PowerOnCount = Convert.ToUInt32(val);
                    }


                    //Power on_Time(NVMe)
                    if (int.Parse(id) == 0x0C)
                    {
                        double val = (uint)ReFormat.GetBytesValue(item.RawValue, 0, 6, false);
                        diskInfo.PowerOnHours = Convert.ToUInt32(val);
                    }


                }
                else if (deviceType == "ATA" || deviceType == "USB" && !diskInfo.flagNVMe)
                {

                    //Power on_Hours(ATA/USB)
                    if (int.Parse(id) == 0x09)
                    {
                        double val = (uint)ReFormat.GetBytesValue(item.RawValue, 0, 6, false);
                        diskInfo.PowerOnHours = Convert.ToUInt32(val);
                    }

                    //Power on_Count(ATA/USB)
                    if (int.Parse(id) == 0x0C)
                    {
                        double val = (uint)ReFormat.GetBytesValue(item.RawValue, 0, 6, false);
                        diskInfo.PowerOnCount = Convert.ToUInt32(val);
                    }

                    //Host_Writes(ATA/USB)
                    if (int.Parse(id) == 0xF1)
                    {
                        double val = (uint)ReFormat.GetBytesValue(item.RawValue, 0, 6, false);
                        diskInfo.NandWritesCount = Convert.ToUInt64(val);
                    }
                }
            }
        }

        private void Erase_Button_Click(object sender, RoutedEventArgs e)
        {
            // Both IDs are captured by the worker lambda, which fills them on the background
            // thread.
            string original_deviceID = "";
            string after_deviceID = "";

            if (current_selectIndex < 0)
            {
                return;
            }

            // Checked again here even though the constructor disables the button for NVMe, so the
            // handler refuses on its own.
            if (deviceType.Equals("NVMe"))
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    Title = "Security Erase",
                    MainInstruction = " NVMe does not support Security Erase",
                    
                    CustomButtons = new string[] { "&OK" },
                    MainIcon = VistaTaskDialogIcon.Error,
                    AllowDialogCancellation = true
                });
                return;
            }

            if (!SharingTool.SharingTool_API.IsAdministrator())
            {
                TaskDialog.Show(new TaskDialogOptions
                {
                    Title = "Security Erase",
                    MainInstruction = "'Security Erase' need Administrator",
                    CustomButtons = new string[] { "&OK" },
                    MainIcon = VistaTaskDialogIcon.Error,
                    AllowDialogCancellation = true
                });
                return;
            }


            // Showing the busy indicator detaches the handlers; every exit path after this point
            // must call ShowProcessGif(false) to bring the buttons back.
            this.ShowProcessGif(true);

            // Queued at idle priority so the busy indicator can render before the modal
            // confirmation dialog blocks the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {


                bool frozen = diskInfo.SecurityFrozen;

                if (!frozen)
                {
                    TaskDialogResult result = TaskDialog.Show(new TaskDialogOptions
                    {
                        Title = "Security Erase",
                        MainInstruction = "Are you sure you want to erase all data?",
                        Content = "*This process cannot be recovered.",             
              
                        CustomButtons = new string[] { "&Erase", "&Cancel" },
                        MainIcon = VistaTaskDialogIcon.Warning,
                        AllowDialogCancellation = true
                    });

                    // Only custom button 0 ("&Erase") proceeds; "&Cancel" (index 1) or closing the
                    // dialog any other way cancels.
                    if (result.Result != TaskDialogSimpleResult.Custom || result.CustomButtonResult == 1)
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                        {
                            ShowProcessGif(false);
                        }));

                        return;
                    }

                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += (o, ea) =>
                    {

                        DateTime time_start = DateTime.Now;
                        // The device ID is read before the erase so a change can be detected
                        // afterwards.
                        original_deviceID = DiskPart.Get_SystemDeviceID(current_selectIndex);

                        int val = dta.secureErase(diskInfo);

                        // Polls in 500 ms steps until the Seconds part of the elapsed time reaches
                        // 3, giving the device time before its ID is read again.
                        while (true)
                        {
                            if ((DateTime.Now - time_start).Seconds >= 3)
                            {
                                break;
                            }
                            Thread.Sleep(500);
                        }

                        if (val == 1)
                        {
                            after_deviceID = DiskPart.Get_SystemDeviceID(current_selectIndex);
                            int _id = 0;
                            // When the original ID does not parse as an integer, or parses to a
                            // non-zero value, an unchanged ID downgrades success to failure; e.g.
                            // "3" before and "3" after gives 0, while an original "0" skips the
                            // comparison and keeps 1.
                            if (!int.TryParse(original_deviceID, out _id) || _id != 0)
                            {
                                if (original_deviceID == after_deviceID)
                                {
                                    val = 0;
                                }
                            }

                        }
                        ea.Result = val;
                    };

                    // Runs on the UI thread, so the dialogs and gif reset are safe here; ea.Result
                    // is an int set by DoWork, and is not read when DoWork threw (ea.Error), which
                    // counts as a failed erase.
                    worker.RunWorkerCompleted += (o, ea) =>
                    {
                        if (ea.Error == null && (int)ea.Result == 1)
                        {
                            TaskDialog.Show(new TaskDialogOptions
                            {
                                Title = "Security Erase",
                                MainInstruction = "Security erase success.",
                                Content = "Please turn off the device and restart it.",
                                CustomButtons = new string[] { "&Ok" },
                                MainIcon = VistaTaskDialogIcon.Information,
                                AllowDialogCancellation = true
                            });
                        }
                        else
                        {
                            TaskDialog.Show(new TaskDialogOptions
                            {
                                Title = "Security Erase",
                                MainInstruction = "Security erase fail.",
                                CustomButtons = new string[] { "&Ok" },
                                MainIcon = VistaTaskDialogIcon.Error,
                                AllowDialogCancellation = true
                            });
                        }
                        ShowProcessGif(false);
                    };

                    worker.RunWorkerAsync();
                }
                else
                {
                    TaskDialog.Show(new TaskDialogOptions
                    {
                        Title = "Security Erase",
                        MainInstruction = "Security frozen",
                        Content = "Please re-plug the power and reboot it again. Different OS behavior might be differ.",
                        CustomButtons = new string[] { "&Ok" },
                        MainIcon = VistaTaskDialogIcon.Error,
                        AllowDialogCancellation = true
                    });
                    // The frozen path never starts the worker, so the busy indicator is cleared
                    // here instead.
                    Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                    {
                        ShowProcessGif(false);
                    }));
                }

            }));

        }


        private void LogOutput_Button_Click(object sender, RoutedEventArgs e)
        {
            if (current_selectIndex < 0)
            {
                return;
            }

            this.ShowProcessGif(true);

            // The first idle post lets the busy indicator appear before the log is built on the UI
            // thread; the nested post hides it only after the save dialog has closed.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
            {
                GenerateDeviceLogInfo();
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                {

                    this.ShowProcessGif(false);
                }));
            }));
        }

        /// <summary>
        /// Show and hide calls must alternate: each false call adds the handlers again, so two in a
        /// row would make one click run a handler twice.
        /// </summary>
        private void ShowProcessGif(bool isShow)
        {
            if (isShow)
            {
                Erase_Button.Click -= Erase_Button_Click;
                LogOutput_Button.Click -= LogOutput_Button_Click;
                ProcessGif.Visibility = Visibility.Visible;
            }
            else
            {
                Erase_Button.Click += Erase_Button_Click;
                LogOutput_Button.Click += LogOutput_Button_Click;
                ProcessGif.Visibility = Visibility.Collapsed;
            }
        }

        private void GenerateDeviceLogInfo()
        {
            string _logStr = "";
            // Queries WMI on every export, so the OS line reflects the moment of saving.
            string os_name = GetOperatingSystemInfo();
            string current_time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            string modelName = "";
            string firmwareRev = "";
            string serialNumber = "";
            string diskSize = "";
            string model_type = "";
            string interface_type = "";
            string dimension = "";
            string powerUpTime = "";
            string nand_countD = "";
            uint powerHours = 0;
            string ph_str = "";
            uint ph_count = 0;
            ulong nand_count = 0;
            string nand_str = "";
            string temperature_str = "";
            uint health = 0;
            string health_str = "";
            string smartColumns = "";
            String featureSupport = "";
            string driveLetters = "";

            modelName = diskInfo.modelName;
            firmwareRev = diskInfo.firmwareRevision;
            serialNumber = diskInfo.serialNumber.Equals("") ? diskInfo.SerialNumberWmi : diskInfo.serialNumber;
            diskSize = diskInfo.DiskSizeWmi.ToString();


            model_type = diskInfo.ModelType;
            interface_type = diskInfo.InterfaceType;
            dimension = diskInfo.Dimension;
            powerHours = diskInfo.PowerOnHours;
            ph_count = diskInfo.PowerOnCount;
            nand_count = diskInfo.NandWritesCount;
            var valTempC= diskInfo.TemperatureC;
            health = diskInfo.Health;
            featureSupport = DtaOS.GetFeatureSupport(diskInfo);           
            driveLetters = GetDriveLetters(diskInfo);

            // This replaces the DiskSizeWmi text assigned above, so the log's Disk Size row shows
            // TotalDiskSize.
            diskSize = diskInfo.TotalDiskSize;
            powerUpTime = string.Format("{0} Hours", powerHours);
            ph_str = string.Format("{0} Count", ph_count);
            nand_str = string.Format("{0} Count", nand_count);
            var valTempF = diskInfo.TemperatureF;
            // Produces text such as "35 C  (95 F)" from the disk's two temperature properties.
            temperature_str = string.Format("{0} C  ({1} F)", valTempC, valTempF);
            health_str = string.Format("{0} %", health);


            // Without SMART data no log is written and no save dialog appears.
            if (diskInfo.smartInfos == null)
            {
                return;
            }

            //logSMART
            if (deviceType.Equals("NVMe") || diskInfo.flagNVMe)
            {
                nand_countD = "NAND Writes Count";

                smartColumns = string.Format("{0, 3}  {1, 12}    {2, -42}", "ID", "RawValues(6)", "Attribute Name") + Environment.NewLine;
                foreach (SmartAttribute item in diskInfo.smartInfos)
                {
                    string id = item.Id.ToString();
                    string sAttr_name = item.AttributeName;
                    string raw_values = SharingTool.SharingTool_API.LittleEndianToHexString(item.RawValue);
                    // Hex strings of up to 14 characters are zero-padded on the left to 14, e.g.
                    // "1A2B" becomes "00000000001A2B"; longer ones keep only what follows the
                    // first 18 characters.
                    if (raw_values.Length <= 14)
                    {
                        raw_values = raw_values.PadLeft(14, '0');
                    }
                    else
                    {
                        raw_values = raw_values.Substring(18, raw_values.Length - 18);
                    }

                    smartColumns += string.Format("{0, 3} {1, 12}    {2, -42}", id, raw_values, sAttr_name) + Environment.NewLine;
                }
            }
            else
            {
                nand_countD = "Host Writes Count";

                // The ATA/USB table has extra current, worst and threshold columns that the NVMe
                // table lacks.
                smartColumns = string.Format("{0, 3} {1, 3} {2, 3} {3, 3} {4, 12}    {5, -42}", "ID", "Cur", "Wor", "Thr", "RawValues(6)", "Attribute Name") + Environment.NewLine;
                foreach (SmartAttribute ss in diskInfo.smartInfos)
                {
                    string _id = ss.Id.ToString().PadLeft(3, '0');
                    string attr_name = ss.AttributeName;
                    byte cur = ss.CurrentValue;
                    byte wor = ss.WorstValue;
                    byte thr = ss.ThresHold;
                    string raw_value = SharingTool.SharingTool_API.LittleEndianToHexString(ss.RawValue);

                    smartColumns += string.Format("{0, 3} {1, 3} {2, 3} {3, 3} {4, 12}    {5, -42}", _id, cur, wor, thr, raw_value, attr_name) + Environment.NewLine;
                }
            }

            // Every row right-aligns its label in a fixed width, so the colons line up, e.g. "{0,
            // 18}" pads "Model" with 13 leading spaces.
            _logStr += "----------------------------------------------------------------------------" + Environment.NewLine;
            _logStr += string.Format("{0, 6}  : {1}", "OS", os_name) + Environment.NewLine;
            _logStr += string.Format("{0, 6}  : {1}", "Date", current_time) + Environment.NewLine;
            _logStr += "----------------------------------------------------------------------------" + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Model", modelName) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Firmware", firmwareRev) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Serial Number", serialNumber) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Disk Size", diskSize) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Model Type", model_type) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Interface Type", interface_type) + Environment.NewLine;
            if (!string.IsNullOrEmpty(dimension))
            {
                _logStr += string.Format("{0, 18}  : {1}", "Dimension", dimension) + Environment.NewLine;
            }
            _logStr += string.Format("{0, 18}  : {1}", "Power On Hours", powerUpTime) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Power On Count", ph_str) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", nand_countD, nand_str) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Temperature", temperature_str) + Environment.NewLine;
            _logStr += string.Format("{0, 18}  : {1}", "Health", health_str) + Environment.NewLine;
            // Adds nothing when the feature string has no non-empty entries.
            _logStr += GetFeatureSupportLogString(featureSupport);
            _logStr += string.Format("{0, 18}  : {1}", "Drive Letter", driveLetters) + Environment.NewLine;
            _logStr += "-- S.M.A.R.T ---------------------------------------------------------------" + Environment.NewLine;
            _logStr += smartColumns;
            _logStr += "----------------------------------------------------------------------------" + Environment.NewLine;

            //log檔名稱組合
            string logFileName = "";
            // A null serial number makes Replace throw, and the catch falls back to an empty name,
            // giving a file name that starts with "_".
            try
            {
                logFileName = diskInfo.serialNumber;
                // Removes embedded "\0" characters, since Trim leaves them in place.
                logFileName = logFileName.Replace("\0", ""); //機型為NVMe會帶有\0，使用.Trim無法去除
            }
            catch (Exception)
            {
                logFileName = "";
            }
            string logFolder = SharingTool_API.GetRootPath() + @"Log";
            string _log = "{0}_{1}";
            // Gives a default name such as "ABC123_" followed by the current time in yyyy-MM-dd
            // HH-mm-ss form; the dashes avoid characters that are not allowed in file names.
            string defaultFileName = string.Format(_log, logFileName.Trim(), DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss"));

            try
            {
                // The Log folder under the application root is created first so the dialog can
                // open in it.
                SharingTool_API.CreateFolder(logFolder);             

                 Microsoft.Win32.SaveFileDialog logfile = new Microsoft.Win32.SaveFileDialog();
                 logfile.FileName = defaultFileName;
                 logfile.DefaultExt = ".txt"; // Default file extension
                 logfile.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension
                 logfile.InitialDirectory = logFolder;
                 Nullable<bool> result = logfile.ShowDialog();
                 // ShowDialog returns null or false when the user cancels, and GetValueOrDefault
                 // turns both into false, so nothing is written.
                 if (result.GetValueOrDefault())
                 {
                     var logFilefullName = logfile.FileName;
                     SharingTool_API.WriteAllText(logFilefullName, _logStr);
                 }
                 else
                 {
                     Console.WriteLine("使用者放棄存檔");
                 }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                MessageBox.Show(e.Message, "Save log");
            }
        }

        private string GetOperatingSystemInfo()
        {
            string local_osInfo = "";


            try
            {
                using ManagementObjectSearcher objSearcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
                using ManagementObjectCollection results = objSearcher.Get();

                string caption = "";
                string architecture = "";

                // When several instances are returned, the last non-null caption and architecture
                // win; any WMI error yields "unknow".
                foreach (ManagementObject obj in results)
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

                String ver = string.Format("{0} {1}", caption, architecture);
                local_osInfo = ver;
                Console.WriteLine("組合完的系統版本 = " + ver);
            }
            catch (Exception)
            {
                local_osInfo = "unknow";
            }

            return local_osInfo;
        }

        private string GetFeatureSupportLogString(string disk_FeaturesSupport)
        {
            string local_content = "";
            // A string such as "A, B, C" splits into "A", " B" and " C": the first non-empty entry
            // gets the "Features Support" label and later ones go on indented lines under it.
            string[] features = disk_FeaturesSupport.Trim().Split(',');
            bool labelShown = false;
            for (int _i = 0; _i < features.Length; _i++)
            {
                // Whitespace-only entries are not empty, so they still produce a line.
                if (!string.IsNullOrEmpty(features[_i]))
                {
                    if (!labelShown)
                    {
                        // The first entry is written untrimmed, unlike the later entries, which
                        // are trimmed.
                        local_content += string.Format("{0, 18}  : {1}", "Features Support", features[_i]) + Environment.NewLine;
                        labelShown = true;
                    }
                    else
                    {
                        local_content += string.Format("{0, 18}    {1}", "", features[_i].Trim()) + Environment.NewLine;
                    }
                }
            }
            return local_content;
        }

        private string GetDriveLetters(DiskInformation diskInfo)
        {
            string output = "";
            if (diskInfo == null) { return ""; }
            if (diskInfo.Partitions != null && diskInfo.Partitions.Count > 0)
            {
                for (int i = 0; i < diskInfo.Partitions.Count; i++)
                {
                    // DriveName values are joined with no separator, so two partitions give both
                    // names back to back on one line.
                    output += diskInfo.Partitions[i].DriveName;
                }
            }
            return output;
        }

    }
}
