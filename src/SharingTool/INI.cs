/*
 * Reads and writes INI files through the kernel32 private-profile functions. Typed read helpers
 * fetch a value as text into a fixed 512-character buffer and then parse it, each with its own
 * default for a missing key. ReadSections returns the section names from the null-separated list
 * the API fills. Two attribute classes carry section, key and default-value metadata.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace A_SSDTOOL.SharingTool
{
    /// <summary>
    /// Holds the section, key and default value given to its constructor.
    /// </summary>
    public class iniAttribute : System.Attribute
    {
        public string key { get; set; }
        public string section { get; set; }
        public object def_val { get; set; }

        public iniAttribute(string _section, string _key, object _def_val)
        {
            this.section = _section;
            this.key = _key;
            this.def_val = _def_val;
        }
    }

    /// <summary>
    /// Holds only a section name.
    /// </summary>
    public class Section : System.Attribute
    {
        public string section { get; set; }

        public Section(string _section)
        { this.section = _section; }
    }

    public class INI
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool WritePrivateProfileSection(string AppName, string Str, string FileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern long GetPrivateProfileSection(string AppName, ref string returned, System.UInt64 nSize, 
                                                string FileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetPrivateProfileString(
                string section,
                string key,
                string def,
                StringBuilder retVal, // out String
                int nSize,
                string FileName);
        
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern void WritePrivateProfileString(string AppName, string key, string str, string file);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int GetPrivateProfileSectionNames(
                 IntPtr refVal,
                 int nSize,
                 string FileName);

        /// <summary>
        /// A missing key or missing file gives an empty string. Values longer than the
        /// 512-character buffer come back truncated.
        /// </summary>
        public static string ReadString(string section, string key, string path)
        {
            StringBuilder sfRet = new StringBuilder(512);
            GetPrivateProfileString(section, key, "", sfRet, 512, path);
            return sfRet.ToString();
        }

        /// <summary>
        /// A missing key yields "0", which gives 0. Text that is not an integer makes int.Parse
        /// throw FormatException.
        /// </summary>
        public static int ReadInt(string section, string key, string path)
        {
            StringBuilder sfRet = new StringBuilder(512);
            GetPrivateProfileString(section, key, "0", sfRet, 512, path);
            return int.Parse(sfRet.ToString());
        }

        /// <summary>
        /// float.Parse follows the current culture, so the decimal separator written in the file
        /// must match it.
        /// </summary>
        public static float ReadFloat(string section, string key, string path)
        {
            StringBuilder sfRet = new StringBuilder(512);
            GetPrivateProfileString(section, key, "0", sfRet, 512, path);
            return float.Parse(sfRet.ToString());
        }

        /// <summary>
        /// A missing key yields "false". bool.Parse accepts "true" or "false" in any letter case
        /// and throws on anything else.
        /// </summary>
        public static bool ReadBool(string section, string key, string path)
        {
            StringBuilder sfRet = new StringBuilder(512);
            GetPrivateProfileString(section, key, "false", sfRet, 512, path);
            return bool.Parse(sfRet.ToString());
        }

        /// <summary>
        /// Same lookup as ReadString, with the result typed as object.
        /// </summary>
        public static object ReadValue(string section, string key, string path)
        {
            StringBuilder sfRet = new StringBuilder(512);
            GetPrivateProfileString(section, key, "", sfRet, 512, path);
            return sfRet.ToString();
        }

        /// <summary>
        /// The value is written as its ToString text. The kernel32 call creates the file, section
        /// or key as needed.
        /// </summary>
        public static void WriteValue(string section,string key, object value, string path)
        {
            WritePrivateProfileString(section, key, value.ToString(), path);
        }

        /// <summary>
        /// 返回ini中所有section的名字
        /// </summary>
        public static string[] ReadSections(string path)
        {
            // An 8 KB unmanaged buffer is allocated and freed on both return paths. Names that do
            // not fit are cut off.
            IntPtr ptr = Marshal.AllocCoTaskMem(1024 * 8);

            // The length counts the characters copied, excluding the final terminator. It is 0
            // when there are no sections or the file cannot be read, and the method then returns
            // null.
            int length = GetPrivateProfileSectionNames(ptr, 1024 * 8, path);
            if (length == 0)
            {
                Marshal.FreeCoTaskMem(ptr);
                return null;
            }

            string sections = Marshal.PtrToStringAnsi(ptr, length).ToString();

            Marshal.FreeCoTaskMem(ptr);
            // The buffer holds each name followed by \0. For "A\0B\0", length is 4; dropping the
            // last \0 gives "A\0B", which splits into ["A", "B"].
            return sections.Substring(0, sections.Length - 1).Split('\0');
        }
    }
}
