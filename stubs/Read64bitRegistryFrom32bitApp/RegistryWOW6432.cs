// Stand-in for Read64bitRegistryFrom32bitApp: reads a value from the 64-bit registry view, whatever the
// bitness of the process, over Microsoft.Win32.Registry.
using Microsoft.Win32;

namespace Read64bitRegistryFrom32bitApp
{
    /// <summary>Hive handles; the values are those of Microsoft.Win32.RegistryHive.</summary>
    public enum RegHive : uint
    {
        HKEY_LOCAL_MACHINE = 0x80000002
    }

    public static class RegistryWOW6432
    {
        /// <summary>The value as text, or null when the key or the value is missing.</summary>
        public static string GetRegKey64(RegHive hive, string keyName, string valueName)
        {
            using (var baseKey = RegistryKey.OpenBaseKey((RegistryHive)(int)hive, RegistryView.Registry64))
            using (var key = baseKey.OpenSubKey(keyName))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }
}
