/*
 * Reads and writes string values under a per-user registry key named for the program; reading
 * never creates the key, while writing creates it when it is missing.
 */
using Microsoft.Win32;

namespace A_SSDTOOL.RegistryTable
{
    /// <summary>
    /// Per-user values of the program under HKEY_CURRENT_USER\Software\&lt;appName&gt;.
    /// </summary>
    public static class RegistryTableAPI
    {
        /// <summary>The stored string, "" when there is none.</summary>
        public static string User_GetKey_App(string appName, string key)
        {
            // OpenSubKey opens read-only and gives null when the key does not exist.
            using (RegistryKey app = Registry.CurrentUser.OpenSubKey(@"Software\" + appName))
            {
                object value = app == null ? null : app.GetValue(key);
                // A missing key, a missing value and a stored empty string all return "".
                return value == null ? "" : value.ToString();
            }
        }

        public static void User_UpdateKey_App(string appName, string key, string value)
        {
            // CreateSubKey opens the key writable, creating it first when absent.
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(@"Software\" + appName))
            {
                app.SetValue(key, value);
            }
        }
    }
}
