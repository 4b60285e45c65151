namespace IPhoneRecovery.Util
{
    public static class SQLiteUtils
    {
        /// <summary>
        /// Reads an SQLite varint at offset: { value, length in bytes }. Bytes 1-8 give 7 bits each
        /// while their high bit is set; a 9th byte gives all 8 bits. A varint cut off by the end of
        /// the data gives what was read.
        /// </summary>
        public static long[] ParseVarInt(byte[] data, long offset)
        {
            long value = 0;
            int length = 0;
            while (offset + length < data.Length)
            {
                byte b = data[offset + length];
                length++;
                if (length == 9)
                    return new[] { (value << 8) | b, length };
                value = (value << 7) | (long)(b & 0x7F);
                if ((b & 0x80) == 0)
                    break;
            }
            return new[] { value, (long)length };
        }
    }
}
