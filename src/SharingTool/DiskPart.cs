/*
 * Reads a disk's unique ID by running diskpart with redirected input and output on a worker
 * thread. The caller blocks on an event until that thread finishes. The thread selects the disk by
 * number, asks for its unique ID and exits diskpart. It then parses the captured output, and any
 * failure along the way yields an empty string.
 */
using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace A_SSDTOOL.SharingTool
{
    public static class DiskPart
    {
        /// <summary>
        /// selectIndex is the number passed to "select disk". The method is synchronous from the
        /// caller's view: it returns only after the worker has finished.
        /// </summary>
        public static string Get_SystemDeviceID(int selectIndex)
        {
            using ManualResetEvent mutex = new ManualResetEvent(false);

            string deviceID = "";
            int iWaitTime = 2;
            bool isOK = true;

            string output_str = "";

            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                try
                {
                    ProcessStartInfo processInfo = new ProcessStartInfo("diskpart");
                    using (Process process = new Process())
                    {
                        process.StartInfo = processInfo;
                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.RedirectStandardInput = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.RedirectStandardError = true;
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        process.StartInfo.CreateNoWindow = true;

                        process.Start();

                        // Gives diskpart up to two one-second waits before any command is written.
                        // If it exits sooner, the loop ends early.
                        for (int i = 0; i < iWaitTime; i++)
                        {
                            process.WaitForExit(1000);
                            if (process.HasExited) break;
                        }

                        if (isOK)
                        {
                            process.StandardInput.WriteLine("select disk {0}", selectIndex);
                            process.StandardInput.WriteLine("uniqueid disk");
                            process.StandardInput.WriteLine("exit");

                            // ReadToEnd returns only when diskpart closes its output, which the
                            // "exit" command brings about. The process is then waited on and
                            // closed.
                            output_str = process.StandardOutput.ReadToEnd();
                            process.WaitForExit();

                            process.Close();
                        }
                    }

                    if (isOK && output_str.Length > 0)
                    {
                        // Splitting on both characters leaves empty entries between each \r and
                        // \n. They contain no colon, so the scan below skips them.
                        string[] targetArray = output_str.Split(new char[2] { '\r', '\n' });
                        string id_str = null;

                        // The ID is taken from the last output line that contains a colon, after
                        // the banner (which ends at the first DISKPART> prompt and names the
                        // computer). If no line has one, id_str stays null and the catch returns
                        // an empty string.
                        int bannerEnd = Array.FindIndex(targetArray, (line) => line.StartsWith("DISKPART>"));
                        for (int i = targetArray.Count() - 1; i > bannerEnd; i--)
                        {
                            string temp_str = targetArray[i];
                            if (temp_str.Contains(":")) { id_str = temp_str; break; }
                        }

                        // Takes the text between the first colon and the next one, keeping the
                        // leading space, so a line "Label: VALUE" gives " VALUE".
                        deviceID = id_str.Split(new char[1] { ':' })[1];

                        Console.WriteLine(targetArray);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    isOK = false;
                    deviceID = "";
                }
                finally { mutex.Set(); }
            });

            thread.Start();
            // WaitOne returns only after the worker's finally block signals, so deviceID is final
            // when it is read. There is no timeout, so a diskpart that never ends blocks the
            // caller.
            mutex.WaitOne();

            return deviceID;
        }
    }
}
