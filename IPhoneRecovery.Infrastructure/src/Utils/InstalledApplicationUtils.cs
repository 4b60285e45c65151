using System;

namespace IPhoneRecovery.Infrastructure.Utils
{
    public static class InstalledApplicationUtils
    {
        /// <summary>
        /// True when Microsoft Excel is registered on this machine (its COM class is known).
        /// </summary>
        public static bool IsExcelInstalled()
        {
            return OperatingSystem.IsWindows() && Type.GetTypeFromProgID("Excel.Application") != null;
        }
    }
}
