// Stand-in for Brarovo.VideoUtils.MediaInfo: codec FourCC, frame rate and length of a video file (ffprobe).
using System;
using System.Globalization;

namespace Brarovo.VideoUtils
{
    public class MediaInfo
    {
        public MediaInfo(string fileName)
        {
            var lines = IPCameraUtils.Probe(fileName, "stream=codec_tag_string,r_frame_rate:format=duration")
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length < 3)
                throw new Exception("No video stream in " + fileName);
            FourCC = lines[0].Trim();
            var rate = lines[1].Trim().Split('/');
            Fps = decimal.Parse(rate[0], CultureInfo.InvariantCulture) / (rate.Length > 1 ? decimal.Parse(rate[1], CultureInfo.InvariantCulture) : 1);
            VideoLength = TimeSpan.FromSeconds(double.Parse(lines[lines.Length - 1].Trim(), CultureInfo.InvariantCulture));
        }

        public string FourCC { get; private set; }
        public decimal Fps { get; private set; }
        public TimeSpan VideoLength { get; private set; }

        public override string ToString()
        {
            return string.Format("FourCC: {0}, Fps: {1}, Length: {2}", FourCC, Fps, VideoLength);
        }
    }
}
