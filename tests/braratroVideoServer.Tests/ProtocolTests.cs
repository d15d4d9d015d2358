/*
 * Drives the server's "/VideoProtocol" commands, plus a few dash-separated legacy paths, through
 * the fixture xUnit injects, and checks status codes, headers and decoded bodies. Most requests
 * are built by Cmd, which adds the camera id and a window from an hour back to a minute ahead.
 * Several tests need at least two of that camera's files inside this window. Replies are decoded
 * with ProtocolHelper, Json.NET, GZip or Zip readers, and video bodies are measured with
 * TestEnv.Duration. The "agent" collection and the assembly-wide parallelization switch keep these
 * tests from running alongside the other classes that share the server.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Brarovo.beldaVia.Tests
{
    /// <summary>Jobs of "/VideoProtocol?cmd=" over TCP on 127.0.0.1.</summary>
    [Collection("agent")]
    public class ProtocolTests
    {
        private readonly AgentFixture server;

        public ProtocolTests(AgentFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Builds the "&amp;from=...&amp;to=..." suffix from an hour before now to a minute after.
        /// With unix set, now is Unix seconds from UtcNow; otherwise it is TestEnv.VideoNow. This
        /// matches the flag the theories pair with get_video and get_video2. For example, now =
        /// 1000000 gives from=996400 and to=1000060.
        /// </summary>
        private static string Range(bool unix)
        {
            long now = unix ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : TestEnv.VideoNow;
            return "&from=" + (now - 3600) + "&to=" + (now + 60);
        }

        /// <summary>
        /// The cmd and id are appended unescaped, so they must already be URL-safe; the id defaults
        /// to TestEnv.CamId.
        /// </summary>
        private string Cmd(string cmd, string id = TestEnv.CamId, bool unix = false)
        {
            return "/VideoProtocol?cmd=" + cmd + "&id=" + id + Range(unix);
        }

        [Fact]
        public void GetEncoderInfoNamesFfmpeg()
        {
            var info = ProtocolHelper.Deserialize<VideoEncoderInfo>(server.Get("/VideoProtocol?cmd=get_encoder_info").Text);
            Assert.Equal("ffmpeg.exe", info.Encoder);
        }

        [Theory]
        [InlineData("get_video", true)]
        [InlineData("get_video2", false)]
        public void GetVideoJoinsTheRecordedClips(string cmd, bool unix)
        {
            // The joined clip is written to a temp file by TestEnv.Duration and must play for at
            // least two seconds.
            var reply = server.Get(Cmd(cmd, unix: unix) + "&baudrate=300&resolution=160x120");
            Assert.Equal(200, reply.Status);
            Assert.Contains("Content-Type: video/avi", reply.Header);
            Assert.True(TestEnv.Duration(reply.Body) >= 2);
        }

        [Fact]
        public void GetVideoLocalListsClosedFiles()
        {
            var info = ProtocolHelper.Deserialize<LocalFilesInfo>(server.Get(Cmd("get_video_local")).Text);
            Assert.True(info.Files.Count >= 2);
            // Each listed file must exist on disk, last at least a second and have To later than
            // From.
            Assert.All(info.Files, f => Assert.True(File.Exists(f.FileName) && f.Duration >= 1 && f.To > f.From));
        }

        [Fact]
        public void GetVideoFilesInfoListsTheFiles()
        {
            var files = JArray.Parse(server.Get(Cmd("get_video_files_info")).Text);
            Assert.True(files.Count >= 2);
            Assert.All(files, f => Assert.True(File.Exists((string)f["FileName"])));
        }

        [Theory]
        [InlineData("rebuild_storage")]
        public void CommandsWithoutReplySendNothing(string cmd)
        {
            // An empty Header means the connection closed with nothing written, because Reply puts
            // all received text into Header when there is no blank line, so zero bytes give "".
            var reply = server.Get(Cmd(cmd));
            Assert.Empty(reply.Header);
        }

        [Fact]
        public void GetVideoFilesZippedIsTheGzippedStorageList()
        {
            var reply = server.Get("/VideoProtocol?cmd=get_video_files_zipped");
            // The body is a gzip stream of a JSON object keyed by device id, and the camera's
            // array must hold at least two entries; the legacy "/storegelist" path must mention
            // the same id.
            using (var gzip = new GZipStream(new MemoryStream(reply.Body), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip))
            {
                var list = JObject.Parse(reader.ReadToEnd());
                Assert.True(((JArray)list[TestEnv.CamId]).Count >= 2);
            }
            Assert.Contains(TestEnv.CamId, server.Get("/storegelist-0-0-0-0-0").Text);
        }

        [Fact]
        public void GetDevicesListSendsPasswordsInBase64()
        {
            var list = ProtocolHelper.Deserialize<VideoConnectionInfoList>(server.Get("/VideoProtocol?cmd=get_devices_list").Text);
            var cam = list.Devices.Single(d => d.Id == TestEnv.CamId);
            // The password is expected as the Base64 of the UTF-8 bytes of "secret". The Cyrillic
            // name must arrive unchanged in both the list and the legacy "/deviceinfo" reply.
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("secret")), cam.IpCameraPassword);
            Assert.Equal("Касса 1", cam.Name);
            Assert.Equal("Касса 1", ProtocolHelper.Deserialize<VideoConnectionInfo>(server.Get("/deviceinfo-0-0-0-0-" + TestEnv.CamId).Text).Name);
        }

        [Fact]
        public void GetFullAgentLogZipsTheEncoderLog()
        {
            // The get_video2 request comes first; the log archive fetched afterwards must contain
            // an entry with the encoder log's name.
            server.Get(Cmd("get_video2"));
            var reply = server.Get("/VideoProtocol?cmd=get_full_agent_log");
            Assert.Contains("Content-Type: application/zip", reply.Header);
            using (var zip = new ZipArchive(new MemoryStream(reply.Body)))
                Assert.Contains(zip.Entries, e => e.Name == "braratro-evtatix-encoder.log");
        }

        [Fact]
        public void TestStorageProbesTheRoot()
        {
            var text = server.Get("/VideoProtocol?cmd=test_storage").Text;
            // The storage root under TestEnv.Root must be reported as OK with its free space. The
            // BadPathId device's path runs through the plain file "afile", so its "sub" folder
            // must be reported as an error.
            Assert.Contains(Path.Combine(TestEnv.Root, "Video") + ": OK, free", text);
            Assert.Contains("sub: Error", text);
        }

        [Fact]
        public void GetMmsBroadcastsTheClipOnThePort()
        {
            // Starts the request at the first local file's start date, converted by
            // IPCameraUtils.ToVideoTime. The window has length 1, uses width 160 and goes to a
            // free port.
            var local = ProtocolHelper.Deserialize<LocalFilesInfo>(server.Get(Cmd("get_video_local")).Text);
            long start = IPCameraUtils.ToVideoTime(local.Files[0].FileStartDate);
            int port = TestEnv.FreePort();
            var reply = server.Get("/VideoProtocol?cmd=get_mms&id=" + TestEnv.CamId + "&from=" + start + "&to=" + (start + 1) + "&port=" + port + "&width=160");
            var info = ProtocolHelper.Deserialize<VideoMmsResponce>(reply.Text);
            Assert.Equal(1, info.files);
            Assert.Equal(port, info.port);
            byte[] asf = null;
            // The broadcast may start after the reply, so the download is retried up to 100 times,
            // 100 ms apart, which is about ten seconds in all.
            for (int i = 0; i < 100 && asf == null; i++)
            {
                try { asf = new WebClient().DownloadData("http://127.0.0.1:" + port + "/"); }
                catch (WebException) { Thread.Sleep(100); }
            }
            Assert.Equal(new byte[] { 0x30, 0x26, 0xB2, 0x75 }, asf.Take(4).ToArray());
            Assert.True(asf.Length > 10000);
        }

        [Fact]
        public void GetMjpgLocalStreamsJpegParts()
        {
            var reply = server.Get(Cmd("get_mjpg_local"));
            // The reply must be a multipart stream with the boundary named in its header, open
            // with that boundary and carry at least one JPEG part.
            Assert.Contains("multipart/x-mixed-replace;boundary=ffmpeg", reply.Header);
            Assert.StartsWith("--ffmpeg", reply.Text);
            Assert.Contains("Content-type: image/jpeg", reply.Text);
        }

        /// <summary>
        /// Each case pairs a failing request with text the 500 reply must contain. The failures are
        /// a window with no events, an unknown device id, an unknown command, a bad file number in
        /// the legacy videodata2 path, and an unknown device on the deviceinfo path.
        /// </summary>
        [Theory]
        [InlineData("/VideoProtocol?cmd=get_video2&id=" + TestEnv.CamId + "&from=1000&to=2000", "no recorded events")]
        [InlineData("/VideoProtocol?cmd=get_video&id=00000000-0000-0000-0000-0000000000aa&from=1000&to=2000", "Драйвер устройства не найден")]
        [InlineData("/VideoProtocol?cmd=no_such_command", "Unknown command")]
        [InlineData("/videodata2-1000-10-10-5-" + TestEnv.CamId, "Неверный номер файла")]
        [InlineData("/deviceinfo-0-0-0-0-00000000-0000-0000-0000-0000000000aa", "Драйвер устройства не найден")]
        public void ErrorsAnswer500(string uri, string message)
        {
            var reply = server.Get(uri);
            Assert.Equal(500, reply.Status);
            Assert.Contains(message, reply.Text);
        }

        [Fact]
        public void MalformedRequestIsDropped()
        {
            // Sends a line that is not HTTP and expects the connection to close with no reply; the
            // GetVersion call then checks that the server still answers.
            var reply = TestEnv.Send(server.Port, null, null, raw: "garbage\r\n\r\n");
            Assert.Empty(reply.Header);
            Assert.Equal(200, server.Get("/VideoInfo/GetVersion").Status);
        }

        [Fact]
        public void RootPathIsAnswered()
        {
            // A bare "GET /" carries no command and must be answered like an unknown command:
            // status 500 with exactly "Unknown command" as the body.
            var reply = TestEnv.Send(server.Port, null, null, raw: "GET / HTTP/1.0\r\n\r\n");
            Assert.Equal(500, reply.Status);
            Assert.Equal("Unknown command", reply.Text);
        }
    }
}
