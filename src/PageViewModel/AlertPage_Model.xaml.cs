using System.Windows;
using System.Windows.Controls;
using A_SSDTOOL.DB;
using A_SSDTOOL.Info_Obj;
using A_SSDTOOL.Protocol;

namespace A_SSDTOOL.PageViewModel
{
    /// <summary>
    /// Interaction logic for AlertPage_Model.xaml
    /// </summary>
    public partial class AlertPage_Model : Page
    {
        DiskInformation diskInfo;

        /// <summary>
        /// A null diskinfo hides the form and leaves diskInfo unset, so Page_Loaded and Save
        /// return at once.
        /// </summary>
        public AlertPage_Model(DiskInformation diskinfo)
        {
            InitializeComponent();

            if (diskinfo == null)
            {
                Content_Grid.Visibility = Visibility.Collapsed;
                return;
            }

            diskInfo = diskinfo;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (diskInfo == null)
            {
                return;
            }

            Disk_TextBlock.Text = diskInfo.modelName + " (" + diskInfo.serialNumber + ")";

            // A disk without a row shows the AlertInfo defaults until it is saved.
            AlertInfo alert = AlertStorage.FindAlert(diskInfo.modelName, diskInfo.serialNumber) ?? new AlertInfo();
            IsAlert_CheckBox.IsChecked = alert.IsAlert;
            LifeThreshold_TextBox.Text = alert.LifeThreshold.ToString();
            CapacityThreshold_TextBox.Text = alert.CapacityThreshold.ToString();
            TemperatureUnder_TextBox.Text = alert.TemperatureUnder.ToString();
            TemperatureAbove_TextBox.Text = alert.TemperatureAbove.ToString();
            Email_TextBox.Text = alert.Email;

            SMTP_Info smtp = IA_DB.ShareInstance_DB_API.GetSMTP_Info();
            SMTP_Client_TextBox.Text = smtp.SMTP_Client;
            SMTP_Client_Port_TextBox.Text = smtp.SMTP_Client_Port.ToString();
            SMTP_Account_TextBox.Text = smtp.SMTP_Account;
            SMTP_Password_PasswordBox.Password = smtp.SMTP_Password;
            Sender_Mail_TextBox.Text = smtp.Sender_Mail;
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            if (diskInfo == null)
            {
                return;
            }

            int life, capacity, under, above, port;
            if (!TryParseField(LifeThreshold_TextBox, "Life below (%)", out life) ||
                !TryParseField(CapacityThreshold_TextBox, "Free capacity below (GB)", out capacity) ||
                !TryParseField(TemperatureUnder_TextBox, "Alert above (°C)", out under) ||
                !TryParseField(TemperatureAbove_TextBox, "Alert below (°C)", out above) ||
                !TryParseField(SMTP_Client_Port_TextBox, "Port", out port))
            {
                return;
            }

            AlertStorage.SaveAlert(new AlertInfo
            {
                Disk_Model = diskInfo.modelName,
                Disk_SN = diskInfo.serialNumber,
                Email = Email_TextBox.Text.Trim(),
                IsAlert = IsAlert_CheckBox.IsChecked == true,
                LifeThreshold = life,
                CapacityThreshold = capacity,
                TemperatureUnder = under,
                TemperatureAbove = above
            });

            // IA_DB keeps the stored SMTP settings when these are incomplete.
            IA_DB.ShareInstance_DB_API.UpDataSMTP_Data(SMTP_Client_TextBox.Text.Trim(), port, SMTP_Account_TextBox.Text.Trim(),
                SMTP_Password_PasswordBox.Password, Sender_Mail_TextBox.Text.Trim());

            MessageBox.Show("Alert settings saved.");
        }

        private static bool TryParseField(TextBox box, string label, out int value)
        {
            if (int.TryParse(box.Text.Trim(), out value))
            {
                return true;
            }

            MessageBox.Show(string.Format("{0} must be a whole number. Nothing was saved.", label));
            box.Focus();
            return false;
        }
    }

    /// <summary>
    /// The page's storage calls, kept out of the Page class so that they can run where WPF
    /// cannot, as in the Mono tests.
    /// </summary>
    public static class AlertStorage
    {
        public static AlertInfo FindAlert(string model, string serial)
        {
            return IA_DB.ShareInstance_DB_API.GetAllData().Find((temp) => temp.Disk_Model == model && temp.Disk_SN == serial);
        }

        /// <summary>
        /// The Alert table has no unique key, so an existing row for the disk is modified and a
        /// new one is inserted only when there is none; saving twice never leaves two rows.
        /// </summary>
        public static void SaveAlert(AlertInfo alert)
        {
            IA_DB db = IA_DB.ShareInstance_DB_API;
            if (FindAlert(alert.Disk_Model, alert.Disk_SN) != null)
            {
                db.ModifyData(alert.Disk_Model, alert.Disk_SN, alert.Email, alert.IsAlert, alert.LifeThreshold,
                    alert.CapacityThreshold, alert.TemperatureUnder, alert.TemperatureAbove);
            }
            else
            {
                db.InsertData(alert.Disk_Model, alert.Disk_SN, alert.Email, alert.IsAlert, alert.LifeThreshold,
                    alert.CapacityThreshold, alert.TemperatureUnder, alert.TemperatureAbove);
            }
        }
    }
}
