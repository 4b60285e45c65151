using System.Collections;
using System.Collections.Generic;
using System.IO;
using IPhoneRecovery.Decryptor;

namespace IPhoneRecovery.Models.ITunesBackups
{
    /// <summary>
    /// One iTunes backup folder with what was read from its Info.plist, Manifest.plist and
    /// Manifest.mbdb. A snapshot backup keeps its files in the Snapshot folder.
    /// </summary>
    public class IOSBackup
    {
        public DirectoryInfo DirectoryInfo { get; set; }

        public DirectoryInfo SnapshotDirectoryInfo { get; set; }

        public bool IsSnapshot { get; set; }

        public bool CustomDirectory { get; set; }

        public InfoPList InfoPList { get; set; }

        public IDictionary ManifestPlist { get; set; }

        public List<mbdbdump.mbdb.MBFileRecord> ManifestMbdb { get; set; }

        public KeyBag KeyBag { get; set; }

        public List<iPhoneApp> Apps { get; set; }

        /// <summary>
        /// Set from the manifest's IsEncrypted entry; false for a backup without a manifest.
        /// </summary>
        public bool IsEncrypted { get; private set; }

        public void InitializeFromManifestPlist()
        {
            IsEncrypted = ManifestPlist.Contains("IsEncrypted") && (bool)ManifestPlist["IsEncrypted"];
        }

        /// <summary>
        /// The regular files of one domain: their indexes in ManifestMbdb and their total size.
        /// </summary>
        public class appFiles
        {
            public List<int> indexes { get; } = new List<int>();

            public long FilesLength { get; private set; }

            public void add(int index, long length)
            {
                indexes.Add(index);
                FilesLength += length;
            }
        }

        /// <summary>
        /// An installed application; Files holds the ManifestMbdb indexes of its files.
        /// </summary>
        public class iPhoneApp
        {
            public string Key { get; set; }

            public string Identifier { get; set; }

            public string Container { get; set; }

            public List<string> Files { get; set; }

            public long FilesLength { get; set; }
        }
    }
}
