using System.Reflection;
using System.Windows;
using A_SSDTOOL.SharingTool;

namespace A_SSDTOOL.PageViewModel.Show_Dialog
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            Assembly asm = Assembly.GetExecutingAssembly();
            ProductName_TextBlock.Text = SharingTool_API.ProductName(asm);
            // Version returns " v" and the file version; the leading space is dropped here.
            Version_TextBlock.Text = SharingTool_API.Version(asm).Trim();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
