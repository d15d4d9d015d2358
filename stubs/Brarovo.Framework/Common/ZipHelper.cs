// Stand-in for Brarovo.Framework.Common.ZipHelper of the maker's framework: zip archives over System.IO.Compression.
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Brarovo.Framework.Common
{
    public static class ZipHelper
    {
        public static void ExtractZipFile(string zipFile, string targetDir, bool overwrite)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries.Where(e => e.Name.Length > 0))
                {
                    var target = Path.Combine(targetDir, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (overwrite || !File.Exists(target))
                        entry.ExtractToFile(target, overwrite);
                }
            }
        }

        /// <summary>Zips the files of dir (filter: search pattern, null = all) into zipFile.</summary>
        public static void ZipDir(string zipFile, string dir, string filter)
        {
            using (var archive = ZipFile.Open(zipFile, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(dir, string.IsNullOrEmpty(filter) ? "*" : filter, SearchOption.AllDirectories))
                    archive.CreateEntryFromFile(file, file.Substring(dir.Length).TrimStart(Path.DirectorySeparatorChar));
            }
        }
    }
}
