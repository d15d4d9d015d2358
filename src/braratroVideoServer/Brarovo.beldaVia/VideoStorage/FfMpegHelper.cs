/*
 * Encodes stored recordings with ffmpeg into one new .avi named by a GUID. DoEncode builds the
 * argument string from Config and from request values that pass SafeArgument. It sends a single
 * source file to CopyFfmpeg and several to JoinFiles, which cuts each part, concatenates them and
 * re-encodes the result. Each ffmpeg run blocks until exit, and only exit code 0 counts as
 * success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using log4net;

namespace Brarovo.beldaVia.VideoStorage {
    class FfMpegHelper : EncoderHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FfMpegHelper));

        /// <summary>
        /// Request values reach the ffmpeg command line only if they consist entirely of digits,
        /// ASCII letters, '.', ':' and '/'. '640x480' and '300' pass, while '300 -y' fails on the
        /// space and hyphen and is then ignored.
        /// </summary>
        private static readonly Regex SafeArgument = new Regex(@"^[0-9A-Za-z.:/]+$");

        public static readonly string FfmpegDefArg = "-vcodec mpeg4 -vtag XVID -b 200k -acodec copy -slang 866";
        public static readonly string FfmpegVideoCodec = "mpeg4 -vtag XVID";
        public static readonly string FfmpegVideoOptions = "-b 200k";
        public static readonly string FfmpegAudioCodec = "copy";
        public static readonly string FfmpegSubtitleOptions = "-slang 866";

        /// <summary>
        /// Rewrites a 'kb' bitrate suffix to 'k' and keeps any stream specifier: '-b 200kb' becomes
        /// '-b 200k', and '-b:v 300kb' becomes '-b:v 300k'.
        /// </summary>
        public static readonly string UpgradeVideoOptionsPattern = @"-b(?<opt>:?\w*\s*)(?<bitrate>\d+)kb";
        public static readonly string UpgradeVideoOptionsReplacement = @"-b${opt}${bitrate}k";

        /// <summary>
        /// Throws if the ffmpeg executable is missing. Returns a one-element list with the new
        /// file, or null when cutting or joining fails.
        /// </summary>
        protected override List<EncodedFile> DoEncode(EncoderValues values, List<StorageFileInfo> src, string tmpPath)
        {
            var ffmpegFile = VideoEncoder.FfmpegFilePath;

            if (!File.Exists(ffmpegFile))
            {
                Log.Info("File not found: "+ ffmpegFile);
                throw new Exception("ffmpeg not found");
            }

            // Encode always passes null here. Output then goes to an Encoder subfolder of the
            // driver's storage root, found by the lower-cased driver id and created on demand.
            if (string.IsNullOrEmpty(tmpPath))
            {
                tmpPath = VideoStorageConfig.Instance.GetRootPath(values.Driver.GetId().ToString().ToLower());
                tmpPath = Path.Combine(tmpPath, "Encoder");
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
            }

            // A valid request baudrate becomes '-b <value>k'; otherwise the configured video
            // options are used. Resolution and fps are added only when valid. E.g. baudrate '300'
            // and resolution '640x480' give '-vcodec V -b 300k -s 640x480 -acodec A S', with V, A
            // and S taken from Config.
            var encoderArgStrBuilder = new StringBuilder();
            encoderArgStrBuilder.AppendFormat("-vcodec {0} ", Config.Instance.EncoderVideoCodec);
            if (!string.IsNullOrEmpty(values.Baudrate) && SafeArgument.IsMatch(values.Baudrate))
            {
                encoderArgStrBuilder.AppendFormat("-b {0}k", values.Baudrate);
            }
            else if (!string.IsNullOrEmpty(Config.Instance.EncoderVideoOptions))
            {
                encoderArgStrBuilder.Append(Config.Instance.EncoderVideoOptions);
            }
            if (!string.IsNullOrEmpty(values.Resolution) && SafeArgument.IsMatch(values.Resolution))
            {
                encoderArgStrBuilder.AppendFormat(" -s {0}", values.Resolution);
            }
            if (!string.IsNullOrEmpty(values.Fps) && SafeArgument.IsMatch(values.Fps))
            {
                encoderArgStrBuilder.AppendFormat(" -r {0}", values.Fps);
            }
            encoderArgStrBuilder.AppendFormat(" -acodec {0} {1}", Config.Instance.EncoderAudioCodec, Config.Instance.EncoderSubtitleOptions);

            // A fresh GUID name keeps concurrent encodes in the same folder apart.
            var dst = Path.Combine(tmpPath, Guid.NewGuid() + ".avi");

            //only one file
            if (src.Count == 1)
            {
                if (!CopyFfmpeg(src[0], dst, encoderArgStrBuilder.ToString(), ffmpegFile))
                {
                    return null;
                }
                else
                {
                    Log.InfoFormat("Video fragment created {0} sec, {1} KB", src[0].To - src[0].From, new FileInfo(dst).Length / 1024.0);
                }
            }
            else
            {
                if (!JoinFiles(src, dst, encoderArgStrBuilder.ToString(), ffmpegFile))
                {
                    return null;
                }
                else
                {
                    Log.InfoFormat("Join Video fragment created {0} sec, {1} KB", src[0].To - src[0].From, new FileInfo(dst).Length / 1024.0);
                }
            }

            var res = new List<EncodedFile>();
            res.Add(new EncodedFile
            {
                FilePath = dst
            });
            return res;
        }
        /// <summary>
        /// Cuts one stored file with a single ffmpeg run. With EncoderVideoAccurate, -ss comes
        /// before -i; otherwise it follows the input. -t is the span, so From 12 and To 42 give
        /// '-ss 12 ... -t 30'. Returns true only on exit code 0, and exceptions give false.
        /// </summary>
        private static bool CopyFfmpeg(StorageFileInfo fInfo, string dst, string encoderArgs, string ffmpegFile)
        {
            Log.Info("CopyFfmpeg");
            try
            {
                VideoEncoder.SafeDeleteFile(dst);

                var args = string.Format(Config.Instance.EncoderVideoAccurate
                                ? "-ss {3} -i \"{0}\" {2} -t {4} \"{1}\""
                                : "-i \"{0}\" {2} -ss {3} -t {4} \"{1}\"",
                    fInfo.FileName, dst, encoderArgs, fInfo.From, (fInfo.To - fInfo.From));

                var result = StartProcessAndWaitForExit(ffmpegFile,
                    args, new FileInfo(ffmpegFile).DirectoryName);
                return result == 0;
            }
            catch (Exception e)
            {
                Log.Error("CopyFfmpeg Error: "+ e.Message, e);
                return false;
            }
        }

        /// <summary>
        /// Runs in three stages. First, each part is cut into a numbered file beside dstFile
        /// (out.avi gives out.1.avi, out.2.avi, ...) with the fixed options '-sameq -acodec copy'.
        /// Then the parts are concatenated byte for byte into out.all.avi. Finally that file is
        /// re-encoded with encoderArgs into dstFile. Any non-zero exit or exception returns false.
        /// </summary>
        private static bool JoinFiles(IEnumerable<StorageFileInfo> files, string dstFile, string encoderArgs, string ffmpegFile)
        {
            try {
                string args;
                var i = 1;
                foreach (var part in files)
                {
                    var file = Path.ChangeExtension(dstFile, i + ".avi");
                    VideoEncoder.SafeDeleteFile(file);
                    args = string.Format(Config.Instance.EncoderVideoAccurate
                                        ? "-ss {2} -i \"{0}\" {4} -t {3} -slang 866 \"{1}\""
                                        : "-i \"{0}\" {4} -ss {2} -t {3} -slang 866 \"{1}\"",                
                        part.FileName, file, part.From, part.To - part.From, "-sameq -acodec copy");

                    
                    if (StartProcessAndWaitForExit(ffmpegFile, args, new FileInfo(ffmpegFile).DirectoryName) != 0)
                    {
                        return false;
                    }
                    i++;
                }
                // files is enumerated a second time, so i must again map each part to the same
                // numbered file in the same order.
                i = 1;
                using (var all = File.Create(Path.ChangeExtension(dstFile, "all.avi")))
                {
                    // 1 MiB copy buffer; Read returning 0 marks the end of each part.
                    var buffer = new byte[1048576];
                    foreach (var part in files)
                    {
                        using (var srcFile =
                            File.OpenRead(Path.ChangeExtension(dstFile, i + ".avi")))
                        {
                            while (true)
                            {
                                var byteCount = srcFile.Read(buffer, 0, buffer.Length);
                                if (byteCount == 0)
                                {
                                    break;
                                }
                                all.Write(buffer, 0, byteCount);
                            }
                        }
                        i++;
                    }
                }
                VideoEncoder.SafeDeleteFile(dstFile);
                args = string.Format("-i \"{0}\" {2} \"{1}\"",
                    Path.ChangeExtension(dstFile, "all.avi"), dstFile, encoderArgs);
                if (StartProcessAndWaitForExit(ffmpegFile, args, new FileInfo(ffmpegFile).DirectoryName) != 0)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Error("JoinFiles Error: "+ e.Message, e);
                return false;
            }
            finally
            {
                // When configured, temporary files are removed on both success and failure. The
                // loop stops at the first missing number; parts made before a failure are still
                // found, because they are numbered from 1 with no gaps.
                if (Config.Instance.DeleteTmpEncoderFiles)
                {
                    for (var n = 1; File.Exists(Path.ChangeExtension(dstFile, n + ".avi")); n++)
                        VideoEncoder.SafeDeleteFile(Path.ChangeExtension(dstFile, n + ".avi"));
                    VideoEncoder.SafeDeleteFile(Path.ChangeExtension(dstFile, "all.avi"));
                }
            }
            return true;
        }
    }
}
