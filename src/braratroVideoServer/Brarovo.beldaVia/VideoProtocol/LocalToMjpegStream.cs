/*
 * Sends the recorded video that overlaps a requested time range back over the caller's own
 * connection as multipart MJPEG. Start takes the driver and range from the request parameters and
 * writes an HTTP 1.0 response header. It then runs ffmpeg once for each stored file and copies its
 * standard output straight into the connection until the process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using log4net;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils;

namespace Brarovo.beldaVia.VideoProtocol
{
    /// <summary>
    /// Записанное видео как MJPEG (multipart) в то же соединение
    /// </summary>
    internal class LocalToMjpegStream
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(LocalToMjpegStream));

        public void Start(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var values = new EncoderValues(paramValues);
            var files = Storage.Instance.GetFileInfoForTime(values.Driver, values.From, values.To);
            var stream = ((TcpListenerHelper.ClientCache)context).Stream;
            var header = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nServer: Simple Http\r\nContent-Type: multipart/x-mixed-replace;boundary=ffmpeg\r\nConnection: close\r\n\r\n");
            stream.Write(header, 0, header.Length);
            foreach (var file in files)
            {
                Log.InfoFormat("MJPEG: {0} [{1}, {2}]", file.FileName, file.From, file.To);
                // From and To are seconds from the file start, so a part with From 10 and To 70
                // seeks to 10 s and encodes 60 s.
                var start = new ProcessStartInfo(VideoEncoder.FfmpegFilePath,
                    string.Format("-ss {0} -i \"{1}\" -t {2} -f mpjpeg -", file.From, file.FileName, file.To - file.From))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (var process = Process.Start(start))
                {
                    process.StandardOutput.BaseStream.CopyTo(stream);
                    process.WaitForExit();
                }
            }
        }
    }
}
