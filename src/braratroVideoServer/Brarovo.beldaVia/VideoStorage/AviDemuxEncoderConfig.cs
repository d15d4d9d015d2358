/*
 * Holds avidemux settings: paths, command arguments, container, and a frame-rate table keyed by
 * codec name.
 */
using Brarovo.VideoUtils;

namespace Brarovo.beldaVia.VideoStorage {
    /// <summary>
    /// Настройки avidemux (Encoder\AviDemuxEncoderConfig.xml)
    /// </summary>
    public class AviDemuxEncoderConfig
    {
        public string EncoderArg { get; set; }
        public string ProjectPath { get; set; }
        public string BinPath { get; set; }
        public string Container { get; set; }
        public string InfoArg { get; set; }
        public SerializableDictionary<string, decimal> CodecFps { get; set; }
    }
}
