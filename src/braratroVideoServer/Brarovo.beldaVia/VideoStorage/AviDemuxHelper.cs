/*
 * Runs the AviDemux command-line tool to cut one clip from a recorded file and to read a file's
 * video metadata. A static constructor loads shared settings from
 * Encoder\AviDemuxEncoderConfig.xml beside the assembly, or writes a default file there when none
 * exists, and every static method reads from that config. CutFile turns a time range into frame
 * numbers, fills a project template with them and runs the tool once. GetVideoInfo runs the tool
 * with the info argument and parses its standard output into a VideoInfoAviDemux, guarded by
 * thread-pool watchdogs from SetAbortTimer that kill the process after a timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using log4net;
using Brarovo.VideoUtils;

namespace Brarovo.beldaVia.VideoStorage {
    class AviDemuxHelper : EncoderHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof (AviDemuxHelper));
        /// <summary>
        /// Shared by all static methods and set only by the static constructor. If deserializing
        /// throws, it stays null.
        /// </summary>
        private static AviDemuxEncoderConfig config;

        /// <summary>
        /// Cached result of IsExist. It is null until the first call, after which the file check is
        /// never repeated.
        /// </summary>
        private static bool? isExist;
        /// <summary>
        /// Runs once, before the type is first used. An existing file is read and then written back
        /// with the same serializer, so it is rewritten in the serializer's layout. A missing file
        /// is created from literal default values with one sample CodecFps entry. Failures are only
        /// logged.
        /// </summary>
        static AviDemuxHelper()
        {
            var path = Path.Combine(
                new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName,
                @"Encoder\AviDemuxEncoderConfig.xml");
            if (File.Exists(path))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(AviDemuxEncoderConfig));
                    using (var fileStream = new FileStream(path, FileMode.Open))
                    using (var reader = new StreamReader(fileStream))
                    {
                        config = (AviDemuxEncoderConfig)serializer.Deserialize(reader);
                    }

                    // FileMode.Create truncates the file before rewriting it, so a failure during
                    // Serialize can leave it partly written while config already holds the loaded
                    // values.
                    using (var fileStream = new FileStream(path, FileMode.Create))
                    {
                        serializer.Serialize(fileStream, config);
                    }
                }
                catch (Exception e)
                {
                    LOG.Error("Failed read settings from "+path, e);
                }
            }
            else
            {
                try
                {
                    var avi = new AviDemuxEncoderConfig
                    {
                        EncoderArg = "EncoderArg",
                        ProjectPath = "ProjectPath",
                        BinPath = "BinPath",
                        Container = "avi",
                        CodecFps = new SerializableDictionary<string, decimal>()
                    };
                    avi.CodecFps.Add("test", 10.3m);
                    config = avi;

                    var serializer = new XmlSerializer(typeof(AviDemuxEncoderConfig));
                    using (var fileStream = new FileStream(path, FileMode.Create))
                    {
                        serializer.Serialize(fileStream, avi);
                    }
                }
                catch (Exception e)
                {
                    LOG.Error("Failed save settings to " + path, e);
                }
            }
        }
        /// <summary>
        /// Encode on this type always ends in this exception, which Encode logs and rethrows. Clips
        /// are produced through the static CutFile instead.
        /// </summary>
        protected override List<EncodedFile> DoEncode(EncoderValues values, List<StorageFileInfo> src, string tmpPath)
        {
            throw new NotSupportedException("NotIpmlemented");
        }

        /// <summary>
        /// Cut file
        /// </summary>
        public static bool CutFile(VideoData srcInfo, ref string dst, float timeFrom, float timeTo, EncoderValues values)
        {
            // Cuts timeFrom..timeTo seconds of srcInfo's file into dst. dst gets '.' and the
            // configured container appended in place, so the caller sees the final path:
            // 'D:\out\clip' with container 'avi' becomes 'D:\out\clip.avi'. Returns true only when
            // the tool exits with 0. Any exception is logged and yields false.
            var src = srcInfo.StrFilePath;
            LOG.InfoFormat("CutFile, src={0}, from={1}, tp={2}", src, timeFrom, timeTo);
            // Equal times pass; only a reversed range is rejected, and that happens before dst is
            // changed.
            if (timeFrom > timeTo)
            {
                LOG.Error("timeFrom > timeTo");
                return false;
            }
            string aviProj = null;
            try
            {
                dst = dst + ".";
                dst = dst + config.Container;

                // Deletion errors are only logged, so the run continues even if an old file stays
                // at the output path.
                SafeDeleteFile(dst);

                //seconds * fps = frames
                decimal fps;
                MediaInfo info = null;
                // Frame rate order: the RealFps already measured for the file, then a per-FourCC
                // override from CodecFps in the config, then the rate MediaInfo reports. MediaInfo
                // is opened only when needed and is reused for the frame count below.
                if (srcInfo.RealFps.HasValue)
                    fps = srcInfo.RealFps.Value;
                else
                {
                    info = new MediaInfo(src);
                    if (config.CodecFps != null && config.CodecFps.ContainsKey(info.FourCC))
                        fps = config.CodecFps[info.FourCC];
                    else
                        fps = info.Fps;
                }
                decimal frameCount;
                if (srcInfo.FrameCount.HasValue)
                    frameCount = srcInfo.FrameCount.Value;
                else
                {
                    if (info == null)
                        info = new MediaInfo(src);
                    // E.g. a 60.4 s file at 25 fps gives round(1510.0) = 1510 frames.
                    frameCount = Math.Round((decimal)info.VideoLength.TotalSeconds * fps);
                }
                // Seconds times fps, rounded with decimal Math.Round's default to-even rule. At 25
                // fps, timeFrom 2.5 gives 62.5, which rounds to 62, and timeTo 10 gives 250.
                var frameFrom = Math.Round(fps * (decimal)timeFrom);
                var frameTo = Math.Round(fps * (decimal)timeTo);

                LOG.InfoFormat("fps={0}, total={1}, start={2}, end={3}", fps, frameCount, frameFrom, frameTo);

                var outFileInfo = new FileInfo(dst);
                var dstDir = outFileInfo.DirectoryName;
                if (!Directory.Exists(dstDir))
                {
                    Directory.CreateDirectory(dstDir);
                }
                // The project file sits next to the output and is named after it, e.g.
                // clip.avi.prj.
                aviProj = Path.Combine(dstDir, outFileInfo.Name + ".prj");

                // The template at ProjectPath is a composite format string with six slots. {0} is
                // the source path with forward slashes, {1} total frames, {2} first frame, {3}
                // last frame, {4} fps times 1000 truncated to int (29.97 becomes 29970), and {5}
                // baudrate.
                var prjText = File.ReadAllText(config.ProjectPath);
                var baudrate = 600;
                // Baudrate defaults to 600. A non-numeric request value makes Convert.ToInt32
                // throw, which the catch turns into false.
                if (values != null && !string.IsNullOrEmpty(values.Baudrate))
                    baudrate = Convert.ToInt32(values.Baudrate);
                var prjContent = string.Format(prjText, src.Replace('\\', '/'), frameCount,
                    frameFrom, frameTo, (int)(fps * 1000), baudrate);
                File.WriteAllText(aviProj, prjContent);

                // EncoderArg takes {0} as the output path and {1} as the project path.
                var args = string.Format(config.EncoderArg, dst, aviProj);

                // Blocks with no timeout until the tool exits; the working directory is the output
                // folder.
                var result = StartProcessAndWaitForExit(config.BinPath, args + " > " + dstDir + "\\log.log", dstDir);
                return result == 0;
            }
            catch (Exception e)
            {
                LOG.Error("AviDemux Error: " + e.Message, e);
                return false;
            }
            finally
            {
                // Runs on success and failure. aviProj is still null when the exception came
                // before its path was built, and then nothing is deleted.
                if (Config.Instance.DeleteTmpEncoderFiles)
                {
                    if (!string.IsNullOrEmpty(aviProj))
                    {
                        if (File.Exists(aviProj))
                            File.Delete(aviProj);
                    }
                }
            }
        }

        public static bool IsExist()
        {
            // The file is checked once, and the answer is cached for the rest of the process
            // lifetime.
            if (!isExist.HasValue)
            {
                isExist = File.Exists(config.BinPath);
                LOG.Info("AviDemux exist: " + isExist);
            }
            return isExist.Value;
        }

        /// <summary>
        /// Uses the configured BinPath.
        /// </summary>
        public static VideoInfoAviDemux GetVideoInfo(string fileName)
        {
            return GetVideoInfo(config.BinPath, fileName);
        }

        /// <summary>
        /// Returns an unsignaled event and queues a thread-pool watchdog that waits timeOutSecond
        /// seconds for it (300 becomes 300000 ms). If the caller has not called Set by then, the
        /// process is killed; calling Set releases the watchdog without killing anything. Kill
        /// errors, e.g. on an already exited process, are only logged.
        /// </summary>
        private static ManualResetEvent SetAbortTimer(Process process, int timeOutSecond)
        {
            var abortEvent = new ManualResetEvent(true);
            abortEvent.Reset();
            System.Threading.ThreadPool.QueueUserWorkItem(delegate(object state)
            {
                try
                {
                    if (!abortEvent.WaitOne(timeOutSecond * 1000))
                    {
                        if (process != null)
                        {
                            LOG.Info("Try to kill AviDemux " + process.Id);
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception e)
                            {
                                LOG.Error("Failed kill AviDemux", e);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    LOG.Error("ExecLater failed", e);
                }
            });
            return abortEvent;
        }

        /// <summary>
        /// Runs the tool with InfoArg formatted with fileName and parses its standard output.
        /// Returns null when the 'Video Size: ' marker is missing, when the exit code is not 0, or
        /// on any exception while starting, reading or parsing. The process is disposed in the
        /// finally block.
        /// </summary>
        public static VideoInfoAviDemux GetVideoInfo(string aviDemuxBin, string fileName)
        {
            Process process = null;
            try
            {
                LOG.Info("Get VideoInfoAviDemux: " + fileName);
                var info = new VideoInfoAviDemux();
                var startInfo = new ProcessStartInfo
                {
                    FileName = aviDemuxBin,
                    Arguments = string.Format(config.InfoArg, fileName),
                    WorkingDirectory = null,
                    UseShellExecute = false,
                    ErrorDialog = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                LOG.Debug("Arguments: " + startInfo.Arguments);
                var start = DateTime.Now;
                process = Process.Start(startInfo);
                // A five-minute watchdog covers the first wait.
                var abortEvent = SetAbortTimer(process, 300);
                try
                {
                    LOG.Debug("Start AviDemux process: " + process.Id);
                    // Raising priority can throw, e.g. if the process already exited; that is
                    // logged and the run goes on.
                    process.PriorityClass = ProcessPriorityClass.High;
                }
                catch (Exception e)
                {
                    LOG.Error("Starting process exception", e);
                }

                // Waits at most one second, then cancels the first watchdog. Output is read
                // afterwards, and the unbounded WaitForExit comes after the read.
                process.WaitForExit(1000);
                abortEvent.Set();
                LOG.Debug("End process: " + process.Id);
                string stream = null;
                if (process.StandardOutput != null)
                {
                    // A new five-minute watchdog guards ReadToEnd, which blocks until the process
                    // closes its output.
                    abortEvent = SetAbortTimer(process, 300);
                    stream = process.StandardOutput.ReadToEnd();
                    abortEvent.Set();
                    var index = stream.IndexOf("Video Size: ");
                    // A result of 0 counts as missing too, so the marker must not be the very
                    // first text.
                    if (index <= 0)
                    {
                        LOG.Error("Filed find info: " + stream);
                        return null;
                    }
                    var startIndex = index+"Video Size: ".Length;
                    // Every later label is searched from the Video Size position. Each value runs
                    // to the next line break, or to the next space for the frame count and rate.
                    info.Resolution = stream.Substring(startIndex, stream.IndexOf(Environment.NewLine, index) - startIndex);
                    startIndex = stream.IndexOf("Codec FourCC: ", index) + "Codec FourCC: ".Length;
                    info.VideoCodec = stream.Substring(startIndex, stream.IndexOf(Environment.NewLine, startIndex) - startIndex);

                    startIndex = stream.IndexOf("Number of frames: ", index) + "Number of frames: ".Length;
                    info.FrameCount = Convert.ToInt32(stream.Substring(startIndex, stream.IndexOf(" ", startIndex) - startIndex));

                    startIndex = stream.IndexOf("Duration: ", index) + "Duration: ".Length;
                    info.DurationSec = TimeSpan.Parse(stream.Substring(startIndex, stream.IndexOf(Environment.NewLine, startIndex) - startIndex)).TotalSeconds;

                    startIndex = stream.IndexOf("Frame Rate: ", index) + "Frame Rate: ".Length;

                    // Comma decimal separators are turned into dots and parsed with the invariant
                    // culture, so a value '25,000' followed by a space yields 25.000.
                    info.RealFps = Convert.ToDecimal(stream.Substring(startIndex, stream.IndexOf(" ", startIndex) - startIndex).Replace(",", "."),
                         CultureInfo.InvariantCulture);


                    // Moves the search past the video fields to the first 'Audio' heading, so
                    // 'Codec: ' is matched in the audio section. Any codec text other than NONE
                    // means audio is present.
                    index = stream.IndexOf("Audio", index);
                    startIndex = stream.IndexOf("Codec: ", index) + "Codec: ".Length;
                    info.Audio = stream.Substring(startIndex, stream.IndexOf(Environment.NewLine, startIndex) - startIndex)!="NONE";
                }
                else
                {
                    LOG.Error("Output stream is null");
                }
                // Unbounded wait, since the earlier one-second wait does not guarantee the process
                // has exited.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    LOG.Error("ExitCode=" + process.ExitCode);
                    LOG.ErrorFormat("info={0}, stream={1}", info, stream);
                    return null;
                }
                LOG.InfoFormat("AviDemux info success, workTime: {0}", DateTime.Now - start);
                return info;
            }
                catch (Exception e)
            {
                LOG.Error("Failed get AviDemux info", e);
                return null;
            }
            finally
            {
                if (process != null)
                    process.Dispose();
            }
        }
    }
}
