using System.Globalization;

namespace IPhoneRecovery.Util
{
    public static class StringUtils
    {
        /// <summary>Shown for a value that is unreadable or in the future.</summary>
        public const string EmptyStringBlankSpace = " ";
        /// <summary>Shown for a value the record does not have.</summary>
        public const string EmptyStringHyphen = "-";
        public const string EmptyStringDefault = "";

        private const int ShortUrlLength = 15;
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        public static string NullToEmpty(string text)
        {
            return text ?? string.Empty;
        }

        /// <summary>
        /// A byte count as text, e.g. 1536 gives "1.5 KB".
        /// </summary>
        public static string BytesToString(long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (System.Math.Abs(size) >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.#", CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
        }

        /// <summary>
        /// AddressBook keeps its own labels as "_$!&lt;Mobile&gt;!$_"; this gives "Mobile". Labels the
        /// user typed come back unchanged.
        /// </summary>
        public static string FormatAbMultiValueLabel(string label)
        {
            return NullToEmpty(label).Replace("_$!<", string.Empty).Replace(">!$_", string.Empty);
        }

        /// <summary>
        /// The URL without scheme and "www.", cut to its first 15 characters.
        /// </summary>
        public static string ClearUrl(this string url)
        {
            string text = url;
            foreach (string prefix in new[] { "http://", "https://", "www." })
            {
                if (text.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
                    text = text.Substring(prefix.Length);
            }
            return text.Length > ShortUrlLength ? text.Substring(0, ShortUrlLength) : text;
        }

        /// <summary>
        /// "+44 (0) 7700 900123" gives "+447700900123".
        /// </summary>
        public static string RemoveSpacesAndPhoneBracketZeros(string phoneNumber)
        {
            return NullToEmpty(phoneNumber).Replace("(0)", string.Empty).Replace(" ", string.Empty);
        }
    }
}
