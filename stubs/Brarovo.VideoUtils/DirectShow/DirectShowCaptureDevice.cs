// DEVICE stand-in for the DirectShow analog capture device of Brarovo.VideoUtils: records the test pattern
// "smptebars" with Debian's ffmpeg, like the test IP camera.
using System;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils.DirectShow
{
    public class DirectShowCaptureDevice : FfmpegCamera, IAnalogCamera
    {
        protected override string SourceArgs
        {
            get { return "-re -f lavfi -i smptebars=size=320x240:rate=10"; }
        }

        public bool Init(VideoDriverSettings settings)
        {
            Id = new Guid(settings.Id);
            Name = settings.DevicePath;
            return true;
        }
    }
}
