// Stand-in for the maker's log4net.Appender.ZippedRollingFileAppender (Brarovo framework): a rolling file
// appender that zips every rolled file beside the live one and keeps only the newest maxFilesCount zips.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace log4net.Appender
{
    public class ZippedRollingFileAppender : RollingFileAppender
    {
        private readonly int maxFilesCount;

        public ZippedRollingFileAppender(bool byDay, int maxFilesCount)
        {
            if (!byDay)
                throw new NotSupportedException("Only rolling by day is stood in for: no caller rolls by size.");
            this.maxFilesCount = maxFilesCount;
            RollingStyle = RollingMode.Date;
            DatePattern = ".yyyy-MM-dd";
        }

        // Called when the appender is activated and again after every roll, once the rolled file is closed.
        protected override void OpenFile(string fileName, bool append)
        {
            base.OpenFile(fileName, append);
            ZipRolledFiles(fileName);
        }

        private void ZipRolledFiles(string liveFile)
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(liveFile));
            var pattern = Path.GetFileName(liveFile) + ".*";
            foreach (var rolled in Directory.GetFiles(directory, pattern))
            {
                if (string.Equals(Path.GetFullPath(rolled), Path.GetFullPath(liveFile)) || rolled.EndsWith(".zip"))
                    continue;
                var zip = rolled + ".zip";
                if (System.IO.File.Exists(zip))
                    System.IO.File.Delete(zip);
                using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                    archive.CreateEntryFromFile(rolled, Path.GetFileName(rolled));
                System.IO.File.SetLastWriteTimeUtc(zip, System.IO.File.GetLastWriteTimeUtc(rolled));
                System.IO.File.Delete(rolled);
            }

            var old = Directory.GetFiles(directory, pattern)
                .Where(f => f.EndsWith(".zip"))
                .OrderByDescending(System.IO.File.GetLastWriteTimeUtc)
                .Skip(maxFilesCount);
            foreach (var zip in old)
                System.IO.File.Delete(zip);
        }
    }
}
