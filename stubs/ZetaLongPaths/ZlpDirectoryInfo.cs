// Stand-in for ZetaLongPaths: folder info over System.IO.DirectoryInfo (.NET handles long paths itself).
using System.IO;
using System.Linq;

namespace ZetaLongPaths
{
    public class ZlpDirectoryInfo
    {
        private readonly DirectoryInfo info;

        public ZlpDirectoryInfo(string path)
        {
            info = new DirectoryInfo(path);
        }

        public string FullName
        {
            get { return info.FullName; }
        }

        public ZlpDirectoryInfo Parent
        {
            get { return info.Parent == null ? null : new ZlpDirectoryInfo(info.Parent.FullName); }
        }

        public ZlpFileInfo[] GetFiles()
        {
            return info.GetFiles().Select(f => new ZlpFileInfo(f.FullName)).ToArray();
        }

        public ZlpDirectoryInfo[] GetDirectories()
        {
            return info.GetDirectories().Select(d => new ZlpDirectoryInfo(d.FullName)).ToArray();
        }

        public void Delete(bool recursive)
        {
            info.Delete(recursive);
        }
    }
}
