// Stand-in for ZetaLongPaths: file info over System.IO.FileInfo (.NET handles long paths itself).
using System;
using System.IO;

namespace ZetaLongPaths
{
    public class ZlpFileInfo
    {
        private readonly FileInfo info;

        public ZlpFileInfo(string path)
        {
            info = new FileInfo(path);
        }

        public string FullName
        {
            get { return info.FullName; }
        }

        public bool Exists
        {
            get { info.Refresh(); return info.Exists; }
        }

        public DateTime LastWriteTime
        {
            get { info.Refresh(); return info.LastWriteTime; }
        }

        public void Delete()
        {
            info.Delete();
        }

        public void CopyTo(string destinationPath, bool overwrite)
        {
            info.CopyTo(destinationPath, overwrite);
        }
    }
}
