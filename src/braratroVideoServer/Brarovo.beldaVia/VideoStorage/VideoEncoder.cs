/*
 * Finds ffmpeg and cuts a time range from a recorded file into a new one. CopyPartTo uses avidemux
 * when it is configured and present, otherwise ffmpeg if the executable exists, and otherwise
 * copies the whole file. dst gains the extension of whichever output was made.
 */
using System.IO;
using log4net;

namespace Brarovo.beldaVia.VideoStorage {
    static class VideoEncoder
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoEncoder));

        public static string FfmpegFilePath
        {
            get { return Path.Combine(Path.Combine(Config.RootVideoPath, "Encoder"), "ffmpeg.exe"); }
        }

        public static void SafeDeleteFile(string file)
        {
            EncoderHelper.SafeDeleteFile(file);
        }

        /// <summary>
        /// Вырезаем часть файла [from, to] (сек) в новый файл dst (расширение добавляется)
        /// </summary>
        public static bool CopyPartTo(VideoData src, ref string dst, int from, int to)
        {
            if (Config.Instance.Encoder == "avidemux" && AviDemuxHelper.IsExist())
            {
                return AviDemuxHelper.CutFile(src, ref dst, from, to, null);
            }
            if (File.Exists(FfmpegFilePath))
            {
                dst = dst + ".avi";
                SafeDeleteFile(dst);
                // Seeks to from and encodes to - from seconds, so from 30 and to 90 gives 60
                // seconds; an exit code of 0 counts as success.
                var args = string.Format("-ss {0} -i \"{1}\" {2} -t {3} \"{4}\"", from, src.StrFilePath, Config.Instance.EncoderArg, to - from, dst);
                return EncoderHelper.StartProcessAndWaitForExit(FfmpegFilePath, args, Path.GetDirectoryName(FfmpegFilePath)) == 0;
            }
            Log.Info("No encoder, copy whole file: " + src.StrFilePath);
            dst = dst + Path.GetExtension(src.StrFilePath);
            File.Copy(src.StrFilePath, dst, true);
            return true;
        }
    }
}
