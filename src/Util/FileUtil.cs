using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Util
{
    public static class FileUtil
    {
        // a new empty folder each call
        public static string GetTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "devTANC", Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        // the files of dir that match pattern (with its sub folders when recursive); none when dir is missing
        public static IEnumerable<FileInfo> GetFiles(string dir, string pattern, bool recursive)
        {
            var info = new DirectoryInfo(dir);
            if (!info.Exists)
                return Enumerable.Empty<FileInfo>();
            return info.GetFiles(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
    }
}
