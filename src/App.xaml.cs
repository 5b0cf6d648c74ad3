/*
 * Keeps the app to one running copy: startup takes a named mutex and also looks for another
 * process running the same exe file. Only when both checks pass does it touch the shared disk
 * monitor and open the main window. Any other copy reads the window handle stored in the registry,
 * shows and foregrounds that window, then shuts down. The stored handle is written when a window
 * hides itself, and OnExit releases the mutex only in the copy that created it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using A_SSDTOOL.Monitor;
using A_SSDTOOL.RegistryTable;
using A_SSDTOOL.SharingTool;
using A_SSDTOOL.USER32;

namespace A_SSDTOOL
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        static string _mutexName = "{720B4483-0894-43D6-BD85-6C4A4ED91CD7}";
        private static Mutex _mutex = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            int BootExecute = 0;
            if (e.Args.Count() > 0 && e.Args[0] == SharingDef.AutomaticBootKey)
            {
                BootExecute = 1;
            }

            bool createdNew;
            // The named mutex is shared by every copy in the session. Only the first copy creates
            // it; the others show the first copy's window again and shut down.
            _mutex = new Mutex(true, _mutexName, out createdNew);

            // A copy that did not create the mutex does not own it, so its handle is closed and
            // the field nulled; OnExit then skips ReleaseMutex, which throws for a non-owner.
            if (!createdNew)
            {
                _mutex.Close();
                _mutex = null;
            }

            if (createdNew && RunningInstance() == null)
            {
                // The discard evaluates the shared DiskMonitor property only for its getter,
                // before the window opens.
                _ = DiskMonitor.ShareDiskMonitor_API;

                MainWindow mainWindow = new MainWindow();
                mainWindow.Title = "";

                if(BootExecute == 1)
                {
                    mainWindow.Show();
                }
                else
                {
                    mainWindow.Show();
                }
            }
            else
            {
                //找註冊表Handle
                string regV = RegistryTableAPI.User_GetKey_App(SharingDef.AppName, SharingDef.AppHiddenKey);
                // The value is a decimal window handle written on hide; an empty value, written on
                // close or Exit, means there is no window to restore.
                if (regV != null && regV.Length > 0)
                {
                    int myPhyHandle = int.Parse(regV);
                    USER32_API.USER32_ShowWindow(myPhyHandle, (int)SW.SW_SHOWNORMAL);
                    USER32_API.USER32_SetForegroundWindow(myPhyHandle);
                }
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Returns the first other process with this name whose main module path equals this exe's
        /// path with slashes turned to backslashes, so the same exe run from another folder doesn't
        /// count.
        /// </summary>
        private static Process RunningInstance()
        {
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);

            //Loop through the running processes in with the same name
            foreach (Process process in processes)
            {
                //Ignore the current process
                if (process.Id != current.Id)
                {

                    //Make sure that the process is running from the exe file.
                    if (Assembly.GetExecutingAssembly().Location.Replace("/", "\\") == process.MainModule.FileName)
                    {
                        return process;
                    }
                }
            }
            return null;
        }


        //這與Tray Icon有關
        private static void Hidden_MainWindow()
        {
            // Same steps as the hide in MainWindow.SmallView_Button_Click, without the tray icon.
            int myPhyHandle = Process.GetCurrentProcess().MainWindowHandle.ToInt32();


            //寫註冊表
            RegistryTableAPI.User_UpdateKey_App(SharingDef.AppName, SharingDef.AppHiddenKey, myPhyHandle.ToString());
            
            USER32_API.USER32_ShowWindow(myPhyHandle, (int)SW.SW_HIDE);

        }



        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            _mutex?.ReleaseMutex();
        }
    }
}
