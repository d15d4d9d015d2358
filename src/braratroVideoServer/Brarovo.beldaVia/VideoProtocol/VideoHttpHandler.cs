/*
 * Answers the /VideoProtocol? HTTP commands: video export, stored-file listings, device lists,
 * encoder settings, log upload, and MMS or MJPEG streaming. The constructor maps each cmd value to
 * a HandlerFunc. OnCommand parses the query string, picks the handler by its cmd parameter and
 * runs it with the parameter dictionary, the server and the request context. Handlers write their
 * own replies through IServer, and any exception they throw is caught in OnCommand and sent back
 * as its message. UploadFile is shared by both video export commands and sends the first encoded
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using log4net;
using braratroVideoServer.Properties;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.VideoProtocol
{
    internal class VideoHttpHandler : BaseListnerHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoHttpHandler));

        /// <summary>
        /// Keyed by the cmd query value. Dictionary.Add throws on a duplicate key, so each command
        /// name can be registered only once.
        /// </summary>
        private readonly Dictionary<string, HandlerFunc> handlers = new Dictionary<string, HandlerFunc>();

        public VideoHttpHandler()
        {
            handlers.Add(ClientCommands.GetEncoderInfo, GetEncoderInfo);
            handlers.Add(ClientCommands.GetVideo, (paramValues, sender, context) =>
            {
                var values = new EncoderValues(paramValues);
                // Rewrites From as whole seconds between the DateTime returned by
                // IPCameraUtils.FromUnixTime and the start of 1970, dropping any fraction. For
                // example, a DateTime 90.7 seconds after that point gives 90.
                values.From = (IPCameraUtils.FromUnixTime(values.From).Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
                values.To = (IPCameraUtils.FromUnixTime(values.To).Ticks - new DateTime(1970, 1, 1).Ticks) / TimeSpan.TicksPerSecond;
                // The converted values are written back into paramValues because UploadFile hands
                // that dictionary, not values, to the encoder.
                paramValues["from"] = values.From.ToString(); paramValues["to"] = values.To.ToString();
                UploadFile(paramValues, sender, context);
                return true;
            });
            handlers.Add(ClientCommands.GetVideo2, (paramValues, sender, context) =>
            {
                // Unlike GetVideo, from and to reach the encoder exactly as they arrived.
                UploadFile(paramValues, sender, context);
                return true;
            });
            handlers.Add(ClientCommands.GetVideoLocal, GetVideoLocal);
            handlers.Add(ClientCommands.GetVideoFilesInfo, GetVideoFilesInfo);
            handlers.Add(ClientCommands.GetVideoFilesZipped, GetVideoFilesZipped);
            handlers.Add(ClientCommands.GetDevicesList, GetDevicesList);
            handlers.Add(ClientCommands.GetFullAgentLOG, (paramValues, sender, context) =>
            {
                new LogHelper().UploadFullAgentLog(sender, context);
                return true;
            });
            handlers.Add(ClientCommands.TestStorage, TestStorage);
            handlers.Add(ClientCommands.RebuildStorage, RebuildStorage);
            // The streaming commands only start their stream here; the handler keeps no reference
            // to the MmsStream or LocalToMjpegStream object.
            handlers.Add("get_mms", (paramValues, sender, context) =>
            {
                new MmsStream(paramValues).Start(sender, context);
                return false;
            });
            handlers.Add("get_mjpg_local", (paramValues, sender, context) =>
            {
                new LocalToMjpegStream().Start(paramValues, sender, context);
                return false;
            });
        }

        /// <summary>
        /// Commands outside the /VideoProtocol? prefix, and unknown cmd values, return Unprocessed
        /// so another listener may take them. Everything else, failures included, ends with
        /// ProcessedAndClose.
        /// </summary>
        public override ProcessedRequestResult OnCommand(IServer sender, string httpMethod, string command, Object context)
        {
            if (!command.StartsWith("/VideoProtocol?"))
                return ProcessedRequestResult.Unprocessed;

            try
            {
                var paramValues = GetParams(command.Substring("/VideoProtocol?".Length));

                // A request without cmd throws KeyNotFoundException here, which the catch below
                // turns into an error reply.
                var name = paramValues["cmd"];

                HandlerFunc handler;
                if (handlers.TryGetValue(name, out handler))
                {
                    handler.Invoke(paramValues, sender, context);
                }
                else
                {
                    // Unknown command
                    Log.Error("Unknown commands: " + name);
                    return ProcessedRequestResult.Unprocessed;
                }
                // Close
            }
            catch (Exception e)
            {
                Log.Error("Error process: " + e.Message, e);
                // The client receives the bare exception message, for example the driver-not-found
                // resource text.
                sender.SendString(context, e.Message, true);
            }
            return ProcessedRequestResult.ProcessedAndClose;
        }

        private static bool RebuildStorage(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            return true;
        }

        private static bool TestStorage(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var info = Storage.Instance.DoStorageTest();
            sender.SendString(context, info, false);
            return true;
        }

        private static bool GetDevicesList(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            // Drivers whose settings ClientCommands.Convert turns into null are left out of the
            // list.
            var resp = new VideoConnectionInfoList { Devices = new List<VideoConnectionInfo>() };
            foreach (var info in VideoManager.Instance.GetDrivers()
                    .Select(driver => ClientCommands.Convert(driver.GetSettings(), driver.GetId()))
                    .Where(info => info != null))
            {
                if (!string.IsNullOrEmpty(info.IpCameraPassword))
                {
                    // The password goes out as Base64 of its UTF-8 bytes, so the client must
                    // decode it before use.
                    info.IpCameraPassword = Convert.ToBase64String(Encoding.UTF8.GetBytes(info.IpCameraPassword));
                }

                resp.Devices.Add(info);
            }
            var json = ProtocolHelper.SerializeObject(resp);
            sender.SendString(context, json, false);
            return true;
        }

        private static bool GetVideoFilesZipped(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var json = Storage.GetStorageList();

            byte[] buffer;
            using (Stream s = new MemoryStream())
            {
                // leaveOpen is true so that disposing the GZipStream, which writes the gzip
                // trailer, leaves the MemoryStream readable for the copy below.
                using (var gZipOut = new GZipStream(s, CompressionMode.Compress, true))
                {
                    var buf = Encoding.UTF8.GetBytes(json);
                    gZipOut.Write(buf, 0, buf.Length);
                }
                // Rewinds to the start so the whole compressed output is read into buffer.
                s.Seek(0, SeekOrigin.Begin);
                buffer = new byte[s.Length];
                s.Read(buffer, 0, (int)s.Length);
            }

            sender.SendData(context, buffer, null, true);
            return true;
        }

        private static bool GetVideoFilesInfo(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var id = paramValues["id"];
            // A malformed id throws FormatException and an unknown one throws the driver-not-found
            // error; both reach the client through OnCommand's catch.
            var driver = VideoManager.Instance.GetDriver(new Guid(id));
            if (driver == null) throw new Exception(Resources.MmsStream_MmsStreamDriverNotFound);
            // from and to must parse as Int32 here, while MmsStream accepts Int64 values.
            var from = Convert.ToInt32(paramValues["from"]);
            var to = Convert.ToInt32(paramValues["to"]);
            var list = Storage.Instance.GetFileInfoForTime(driver, from, to, false);
            sender.SendString(context, ProtocolHelper.SerializeObject(list), false);
            return true;
        }

        private static bool GetEncoderInfo(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var info = new VideoEncoderInfo { Encoder = Config.Instance.Encoder };

            // workaround: clear encode method if file not exist
            if (info.Encoder == "ffmpeg.exe" && !File.Exists(VideoEncoder.FfmpegFilePath))
            {
                info.Encoder = "";
            }

            // The argument and codec settings are copied from config even when the encoder name
            // was cleared.
            info.EncoderArg = Config.Instance.EncoderArg;
            info.EncoderAudioCodec = Config.Instance.EncoderAudioCodec;
            info.EncoderVideoCodec = Config.Instance.EncoderVideoCodec;
            var json = ProtocolHelper.SerializeObject(info);
            sender.SendString(context, json, false);
            return true;
        }

        private static bool GetVideoLocal(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var values = new EncoderValues(paramValues);

            // The logged duration is To minus From, in whatever units EncoderValues holds.
            Log.InfoFormat("GetVideoLocal from={0}, duration={1}, driver={2}", values.From, values.To - values.From, values.Driver.GetId());

            var list = Storage.Instance.GetFileInfoForTime(values.Driver, values.From, values.To);

            // Alongside the file list, the reply carries the default storage root and the root
            // configured for this driver's id.
            var resp = new LocalFilesInfo
            {
                DefaultPath = VideoStorageConfig.Instance.GetDefaultRootPath(),
                DevicePath = VideoStorageConfig.Instance.GetRootPath(values.Driver.GetId().ToString()),
                Files = new List<LocalFileInfo>()
            };
            foreach (var info in list)
            {
                // Duration takes the stored video's TimeEnd value, and FileStartDate its begin
                // time.
                resp.Files.Add(new LocalFileInfo
                {
                    FileName = info.FileName,
                    From = info.From,
                    To = info.To,
                    Duration = info.VideoData.TimeEnd,
                    FileStartDate = info.VideoData.TimeBeginDateTime,
                });
            }
            sender.SendString(context, ProtocolHelper.SerializeObject(resp), false);
            return true;
        }

        /// <summary>
        /// Gzips the UTF-8 bytes of text and returns them Base64-encoded. leaveOpen keeps ms
        /// readable after the gzip stream is disposed and flushed.
        /// </summary>
        public static string Compress(string text)
        {
            var buffer = Encoding.UTF8.GetBytes(text);
            using (var ms = new MemoryStream())
            {
                using (var zipStream = new GZipStream(ms, CompressionMode.Compress, true))
                    zipStream.Write(buffer, 0, buffer.Length);

                ms.Position = 0;

                var compressed = new byte[ms.Length];
                ms.Read(compressed, 0, compressed.Length);

                return Convert.ToBase64String(compressed);
            }
        }

        /// <summary>
        /// Encodes the request through the encoder that EncoderFactory creates, then uploads only
        /// the first resulting file. If the result is null or empty, or its first entry has a blank
        /// path or no file on disk, every returned path is logged and the unknown-error resource
        /// message is thrown.
        /// </summary>
        private static void UploadFile(Dictionary<string, string> paramValues, IServer sender, object context)
        {
            var files = EncoderFactory.Create().Encode(paramValues);
            if (files == null || files.Count < 1 || String.IsNullOrEmpty(files[0].FilePath) || !File.Exists(files[0].FilePath))
            {
                Log.ErrorFormat("Encode files: {0}", files != null ? string.Join(",", files.Select(f => f.FilePath).ToArray()) : "NULL");
                throw new Exception(Resources.VideoHttpHandler_UploadFileUnknownError);
            }
            var fileName = files[0].FilePath;
            sender.UploadFile(context, fileName, true);
        }

    }
}
