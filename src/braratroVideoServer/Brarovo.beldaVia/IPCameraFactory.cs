/*
 * Creates camera drivers by first asking VLCDriver to build one from the settings. When VLCDriver
 * returns null, it falls back to the VideoUtils factory, keyed by driver name and model name.
 * Restart and time-sync checks and actions are passed straight through to that factory.
 */
using Brarovo.VideoUtils.Protocol;
using Brarovo.VideoUtils;
using Brarovo.beldaVia.Drivers;

namespace Brarovo.beldaVia
{
    class IPCameraFactory
    {
        public static IIPCamera Create(IPCameraSettings cfg)
        {
            IIPCamera cam = VLCDriver.Create(cfg);
            if (cam != null)
                return cam;

            return Brarovo.VideoUtils.IPCameraFactory.Create(cfg.DriverName, cfg.ModelName);
        }

        public static bool CanRestart(IPCameraSettings cfg)
        {
            return Brarovo.VideoUtils.IPCameraFactory.CanRestart(cfg);
        }

        /// <summary>
        /// utils is passed by ref, so the VideoUtils factory can set or replace the caller's
        /// ICameraUtils instance.
        /// </summary>
        public static string DoRestart(IPCameraSettings cfg, ref ICameraUtils utils)
        {
            return Brarovo.VideoUtils.IPCameraFactory.DoRestart(cfg, ref utils);
        }

        public static bool CanSynchronizeTime(IPCameraSettings cfg)
        {
            return Brarovo.VideoUtils.IPCameraFactory.CanSynchronizeTime(cfg);
        }

        public static void DoSynchronizeTime(IPCameraSettings cfg, int accuracySec, ref ICameraUtils utils)
        {
            Brarovo.VideoUtils.IPCameraFactory.DoSynchronizeTime(cfg, accuracySec, ref utils);
        }
	}
}
