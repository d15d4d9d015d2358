/*
 * Answers a line-based HTTP video protocol: OnCommand joins the method and path into a request
 * line, ProcessCommand parses it with a regex into a command, four numeric fields and a device id,
 * and dispatches to helpers that return either serialized text or a temporary video file to
 * upload. Two POST requests instead read a serialized body to replace the storage configuration or
 * delete device files. ProcessVideoInfo and ProcessVideoData share a small locked cache keyed by
 * time window and device, so a client asks for info first and then fetches each file by its index
 * in that same list. Any exception becomes an error response, and the connection is closed after
 * every recognized request.
 */
namespace Brarovo.beldaVia.AgentC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;    
    using Brarovo.beldaVia;
    using Brarovo.beldaVia.VideoStorage;
    using Brarovo.VideoUtils;
    using Brarovo.VideoUtils.Protocol;

    class OldVideoHttpHandler : BaseListnerHandler
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(OldVideoHttpHandler));
        /// <summary>
        /// Matches e.g. "GET /videodata2-1000-10-20-0-abc" into command videodata2, time1 1000,
        /// time2 10, time3 20, time4 0 and id abc; the command group is greedy and may take
        /// hyphens, which ProcessCommand handles by resplitting the path.
        /// </summary>
        private readonly Regex regex = new Regex(@"^GET /(?<command>[^']+)-(?<time1>\d+)-(?<time2>\d+)-(?<time3>\d+)-(?<time4>\d+)-(?<id>[^\s]+).*");

        // Cache
        private readonly Dictionary<VideoInfoCacheKey, List<StorageFileInfo>> videoInfoCache = new Dictionary<VideoInfoCacheKey, List<StorageFileInfo>>();

        #region BaseListnerHandler Members

        /// <summary>
        /// Returns Unprocessed only when ProcessCommand does not recognize the request; every
        /// recognized request, including one that fails, sends a response and returns
        /// ProcessedAndClose.
        /// </summary>
        public override ProcessedRequestResult OnCommand(IServer sender, string httpMethod, string cmd, object context)
        {
            try
            {
                var requestLine = httpMethod + " " + cmd;
                string result;
                string fileToUpload;
                SetCommands setCommand = SetCommands.None;
                if (!this.ProcessCommand(requestLine, out result, out fileToUpload, out setCommand))
                {
                    return ProcessedRequestResult.Unprocessed;
                }

                // The two POST commands carry their payload in the request body, so the body is
                // read here; ProcessCommand only sees the request line.
                if (setCommand == SetCommands.SetCfg)
                {
                    Log.Info("Set cfg");
                    string cfgString = sender.ReadBuffer(context);
                    Log.Debug("new cfg: " + cfgString);
                    VideoStorageCfgList cfg = ProtocolHelper.Deserialize<VideoStorageCfgList>(cfgString);
                    Log.Info("Load Config: " + cfg);

                    // On a successful parse both the storage settings and the proxy are replaced
                    // before Ok is sent; a body that deserializes to null gets an Error response
                    // instead.
                    if (cfg != null)
                    {
                        VideoStorage.VideoStorageConfig.Instance.ApplySettings(cfg);
                        VideoManager.Instance.SetNewProxy(cfg.ProxyConfig);
                        sender.SendString(context, "Ok");
                    }
                    else
                    {
                        sender.SendString(context, "Error", true);
                    }

                    return ProcessedRequestResult.ProcessedAndClose;
                }

                if (setCommand == SetCommands.RemoveVideoFiles)
                {
                    Log.Info("Remove video files");
                    string devicesString = sender.ReadBuffer(context);
                    Log.Debug("Files: " + devicesString);
                    VideoDevicesList devices = ProtocolHelper.Deserialize<VideoDevicesList>(devicesString);

                    // A body that deserializes to null is answered with Error and nothing is
                    // removed.
                    if (devices != null)
                    {
                        Storage.RemoveFilesForDevices(devices);
                        sender.SendString(context, "Ok");
                    }
                    else
                    {
                        sender.SendString(context, "Error", true);
                    }

                    return ProcessedRequestResult.ProcessedAndClose;
                }

                // The result is cut to its first 100 characters in the log so large serialized
                // lists do not flood it.
                Log.DebugFormat("Command: {0}, result: {1}, file: {2}, setCommand: {3}", requestLine, result == null || result.Length < 100 ? result : result.Substring(0, 100), fileToUpload, setCommand);
                // The videodata commands produce a file path and no text, so a non-empty path
                // decides between uploading the file and sending the text; a null text is sent as
                // an empty string.
                if (!string.IsNullOrEmpty(fileToUpload))
                {
                    Log.Info("Upload file");
                    sender.UploadFile(context, fileToUpload, true);
                }
                else
                {
                    Log.Info("Send responce");
                    sender.SendString(context, result ?? "");
                }
            }
            catch (Exception e)
            {
                // The exception text goes back to the client with the error flag, which covers
                // unknown devices, bad numbers or GUIDs in the path, bad file indexes and failed
                // encodes thrown below.
                Log.ErrorFormat("Error process: " + e.Message, e);
                sender.SendString(context, e.Message, true);
            }
            return ProcessedRequestResult.ProcessedAndClose;
        }
        #endregion

        /// <summary>
        /// Returns false for anything it does not recognize, true with result set for the text
        /// commands, or true with fileToUpload set for the videodata commands; for the POST
        /// commands it only sets setCommand. Number and GUID parsing errors are not caught here and
        /// propagate to OnCommand.
        /// </summary>
        private bool ProcessCommand(string command, out string result, out string fileToUpload, out SetCommands setCommand)
        {
            result = null;
            fileToUpload = null;
            setCommand = SetCommands.None;

            // Only the first line of the request is parsed; any further lines are ignored.
            string[] res = command.Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (res.Length < 1)
            {
                Log.Info("res.Length < 1");
                return false;
            }

            Match m = this.regex.Match(res[0]);
            if (!m.Success)
            {
                Log.Info("!match.Success");
                if (res[0] == null)
                {
                    Log.Info("res[0] = null");
                }


                // These two requests do not fit the pattern and are compared literally, so any
                // extra path text makes them unrecognized.
                if (res[0] == "POST /setstorage-0-0-0-0-0")
                {
                    setCommand = SetCommands.SetCfg;
                    return true;
                }

                if (res[0] == "POST /removevideofiles")
                {
                    setCommand = SetCommands.RemoveVideoFiles;
                    return true;
                }

                return false;
            }

            // Parse
            string cmd = m.Result("${command}");
            string time1 = m.Result("${time1}");
            string time2 = m.Result("${time2}");
            string time3 = m.Result("${time3}");
            string time4 = m.Result("${time4}");
            string id = m.Result("${id}");

            IVideoDriver driver = null;
            // When the greedy command group has swallowed hyphens, the path after the first slash
            // is split on '-' instead: the first five parts become the command and times, and the
            // remaining parts are joined back with '-' into the id. For example
            // videodata-5-0-0-0-a-b gives command videodata and id a-b.
            if (cmd.IndexOf("-") > 0)
            {
                Log.Info("Bad cmd=" + cmd);
                string s = res[0];
                int index = s.IndexOf('/') + 1;
                s = s.Substring(index, s.Length - index);

                string[] settings = s.Split('-');
                cmd = settings[0];

                time1 = settings[1];
                time2 = settings[2];
                time3 = settings[3];
                time4 = settings[4];
                id = settings[5];
                for (int i = 6; i < settings.Length; i++)
                {
                    id += "-";
                    id += settings[i];
                }
            }

            // videoinfo and videodata pass time1 through IPCameraUtils.FromUnixTime and back to
            // whole seconds since the Unix epoch, while the variants ending in 2 use time1
            // unchanged; in all four, time2 and time3 are the seconds before and after that point.
            switch (cmd)
            {
                case "videoinfo":
                    // An id that is not a valid GUID makes the Guid constructor throw a
                    // FormatException, and an unknown device throws with a resource message; both
                    // reach the client as error text.
                    driver = VideoManager.Instance.GetDriver(new Guid(id));
                    if (driver == null)
                    {
                        throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessCommandDriverWasNotFound);
                    }
                    long infoVideoTime = (IPCameraUtils.FromUnixTime(Convert.ToUInt32(time1)).Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
                    result = this.ProcessVideoInfo(infoVideoTime, Convert.ToUInt32(time2), Convert.ToUInt32(time3), driver);
                    break;
                case "videodata":
                    driver = VideoManager.Instance.GetDriver(new Guid(id));
                    if (driver == null)
                    {
                        throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessCommandDriverWasNotFound);
                    }
                    long dataVideoTime = (IPCameraUtils.FromUnixTime(Convert.ToUInt32(time1)).Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
                    this.ProcessVideoData(out fileToUpload, dataVideoTime, Convert.ToUInt32(time2), Convert.ToUInt32(time3), Convert.ToInt32(time4), driver);
                    // Returns directly because this command yields a file rather than text, so the
                    // null-result check below does not apply.
                    return true;
                case "videoinfo2":
                    driver = VideoManager.Instance.GetDriver(new Guid(id));
                    if (driver == null)
                    {
                        throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessCommandDriverWasNotFound);
                    }
                    result = this.ProcessVideoInfo(Convert.ToUInt32(time1), Convert.ToUInt32(time2), Convert.ToUInt32(time3), driver);
                    break;
                case "videodata2":
                    driver = VideoManager.Instance.GetDriver(new Guid(id));
                    if (driver == null)
                    {
                        throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessCommandDriverWasNotFound);
                    }
                    this.ProcessVideoData(out fileToUpload, Convert.ToUInt32(time1), Convert.ToUInt32(time2), Convert.ToUInt32(time3), Convert.ToInt32(time4), driver);
                    return true;
                case "deviceinfo":
                    driver = VideoManager.Instance.GetDriver(new Guid(id));
                    if (driver == null)
                    {
                        throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessCommandDriverWasNotFound);
                    }
                    Log.Info("deviceinfo: driver=" + driver.GetId());
                    result = ProcessDeviceInfo(driver);
                    break;
                // storagecfg and storegelist need no device, so the id field is ignored for them.
                case "storagecfg":
                    result = ProcessStorageCfg();
                    break;
                case "storegelist":
                    result = Storage.GetStorageList();
                    break;
                default:
                    Log.Info("Unknown cmd: " + cmd);
                    return false;
            }
            // A null result from a helper, such as ProcessDeviceInfo when conversion gives null,
            // becomes an exception rather than an empty response.
            if (result == null)
            {
                throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessCommandAnUnknownError);
            }
            return true;
        }

        /// <summary>
        /// Converts the driver's settings and id into a connection description and serializes it;
        /// returns null when the conversion gives null.
        /// </summary>
        private static string ProcessDeviceInfo(IVideoDriver driver)
        {
            var connectionInfo = ClientCommands.Convert(driver.GetSettings(), driver.GetId());
            if (connectionInfo == null)
            {
                return null;
            }
            return ProtocolHelper.SerializeObject(connectionInfo);
        }

        /// <summary>
        /// Looks up the files covering the window and answers with their count and each file's
        /// extension in list order; an empty window gives result 0 and no file list. The full file
        /// list is then cached under the same parameters so the client can fetch file n of it with
        /// videodata.
        /// </summary>
        private string ProcessVideoInfo(long timeStamp, long timeDeltaFrom, long timeDeltaTo, IVideoDriver device)
        {
            Log.InfoFormat("Processing video info request: {0},{1}, - {2}, + {3}", timeStamp, IPCameraUtils.FromVideoTime(timeStamp), timeDeltaFrom, timeDeltaTo);

            var fileInfoList = GetFileInfoForDateTime(device, timeStamp, timeDeltaFrom, timeDeltaTo);

            VideoCountInfo result = new VideoCountInfo();
            if (fileInfoList.Count == 0)
            {
                result.result = 0;
            }
            else
            {
                var resultFiles = new List<string>(fileInfoList.Count);

                foreach (var fileInfo in fileInfoList)
                {
                    // For "clip.MP4" GetExtension returns ".MP4", the dot is dropped and the text
                    // lower-cased to "mp4".
                    string extension = Path.GetExtension(fileInfo.FileName).Substring(1);
                    resultFiles.Add(extension.ToLower());
                }
                result.result = resultFiles.Count;
                result.files = resultFiles;
            }
            Log.Info("Find files: " + result.result);

            lock (this.videoInfoCache)
            {
                var key = new VideoInfoCacheKey(timeStamp, timeDeltaFrom, timeDeltaTo, device.GetId());
                List<StorageFileInfo> cachedList;
                // When the key is already cached, the existing list is kept and this lookup's list
                // is not stored.
                if (!this.videoInfoCache.TryGetValue(key, out cachedList))
                {
                    // Removes whichever key the dictionary enumerates first before adding, so the
                    // cache holds at most six entries: at six, one is removed and the new one
                    // brings it back to six.
                    if (this.videoInfoCache.Count > 5)
                    {
                        var enumerator = this.videoInfoCache.Keys.GetEnumerator();
                        enumerator.MoveNext();
                        this.videoInfoCache.Remove(enumerator.Current);
                    }

                    this.videoInfoCache.Add(key, fileInfoList);
                }
            }
            return ProtocolHelper.SerializeObject(result);
        }

        /// <summary>
        /// Picks file fileIndex from the list for the window, cuts its From-To part into a new
        /// temporary file and returns that path through fileToUpload; throws when the index is out
        /// of range or the copy produced no file.
        /// </summary>
        private void ProcessVideoData(out string fileToUpload, long timeStamp, long timeDeltaFrom, long timeDeltaTo, int fileIndex, IVideoDriver device)
        {
            Log.InfoFormat("Processing video data request: {0},{1}, - {2}, + {3}, {4}", timeStamp, IPCameraUtils.FromVideoTime(timeStamp), timeDeltaFrom, timeDeltaTo, fileIndex);

            if (BeldaViaServer.EncoderLog.IsInfoEnabled)
            {
                BeldaViaServer.EncoderLog.InfoFormat("Encode from={0}, duration={1}, driver={2}",
                    IPCameraUtils.FromVideoTime(timeStamp),
                    timeDeltaTo - timeDeltaFrom, device);
            }

            List<StorageFileInfo> fileInfoList;
            var key = new VideoInfoCacheKey(timeStamp, timeDeltaFrom, timeDeltaTo, device.GetId());
            lock (this.videoInfoCache)
            {
                // A cached list is used once and then removed, so repeating the same videodata
                // request triggers a fresh storage lookup, and a list fetched here is not added to
                // the cache.
                if (!this.videoInfoCache.TryGetValue(key, out fileInfoList))
                {
                    if (this.videoInfoCache.Count > 5)
                    {
                        var enumerator = this.videoInfoCache.Keys.GetEnumerator();
                        enumerator.MoveNext();
                        this.videoInfoCache.Remove(enumerator.Current);
                    }

                    fileInfoList = GetFileInfoForDateTime(device, timeStamp, timeDeltaFrom, timeDeltaTo);
                }
                else
                {
                    this.videoInfoCache.Remove(key);
                }
            }

            // The index is zero-based: with three files, index 3 or more throws.
            if (fileInfoList.Count <= fileIndex)
            {
                throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessVideoDataBadFileNumber);
            }

            var fileInfo = fileInfoList[fileIndex];

            // Writes to the configured encoder temp folder or, when that is empty, to the device's
            // storage root looked up by its lower-case id, under a random GUID name so concurrent
            // requests get separate files.
            string outputFile = Path.Combine(string.IsNullOrEmpty(Config.Instance.TmpEncoderPath) ? VideoStorageConfig.Instance.GetRootPath(device.GetId().ToString().ToLower()) : Config.Instance.TmpEncoderPath, Guid.NewGuid().ToString());
            // CopyPartTo takes the path by ref, so the file checked, logged and uploaded is
            // whatever path it leaves there; both its return value and the file's existence must
            // hold.
            var isCopiedPartTo = VideoEncoder.CopyPartTo(fileInfo.VideoData, ref outputFile, fileInfo.From, fileInfo.To);
            if (!File.Exists(outputFile) || !isCopiedPartTo)
            {
                throw new Exception(braratroVideoServer.Properties.Resources.OldVideoHttpHandler_ProcessVideoDataWellManagedToProduceMovie);
            }

            Log.InfoFormat("Video fragment created {0} sec, {1} KB", fileInfo.To - fileInfo.From, new FileInfo(outputFile).Length / 1024.0);

            fileToUpload = outputFile;
        }

        /// <summary>
        /// Converts the timestamp to a DateTime and asks storage for files from timeDeltaFrom
        /// seconds before to timeDeltaTo seconds after it; with 10 and 20 the window is 30 seconds
        /// wide.
        /// </summary>
        private static List<StorageFileInfo> GetFileInfoForDateTime(IVideoDriver device, long timeStamp, long timeDeltaFrom, long timeDeltaTo)
        {
            var dateTimePr = IPCameraUtils.FromVideoTime(timeStamp);
            return Storage.Instance.GetFileInfoForDateTime(device, dateTimePr.AddSeconds(-timeDeltaFrom), dateTimePr.AddSeconds(timeDeltaTo), true);
        }

        private static string ProcessStorageCfg()
        {
            return ProtocolHelper.SerializeObject(VideoStorageConfig.Instance.CfgList);
        }

        /// <summary>
        /// Value key for the cache: two keys are equal when all four fields match, and the hash
        /// adds the sum of the three numbers to the device id's hash, so equal keys always hash
        /// alike.
        /// </summary>
        private class VideoInfoCacheKey
        {
            public VideoInfoCacheKey(long timeStamp, long timeDeltaFrom, long timeDeltaTo, Guid deviceId)
            {
                this.TimeStamp = timeStamp;
                this.TimeDeltaFrom = timeDeltaFrom;
                this.TimeDeltaTo = timeDeltaTo;
                this.DeviceId = deviceId;
            }

            private long TimeStamp { get; set; }

            private long TimeDeltaFrom { get; set; }

            private long TimeDeltaTo { get; set; }

            private Guid DeviceId { get; set; }

            public override bool Equals(object obj)
            {
                var other = obj as VideoInfoCacheKey;
                return other != null
                    && other.TimeStamp == this.TimeStamp
                    && other.TimeDeltaFrom == this.TimeDeltaFrom
                    && other.TimeDeltaTo == this.TimeDeltaTo
                    && other.DeviceId == this.DeviceId;
            }

            public override int GetHashCode()
            {
                return (this.TimeStamp + this.TimeDeltaFrom + this.TimeDeltaTo).GetHashCode() + this.DeviceId.GetHashCode();
            }
        }

        /// <summary>
        /// Records which POST command was recognized; None means the request is answered from its
        /// path alone.
        /// </summary>
        private enum SetCommands
        {
            None,
            SetCfg,
            RemoveVideoFiles
        }
    }
}
