/*
 * Sets up the shared test environment once per process. This creates a fresh temp folder holding
 * the encoder and updater executables and a storage config that points notifications at local SMTP
 * and HTTP sinks. It also aims the Config values at that folder. The static constructor does all
 * of this, so any use of TestEnv, including the empty Init, runs it first, and the folder is
 * deleted at process exit. Helpers send raw TCP requests and parse the replies into header and
 * body, find free ports, read video time and measure clip duration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.beldaVia.Tests
{
    public static class TestEnv
    {
        public const string CamId = "6f1c2a3b-0000-4000-8000-000000000001";
        public const string AnalogId = "6f1c2a3b-0000-4000-8000-000000000002";
        public const string BadPathId = "6f1c2a3b-0000-4000-8000-000000000003";
        /// <summary>
        /// A fresh GUID in "N" form gives each run its own root under the temp path.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "beldaVia-" + Guid.NewGuid().ToString("N"));
        public static readonly string Stubs = FindStubs();
        public static readonly SmtpSink Smtp;
        public static readonly HttpSink Http;

        static TestEnv()
        {
            // Creating Root\Encoder also creates Root itself.
            Directory.CreateDirectory(Path.Combine(Root, "Encoder"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(Root, true);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Encoder", "ffmpeg.exe"), Path.Combine(Root, "Encoder", "ffmpeg.exe"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoUpdater.exe"), Path.Combine(Root, "VideoUpdater.exe"));
            // A plain file named afile means the BadPathId device's storage path afile\sub can
            // never be a folder, which test_storage must report as an error.
            File.WriteAllText(Path.Combine(Root, "afile"), "x");
            Smtp = new SmtpSink();
            Http = new HttpSink(FreePort());
            var cfg = new VideoStorageCfgList { RootPath = Path.Combine(Root, "Video"), Notification = Notification(Smtp.Port) };
            // Error notices also go by HTTP to the sink's "/notify/" URL, while email goes to the
            // SMTP sink's port through Notification.
            cfg.Notification.NotifyErrorByHttp = true;
            cfg.Notification.NotifyByHttpUrl = Http.Url;
            cfg.Notification.NotyfyRestartTo = "admin@video.local";
            cfg.Devices.Add(new VideoStorageCfg { Id = BadPathId, StoragePath = Path.Combine(Root, "afile", "sub") });
            // Later tests read this VideoStorageConfig.xml back and rewrite it through the server.
            using (var stream = File.Create(Path.Combine(Root, "VideoStorageConfig.xml")))
                new XmlSerializer(typeof(VideoStorageCfgList)).Serialize(stream, cfg);
            Config.RootVideoPath = Root;
            Config.Instance.SynchronizeAccuracyTime = 5;
        }

        public static void Init() { }

        public static NotificationConfig Notification(int smtpPort)
        {
            return new NotificationConfig
            {
                NotifyErrorByEmail = true, EmailFrom = "video@video.local", EmailSubject = "Video", EmailErrorTo = "errors@video.local",
                EmailCameraWorkingTo = "camera@video.local", SmtpServer = "127.0.0.1", SmtpPort = smtpPort
            };
        }

        private static string FindStubs()
        {
            // Walks up from the build output folder until some ancestor holds a stubs folder. If
            // there is none, dir becomes null past the root and the next check throws.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "stubs");
        }

        /// <summary>
        /// Binding port 0 makes the OS pick an unused loopback port, which is released so the
        /// caller can bind it.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Uses local time, not UTC, converted by IPCameraUtils.ToVideoTime.
        /// </summary>
        public static long VideoNow { get { return IPCameraUtils.ToVideoTime(DateTime.Now); } }

        /// <summary>One request over TCP to 127.0.0.1:port; the reply up to the closed connection.</summary>
        public static Reply Send(int port, string method, string uri, byte[] body = null, string raw = null)
        {
            // Reads until the server closes the connection. The request uses HTTP/1.0 with no
            // keep-alive, and the 60-second receive timeout bounds slow replies such as encoded
            // video.
            using (var client = new TcpClient("127.0.0.1", port))
            using (var stream = client.GetStream())
            {
                // When raw is given it replaces the whole head; body, when given, is announced by
                // Content-Length and sent right after the head.
                var head = raw ?? method + " " + uri + " HTTP/1.0\r\nHost: 127.0.0.1\r\n" + (body != null ? "Content-Length: " + body.Length + "\r\n" : "") + "\r\n";
                var request = Encoding.UTF8.GetBytes(head).Concat(body ?? new byte[0]).ToArray();
                stream.Write(request, 0, request.Length);
                client.ReceiveTimeout = 60000;
                var reply = new MemoryStream();
                stream.CopyTo(reply);
                return new Reply(reply.ToArray());
            }
        }

        public static double Duration(byte[] video)
        {
            var file = Path.Combine(Root, Guid.NewGuid() + ".video");
            File.WriteAllBytes(file, video);
            var duration = IPCameraUtils.GetDurationDirectShow(file);
            File.Delete(file);
            return duration;
        }
    }

    public class Reply
    {
        public Reply(byte[] bytes)
        {
            var text = Encoding.UTF8.GetString(bytes);
            // Header is everything before the first blank line; if there is none, the whole reply
            // is Header and Body is empty.
            int end = text.IndexOf("\r\n\r\n");
            Header = end < 0 ? text : text.Substring(0, end);
            // The body offset counts the UTF-8 bytes of the decoded head plus the four separator
            // bytes, so multibyte text in the head still splits at the right byte.
            int start = end < 0 ? bytes.Length : Encoding.UTF8.GetByteCount(text.Substring(0, end + 4));
            Body = new byte[bytes.Length - start];
            Array.Copy(bytes, start, Body, 0, Body.Length);
        }

        public string Header { get; private set; }
        public byte[] Body { get; private set; }
        public string Text { get { return Encoding.UTF8.GetString(Body); } }
        /// <summary>
        /// Reads the three digits after the "HTTP/1.x " prefix: for "HTTP/1.0 500 Internal",
        /// Substring(9, 3) gives "500". A header of 12 characters or fewer, the empty one included,
        /// gives 0.
        /// </summary>
        public int Status { get { return Header.Length > 12 ? int.Parse(Header.Substring(9, 3)) : 0; } }
    }
}
