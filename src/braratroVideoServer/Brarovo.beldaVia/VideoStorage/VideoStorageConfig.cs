/*
 * Loads storage and notification settings from VideoStorageConfig.xml under the program's video
 * root and works out each device's recording folder from them. The first access to Instance reads
 * the file; a missing or unreadable file gives an empty configuration. Normalize makes sure
 * Devices and Notification are not null. ApplySettings replaces the settings in memory and writes
 * them back. Device lookup by id ignores case, and a device without its own StoragePath records
 * into a lower-case sub-folder of the default root.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.VideoStorage {
    /// <summary>
    /// Настройки хранилища и уведомлений (VideoStorageConfig.xml в папке программы)
    /// </summary>
    class VideoStorageConfig
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoStorageConfig));
        private const string FileName = "VideoStorageConfig.xml";
        private static VideoStorageConfig instance;

        public static VideoStorageConfig Instance
        {
            // The file is read only on first access; later changes on disk are not picked up.
            get { return instance ?? (instance = new VideoStorageConfig()); }
        }

        private VideoStorageConfig()
        {
            var cfg = new VideoStorageCfgList();
            try
            {
                if (File.Exists(FilePath))
                {
                    using (var stream = File.OpenRead(FilePath))
                        cfg = (VideoStorageCfgList)new XmlSerializer(typeof(VideoStorageCfgList)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed load " + FilePath, e);
            }
            CfgList = Normalize(cfg);
        }

        private static string FilePath
        {
            get { return Path.Combine(Config.RootVideoPath, FileName); }
        }

        public VideoStorageCfgList CfgList { get; private set; }

        public string GetDefaultRootPath()
        {
            // An empty RootPath falls back to a Video folder under the program's video root.
            return string.IsNullOrEmpty(CfgList.RootPath) ? Path.Combine(Config.RootVideoPath, "Video") : CfgList.RootPath;
        }

        public string GetRootPath(string id)
        {
            var entry = Find(id);
            // For example, id ABC with no StoragePath gives the default root plus abc.
            return entry != null && !string.IsNullOrEmpty(entry.StoragePath)
                ? entry.StoragePath
                : Path.Combine(GetDefaultRootPath(), id.ToLowerInvariant());
        }

        /// <summary>
        /// Настройки устройства с папкой записи (папка создается)
        /// </summary>
        public VideoStorageCfg GetDeviceInfo(string id)
        {
            // An unknown id gets a new entry with its id in lower case, so its limits are the
            // type's defaults.
            var entry = Find(id) ?? new VideoStorageCfg { Id = id.ToLowerInvariant() };
            var info = new VideoStorageCfg
            {
                Id = entry.Id,
                StoragePath = GetRootPath(id),
                FileSaveTime = entry.FileSaveTime,
                MaxDays = entry.MaxDays,
                MaxSizeMb = entry.MaxSizeMb
            };
            try
            {
                Directory.CreateDirectory(info.StoragePath);
            }
            catch (Exception e)
            {
                // A folder creation failure is rethrown wrapped with the path.
                throw new FailedToCreateSaveDirectoryException(info.StoragePath, e);
            }
            return info;
        }

        public void ApplySettings(VideoStorageCfgList cfg)
        {
            // Normalized before saving, so the written file contains Devices and Notification.
            CfgList = Normalize(cfg);
            using (var stream = File.Create(FilePath))
                new XmlSerializer(typeof(VideoStorageCfgList)).Serialize(stream, CfgList);
            Log.Info("ApplySettings: " + CfgList);
        }

        private VideoStorageCfg Find(string id)
        {
            return CfgList.Devices.FirstOrDefault(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        private static VideoStorageCfgList Normalize(VideoStorageCfgList cfg)
        {
            if (cfg.Devices == null) cfg.Devices = new System.Collections.Generic.List<VideoStorageCfg>();
            if (cfg.Notification == null) cfg.Notification = new NotificationConfig();
            return cfg;
        }
    }
}
