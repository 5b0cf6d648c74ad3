/*
 * Hosts the main window: on load it asks DtaOS for supported disks, expands each into its RAID
 * member disks when getRaidDiskInfo returns any, and fills the disk combo box and diskInfos in the
 * same order. Picking a combo entry selects the matching DiskInformation, refreshes identify data
 * for non-RAID disks and opens the overview page. Page switches put a newly built page model into
 * PageFrame, most of them built around the selected disk. Hiding to the tray stores the window
 * handle in the registry, and the tray icon, closing and App startup read or clear that same
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using A_SSDTOOL.Protocol;
using A_SSDTOOL.PageViewModel;
using A_SSDTOOL.PageViewModel.Show_Dialog;
using A_SSDTOOL.USER32;
using A_SSDTOOL.RegistryTable;
using A_SSDTOOL.SharingTool;
using A_SSDTOOL.Monitor;

namespace A_SSDTOOL
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //資料Provider
        DtaOS dta;
        /// <summary>
        /// One DiskInformation per combo box entry, in the same order, so a combo index picks its
        /// disk directly.
        /// </summary>
        private List<DiskInformation> diskInfos;
        /// <summary>
        /// The disk chosen in the combo box; while null, SelectPageEvent does nothing.
        /// </summary>
        private DiskInformation diskInfo = null;
        private PageView currentPage;
        private List<Button> btnLists = new List<Button>();

        /// <summary>
        /// Null while no tray icon exists; built on a hide, and disposed and reset to null by the
        /// tray's double-click and Exit handlers.
        /// </summary>
        private System.Windows.Forms.NotifyIcon nIcon;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The six navigation buttons whose Tag values UpdateButtonUI compares with the chosen
            // page.
            btnLists.Add(OverViewPage_Button);
            btnLists.Add(DeviceInfoPage_Button);
            btnLists.Add(SMART_Page_Button);
            btnLists.Add(UtilitiesPage_Button);
            btnLists.Add(AlertPage_Button);
            btnLists.Add(SysPage_Button);

            // Created before InitDefaultView, which queries it for the disk list.
            dta = new DtaOS();

            InitDefaultView();
        }

        //初始化設備View
        private void InitDefaultView()
        {
            //列出來有Support的硬碟
            List<DiskInformation> supportList = dta.DevicesInitialize();
            diskInfos = new List<DiskInformation>();
            // Cleared with the list, so the combo box never offers an entry that diskInfos lacks.
            ddlDiskList.Items.Clear();

            if (supportList != null && supportList.Count > 0)
            {
                foreach (DiskInformation disk in supportList)
                {
                    // A non-empty result replaces the disk with its member disks, each listed with
                    // model and serial; otherwise the disk itself is listed with its WMI model
                    // name.
                    List<DiskInformation> disks = dta.getRaidDiskInfo(disk);
                    if (disks != null && disks.Count > 0)
                    {
                        foreach (DiskInformation item in disks)
                        {
                            string name = item.DiskName + " " + item.modelName + " (" + item.serialNumber + ")";
                            ddlDiskList.Items.Add(name);
                            diskInfos.Add(item);
                        }
                    }
                    else
                    {
                        ddlDiskList.Items.Add(disk.DiskName + " " + disk.ModelNameWmi);
                        diskInfos.Add(disk);
                    }
                }

                if (ddlDiskList.Items.Count > 0)
                {
                    // Setting the index raises ddlDiskList_SelectionChanged, which loads this disk
                    // and opens the overview page.
                    ddlDiskList.SelectedIndex = 0;
                }

                //Global共享(BULK會用到)
                Application.Current.Properties["DISKINFOS"] = diskInfos;
            }
            else
            {
                // With no supported disk nothing stays selected, and the null diskInfo makes
                // SelectPageEvent return at once.
                diskInfo = null;
                SelectPageEvent(null, null);
            }
        }

        /// <summary>
        /// Index -1 arrives when InitDefaultView clears the items; returning here leaves diskInfo
        /// untouched, which is why its no-disk branch nulls diskInfo itself.
        /// </summary>
        private void ddlDiskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            currentIndex = ddlDiskList.SelectedIndex;
            if(currentIndex < 0)
                return;

            //換行連結設備
            diskInfo = diskInfos[currentIndex];

            if (diskInfo == null)
                return;

            // Only non-RAID entries get identify data; a true result from GetIdentify also sets
            // smartInfos to null on the disk object.
            if(!diskInfo.deviceType.Equals("RAID"))
            {
                //取Identity 找smart table index
                if(dta.GetIdentify(ref diskInfo))
                    diskInfo.smartInfos = null;

            }

            //紀錄硬碟 給Tray Icon Change使用
            Application.Current.Properties["SSDTOOL_DRIVE"] = ddlDiskList.SelectedItem.ToString();

            //回到第一頁
            SelectPageEvent(OverViewPage_Button, null);
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops every disk monitor when the window closes, and takes a tray icon left from an
            // earlier hide off the tray.
            DiskMonitor.ShareDiskMonitor_API.CloseAll();
            // Null when no tray icon exists or its double-click or Exit handler already disposed
            // it.
            nIcon?.Dispose();
        }

        /// <summary>
        /// A tray icon is built only when none exists; on every call the window handle is written
        /// to the registry as decimal text and the window is hidden.
        /// </summary>
        public void SmallView_Button_Click(object sender, RoutedEventArgs e)
        {
            if (nIcon==null)
            {
                try
                {
                    #region 創建小圖示選單
                    nIcon = new System.Windows.Forms.NotifyIcon();
                    var streamResourceInfo = Application.GetResourceStream(new Uri("ImageResource/icon_16x16.ico", UriKind.RelativeOrAbsolute));
                    System.IO.Stream iconStream = streamResourceInfo.Stream;
                    nIcon.Icon = new System.Drawing.Icon(iconStream);
                    nIcon.Visible = true;
                    nIcon.ShowBalloonTip(1000, "A+ SSDTOOL", "You can show it from the system toolbar.", System.Windows.Forms.ToolTipIcon.Info);

                    // Restores the window from the stored handle and only then disposes the icon,
                    // so the next hide builds a fresh one; an empty stored value leaves the icon
                    // in place.
                    nIcon.DoubleClick += (btn_sender, btn_e) =>
                    {
                        //找註冊表
                        string regV = RegistryTableAPI.User_GetKey_App(SharingDef.AppName, SharingDef.AppHiddenKey);
                        if (regV != null && regV.Length > 0)
                        {
                            int hiddenHandle = int.Parse(regV);
                            USER32_API.USER32_ShowWindow(hiddenHandle, (int)SW.SW_SHOWNORMAL);
                            USER32_API.USER32_SetForegroundWindow(hiddenHandle);
                            nIcon.Dispose();
                            nIcon = null;
                        }
                    };

                    System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();
                    System.Windows.Forms.MenuItem item0 = new System.Windows.Forms.MenuItem() { Index = 0, Text = "Exit" };

                    // Clears the stored handle first so nothing later reads a handle for a closed
                    // window, then disposes the icon and closes, which runs Window_Closing; an
                    // empty stored value makes it do nothing.
                    item0.Click += (btn_sender, btn_e) =>
                    {
                        //找註冊表
                        string regV = RegistryTableAPI.User_GetKey_App(SharingDef.AppName, SharingDef.AppHiddenKey);
                        if (regV != null && regV.Length > 0)
                        {
                            RegistryTableAPI.User_UpdateKey_App(SharingDef.AppName, SharingDef.AppHiddenKey, "");
                            nIcon.Dispose();
                            nIcon = null;
                            this.Close();
                        }
                    };

                    menu.MenuItems.Add(item0);
                    nIcon.ContextMenu = menu;
                    #endregion
                }
                catch (Exception)
                {
                    throw;
                }
            }



            // A handle of 264748 is stored as the text 264748 and read back with int.Parse when
            // shown again.
            int myPhyHandle = Process.GetCurrentProcess().MainWindowHandle.ToInt32();
            //寫註冊表
            RegistryTableAPI.User_UpdateKey_App(SharingDef.AppName, SharingDef.AppHiddenKey, myPhyHandle.ToString());
            USER32_API.USER32_ShowWindow(myPhyHandle, (int)SW.SW_HIDE);
        }
        private void TopGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this event guarantees.
            this.DragMove();
        }

        /// <summary>
        /// Clearing the stored handle before closing keeps the registry from naming a window that
        /// no longer exists.
        /// </summary>
        private void CloseView_Button_Click(object sender, RoutedEventArgs e)
        {
            //寫註冊表
            RegistryTableAPI.User_UpdateKey_App(SharingDef.AppName, SharingDef.AppHiddenKey, "");
            Close();
        }


        private void AboutlView_Button_Click(object sender, RoutedEventArgs e)
        {
            About ab = new About();
            ab.Owner = this;
            // Modal with this window as owner; returns after the About dialog closes.
            ab.ShowDialog();

        }
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // InitDefaultView stores DISKINFOS only when it finds disks, so writing it here also
            // publishes an empty list after a refresh that finds none.
            InitDefaultView();
            //Global共享(BULK會用到)
            Application.Current.Properties["DISKINFOS"] = diskInfos;
        }


        /// <summary>
        /// Page 切換
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectPageEvent(object sender, RoutedEventArgs e)
        {
            //沒硬碟也直接pass
            if (diskInfo == null)
                return;
            //只切換不有效的Info
            if (!dta.CheckDeviceIsValid(diskInfo.PhyDriveIndex))
            {
                // An invalid disk leaves the page and button images unchanged until the list is
                // refreshed.
                System.Windows.MessageBox.Show("Please press REFRESH BUTTON and select a hard drive");
                return;
            }


            Button btnPage = (Button)sender;
            // Each navigation button's Tag must hold integer text that converts to a PageView
            // value; int.Parse throws on anything else.
            currentPage = (PageView)int.Parse((string)btnPage.Tag);

            UpdateButtonUI(currentPage);

            // Checked after the buttons are updated, so with no selected index the highlight
            // changes but the frame does not.
            if (currentIndex < 0)
                return;
            //沒有硬碟，就不要在執行了
            if (ddlDiskList.Items.Count == 0)
            {
                return;
            }

            // A new page model is built on each switch, given the selected disk except for the
            // system page; an unmatched value leaves pv null and the frame keeps its page.
            Page pv = null;
            switch (currentPage)
            {
                case PageView.OverView:
                    pv = new OverViewPage_Model(diskInfo);
                    break;
                case PageView.DeviceInfo:
                    pv = new DeviceInfoPage_Model(diskInfo);
                    break;
                case PageView.SmartAttribute:
                    pv = new SmartAttribute_Page_model(diskInfo);
                    break;
                case PageView.Utilities:
                    pv = new UtilitiesPage_Model(diskInfo);

                    break;
                case PageView.Alert:
                    pv = new AlertPage_Model(diskInfo);
                    break;
                case PageView.SystemInfo:
                    pv = new SysInfoPage_Model();
                    break;
                default:
                    break;

            }

            if (pv != null)
                PageFrame.Content = pv;

        }


        /// <summary>
        /// 選取的按鈕會變成Over樣子
        /// </summary>
        /// <param name="page">頁面</param>
        private void UpdateButtonUI(PageView page)
        {
            // Only buttons whose Tag parses to the chosen page get the over image; every other
            // button in btnLists gets its normal image.
            foreach (Button button in btnLists)
            {
                if (page == (PageView)int.Parse((string)button.Tag))
                {
                    UpdateButtonImage(button, true);
                }
                else
                {
                    UpdateButtonImage(button, false);
                }
            }
        }

        /// <summary>
        /// 按鈕圖片切換
        /// </summary>
        /// <param name="sender">按鈕</param>
        /// <param name="isSelected">是否選取</param>
        private void UpdateButtonImage(object sender, bool isSelected)
        {
            // Picks the image pair by button identity, numbered 01 to 06 in btnLists order; a
            // button outside these six gets a brush with no image.
            Button btn = (Button)sender;
            ImageBrush m_brush = new ImageBrush();

            if (btn == OverViewPage_Button)
            {
                if (isSelected)
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_01_over.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_01.png", UriKind.RelativeOrAbsolute));
                }

            }
            if (btn == DeviceInfoPage_Button)
            {
                if (isSelected)
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_02_over.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_02.png", UriKind.RelativeOrAbsolute));
                }
            }
            if (btn == SMART_Page_Button)
            {
                if (isSelected)
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_03_over.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_03.png", UriKind.RelativeOrAbsolute));
                }
            }
            if (btn == UtilitiesPage_Button)
            {
                if (isSelected)
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_04_over.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_04.png", UriKind.RelativeOrAbsolute));
                }
            }
            if (btn == AlertPage_Button)
            {
                if (isSelected)
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_05_over.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_05.png", UriKind.RelativeOrAbsolute));
                }
            }
            if (btn == SysPage_Button)
            {
                if (isSelected)
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_06_over.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    m_brush.ImageSource = new BitmapImage(new Uri("ImageResource/menu_btn_06.png", UriKind.RelativeOrAbsolute));
                }
            }

            // A new brush is built on each call and replaces the whole background.
            btn.Background = m_brush;
        }

        /// <summary>
        /// Mirrors ddlDiskList.SelectedIndex as last seen by the selection handler; -1 until the
        /// first selection, and SelectPageEvent builds no page while it is negative.
        /// </summary>
        private int currentIndex = -1;
    }
}
