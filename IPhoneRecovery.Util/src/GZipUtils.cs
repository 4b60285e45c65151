/*
 * Expands a complete gzip stream held in a byte array and returns the uncompressed bytes, all in
 * memory.
 */
using System.IO;
using System.IO.Compression;

namespace IPhoneRecovery.Util
{
    public static class GZipUtils
    {
        public static byte[] Decompress(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                // Input that is not gzip makes GZipStream throw InvalidDataException.
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
