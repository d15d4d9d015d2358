/*
 * Chooses the encoder from Config.Instance.Encoder by exact, case-sensitive match: "ffmpeg.exe"
 * gives FfMpegHelper, "avidemux" gives AviDemuxHelper, and any other value gives InternalEncoder.
 */
using log4net;

namespace Brarovo.beldaVia.VideoStorage {
    class EncoderFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EncoderFactory));

        public static EncoderHelper Create()
        {
            Log.Info("Create: " + Config.Instance.Encoder);
            if (Config.Instance.Encoder == "ffmpeg.exe")
            {
                return new FfMpegHelper();
            }
            if (Config.Instance.Encoder == "avidemux")
            {
                return new AviDemuxHelper();
            }
            return new InternalEncoder();
        }
    }
}
