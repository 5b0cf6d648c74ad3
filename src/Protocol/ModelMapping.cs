using System;
using System.IO;

namespace A_SSDTOOL.Protocol
{
    /// <summary>
    /// The maker's table from OEM model names to its own part numbers, kept in ModelMapping.txt
    /// beside the executable: one "OEM model=part number" a line, '#' starts a comment line.
    /// </summary>
    public static class ModelMapping
    {
        public static string GetMapping(string modelName)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelMapping.txt");
            if (String.IsNullOrEmpty(modelName) || !File.Exists(path)) return "";

            foreach (string line in File.ReadAllLines(path))
            {
                int index = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || index < 0) continue;
                if (line.Substring(0, index).Trim().Equals(modelName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(index + 1).Trim();
                }
            }
            return "";
        }
    }
}
