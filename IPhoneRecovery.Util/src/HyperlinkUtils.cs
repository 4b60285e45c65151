using System.Diagnostics;

namespace IPhoneRecovery.Util
{
    public static class HyperlinkUtils
    {
        /// <summary>
        /// Opens a web address or mailto: link with the program the system has for it.
        /// </summary>
        public static void ExecuteHyperlink(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
