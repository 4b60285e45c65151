// Stand-in for mbdbdump: reads an iTunes backup's Manifest.mbdb (iOS 5-9), the list of files in the backup.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace mbdbdump
{
    public static class mbdb
    {
        public class MBFileRecord
        {
            public string Domain;
            public string Path;
            /// <summary>The wrapped file key of an encrypted backup: 4-byte protection class, then the key.</summary>
            public byte[] EncryptionKey;
            public ushort Mode;
            public long FileLength;
            public byte Protectionclass;
            /// <summary>The file's name in the backup folder: SHA-1 hex of "Domain-Path".</summary>
            public string key;
        }

        /// <summary>Header "mbdb" 5 0, then one big-endian record per file until the end.</summary>
        public static List<MBFileRecord> ReadMBDB(string path)
        {
            var data = File.ReadAllBytes(path);
            if (data.Length < 6 || Encoding.ASCII.GetString(data, 0, 4) != "mbdb" || data[4] != 5 || data[5] != 0)
                throw new InvalidDataException("Not a Manifest.mbdb file: " + path);

            var records = new List<MBFileRecord>();
            var offset = 6;
            while (offset < data.Length)
            {
                var record = new MBFileRecord();
                record.Domain = Text(ReadField(data, ref offset));
                record.Path = Text(ReadField(data, ref offset));
                ReadField(data, ref offset); // link target
                ReadField(data, ref offset); // data hash
                record.EncryptionKey = ReadField(data, ref offset);
                record.Mode = BinaryPrimitives.ReadUInt16BigEndian(Take(data, ref offset, 2));
                Take(data, ref offset, 8 + 4 + 4 + 3 * 4); // inode, user id, group id, three times
                record.FileLength = (long)BinaryPrimitives.ReadUInt64BigEndian(Take(data, ref offset, 8));
                record.Protectionclass = Take(data, ref offset, 1)[0];
                int propertyCount = Take(data, ref offset, 1)[0];
                for (var i = 0; i < 2 * propertyCount; i++)
                    ReadField(data, ref offset); // property name, then value
                record.key = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(record.Domain + "-" + record.Path))).ToLowerInvariant();
                records.Add(record);
            }
            return records;
        }

        /// <summary>A u16 length and that many bytes; length 0xFFFF means no value.</summary>
        private static byte[] ReadField(byte[] data, ref int offset)
        {
            var length = BinaryPrimitives.ReadUInt16BigEndian(Take(data, ref offset, 2));
            return length == 0xFFFF ? null : Take(data, ref offset, length).ToArray();
        }

        private static ReadOnlySpan<byte> Take(byte[] data, ref int offset, int count)
        {
            if (offset + count > data.Length)
                throw new InvalidDataException("Manifest.mbdb ends inside a record.");
            var span = new ReadOnlySpan<byte>(data, offset, count);
            offset += count;
            return span;
        }

        private static string Text(byte[] field)
        {
            return field == null ? string.Empty : Encoding.UTF8.GetString(field);
        }
    }
}
