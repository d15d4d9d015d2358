/*
 * Metadata parsed from the tool's info output by AviDemuxHelper.GetVideoInfo. ToString writes one
 * "Name: value" line per property for logging, and null nullable fields print as blank.
 */
namespace Brarovo.beldaVia.VideoStorage {
    public class VideoInfoAviDemux
    {
        public string Resolution { get; set; }
        public string VideoCodec { get; set; }
        public bool Audio { get; set; }
        public decimal? RealFps { get; set; }
        public int? FrameCount { get; set; }
        public double? DurationSec { get; set; }

        public override string ToString()
        {
            return string.Format("Resolution: {0}\r\nVideoCodec: {1}\r\nAudio: {2}\r\nRealFps: {3}\r\nFrameCount: {4}\r\nDurationSec: {5}", Resolution, VideoCodec, Audio, RealFps, FrameCount, DurationSec);
        }
    }
}
