// DEVICE stand-in: the IP camera of DriverName "Test" (picture: ffmpeg's testsrc) and its camera utils
// (a reboot stops the camera's recording and answers "OK"; a clock sync is only logged).
using System;
using Brarovo.VideoUtils.Protocol;
using log4net;

namespace Brarovo.VideoUtils
{
    public class TestCamera : FfmpegCamera, IIPCamera
    {
        protected override string SourceArgs
        {
            get { return "-re -f lavfi -i testsrc=size=320x240:rate=10"; }
        }

        public void Init(IPCameraSettings settings)
        {
            Id = new Guid(settings.Id);
            Name = settings.CameraIP;
        }
    }

    public class TestCameraUtils : ICameraUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TestCameraUtils));
        private readonly string cameraIP;

        public TestCameraUtils(IPCameraSettings settings)
        {
            cameraIP = settings.CameraIP;
        }

        public string Restart()
        {
            Log.InfoFormat("Reboot camera {0}: {1} recording(s) stopped", cameraIP, FfmpegCamera.StopAll(cameraIP));
            return "OK";
        }

        public void SynchronizeTime(int accuracySec)
        {
            Log.InfoFormat("Camera {0}: clock set to {1} (accuracy {2} s)", cameraIP, DateTime.Now, accuracySec);
        }
    }
}
