/*
 * Checks the "/VideoInfo/" commands and the legacy dash-separated paths on the shared server
 * fixture, plus some helpers called in process. Requests go through the fixture's Get and Post.
 * Results are read from the reply text, from files the server writes under TestEnv.Root, or from
 * the SMTP sink. Several tests change state that outlasts them: the storage config file, files in
 * Root, PATH for the duration of one test, and the encoder config beside the assembly.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils.Protocol;
using Xunit;

namespace Brarovo.beldaVia.Tests
{
    /// <summary>Jobs of "/VideoInfo/" and of the old protocol.</summary>
    [Collection("agent")]
    public class VideoInfoTests
    {
        private readonly AgentFixture server;

        public VideoInfoTests(AgentFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void GetVersionListsTheThreeModules()
        {
            var info = ProtocolHelper.Deserialize<VersionInfo>(server.Get("/VideoInfo/GetVersion").Text);
            // The module names must come back in exactly this order.
            Assert.Equal(new[] { "Brarovo.Framework.dll", "braratroVideoServer.exe", "Brarovo.VideoUtils.dll" }, info.Modules.Select(m => m.ModuleName));
        }

        [Theory]
        [InlineData("WorkStatistic?id=" + TestEnv.CamId + "&", 1)]
        [InlineData("WorkStatisticForAll?", 2)]
        public void WorkStatisticListsSavedIntervals(string cmd, int drivers)
        {
            // WorkStatistic asks for one camera and needs at least one driver; WorkStatisticForAll
            // needs at least two. Either way, the camera must show NowSave and at least two saved
            // intervals, each of a second or more and nonzero size.
            var uri = "/VideoInfo/" + cmd + "from=" + (TestEnv.VideoNow - 3600) + "&to=" + (TestEnv.VideoNow + 60);
            var list = ProtocolHelper.Deserialize<DriverStatisticList>(server.Get(uri).Text);
            Assert.True(list.Drivers.Count >= drivers);
            var cam = list.Drivers.Single(d => d.Id == new Guid(TestEnv.CamId));
            Assert.True(cam.NowSave);
            Assert.True(cam.Saved.Count >= 2 && cam.Saved.All(s => s.DurationSec >= 1 && s.SizeKb > 0));
        }

        [Fact]
        public void DoUpdateStartsTheUpdaterWithTheSavedZip()
        {
            var zip = Zip("payload.bin");
            // DoUpdate must answer with no data at all, after which the test waits for
            // VideoUpdater.log in Root.
            Assert.Empty(server.Post("/VideoInfo/DoUpdate", zip).Header);
            var log = Path.Combine(TestEnv.Root, "VideoUpdater.log");
            // Waits up to 50 × 100 ms, about five seconds, for the log to appear.
            for (int i = 0; i < 50 && !File.Exists(log); i++) Thread.Sleep(100);
            // The archive path is the text after the first "update: " in the log, and that file
            // must hold exactly the posted bytes.
            var archive = File.ReadAllText(log).Split(new[] { "update: " }, StringSplitOptions.None)[1].Trim();
            Assert.Equal(zip, File.ReadAllBytes(archive));
        }

        [Fact]
        public void DoUpdateUpdaterCopiesTheZippedFiles()
        {
            server.Post("/VideoInfo/DoUpdateUpdater", Zip("updater.bin"));
            // The posted zip holds one entry, updater.bin, which must end up in Root with the
            // payload's bytes.
            Assert.Equal(Payload, File.ReadAllBytes(Path.Combine(TestEnv.Root, "updater.bin")));
        }

        /// <summary>
        /// 5000 bytes of i * 7 cut to a byte; for example, i = 40 gives 280, which becomes 24.
        /// </summary>
        private static readonly byte[] Payload = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();

        private static byte[] Zip(string name)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. Disposing the
            // archive is what writes out the zip, so ToArray must come after the using block.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry(name).Open())
                entry.Write(Payload, 0, Payload.Length);
            return stream.ToArray();
        }

        [Fact]
        public void RebootCompRunsShutdownFromPath()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            // Puts the Shutdown folder under Stubs ahead of the rest of PATH, so that a program
            // named shutdown is found there first. The finally block restores PATH for later
            // tests.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(TestEnv.Stubs, "Shutdown") + Path.PathSeparator + path);
            try
            {
                var text = server.Get("/VideoInfo/RebootComp").Text;
                Assert.Contains("shutdown stand-in: -r", text);
                Assert.Contains("Result: 0", text);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Theory]
        [InlineData("TestSendEmailError", "errors-test@video.local", "OK")]
        [InlineData("TestSendEmailCamera", "camera-test@video.local", "OK")]
        [InlineData("TestSendEmailError", "closed-port@video.local", "Error: ")]
        public void TestMailGoesWithThePostedSettings(string cmd, string to, string answer)
        {
            // The closed-port case points SMTP at a port FreePort has just released, so sending
            // fails and the reply starts with "Error: ". The other cases use the sink and must see
            // the address arrive within WaitFor's ten seconds.
            var cfg = TestEnv.Notification(to.StartsWith("closed") ? TestEnv.FreePort() : TestEnv.Smtp.Port);
            // Both recipient fields get the address, so either command sends to it.
            cfg.EmailErrorTo = cfg.EmailCameraWorkingTo = to;
            var reply = server.Post("/VideoInfo/" + cmd, Encoding.UTF8.GetBytes(ProtocolHelper.SerializeObject(cfg)));
            Assert.StartsWith(answer, reply.Text);
            if (answer == "OK")
                Assert.True(TestEnv.Smtp.WaitFor(to));
        }

        [Theory]
        [InlineData("videoinfo", true)]
        [InlineData("videoinfo2", false)]
        public void OldVideoInfoCountsTheFilesAndVideoDataSendsOne(string cmd, bool unix)
        {
            long now = unix ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() : TestEnv.VideoNow;
            // The segments are now, 3600 and 60, then 0 for the info request or 1 for the data
            // request, then the camera id. For example, now = 5000 gives
            // "/videoinfo-5000-3600-60-0-" followed by the id.
            var args = "-" + now + "-3600-60-";
            var info = ProtocolHelper.Deserialize<VideoCountInfo>(server.Get("/" + cmd + args + "0-" + TestEnv.CamId).Text);
            Assert.True(info.result >= 2);
            Assert.All(info.files, f => Assert.Equal("avi", f));
            // Replacing "info" with "data" turns videoinfo into videodata and videoinfo2 into
            // videodata2.
            var data = server.Get("/" + cmd.Replace("info", "data") + args + "1-" + TestEnv.CamId);
            Assert.Contains("Content-Type: video/avi", data.Header);
            Assert.True(TestEnv.Duration(data.Body) >= 1);
        }

        [Theory]
        [InlineData("sleep", "5", false)]
        [InlineData("seq", "300000", true)]
        public void StartProcessWithRedirectReturnsTheProcessAfterTheWait(string file, string args, bool exited)
        {
            // Both processes get a 3000 ms wait: sleep 5 must still be running when returned,
            // while seq 300000 must have exited.
            using (var p = EncoderHelper.StartProcessWithRedirect(file, args, null, 3000))
                Assert.Equal(exited, p.HasExited);
        }

        [Fact]
        public void AviDemuxUsesTheDefaultConfigItWritesOnFirstStart()
        {
            // Deletes the encoder config beside the assembly and reruns AviDemuxHelper's static
            // constructor by reflection, so its first-start path runs again; an unknown file must
            // then give null info.
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(AviDemuxHelper).Assembly.Location), @"Encoder\AviDemuxEncoderConfig.xml"));
            typeof(AviDemuxHelper).TypeInitializer.Invoke(null, null);
            Assert.Null(AviDemuxHelper.GetVideoInfo("none.avi"));
        }

        [Fact]
        public void StorageSettingsAreReadAndApplied()
        {
            // The config lists only the BadPathId device, so Single succeeds. The posted list adds
            // a device with FileSaveTime 5, and the server must answer "Ok" and rewrite
            // VideoStorageConfig.xml with the new id.
            var cfg = ProtocolHelper.Deserialize<VideoStorageCfgList>(server.Get("/storagecfg-0-0-0-0-0").Text);
            Assert.Equal(TestEnv.BadPathId, cfg.Devices.Single().Id);
            cfg.Devices.Add(new VideoStorageCfg { Id = "6f1c2a3b-0000-4000-8000-0000000000ff", FileSaveTime = 5 });
            Assert.Equal("Ok", server.Post("/setstorage-0-0-0-0-0", Encoding.UTF8.GetBytes(ProtocolHelper.SerializeObject(cfg))).Text);
            Assert.Contains("0000000000ff", File.ReadAllText(Path.Combine(TestEnv.Root, "VideoStorageConfig.xml")));
        }
    }
}
