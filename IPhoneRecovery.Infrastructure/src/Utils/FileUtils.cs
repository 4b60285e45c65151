/*
 * Static file-system helpers that check folder access rules, compare files byte for byte, create
 * or empty folders, write byte arrays or embedded resources to disk and find drives. Content type
 * detection reads a file's first bytes and passes them to urlmon's FindMimeFromData;
 * GetDefaultExtension can then turn that MIME type into an extension through the registry. The
 * methods share no state apart from the BYTES_TO_READ chunk size, which is used for both
 * comparison and resource copying.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using ZetaLongPaths;

namespace IPhoneRecovery.Infrastructure.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Chunk size in bytes. FilesAreEqual compares it eight bytes at a time, so it must stay a
        /// multiple of sizeof(long).
        /// </summary>
        public const int BYTES_TO_READ = 4096;

        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 FindMimeFromData(
            UInt32 pBC,
            [MarshalAs(UnmanagedType.LPStr)] String pwzUrl,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)] 
			byte[] pBuffer,
            UInt32 cbSize,
            [MarshalAs(UnmanagedType.LPStr)] String pwzMimeProposed,
            UInt32 dwMimeFlags,
            out UInt32 ppwzMimeOut,
            UInt32 dwReserverd
    );

        /// <summary>
        /// A rule counts only if its rights hold every bit of the mask. A single matching Deny
        /// outweighs any number of matching Allows, and a folder with no matching rule reads as
        /// false.
        /// </summary>
        public static bool CanRead(string path)
        {
            bool allow = false;
            bool deny = false;
            DirectorySecurity acl = new DirectoryInfo(path).GetAccessControl();
            if (acl == null)
                return false;
            // Both flags are true, so explicit and inherited rules are both examined, with
            // identities given as SIDs.
            AuthorizationRuleCollection arc = acl.GetAccessRules(true, true, typeof (SecurityIdentifier));
            if (arc == null)
                return false;


            foreach (FileSystemAccessRule rule in arc)
            {

                if (((int) rule.FileSystemRights & 131209) == 131209)
                {
                    if (rule.AccessControlType == AccessControlType.Allow)
                        allow = true;
                    else if (rule.AccessControlType == AccessControlType.Deny)
                        deny = true;

                }

            }

            return allow && !deny;

        }

        /// <summary>
        /// Writes the whole array to the file in one call, replacing any earlier contents.
        /// </summary>
        public static void CreateFile(byte[] data, string fileFullPath)
        {


            using (var compressedStream = new MemoryStream(data))
            {
                // Create truncates an existing file, so no old tail is left past the new data.
                using (var outStream = new FileStream(fileFullPath, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[compressedStream.Length];
                    compressedStream.Read(buffer, 0, (int) compressedStream.Length);
                    outStream.Write(buffer, 0, buffer.Length);
                    outStream.Flush();
                    outStream.Close();
                    compressedStream.Flush();
                    compressedStream.Close();
                }


            }
        }

        /// <summary>
        /// Files of different lengths are unequal without being opened. Equal lengths are then
        /// compared chunk by chunk.
        /// </summary>
        public static bool FilesAreEqual( FileInfo first,  FileInfo second)
        {
            if (first.Length != second.Length)
                return false;

            // Counts the chunks to read, rounding up. For example, 10000 bytes gives 10000 / 4096
            // = 2.44, so 3 reads.
            int iterations = (int)Math.Ceiling((double)first.Length / BYTES_TO_READ);

            using (FileStream fs1 = first.OpenRead())
            using (FileStream fs2 = second.OpenRead())
            {
                 byte[] one = new byte[BYTES_TO_READ];
                 byte[] two = new byte[BYTES_TO_READ];

                for (int i = 0; i < iterations; i++)
                {
                    fs1.Read(one, 0, BYTES_TO_READ);
                    fs2.Read(two, 0, BYTES_TO_READ);

                    // Compares eight bytes per step, which is 512 steps for each 4096-byte chunk.
                    for (int j = 0; j < BYTES_TO_READ; j += sizeof(long))
                        if (BitConverter.ToInt64(one, j) != BitConverter.ToInt64(two, j))
                            return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the folder exists after CreateDirectory. A folder that already exists also
        /// returns true.
        /// </summary>
        public static bool CreateFolder(string folder)
        {
            var folderInfo = Directory.CreateDirectory(folder);
            if (folderInfo.Exists)
                return true;

            return false;
        }

        /// <summary>
        /// Empties the folder: files first, then each subfolder recursively. The folder itself is
        /// kept. Any failure throws, so a normal return is always true.
        /// </summary>
        public static bool DeleteAllFromFolder(ZlpDirectoryInfo directoryInfo)
        {
            foreach (ZlpFileInfo fileInfo in directoryInfo.GetFiles())
                fileInfo.Delete();

            foreach (ZlpDirectoryInfo subDirectory in directoryInfo.GetDirectories())
                subDirectory.Delete(true);

            return true;

        }

        /// <summary>
        /// Builds the DriveInfo from the parent folder's path, and DriveInfo resolves that path to
        /// its drive.
        /// </summary>
        public static DriveInfo GetDriveInfo(this ZlpDirectoryInfo directory)
        {
            return new DriveInfo(directory.Parent.FullName);
        }

        public static DriveInfo GetSystemDriveInfo()
        {
            var drives = DriveInfo.GetDrives();
            DriveInfo systemDrive = null;

            foreach (DriveInfo drive in drives)
            {
                // Matches the drive root against the root of the system directory, such as "C:\".
                // If no drive matches, null is returned.
                if (drive.Name.Equals(Path.GetPathRoot(Environment.SystemDirectory)))
                {
                    systemDrive = drive;
                }

            }
            return systemDrive;
        }

        /// <summary>
        /// Copies the named embedded resource in chunks until Read returns 0, overwriting any file
        /// at the path.
        /// </summary>
        public static void WriteResourceToFile(Assembly assembly, string resname, string path)
        {

            Stream input = assembly.GetManifestResourceStream(resname);
            using (var output = new FileStream(path, FileMode.Create))
            {
                byte[] buffer = new byte[BYTES_TO_READ];
                int r;
                while ((r = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, r);
                }
            }
        }

        public static string GetMimeFromFile(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException(filename + " not found");

            // Files shorter than 256 bytes leave the rest of the buffer as zeros. The full
            // 256-byte buffer is passed to FindMimeFromData either way.
            byte[] buffer = new byte[256];
            using (var fs = new FileStream(filename, FileMode.Open))
            {
                if (fs.Length >= 256)
                    fs.Read(buffer, 0, 256);
                else
                    fs.Read(buffer, 0, (int) fs.Length);
            }
            try
            {
                UInt32 mimetype;
                FindMimeFromData(0, null, buffer, 256, null, 0, out mimetype, 0);
                // The native call returns a pointer to a Unicode string. The string is copied into
                // managed memory before the COM task memory is freed.
                var mimeTypePtr = new IntPtr(mimetype);
                var mime = Marshal.PtrToStringUni(mimeTypePtr);
                Marshal.FreeCoTaskMem(mimeTypePtr);
                return mime;
            }
            catch (Exception)
            {
                return "unknown/unknown";
            }
        }

        public static string GetDefaultExtension(string mimeType)
        {
            string result;
            // Looks up the MIME type under HKEY_CLASSES_ROOT in the Content Type database and
            // reads its Extension value. A missing key or value gives an empty string.
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type\" + mimeType, false);
            object value = key != null ? key.GetValue("Extension", null) : null;
            result = value != null ? value.ToString() : string.Empty;
            return result;
        }

        public static string GetExtension(string path)
        {
            // Returns the text from the last dot onward, dot included; a path with no dot has
            // an empty extension.
            int dot = path.LastIndexOf(".", StringComparison.Ordinal);
            // For example, "a.tar.gz" gives ".gz".
            return dot < 0 ? string.Empty : path.Substring(dot);
        }
    }
}
