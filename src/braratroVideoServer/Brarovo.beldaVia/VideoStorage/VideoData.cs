/*
 * Describes one recorded file in the XML index: its start as video time and as a DateTime, its
 * duration in seconds in TimeEnd, its size in KB, and media details filled in after closing. Also
 * declares the Finished callback type that receives those details.
 */
using System;

namespace Brarovo.beldaVia.VideoStorage {
    /// <summary>
    /// Записанный видеофайл: начало (video time и DateTime), длительность TimeEnd в секундах
    /// </summary>
    public class VideoData
    {
        public string StrFilePath { get; set; }
        public long TimeBegin { get; set; }
        public DateTime TimeBeginDateTime { get; set; }
        public long TimeEnd { get; set; }
        public bool BClosed { get; set; }
        public decimal? RealFps { get; set; }
        public int? FrameCount { get; set; }
        public bool Audio { get; set; }
        public string Resolution { get; set; }
        public string VideoCodec { get; set; }
        public long FileSizeKb { get; set; }

        public override string ToString()
        {
            return string.Format("{0}, begin: {1}, sec: {2}, closed: {3}", StrFilePath, TimeBeginDateTime, TimeEnd, BClosed);
        }
    }

    public delegate void Finished(VideoInfoAviDemux info, VideoData videoData);
}
