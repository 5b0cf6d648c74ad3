/*
 * Checks disks against stored alert thresholds on a timer and emails a report when a limit is
 * crossed. Each tick reads the disk list the application publishes under "DISKINFOS" and reloads
 * the alert rows from the database. It then compares each disk's temperature, health and free
 * capacity with the row matching its model and serial. A triggered disk gets a formatted text
 * report, sent with the SMTP settings read fresh from the database. Each send outcome is appended
 * to a monthly log file.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using A_SSDTOOL.DB;
using A_SSDTOOL.Info_Obj;
using A_SSDTOOL.Protocol;
using A_SSDTOOL.SharingTool;
using System.Windows;

namespace A_SSDTOOL.Monitor
{
    public class DiskMonitor
    {
        /// <summary>
        /// Same lazy singleton pattern as the database class. The first access builds the timer, so
        /// monitoring starts five seconds after that first access.
        /// </summary>
        public static DiskMonitor ShareDiskMonitor_API
        {
            get
            {
                lock (_obj)
                {
                    if (instance == null)
                    { instance = new DiskMonitor(); }
                }
                return instance;
            }
        }

        private A_SSDTOOL.DB.IA_DB Db;
        /// <summary>
        /// Cleared and refilled from the database on every check, so rows edited between ticks take
        /// effect on the next one.
        /// </summary>
        private List<AlertInfo> AlertList = new List<AlertInfo>();
        private List<SSD_DiskInfo> DiskList = new List<SSD_DiskInfo>();
        private List<DiskInformation> diskInfos;
        /// <summary>
        /// The raw value read from the application properties each tick, cast to a list in
        /// GetDiskList.
        /// </summary>
        private object objdiskInfos;
        private Timer timer;
        private readonly object checkLock = new object();

        private static object _obj = new object();
        private static DiskMonitor instance = null;

        class SSD_DiskInfo
        {
            public int PhyDriveIndex { get; internal set; }
            public string Disk_Model { get; internal set; }
            public string Disk_SN { get; internal set; }
        }

        private DiskMonitor()
        {
            Db = IA_DB.ShareInstance_DB_API;
            // System.Threading.Timer runs callbacks on pool threads and does not wait for an
            // earlier callback to finish, so the lock makes a late tick wait for the check before
            // it: the lists are rebuilt by each check.
            TimerCallback timerCallback = new TimerCallback((state) => { lock (checkLock) { CheckAlert(state); } });

            // The first check runs 5 s after creation, then every 600000 ms (10 minutes).
            timer = new Timer(timerCallback, null, 5000, 600000);
        }

        /// <summary>
        /// Disposing stops future ticks. A check that is already running still finishes. The
        /// singleton does not restart the timer afterwards.
        /// </summary>
        public void CloseAll()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        private void CheckAlert(object sender)
        {
            // Reading the value on every tick picks up whatever list the application has most
            // recently stored. The cast in GetDiskList throws if the stored value is any other
            // type.
            objdiskInfos = Application.Current.Properties["DISKINFOS"];
            GetDiskList();
            GetDB_List(); // query 

            Console.WriteLine("觸發檢查");

            // With no disks, nothing is sent, but the alert rows have still been reloaded above.
            if (diskInfos == null || diskInfos.Count == 0) { return; }

            foreach (var disk in diskInfos)
            {
                // Rows are matched on model and serial together. With duplicate rows only the
                // first one counts. A disk without a row, or whose row has IsAlert false, never alerts.
                AlertInfo alertMonitorDB = AlertList.Find((temp) =>
                {
                    return (temp.Disk_Model == disk.modelName && temp.Disk_SN == disk.serialNumber);
                });

                bool isTrigger = false;
                int current_Temperature = 0;
                uint current_Life = 0;
                double current_Capacity = 0;

                current_Temperature = disk.TemperatureC;
                current_Life = disk.Health;
                // Divides by 1000 three times to give decimal gigabytes; for example, 250000000000
                // becomes 250.
                current_Capacity = (disk.TotalFreeCapacityWmi / 1000 / 1000 / 1000);

                if (alertMonitorDB != null && alertMonitorDB.IsAlert)
                {
                    // As coded, a disk triggers when its temperature is greater than
                    // TemperatureUnder or less than TemperatureAbove. With TemperatureUnder 70 and
                    // TemperatureAbove 10, a reading of 75 or 5 triggers and 40 does not. Life and
                    // capacity are tested only if temperature did not trigger; for example, Health
                    // 8 against LifeThreshold 10 triggers. Each disk gets at most one email per
                    // check.
                    if (current_Temperature > alertMonitorDB.TemperatureUnder || current_Temperature < alertMonitorDB.TemperatureAbove) { isTrigger = true; }
                    else if (current_Life < alertMonitorDB.LifeThreshold) { isTrigger = true; }
                    else if (current_Capacity < alertMonitorDB.CapacityThreshold) { isTrigger = true; }
                }

                // isTrigger can only be true when a matching enabled row was found, so info is
                // never null in TriggerAlarm. Nothing suppresses repeats, so the email is sent
                // again on every tick while a condition holds.
                if (isTrigger == true)
                { TriggerAlarm(alertMonitorDB, current_Temperature, current_Life, current_Capacity); }
            }
        }

        /// <summary>
        /// Returns the last IPv4 address of the last interface of the given type that is up, or an
        /// empty string when there is none.
        /// </summary>
        private string GetLocalIPv4(NetworkInterfaceType _type)
        {
            string output = "";
            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.NetworkInterfaceType == _type && item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        { output = ip.Address.ToString(); }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Builds three blocks: identity, current readings and the configured limits. Each label is
        /// right-aligned in 18 characters. Fahrenheit is C * 1.8 + 32, so 70 C shows as 158 F.
        /// </summary>
        private void TriggerAlarm(AlertInfo info, int current_Temperature, uint current_Life, double current_Capacity)
        {
            string log = "";

            log += "----------------------------------------------------------------------------" + Environment.NewLine;
            log += string.Format("{0, 18}  : {1}", "Computer Name", Environment.MachineName) + Environment.NewLine;
            log += string.Format("{0, 18}  : {1}", "IP Address", GetLocalIPv4(NetworkInterfaceType.Ethernet))+ Environment.NewLine;
            log += string.Format("{0, 18}  : {1}", "Model", info.Disk_Model) + Environment.NewLine;
            log += string.Format("{0, 18}  : {1}", "Serial Number", info.Disk_SN) + Environment.NewLine;

            log += "----------------------------------------------------------------------------" + Environment.NewLine;
            log += string.Format("{0, 18}  : {1} C  ({2} F)", "Temperature", current_Temperature, current_Temperature * 1.8 + 32) + Environment.NewLine;
            log += string.Format("{0, 18}  : {1} %", "Life", current_Life) + Environment.NewLine;
            // "0.0" rounds to one decimal place, so 123.456 prints as 123.5.
            log += string.Format("{0, 18}  : {1} GB", "Capacity", current_Capacity.ToString("0.0")) + Environment.NewLine;

            log += "----------------------------------------------------------------------------" + Environment.NewLine;
            log += string.Format("{0, 18}  : {1} C  ({2} F)", "Temperature Under", info.TemperatureUnder, info.TemperatureUnder * 1.8 + 32) + Environment.NewLine;
            log += string.Format("{0, 18}  : {1} C  ({2} F)", "Temperature Above", info.TemperatureAbove, info.TemperatureAbove * 1.8 + 32) + Environment.NewLine;
            log += string.Format("{0, 18}  : {1} %", "Life Threshold", info.LifeThreshold) + Environment.NewLine;
            log += string.Format("{0, 18}  : {1} GB", "Capacity Threshold", info.CapacityThreshold) + Environment.NewLine;

            log += "----------------------------------------------------------------------------" + Environment.NewLine;

            Send_Email(log, info.Email);
        }

        private void Send_Email(string report, string inbox_emailAddress)
        {
            // The settings are reread on each send, so changes to the SMTP row apply without a
            // restart.
            SMTP_Info data = IA_DB.ShareInstance_DB_API.GetSMTP_Info();

            try
            {
                // Sender_Mail is not among the checked fields, and the recipient comes from the
                // alert row. When the check fails, only a console message is written and no log
                // entry is made.
                if (data != null && data.SMTP_Client.Length > 0 && data.SMTP_Client_Port >= 0 && data.SMTP_Account.Length > 0 && data.SMTP_Password.Length > 0 && inbox_emailAddress.Length > 0)
                {
                    using MailMessage msg = new MailMessage();
                    msg.From = new MailAddress(data.Sender_Mail, "A+ SSDTOOL");
                    msg.To.Add(inbox_emailAddress);
                    msg.Priority = MailPriority.Normal;
                    msg.Subject = "A+ SSDTOOL";
                    msg.Body = report;
                    msg.IsBodyHtml = false;

                    using SmtpClient client = new SmtpClient(data.SMTP_Client, data.SMTP_Client_Port);
                    client.Credentials = new NetworkCredential(data.SMTP_Account, data.SMTP_Password);
                    // SSL is always enabled. Send blocks the timer thread until the server accepts
                    // the message or the call fails.
                    client.EnableSsl = true;
                    client.Send(msg);

                    ExportLog("OK", data.Sender_Mail, inbox_emailAddress);
                }
                else { Console.WriteLine("SMTP Server DB 資料不全，無法發送 Alert 訊息。"); }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Send_Email Error: " + ex.ToString());
                // Failures are logged with status "Fail". data cannot be null here, because
                // GetSMTP_Info always returns an object.
                ExportLog("Fail", data.Sender_Mail, inbox_emailAddress);
            }
        }

        /// <summary>
        /// Appends one entry to Log\alertmessage_yyyyMM.txt under the application folder, so each
        /// month gets its own file. Any I/O error is only printed.
        /// </summary>
        private void ExportLog(string status, string sender, string receiver)
        {
            string log = "";
            string rootFolder = SharingTool_API.GetRootPath() + "Log";
            string fileName = $"alertmessage_{DateTime.Now:yyyyMM}.txt";

            try
            {
                SharingTool_API.CreateFolder(rootFolder);
                if (!System.IO.File.Exists(rootFolder + @"\" + fileName)) { System.IO.File.Create(rootFolder + @"\" + fileName).Close(); }
                
                // The time uses hyphens between hours, minutes and seconds as well as in the date.
                log += string.Format("{0, 10}  : {1}", "Time", DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")) + Environment.NewLine;
                log += string.Format("{0, 10}  : {1}", "Sender", sender) + Environment.NewLine;
                log += string.Format("{0, 10}  : {1}", "Subject", "Send alert mail notice completed.") + Environment.NewLine;
                log += string.Format("{0, 10}  : {1}", "Receiver", receiver) + Environment.NewLine;
                log += string.Format("{0, 10}  : {1}", "Status", "Send " + status) + Environment.NewLine;

                log += "----------------------------------------------------------------------------" + Environment.NewLine;

                using (System.IO.StreamWriter sw = System.IO.File.AppendText(rootFolder + @"\" + fileName))
                {
                    // log already ends with a newline, so WriteLine leaves a blank line between
                    // entries.
                    sw.WriteLine(log);
                }
            }
            catch (Exception ex) { Console.WriteLine("Error Message : " + ex.Message); }
        }

        private void GetDiskList()
        {
            DiskList.Clear();

            // A null value leaves diskInfos null, and CheckAlert then returns without checking
            // anything.
            diskInfos = (List<DiskInformation>)objdiskInfos;

            if (diskInfos == null) { return; }

            foreach (DiskInformation disk in diskInfos)
            {
                int PhyDriveIndex = disk.PhyDriveIndex;
                string Disk_Model = disk.modelName;
                string Disk_SN = disk.serialNumber;

                SSD_DiskInfo info = new SSD_DiskInfo { PhyDriveIndex = PhyDriveIndex, Disk_Model = Disk_Model, Disk_SN = Disk_SN };
                DiskList.Add(info);
            }
        }

        private void GetDB_List()
        {
            AlertList.Clear();
            AlertList.AddRange(Db.GetAllData());
        }
    }
}
