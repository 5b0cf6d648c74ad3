/*
 * Static helpers for an administrator check, application-folder paths, folder creation, hex
 * formatting of bytes and version information read from an assembly's file.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Management;
using System.Text;
using System.Diagnostics;

namespace A_SSDTOOL.SharingTool
{
    public class SharingTool_API
    {
        #region 運算
        public SharingTool_API() { }

        /// <summary>
        /// Checks the role of the current Windows identity's token, so a process that is not
        /// elevated gets false.
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Callers in this document join folder and file names directly onto this result with no
        /// separator.
        /// </summary>
        public static string GetRootPath() { return AppDomain.CurrentDomain.BaseDirectory; }

        public static void CreateFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
        }

        public static void WriteAllText(string path, string contents)
        {
            System.IO.File.WriteAllText(path, contents);
        }

        public static string ReverseString(string s)
        {
            // Reverses UTF-16 code units one by one.
            char[] arr = s.ToCharArray();
            Array.Reverse(arr);
            return new string(arr);
        }

        /// <summary>解析 16進位制 內容</summary>
        /// <param name="bytes">16進位制 位元組</param>
        public static string ToHexString(byte[] bytes)
        {
            // 預設為空字串
            string hexString = string.Empty;

            // 檢查來源是否有資料
            if (bytes != null)
            {
                // 檢查來源一內容一個個讀取
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    // X2 gives two uppercase digits per byte, so {0x0A, 0xFF} becomes "0AFF". A
                    // null array gives an empty string.
                    strB.Append(bytes[i].ToString("X2"));
                }

                hexString = strB.ToString();
            }

            return hexString;
        }

        public static string LittleEndianToHexString(byte[] bytes)
        {
            // 預設為空字串
            string hexString = string.Empty;

            // 檢查來源是否有資料
            if (bytes != null)
            {
                // 檢查來源一內容一個個讀取
                StringBuilder strB = new StringBuilder();

                // Same as ToHexString but reads the bytes from last to first, so {0x0A, 0xFF}
                // becomes "FF0A".
                for (int i = bytes.Length - 1; i >= 0; i--)
                {
                    strB.Append(bytes[i].ToString("X2"));
                }

                hexString = strB.ToString();
            }

            return hexString;
        }

        /// <summary>載入當前軟體版本號資訊</summary>
        /// <param name="asm">目前所執行程式.exe的Assembly</param>
		public static string Version(System.Reflection.Assembly asm)
		{
			// The result has a leading space before the "v" so it can be appended straight to a
			// title.
			FileVersionInfo FileVersion = FileVersionInfo.GetVersionInfo(asm.Location);
			return " v" + FileVersion.FileVersion;
        }

        /// <summary>獲得產品名稱</summary>
        /// <param name="asm">目前所執行程式.exe的Assembly</param>
        public static string ProductName(System.Reflection.Assembly asm)
        {
            // Read from the file's version resource at asm.Location.
            return FileVersionInfo.GetVersionInfo(asm.Location).ProductName;
        }
        #endregion 運算
    }
}
