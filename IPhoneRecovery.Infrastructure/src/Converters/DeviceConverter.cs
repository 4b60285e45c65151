/*
 * Turns raw device strings into display text: ConvertDeviceName strips embedded NUL characters,
 * and ConvertDeviceTypeCode maps a hardware model identifier such as "iPhone3,1" to a readable
 * model name. Both methods are static and keep no state, so they can be called in any order.
 */
namespace IPhoneRecovery.Infrastructure.Converters
{
    public static class DeviceConverter
    {
        public static string ConvertDeviceName(string origDeviceName)
        {
            // Every NUL character is removed, not only trailing ones, so "My Phone\0\0" becomes
            // "My Phone". A null argument throws NullReferenceException because Replace is called
            // on it.
            string origDeviceName2 = origDeviceName.Replace("\0", string.Empty);
            return origDeviceName2;
        }

        public static string ConvertDeviceTypeCode(string deviceTypeCode)
        {
            // Each comparison is exact and case-sensitive, and the first match wins. "iPhone5,1"
            // and "iPhone5,2" both give "iPhone 5". A code not in the list, such as "iPhone6,1",
            // falls through and is returned unchanged. Null also matches nothing and comes back as
            // null.
            if (deviceTypeCode == "iPhone1,1") deviceTypeCode = "iPhone 2G";
            else if (deviceTypeCode == "iPhone1,2") deviceTypeCode = "iPhone 3G";
            else if (deviceTypeCode == "iPhone2,1") deviceTypeCode = "iPhone 3G[S]";
            else if (deviceTypeCode == "iPhone3,1") deviceTypeCode = "iPhone 4 [GSM]";
            else if (deviceTypeCode == "iPhone3,3") deviceTypeCode = "iPhone 4 [CDMA]";
            else if (deviceTypeCode == "iPhone4,1") deviceTypeCode = "iPhone 4S";
            else if (deviceTypeCode == "iPhone5,1") deviceTypeCode = "iPhone 5";
            else if (deviceTypeCode == "iPhone5,2") deviceTypeCode = "iPhone 5";
            else if (deviceTypeCode == "iPod1,1") deviceTypeCode = "iPod Touch 1G";
            else if (deviceTypeCode == "iPod2,1") deviceTypeCode = "iPod Touch 2G";
            else if (deviceTypeCode == "iPod3,1") deviceTypeCode = "iPod Touch 3G";
            else if (deviceTypeCode == "iPod4,1") deviceTypeCode = "iPod Touch 4G";
            else if (deviceTypeCode == "iPod5,1") deviceTypeCode = "iPod Touch 5G";
            else if (deviceTypeCode == "iPad1,1") deviceTypeCode = "iPad 1G";
            else if (deviceTypeCode == "iPad2,1") deviceTypeCode = "iPad 2 [WiFi]";
            else if (deviceTypeCode == "iPad2,2") deviceTypeCode = "iPad 2 [3G-GSM]";
            else if (deviceTypeCode == "iPad2,3") deviceTypeCode = "iPad 2 [3G-CDMA]";
            else if (deviceTypeCode == "iPad2,4") deviceTypeCode = "iPad 2 [WiFi Rev A]";
            else if (deviceTypeCode == "iPad2,5") deviceTypeCode = "iPad mini 1G [WiFi]";
            else if (deviceTypeCode == "iPad2,6") deviceTypeCode = "iPad mini 1G [GSM]";
            else if (deviceTypeCode == "iPad2,7") deviceTypeCode = "iPad mini 1G [GSM+CDMA]";
            else if (deviceTypeCode == "iPad3,1") deviceTypeCode = "iPad 3 [WiFi]";
            else if (deviceTypeCode == "iPad3,2") deviceTypeCode = "iPad 3 [GSM+CDMA]";
            else if (deviceTypeCode == "iPad3,3") deviceTypeCode = "iPad 3 [GSM]";
            else if (deviceTypeCode == "iPad3,4") deviceTypeCode = "iPad 4 [WiFi]";
            else if (deviceTypeCode == "iPad3,5") deviceTypeCode = "iPad 4 [GSM]";
            else if (deviceTypeCode == "iPad3,6") deviceTypeCode = "iPad 4 [GSM+CDMA]";
            else if (deviceTypeCode == "") deviceTypeCode = "";

            // At this point the variable holds either the mapped model name or the input exactly
            // as it was passed in.
            return deviceTypeCode;
        }
    }
}
