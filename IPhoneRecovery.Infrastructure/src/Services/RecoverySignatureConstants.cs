namespace IPhoneRecovery.Infrastructure.Services
{

    /// <summary>
    /// Signature constant values.
    /// </summary>
    public static class RecoverySignatureConstants
    {
        /// <summary>
        /// Get the datatype for the column at iCol. Records written by the
        /// UPDATE and INSERT commands may be found in tables with a schema different
        /// from the current schema, for example the column count or type of columns
        /// may vary.
        ///
        /// The process used to interpret the page formats below, is as
        /// follows:
        ///   + If the value is 0, then the datatype is the 'null' datatype.
        ///   + If the value is 1, then the datatype is 8-bit twos-complement
        ///     integer.
        ///   + If the value is 2, then the datatype is big-endian 16-bit
        ///     twos-complement integer.
        ///   + If the value is 3, then the datatype is big-endian 24-bit
        ///     twos-complement integer.
        ///   + If the value is 4, then the datatype is big-endian 32-bit
        ///     twos-complement integer.
        ///   + If the value is 5, then the datatype is big-endian 48-bit
        ///     twos-complement integer.
        ///   + If the value is 6, then the datatype is big-endian
        ///     64-bit twos-complement integer.
        ///   + If the value is 7, then the datatype is a big-endian IEEE
        ///     64-bit floating point number.
        ///   + If the value is 8 then the datatype is the integer 0.
        ///   + If the value is 9 then the datatype is the integer 1.
        ///   + If the value is 10 or 11 then the serial type is invalid.
        ///   + If the value is N>=12 and even then the datatype is a BLOB with
        ///     (N-12)/2 bytes.
        ///   + If the value is N>=13 and odd then the datatype is a string with
        ///     (N-13)/2 bytes in the encoding of the database.
        /// </summary>
        public const int TEXT = -2;
        /// <summary>
        /// Negative codes lie below serial type 0, the lowest value a record header can hold. They
        /// can therefore tag app-level kinds without colliding with a stored serial type.
        /// </summary>
        public const int BOOL = -1;
        /// <summary>
        /// Matches serial type 0, which carries no payload bytes.
        /// </summary>
        public const int NULL = 0;
        /// <summary>
        /// The integer codes 1 to 5 equal the serial type values, so INT8 through INT48 read 1, 2,
        /// 3, 4 and 6 big-endian bytes respectively.
        /// </summary>
        public const int INT8 = 1;
        public const int INT16 = 2;
        public const int INT24 = 3;
        public const int INT32 = 4;
        public const int INT48 = 5;
        public const int INT64 = 6;
        public const int FLOAT = 7;
        /// <summary>
        /// Serial types 8 and 9 store no payload. The value is implied by the type itself.
        /// </summary>
        public const int CONST0 = 8;
        public const int CONST1 = 9;
        /// <summary>
        /// Per the rules above, a header value N of 12 or more is not listed here. For example, 19
        /// is a 3-byte string, since (19-13)/2 = 3, and 16 is a 2-byte BLOB, since (16-12)/2 = 2.
        /// </summary>
        public const int RESERVED0 = 10;
        public const int RESERVED1 = 11;
        /// <summary>
        /// Also negative, so like TEXT and BOOL it never matches a header serial type.
        /// </summary>
        public const int XASCII = -99;
        public const int a = -88;
        public const int b = -77;

    }
}
