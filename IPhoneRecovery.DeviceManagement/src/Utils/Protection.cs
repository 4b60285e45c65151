using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace IPhoneRecovery.DeviceManagement.Utils
{
    /// <summary>
    /// Guards the DNA licence library against replacement: its MD5 must be the one recorded when
    /// this assembly was built (assembly metadata "DnaMD5", written by the project file).
    /// </summary>
    public static class Protection
    {
        public static bool CheckMD5()
        {
            var expected = typeof(Protection).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "DnaMD5");
            string dnaFile = typeof(softworkz.DNA).Assembly.Location;
            if (expected == null || string.IsNullOrEmpty(expected.Value) || !File.Exists(dnaFile))
                return false;
            return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(dnaFile))).Equals(expected.Value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
