using Brarovo.VideoUtils.Protocol;
using Brarovo.VideoUtils;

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
	}
}
