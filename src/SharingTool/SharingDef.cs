/*
 * Shared static values: the current process name, read once when the type is first used, and two
 * key strings.
 */
using System.Diagnostics;
using System.Windows.Forms;

namespace A_SSDTOOL.SharingTool
{
    public class SharingDef
    {
        public SharingDef()
        {
        }

        public static string AppName = Process.GetCurrentProcess().ProcessName;
        public static string AppHiddenKey = "Hidden";
        public static string AutomaticBootKey = "AutomaticBoot";
    }
}
