/*
 * Plain data holders. AlertInfo's field defaults make a new instance a non-alerting row with zero
 * thresholds. SMTP_Info has no defaults; GetSMTP_Info fills every field.
 */
namespace A_SSDTOOL.Info_Obj
{
    public class AlertInfo
    {
        public bool IsAlert = false;
        public int LifeThreshold = 0;
        public int CapacityThreshold = 0;
        public int TemperatureUnder = 0;
        public int TemperatureAbove = 0;

        public string Disk_Model = "";
        public string Disk_SN = "";
        public string Email = "";
    }

    public class SMTP_Info
    {
        public string SMTP_Client; // Host
        public int SMTP_Client_Port; // Port
        public string SMTP_Account;
        public string SMTP_Password;
        public string Sender_Mail;
    }
}
