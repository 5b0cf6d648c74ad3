namespace A_SSDTOOL
{
    /// <summary>The pages of the main window; each value is the Tag of its button in MainWindow.xaml.</summary>
    public enum PageView
    {
        OverView = 0,
        DeviceInfo = 1,
        SmartAttribute = 2,
        Utilities = 3,
        Alert = 4,
        SystemInfo = 5
    }
}
