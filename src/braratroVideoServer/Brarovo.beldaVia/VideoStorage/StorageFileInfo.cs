namespace Brarovo.beldaVia.VideoStorage {
    /// <summary>
    /// Часть видеофайла: From/To - смещения в секундах от начала файла
    /// </summary>
    class StorageFileInfo
    {
        public string FileName { get; set; }
        /// <summary>
        /// Storage keeps From at zero or more and To within the file duration.
        /// </summary>
        public int From { get; set; }
        public int To { get; set; }
        public VideoData VideoData { get; set; }
    }
}
