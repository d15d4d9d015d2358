// Stand-in for Brarovo.VideoUtils.IPCameraUtils: video time conversions, durations (read with Debian's ffprobe), mime types.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Brarovo.VideoUtils
{
    public static class IPCameraUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static readonly string Version = typeof(IPCameraUtils).Assembly.GetName().Version.ToString();

        /// <summary>Unix time (UTC seconds) to local wall-clock time.</summary>
        public static DateTime FromUnixTime(long unixTime)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime).ToLocalTime();
        }

        /// <summary>Video time (seconds since 1970-01-01 in local wall-clock time) to local time.</summary>
        public static DateTime FromVideoTime(long videoTime)
        {
            return DateTime.SpecifyKind(Epoch.AddSeconds(videoTime), DateTimeKind.Local);
        }

        public static long ToVideoTime(DateTime time)
        {
            return (long)(time - Epoch).TotalSeconds;
        }

        public static double GetDurationDirectShow(string fileName)
        {
            return GetFileLength(fileName);
        }

        public static double GetAsfFileLength(string fileName)
        {
            return GetFileLength(fileName);
        }

        private static double GetFileLength(string fileName)
        {
            double duration;
            var text = Probe(fileName, "format=duration");
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out duration) ? duration : 0;
        }

        /// <summary>Runs ffprobe and returns the requested entries as "key=value" lines (empty when the file cannot be read).</summary>
        internal static string Probe(string fileName, string entries)
        {
            if (!File.Exists(fileName)) return string.Empty;
            var start = new ProcessStartInfo("ffprobe", string.Format("-v error -show_entries {0} -of default=nw=1:nk=1 \"{1}\"", entries, fileName))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static string GetVideoMimeTypeByFileExt(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".avi": return "video/avi";
                case ".asf": return "video/x-ms-asf";
                case ".wmv": return "video/x-ms-wmv";
                case ".mp4": return "video/mp4";
                case ".ts": return "video/mp2t";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }
    }
}
