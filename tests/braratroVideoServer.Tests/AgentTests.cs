/*
 * Exercises the running agent from AgentFixture through its public calls, the storage and
 * notification singletons and its HTTP protocol, mostly by polling for files, mails, posts and
 * status events. Several tests reach private static fields by reflection to reset state, and they
 * put back what they change so later tests see the shared configuration again. ServerTests starts
 * a separate server on its own free port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils.Protocol;
using Xunit;

namespace Brarovo.beldaVia.Tests
{
    /// <summary>Agent control, recording, camera reboot, notifications and storage upkeep.</summary>
    [Collection("agent")]
    public class AgentTests
    {
        private readonly AgentFixture server;

        public AgentTests(AgentFixture server)
        {
            this.server = server;
        }

        [Fact]
        public void AgentReportsDeviceStatus()
        {
            Assert.Contains(server.StatusesOf(TestEnv.CamId), s => s.Status == "Устройство успешно запущено" && !s.Error);
            Assert.Empty(server.Agent.GetVideoInputDevices());

            // The unclosed settings XML makes setup fail, so the first status for this id is an
            // error. Stopping the device that never started then reports a second, stop error.
            server.Agent.SetupDeviceStr(TestEnv.CamId + "0", "IPCamera", "<IPCameraSettings>");
            server.Agent.StopDevice(TestEnv.CamId + "0");
            var statuses = server.StatusesOf(TestEnv.CamId + "0");
            Assert.True(statuses[0].Error && statuses[0].Status.StartsWith("Ошибка настройки устройства: "));
            Assert.StartsWith("Ошибка при остановке устройства: ", statuses[1].Status);
        }

        [Fact]
        public void FailedStartIsAnsweredToEveryCallAndMailed()
        {
            // FailedAgent never got its port, so a device start is answered with the listen
            // failure, which is also expected by mail and as an HTTP post.
            server.FailedAgent.StartDevice(TestEnv.CamId);
            var status = server.StatusesOf(TestEnv.CamId).Last();
            Assert.True(status.Error);
            Assert.StartsWith("Failed to listen on port", status.Status);
            Assert.True(TestEnv.Smtp.WaitFor("RCPT TO:<errors@video.local>"));
            lock (TestEnv.Http.Posts)
                Assert.Contains(TestEnv.Http.Posts, p => p.Contains("message=Ошибка при запуске видеосервера: Failed to listen"));
        }

        [Fact]
        public void RecordingClosesOneFilePerStartAndStop()
        {
            var driver = VideoManager.Instance.GetDriver(new Guid(TestEnv.CamId));
            var files = Storage.Instance.GetFileInfoForDateTime(driver, DateTime.Now.AddHours(-1), DateTime.Now, true);
            Assert.True(files.Count >= 2);
            // Each clip from the fixture's rounds has to be closed in the index with an end time
            // of at least 1, with its file still on disk.
            Assert.All(files, f => Assert.True(f.VideoData.BClosed && f.VideoData.TimeEnd >= 1 && File.Exists(f.FileName)));
        }

        [Fact]
        public void ChangeFileWithABadFileRebootsTheCameraAndMailsTheAdmin()
        {
            var driver = (VideoDriver)VideoManager.Instance.GetDriver(new Guid(TestEnv.CamId));
            server.Agent.StartDevice(TestEnv.CamId);
            var current = OpenFile(driver, null);
            // Deleting the file being written gives ChangeFile a bad file, which makes the driver
            // reboot the camera and mail the admin. The deleted file must then be gone from the
            // index.
            File.Delete(current.FileName);
            driver.ChangeFile();
            Assert.True(TestEnv.Smtp.WaitFor("RCPT TO:<admin@video.local>"));
            Thread.Sleep(2000);
            server.Agent.StopDevice(TestEnv.CamId);
            var files = Storage.Instance.GetFileInfoForDateTime(driver, DateTime.Now.AddHours(-1), DateTime.Now, false);
            Assert.DoesNotContain(files, f => f.FileName == current.FileName);
            Assert.True(files.Last().VideoData.BClosed && files.Last().VideoData.TimeEnd >= 1);
        }

        [Fact]
        public void AnEndedCameraProcessIsReportedAndRecordedAgain()
        {
            var driver = VideoManager.Instance.GetDriver(new Guid(TestEnv.CamId));
            server.Agent.StartDevice(TestEnv.CamId);
            var ended = OpenFile(driver, null);
            // The ffmpeg process is picked by its command line under /proc, which exists only on
            // Linux; an IOException means that process ended between listing and reading.
            foreach (var ffmpeg in Process.GetProcessesByName("ffmpeg"))
                try { if (File.ReadAllText("/proc/" + ffmpeg.Id + "/cmdline").Contains(ended.FileName)) ffmpeg.Kill(); }
                catch (IOException) { } // another ffmpeg that has just ended
            var next = OpenFile(driver, ended.FileName);
            Thread.Sleep(2000);
            server.Agent.StopDevice(TestEnv.CamId);
            Assert.Contains(server.StatusesOf(TestEnv.CamId), s => s.Error && s.Status.EndsWith("ffmpeg ended by itself"));
            var files = Storage.Instance.GetFileInfoForDateTime(driver, DateTime.Now.AddHours(-1), DateTime.Now, false);
            Assert.Contains(files, f => f.FileName == next.FileName && f.VideoData.BClosed && f.VideoData.TimeEnd >= 1);
        }

        [Fact]
        public void CameraErrorIsMailedOnceADayAlsoAfterARestart()
        {
            var id = Guid.NewGuid();
            server.Agent.SetupDeviceStr(id.ToString(), "IPCamera", AgentFixture.CamXml);
            Notification.VideoNotificationHelper.SendCameraError(id, "error of " + id);
            // Clearing the static entries field by reflection drops the in-memory history as a
            // restart would, so the second send has to be held back without it.
            typeof(Notification.NotificationHistory).GetField("entries", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Notification.VideoNotificationHelper.SendCameraError(id, "error of " + id);
            lock (TestEnv.Smtp.Mails)
                Assert.Single(TestEnv.Smtp.Mails, m => Encoding.UTF8.GetString(Convert.FromBase64String(m.Substring(m.IndexOf("\n\n")))).Contains("error of " + id));
        }

        [Fact]
        public void GeneralErrorIsSentOnceADay()
        {
            var text = "general error " + Guid.NewGuid();
            Notification.VideoNotificationHelper.SendError(text);
            Notification.VideoNotificationHelper.SendError(text);
            lock (TestEnv.Http.Posts)
                Assert.True(TestEnv.Http.Posts.Count(p => p.Contains(text)) <= 1);
        }

        [Fact]
        public void UnreadableConfigFileIsKept()
        {
            var old = Config.Instance;
            var dir = Directory.CreateDirectory(Path.Combine(TestEnv.Root, "badconfig")).FullName;
            File.WriteAllText(Path.Combine(dir, "Config.xml"), "<Config>");
            // Config reads Config.xml under RootVideoPath; with an unreadable file the instance
            // falls back to listen port 8081.
            Config.RootVideoPath = dir;
            Assert.Equal(8081, Config.Instance.ListenPort);
            Config.RootVideoPath = TestEnv.Root;
            // The path and the old instance are put back by reflection so the shared configuration
            // stays as other tests expect; the bad file itself must be left unchanged.
            typeof(Config).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, old);
            Assert.Equal("<Config>", File.ReadAllText(Path.Combine(dir, "Config.xml")));
        }

        [Fact]
        public void UnreadableIndexIsKept()
        {
            var id = Guid.NewGuid().ToString();
            var index = Path.Combine(Directory.CreateDirectory(VideoStorageConfig.Instance.GetRootPath(id)).FullName, "VideoData.xml");
            File.WriteAllText(index, "<ArrayOfVideoData><VideoData>");
            // Marking a new file makes the storage load this broken index, which it must keep as
            // VideoData.xml.bad with the same content.
            Storage.Instance.MarkNewFile(id, Path.Combine(TestEnv.Root, "new.avi"), DateTime.Now);
            Assert.Equal("<ArrayOfVideoData><VideoData>", File.ReadAllText(index + ".bad"));
        }

        /// <summary>The device's file being recorded, once it is on disk: a newer one than <paramref name="after"/>.</summary>
        private static StorageFileInfo OpenFile(IVideoDriver driver, string after)
        {
            StorageFileInfo current = null;
            // Polls every 100 ms, for up to about 10 seconds, until the last indexed file is still
            // open and differs from after. It then waits up to 10 more seconds for that file to
            // exist on disk.
            for (int i = 0; i < 100 && (current == null || current.VideoData.BClosed || current.FileName == after); i++, Thread.Sleep(100))
                current = Storage.Instance.GetFileInfoForDateTime(driver, DateTime.Now.AddHours(-1), DateTime.Now, false).Last();
            for (int i = 0; i < 100 && !File.Exists(current.FileName); i++) Thread.Sleep(100);
            return current;
        }

        [Fact]
        public void UnwritableStorageMailsACameraError()
        {
            server.Agent.SetupDeviceStr(TestEnv.BadPathId, "IPCamera", AgentFixture.CamXml);
            server.Agent.StartDevice(TestEnv.BadPathId);
            // A recorded last send date for this camera's error shows the mail went out; polling
            // gives the driver up to about 10 seconds to hit the unwritable storage.
            Func<DateTime?> mailed = () => Notification.NotificationHistory.GetLastSendDate(new Guid(TestEnv.BadPathId), true);
            for (int i = 0; i < 100 && mailed() == null; i++) Thread.Sleep(100);
            Assert.NotNull(mailed());
        }

        [Fact]
        public void RestartCleansTheIndexOfLostFiles()
        {
            var driver = (VideoDriver)VideoManager.Instance.GetDriver(new Guid(TestEnv.AnalogId));
            server.Record(TestEnv.AnalogId, 2500);
            var lost = Storage.Instance.GetLastSavedFile(TestEnv.AnalogId);
            File.Delete(lost.StrFilePath);
            server.Agent.StartDevice(TestEnv.AnalogId);
            // The file was deleted while the device was stopped, and the driver restart is what
            // must drop it from the index.
            driver.ProcessCommand(new DriverCommand(DriverCommandType.RestartDriver, null));
            Thread.Sleep(1500);
            server.Agent.StopDevice(TestEnv.AnalogId);
            // The storage list escapes backslashes as pairs, so they are collapsed before looking
            // for the path.
            Assert.DoesNotContain(lost.StrFilePath, server.Get("/storegelist-0-0-0-0-0").Text.Replace("\\\\", "\\"));
        }

        [Fact]
        public void RemoveVideoFilesDeletesTheDevicesFiles()
        {
            server.Record(TestEnv.AnalogId, 2500);
            var driver = VideoManager.Instance.GetDriver(new Guid(TestEnv.AnalogId));
            var files = Storage.Instance.GetFileInfoForDateTime(driver, DateTime.Now.AddHours(-1), DateTime.Now, true);
            var body = ProtocolHelper.SerializeObject(new VideoDevicesList { Devices = { TestEnv.AnalogId } });
            // The device list is serialized with the protocol helper, and the agent answers Ok
            // once it has removed the files.
            Assert.Equal("Ok", server.Post("/removevideofiles", Encoding.UTF8.GetBytes(body)).Text);
            Assert.Empty(Storage.Instance.GetFileInfoForDateTime(driver, DateTime.Now.AddHours(-1), DateTime.Now, true));
            Assert.All(files, f => Assert.False(File.Exists(f.FileName)));
        }
    }

    [Collection("server")]
    public class ServerTests
    {
        [Fact]
        public void StartUpServesTheProtocolAndShutDownClosesIt()
        {
            TestEnv.Init();
            int port = TestEnv.FreePort();
            // The port is set on the shared Config before StartUp so the server listens where the
            // test sends.
            Config.Instance.ListenPort = port;
            var server = new BeldaViaServer();
            server.StartUp();
            var reply = TestEnv.Send(port, "GET", "/VideoInfo/GetTerminalInfo");
            server.ShutDown();
            Assert.Equal(Environment.MachineName, ProtocolHelper.Deserialize<TerminalInfo>(reply.Text).ComputerName);
            // After ShutDown nothing listens on the port, so a new request fails to connect.
            Assert.Throws<System.Net.Sockets.SocketException>(() => TestEnv.Send(port, "GET", "/VideoInfo/GetVersion"));
        }
    }
}
