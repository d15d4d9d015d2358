// Stand-in for Brarovo.VideoUtils.IPCameraFactory: the one camera model here is the test camera ("Test").
using System;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    public static class IPCameraFactory
    {
        public const string TestDriverName = "Test";

        public static IIPCamera Create(string driverName, string modelName)
        {
            if (driverName == TestDriverName)
                return new TestCamera();
            throw new NotSupportedException("Camera driver is not supported: " + driverName + " (" + modelName + ")");
        }

        public static bool CanRestart(IPCameraSettings settings)
        {
            return settings.DriverName == TestDriverName;
        }

        public static string DoRestart(IPCameraSettings settings, ref ICameraUtils utils)
        {
            return GetUtils(settings, ref utils).Restart();
        }

        public static bool CanSynchronizeTime(IPCameraSettings settings)
        {
            return settings.DriverName == TestDriverName;
        }

        public static void DoSynchronizeTime(IPCameraSettings settings, int accuracySec, ref ICameraUtils utils)
        {
            GetUtils(settings, ref utils).SynchronizeTime(accuracySec);
        }

        private static ICameraUtils GetUtils(IPCameraSettings settings, ref ICameraUtils utils)
        {
            return utils ?? (utils = new TestCameraUtils(settings));
        }
    }
}
