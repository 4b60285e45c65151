using System;
using System.Collections.Generic;
using System.IO;

namespace IPhoneRecovery.Util
{
    public static class VideoUtils
    {
        private static readonly HashSet<string> VideoExtensions =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".mov", ".mp4", ".m4v", ".3gp", ".avi" };

        /// <summary>
        /// Whether the file name has the extension of a video the device records or plays.
        /// </summary>
        public static bool IsKnownVideoFormat(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            return extension != null && VideoExtensions.Contains(extension);
        }
    }
}
