/*
 * Shows a disk's capacity, temperature and remaining life. On page load, WMI byte counts are
 * converted to decimal gigabytes and drawn as a two-slice pie chart and three bars. For non-RAID
 * drives, SMART data is then fetched into the DiskInformation. For CYSARIA products and NVMe
 * drives, every SMART attribute goes through GetTemperature and GetLifeSpan, which pick their
 * attribute by id, store it in Temperature_Value or Health_Value, and refresh the display after
 * each attribute. Temperature and health are also written back into the DiskInformation object the
 * page was given.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace A_SSDTOOL.PageViewModel
{
    /// <summary>
    /// Interaction logic for OverViewPage_Model.xaml
    /// </summary>
    public partial class OverViewPage_Model : Page
    {
        private Protocol.DtaOS dta;
        private Protocol.DiskInformation diskInfo;
        private int current_selectIndex = -1;
        private string deviceType = "";

        /// <summary>
        /// Remaining life in percent; if attributes are read but none matches, it stays 0, so the
        /// page shows 0% and the red light.
        /// </summary>
        private uint Health_Value = 0;
        /// <summary>
        /// Value handed to UpdateUI_Temperature; it is redrawn after every attribute, so the shown
        /// reading is whatever was last stored.
        /// </summary>
        private int Temperature_Value = 0;
        /// <summary>
        /// Capacities in decimal gigabytes (bytes divided by 1000 three times), set by
        /// UpdateUICapacity.
        /// </summary>
        private double TotalCapacity_Value = 0;
        private double UsedCapacity_Value = 0;
        private double Available_Value = 0;


        public OverViewPage_Model(Protocol.DiskInformation diskinfo)
        {
            InitializeComponent();
            if (diskinfo == null) return;

            this.diskInfo = diskinfo;
            current_selectIndex = diskinfo.PhyDriveIndex;
            deviceType = diskinfo.deviceType;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Label colors are set before the null check, so they apply even when no disk data is
            // shown.
            Life_progLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue);

            Total_progLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue);
            Used_progLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue);
            Available_progLabel.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Blue);
            if (diskInfo == null) return;
            // dta must exist before InitialDefaultView calls GetSmartInfo.
            dta = new Protocol.DtaOS();
            InitialDefaultView();
        }

        private void InitialDefaultView()
        {
            // Capacity uses WMI values only, so it is drawn even when the SMART part below returns
            // early.
            UpdateUICapacity();

            // RAID devices skip the SMART read, and diskInfo is passed by ref, so the call can
            // replace the field's reference. A successful read with no attribute list marks SMART
            // unsupported and returns before temperature and life are read.
            if ((!diskInfo.deviceType.Equals("RAID"))&&(dta.GetSmartInfo(ref diskInfo)))
            {
                if (diskInfo.smartInfos == null)
                {
                    diskInfo.IsSmartSupported = false;
                    return;
                }
                else
                    diskInfo.IsSmartSupported = true;
            }
                

            // Temperature and life are read only for CYSARIA products and NVMe drives. Other
            // drives keep the defaults.
            if (diskInfo.IsCysariaProduct || diskInfo.flagNVMe)
            {
                // This block is also reached when GetSmartInfo returned false or the device is
                // RAID, so the list is checked again here.
                if(diskInfo.smartInfos == null)
                {
                    diskInfo.IsSmartSupported = false;
                    return;
                }
                    
                // Each attribute goes through both readers; each reader stores values only for its
                // own ids but redraws its display every time.
                foreach (Protocol.SmartAttribute item in diskInfo.smartInfos)
                {
                    GetTemperature(item);
                    GetLifeSpan(item);
                }

                // Writes the final health back into the DiskInformation object held by the caller.
                diskInfo.Health = Health_Value;
            }
           
        }


        private void UpdateUICapacity()
        {
            double totalCapacity = diskInfo.DiskSizeWmi;
            double usedCapacity = diskInfo.TotalUsedCapacityWmi;
            // Free space is derived as size minus used; 500,000,000,000 total and 120,000,000,000
            // used give 380,000,000,000, shown as 500.0, 120.0 and 380.0 GB.
            double available = totalCapacity - usedCapacity;

            TotalCapacity_Value = totalCapacity / 1000 / 1000 / 1000;
            UsedCapacity_Value = usedCapacity / 1000 / 1000 / 1000;
            Available_Value = available / 1000 / 1000 / 1000;

            // 設定圓餅圖形資料
            SettingCapacity_Chart(totalCapacity, usedCapacity, available);

            // Bar lengths are percentages of the total: 380 of 500 GB gives 76, so the available
            // bar fills 76% of its track, while the total bar always gets 100.
            UpdateAvailable_Bar((this.Available_Value / TotalCapacity_Value) * 100, string.Format("{0} GB", Available_Value.ToString("#0.0")));
            UpdateUsed_Bar((this.UsedCapacity_Value / TotalCapacity_Value) * 100, string.Format("{0} GB", UsedCapacity_Value.ToString("#0.0")));
            UpdateTotal_Bar(100, string.Format("{0} GB", TotalCapacity_Value.ToString("#0.0")));
        }

        /// <summary>
        /// Computes used and free percentages and draws them as a two-point pie; the inputs are in
        /// bytes, but only their ratio matters.
        /// </summary>
        private void SettingCapacity_Chart(double totalCapacity, double usedCapacity, double available)
        {
            double UsedPer = 0;
            double AvailablePer = 0;

            // A full disk is shown as 100% used without dividing.
            if (available == 0)
            {
                AvailablePer = 0;
                UsedPer = 100;        
            }            
            else
            {
                // Both values are rounded to one decimal place by formatting and parsing. Free
                // space is then recomputed from the rounded values, so the two slices always sum
                // to 100.
                totalCapacity = Double.Parse(totalCapacity.ToString("#0.0"));
                usedCapacity = Double.Parse(usedCapacity.ToString("#0.0"));
                available = totalCapacity - usedCapacity;
                AvailablePer = (available / totalCapacity) * 100;
                UsedPer = (usedCapacity / totalCapacity) * 100;
            }
            // The x values are empty strings, so #VALX renders nothing and only the percentages
            // appear in the legend and labels.
            string[] xData = { "", ""
                             };
            double[] yData = { UsedPer, AvailablePer
                             };

            // The area and series are added under fixed names, and adding the same name again is
            // rejected, so those of an earlier load of this page are removed first.
            mainChart.ChartAreas.Clear();
            mainChart.Series.Clear();
            mainChart.ChartAreas.Add("ChartArea1");
            mainChart.Series.Add("Series1");
           

            // 圖表背景色
            mainChart.BackColor = System.Drawing.Color.FromArgb(255, 255, 255);

            ////////// 圖表本體樣式
            mainChart.ChartAreas["ChartArea1"].Area3DStyle.Enable3D = false;
            mainChart.ChartAreas[0].AxisX.Interval = 1;

            // 圓餅圖
            mainChart.Series["Series1"].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Pie;

            // 輸入資料     

            this.mainChart.Series["Series1"].Points.DataBindXY(xData, yData);
            this.mainChart.Series["Series1"].LegendText = "#VALX: [ #PERCENT{P1} ]";
            this.mainChart.Series["Series1"].Label = "#VALX\n#PERCENT{P1}";
            this.mainChart.Series["Series1"].Font = new System.Drawing.Font("Arial", 11.0f, System.Drawing.FontStyle.Bold);
            // When the two values differ, the largest and smallest are the two slices, so both
            // labels become white.
            this.mainChart.Series["Series1"].Points.FindMaxByValue().LabelForeColor = System.Drawing.Color.White;
            this.mainChart.Series["Series1"].Points.FindMinByValue().LabelForeColor = System.Drawing.Color.White;
            mainChart.Series["Series1"]["PieLabelStyle"] = "Inside";
            mainChart.Series["Series1"]["PieDrawingStyle"] = "Default";

            mainChart.ChartAreas["ChartArea1"].BackColor = System.Drawing.Color.FromArgb(255, 255, 255);

            
           
            // Point 0 is the used slice and point 1 the free slice, following the order of yData.
            this.mainChart.Series["Series1"].Points[0].Color = System.Drawing.Color.FromArgb(255, 130, 1);
            this.mainChart.Series["Series1"].Points[1].Color = System.Drawing.Color.FromArgb(0, 173, 239);
           

          
        }

        /// <summary>
        /// Pattern shared by the bar updaters: a value above 100 is reset to 0, then mapped onto
        /// 0–1, and the fill label is sized to that fraction of the bar width. For example, 76 on a
        /// 200-wide bar gives 152. The given text replaces the percentage caption unless it is
        /// null.
        /// </summary>
        private void UpdateAvailable_Bar(double value,string txt)
        {
            var min = 0d;
            var max = 100d;            
            var percentValue = value;
            if (percentValue > max) percentValue = min;
            var percent = (percentValue - min) / (max - min);
            Available_progBgLabel.Width = Available_Bar.Width * percent;
           
            if (txt != null)
                Available_progLabel.Content = txt;
            else
                Available_progLabel.Content = (percentValue.ToString() + "%");
        }

        /// <summary>
        /// Same scaling as UpdateAvailable_Bar, applied to the used bar.
        /// </summary>
        private void UpdateUsed_Bar(double value, string txt)
        {
            var min = 0d;
            var max = 100d;
            var percentValue = value;
            if (percentValue > max) percentValue = min;
            var percent = (percentValue - min) / (max - min);
            Used_progBgLabel.Width = Used_Bar.Width * percent;
            if (txt != null)
                Used_progLabel.Content = txt;
            else
                Used_progLabel.Content = (percentValue.ToString() + "%");
        }

        /// <summary>
        /// Same scaling again; UpdateUICapacity always passes 100, so this fill spans the whole
        /// bar.
        /// </summary>
        private void UpdateTotal_Bar(double value, string txt)
        {
            var min = 0d;
            var max = 100d;
            var percentValue = value;
            if (percentValue > max) percentValue = min;
            var percent = (percentValue - min) / (max - min);
            Total_progBgLabel.Width = Total_Bar.Width * percent;
            if (txt != null)
                Total_progLabel.Content = txt;
            else
                Total_progLabel.Content = (percentValue.ToString() + "%");
        }

        /// <summary>
        /// Picks the temperature attribute by id: 2 for NVMe and 194 for other drives. The id is
        /// padded to three digits and then parsed back, so the padding does not change the
        /// comparison.
        /// </summary>
        private void GetTemperature(Protocol.SmartAttribute item)
        {
            String Id = item.Id.ToString().PadLeft(3, '0');

            // 取得溫度
            if (deviceType == "NVMe" || diskInfo.flagNVMe)
            {
                if (int.Parse(Id) == 2)
                {
                    // The raw bytes are read as a little-endian number before conversion; for
                    // example, 313 gives 39.85, which Convert.ToInt32 rounds to 40.
                    double Temperature = CYSARIA.IA.DLL.Data.ReFormat.hexStrToInt(SharingTool.SharingTool_API.LittleEndianToHexString(item.RawValue));
                    Temperature = Temperature - 273.15;// 絕對溫度切換成攝氏
                    Temperature_Value = Convert.ToInt32(Temperature);
                }
            }
            else
            {
                if (int.Parse(Id) == 194)
                {
                    double Temperature = CYSARIA.IA.DLL.Data.ReFormat.GetBytesValue(item.RawValue, 0x0, 6, false);
                    Temperature_Value = Convert.ToInt32(Temperature);
                }
            }
            // Called for every attribute, matching or not, so the text boxes are refreshed on each
            // pass.
            UpdateUI_Temperature();
        }

        private void UpdateUI_Temperature()
        {
            
            // The Celsius figure comes from Temperature_Value through the CYSARIA GetByte helper
            // with index 3. Fahrenheit is derived as C × 1.8 + 32, so 40 gives 104.
            int Temperature_C = Convert.ToInt32(CYSARIA.IA.DLL.Data.ReFormat.GetByte(Temperature_Value, 3));
            int Temperature_F = (int)(Temperature_C * 1.8 + 32);
            this.TempValue_C_TextBox.Text = Temperature_C.ToString();
            this.TempValue_F_TextBox.Text = Temperature_F.ToString();

            this.diskInfo.TemperatureC = Temperature_C;
            this.diskInfo.TemperatureF = Temperature_F;
        }


        /// <summary>
        /// Chooses the status lights from Health_Value. Above 20 lights the third image blue, 6 to
        /// 20 lights the second yellow, and 5 or less (the value is unsigned) lights the first red;
        /// the other two stay gray.
        /// </summary>
        private void UpdateUI_Life()
        {
            string apppath = System.AppDomain.CurrentDomain.BaseDirectory;
            if (Health_Value > 20)
            {
                Light_01_Image.Source = new BitmapImage(new Uri(apppath+ "\\ImageResource\\light_gray_01.png"));
                Light_02_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_gray_02.png"));
                Light_03_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_blue.png"));
            }
            else if(Health_Value > 5 && Health_Value <= 20)
            {
                Light_01_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_gray_01.png"));
                Light_02_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_yellow.png"));
                Light_03_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_gray_03.png"));
            }
            else
            {
                Light_01_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_red.png"));
                Light_02_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_gray_02.png"));
                Light_03_Image.Source = new BitmapImage(new Uri(apppath + "\\ImageResource\\light_gray_03.png"));
            }
            // Health_Value / 100.0 * 100 is just the health as a double; the empty text makes the
            // bar caption show the percentage, such as "87%".
            UpdateLife_Bar(Health_Value / 100.0 * 100, "");
        }

        /// <summary>
        /// Reads remaining life by id: NVMe uses id 5 as percentage used. SMI controllers use 0xE7
        /// for model names containing ISSS31AP and 0xA9 otherwise, read from raw bytes. MK
        /// controllers use the current value of 0xE7. Any other controller leaves Health_Value
        /// unchanged.
        /// </summary>
        private void GetLifeSpan(Protocol.SmartAttribute item)
        {
            String Id = item.Id.ToString().PadLeft(3, '0');
            // 年限
            if (deviceType == "NVMe" || diskInfo.flagNVMe)
            {
                if (int.Parse(Id) == 5)
                {
                    int Life_pencent_used = CYSARIA.IA.DLL.Data.ReFormat.hexStrToInt(SharingTool.SharingTool_API.LittleEndianToHexString(item.RawValue));
                    // Used percent becomes remaining life, clamped at 0: 13 used gives 87, and 100
                    // or more gives 0.
                    Health_Value = Life_pencent_used >= 100 ? 0 : 100 - Convert.ToUInt32(Life_pencent_used);
                }
            }
            else
            {
                //兼容以前global mark產品
                if (diskInfo.Controller.Equals("SMI"))
                {
                    if (diskInfo.modelName.Contains("ISSS31AP"))
                    {
                        if (int.TryParse(Id, out int iResult)) // 0xE7:Used SSD Life Left
                        {
                            if (iResult.Equals(0xE7))
                            {
                                double lifeSpan = CYSARIA.IA.DLL.Data.ReFormat.GetBytesValue(item.RawValue, 0x0, 6, false);
                                Health_Value = Convert.ToUInt32(lifeSpan);
                            }
                        }
                    }
                    else
                    {
                        if (int.TryParse(Id, out int iResult)) //0xA9:Used SSD Life Left
                        {
                            if (iResult.Equals(0xa9))
                            {
                                double lifeSpan = CYSARIA.IA.DLL.Data.ReFormat.GetBytesValue(item.RawValue, 0x0, 6, false);
                                Health_Value = Convert.ToUInt32(lifeSpan);
                            }
                        }
                    }
                }
                else if (diskInfo.Controller.Equals("MK"))
                {
                    //Mark控制器的健康度參數是E7，其他控制器是A9
                    if (int.TryParse(Id, out int iResult))
                    {
                        if (iResult.Equals(0xE7))
                        {
                            double lifeSpan = item.CurrentValue;
                            Health_Value = Convert.ToUInt32(lifeSpan);
                        }
                    }
                }
            }

            // Lights and bar are redrawn after every attribute, whether or not it matched.
            UpdateUI_Life();
        }

        private void UpdateLife_Bar(double value, string txt)
        {
            var min = 0d;
            var max = 100d;
            var percentValue = value;
            if (percentValue > max) percentValue = min;
            var percent = (percentValue - min) / (max - min);
            // The fill is sized against the track width minus 4; a 204-wide track at 87% gives a
            // 174-wide fill.
            var width = Life_Bar.Width - 4;
            Life_progBgLabel.Width = width * percent;            
            // Unlike the capacity bars, an empty caption here also falls back to the percentage
            // text.
            if (txt != null && txt.Length > 0)
                Life_progLabel.Content = txt;
            else
                Life_progLabel.Content = (percentValue.ToString() + "%");
        }
    }
}
