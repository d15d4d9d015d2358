/*
 * Keeps, per device id, the list of recorded video files and saves each list as VideoData.xml in
 * that device's storage folder. GetList loads lists on demand into a case-insensitive dictionary.
 * Methods that read or change lists lock that dictionary and save the list after a change.
 * MarkNewFile adds a file as open, CloseCurrentFile closes it once its duration is known, the
 * time-range queries find files for playback and export, and Cleanup removes files beyond each
 * device's day and size limits. When avidemux exists, closed files go to a VideoInfoHelper whose
 * OnFinished callback stores their media details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using log4net;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.VideoStorage {
    /// <summary>
    /// Хранилище видео: список файлов каждого устройства (VideoData.xml в папке устройства)
    /// </summary>
    class Storage
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Storage));
        private const string IndexFileName = "VideoData.xml";
        /// <summary>
        /// Matches a GUID-shaped file name with an avi, asf or ts extension.
        /// </summary>
        private static readonly Regex CameraLeftover = new Regex(@"^[0-9a-fA-F]{8}-([0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12}\.(avi|asf|ts)$");

        public static readonly Storage Instance = new Storage();

        private readonly Dictionary<string, List<VideoData>> files = new Dictionary<string, List<VideoData>>(StringComparer.OrdinalIgnoreCase);
        private VideoInfoHelper infoHelper;

        /// <summary> Папка, в которой камеры оставляют временные файлы </summary>
        public string DirToDelete { get; set; }

        public void Start()
        {
            // Ids come from the configuration and from folder names under the default root, so
            // recordings of devices no longer configured are still loaded; a repeated id just
            // returns the cached list.
            var root = VideoStorageConfig.Instance.GetDefaultRootPath();
            var ids = VideoStorageConfig.Instance.CfgList.Devices.Select(d => d.Id)
                .Concat(Directory.Exists(root) ? Directory.GetDirectories(root).Select(Path.GetFileName) : new string[0]);
            lock (files)
            {
                foreach (var id in ids)
                    GetList(id);
            }
            try
            {
                // If avidemux is missing, or checking for it throws, no info helper is created and
                // CloseCurrentFile queues nothing.
                if (!AviDemuxHelper.IsExist()) return;
            }
            catch (Exception e)
            {
                Log.Warn("AviDemux is not configured: " + e.Message);
                return;
            }
            infoHelper = new VideoInfoHelper { OnFinished = OnVideoInfo };
            lock (files) infoHelper.Start(files);
        }

        public void Stop()
        {
            if (infoHelper != null)
            {
                infoHelper.Stop();
                infoHelper = null;
            }
        }

        public void MarkNewFile(string id, string file, DateTime start)
        {
            Log.InfoFormat("MarkNewFile {0}: {1}", id, file);
            lock (files)
            {
                GetList(id).Add(new VideoData { StrFilePath = file, TimeBegin = IPCameraUtils.ToVideoTime(start), TimeBeginDateTime = start });
                Save(id);
            }
        }

        /// <summary>
        /// Закрываем текущий файл устройства; false - файла нет, он пуст или нулевой длительности
        /// </summary>
        public bool CloseCurrentFile(string id, VideoDriver driver)
        {
            lock (files)
            {
                var list = GetList(id);
                // Only the most recently added open entry is closed.
                var data = list.LastOrDefault(v => !v.BClosed);
                if (data == null) return false;
                var info = new FileInfo(data.StrFilePath);
                // If the file is missing or empty, TimeEnd keeps its earlier value, 0 for a new
                // entry. The entry is then treated as bad: removed, deleted from disk, and false
                // returned.
                if (info.Exists && info.Length > 0)
                {
                    data.TimeEnd = driver.GetEncodingTime(data.StrFilePath);
                    // Integer division, so 1536 bytes gives 1 KB.
                    data.FileSizeKb = info.Length / 1024;
                }
                if (data.TimeEnd <= 0)
                {
                    Log.Warn("Bad video file: " + data);
                    list.Remove(data);
                    VideoEncoder.SafeDeleteFile(data.StrFilePath);
                    Save(id);
                    return false;
                }
                data.BClosed = true;
                Save(id);
                Log.Info("File closed: " + data);
                if (infoHelper != null) infoHelper.AddTask(data);
                return true;
            }
        }

        public VideoData GetLastSavedFile(string id)
        {
            lock (files) return GetList(id).Where(v => v.BClosed).OrderBy(v => v.TimeBeginDateTime).LastOrDefault();
        }

        public List<StorageFileInfo> GetFileInfoForTime(IVideoDriver driver, long from, long to, bool onlyClosed = true)
        {
            return GetFileInfoForDateTime(driver, IPCameraUtils.FromVideoTime(from), IPCameraUtils.FromVideoTime(to), onlyClosed);
        }

        /// <summary>
        /// Файлы, пересекающие интервал [from, to], по порядку записи
        /// </summary>
        public List<StorageFileInfo> GetFileInfoForDateTime(IVideoDriver driver, DateTime from, DateTime to, bool onlyClosed)
        {
            var result = new List<StorageFileInfo>();
            lock (files)
            {
                foreach (var data in GetList(driver.GetId().ToString()).OrderBy(v => v.TimeBeginDateTime))
                {
                    if (onlyClosed && !data.BClosed) continue;
                    // Open files have no TimeEnd yet, so their duration is the time since they
                    // began.
                    var duration = data.BClosed ? data.TimeEnd : (long)(DateTime.Now - data.TimeBeginDateTime).TotalSeconds;
                    var start = data.TimeBeginDateTime;
                    // Files ending at or before from, or starting at or after to, do not overlap
                    // and are skipped.
                    if (start.AddSeconds(duration) <= from || start >= to) continue;
                    // Example: a file starting 10:00:00 and lasting 600 s, queried for 10:02:00 to
                    // 10:20:00, gives From 120 and To min(600, 1200) = 600.
                    result.Add(new StorageFileInfo
                    {
                        FileName = data.StrFilePath,
                        From = (int)Math.Max(0, (from - start).TotalSeconds),
                        To = (int)Math.Min(duration, (to - start).TotalSeconds),
                        VideoData = data
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Удаляем файлы сверх ограничений устройств и оставленные камерами временные файлы
        /// </summary>
        public void Cleanup()
        {
            lock (files)
            {
                foreach (var id in files.Keys.ToList())
                {
                    var cfg = VideoStorageConfig.Instance.CfgList.Devices.FirstOrDefault(d => string.Equals(d.Id, id, StringComparison.OrdinalIgnoreCase));
                    var list = files[id];
                    // Only closed entries are candidates; closed entries whose file no longer
                    // exists are always removed.
                    var closed = list.Where(v => v.BClosed).OrderBy(v => v.TimeBeginDateTime).ToList();
                    var remove = closed.Where(v => !File.Exists(v.StrFilePath)).ToList();
                    if (cfg != null && cfg.MaxDays > 0)
                        remove.AddRange(closed.Where(v => v.TimeBeginDateTime < DateTime.Now.AddDays(-cfg.MaxDays)));
                    if (cfg != null && cfg.MaxSizeMb > 0)
                    {
                        // The oldest files go first until the rest fits. MaxSizeMb 10 means 10240
                        // KB, and files are dropped in start order until the sum is at or below
                        // that.
                        var size = closed.Except(remove).Sum(v => v.FileSizeKb);
                        foreach (var v in closed.Except(remove).ToList())
                        {
                            if (size <= cfg.MaxSizeMb * 1024) break;
                            size -= v.FileSizeKb;
                            remove.Add(v);
                        }
                    }
                    if (remove.Count == 0) continue;
                    // Distinct because a missing file can also be older than MaxDays and so be
                    // listed twice.
                    foreach (var v in remove.Distinct())
                    {
                        Log.Info("Cleanup: " + v.StrFilePath);
                        VideoEncoder.SafeDeleteFile(v.StrFilePath);
                        list.Remove(v);
                    }
                    Save(id);
                }
            }
            if (DirToDelete != null && Directory.Exists(DirToDelete))
            {
                // Only GUID-named video files last written more than a day ago are deleted.
                foreach (var file in Directory.GetFiles(DirToDelete).Where(f => CameraLeftover.IsMatch(Path.GetFileName(f))
                    && File.GetLastWriteTime(f) < DateTime.Now.AddDays(-1)))
                {
                    Log.Info("Cleanup tmp: " + file);
                    VideoEncoder.SafeDeleteFile(file);
                }
            }
        }

        public string DoStorageTest()
        {
            var config = VideoStorageConfig.Instance;
            // The default root and each device root, without repeats, are tested by writing,
            // reading back and deleting a probe file; free space on that drive is then reported.
            var roots = new[] { config.GetDefaultRootPath() }
                .Concat(config.CfgList.Devices.Select(d => config.GetRootPath(d.Id))).Distinct();
            var sb = new StringBuilder();
            foreach (var root in roots)
            {
                sb.Append(root).Append(": ");
                try
                {
                    Directory.CreateDirectory(root);
                    var probe = Path.Combine(root, "storage_test.tmp");
                    File.WriteAllText(probe, root);
                    var ok = File.ReadAllText(probe) == root;
                    File.Delete(probe);
                    var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root)));
                    // For example, 5368709120 free bytes reports 5120 MB.
                    sb.AppendFormat("{0}, free {1} MB", ok ? "OK" : "Error: read back differs", drive.AvailableFreeSpace / (1024 * 1024));
                }
                catch (Exception e)
                {
                    sb.Append("Error: ").Append(e.Message);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public static string GetStorageList()
        {
            lock (Instance.files)
                return ProtocolHelper.SerializeObject(Instance.files);
        }

        public static void RemoveFilesForDevices(VideoDevicesList devices)
        {
            lock (Instance.files)
            {
                foreach (var id in devices.Devices)
                {
                    var list = Instance.GetList(id);
                    // Only closed files are deleted, so a file still being recorded stays in the
                    // list.
                    foreach (var data in list.Where(v => v.BClosed).ToList())
                    {
                        VideoEncoder.SafeDeleteFile(data.StrFilePath);
                        list.Remove(data);
                    }
                    Instance.Save(id);
                }
            }
        }

        private void OnVideoInfo(VideoInfoAviDemux info, VideoData data)
        {
            lock (files)
            {
                data.RealFps = info.RealFps;
                data.FrameCount = info.FrameCount;
                data.Audio = info.Audio;
                data.Resolution = info.Resolution;
                data.VideoCodec = info.VideoCodec;
                // The entry is found by reference, and the device list that holds it is saved.
                foreach (var pair in files.Where(p => p.Value.Contains(data)))
                    Save(pair.Key);
            }
        }

        private List<VideoData> GetList(string id)
        {
            List<VideoData> list;
            // A cached list is returned as is; the index file is read only the first time an id is
            // requested.
            if (files.TryGetValue(id, out list)) return list;
            list = new List<VideoData>();
            var path = Path.Combine(VideoStorageConfig.Instance.GetRootPath(id), IndexFileName);
            try
            {
                if (File.Exists(path))
                    using (var stream = File.OpenRead(path))
                        list = (List<VideoData>)new XmlSerializer(typeof(List<VideoData>)).Deserialize(stream);
            }
            catch (Exception e)
            {
                Log.Error("Failed load " + path, e);
                // A file that fails to parse is copied aside as .bad, and the list stays empty;
                // the next Save overwrites the original.
                File.Copy(path, path + ".bad", true);
            }
            // The key is stored in lower case, but the dictionary ignores case, so any casing
            // finds it later.
            files[id.ToLowerInvariant()] = list;
            return list;
        }

        private void Save(string id)
        {
            var dir = VideoStorageConfig.Instance.GetRootPath(id);
            // Callers reach Save after GetList has put files[id] in place; the folder is created
            // here if needed.
            Directory.CreateDirectory(dir);
            using (var stream = File.Create(Path.Combine(dir, IndexFileName)))
                new XmlSerializer(typeof(List<VideoData>)).Serialize(stream, files[id]);
        }
    }
}
