using System.IO;
using System.Linq;

namespace IPhoneRecovery.Util
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// Total size of all files below the folder, as display text.
        /// </summary>
        public static string GetDirectorySize(string path)
        {
            long bytes = new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            return StringUtils.BytesToString(bytes);
        }
    }
}
