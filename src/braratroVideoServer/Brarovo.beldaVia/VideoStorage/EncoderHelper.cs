/*
 * Base for the encoders. Encode parses a request dictionary into EncoderValues, fetches the stored
 * files covering From..To through GetClosedFiles, hands them to the subclass's DoEncode, and logs
 * each output file. Static helpers shared by the subclasses delete files without throwing, log
 * results, and start external processes with a hidden window and raised priority, either waiting
 * for the exit code or returning the running Process to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using log4net;
using Brarovo.VideoUtils;
using Brarovo.beldaVia.Drivers;

namespace Brarovo.beldaVia.VideoStorage {
    abstract class EncoderHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EncoderHelper));

        /// <summary>
        /// Implemented per encoder. It receives the request values, the stored files covering the
        /// range, and a temporary folder that Encode passes as null. Returning null or an empty
        /// list is logged as a failure.
        /// </summary>
        protected abstract List<EncodedFile> DoEncode(EncoderValues values, List<StorageFileInfo> src, string tmpPath);

        /// <summary>
        /// Exceptions from parsing, file lookup or DoEncode are logged and rethrown. The finally
        /// block then also logs an empty result, since dst is still null.
        /// </summary>
        public List<EncodedFile> Encode(Dictionary<string, string> paramValues)
        {
            List<EncodedFile> dst = null;
            var start = DateTime.Now;
            try
            {
                var values = new EncoderValues(paramValues);
                BeldaViaServer.EncoderLog.InfoFormat("Encode from={0}, duration={1}, driver={2}", values.From,
                        values.To - values.From, values.Driver.GetId());
                dst = DoEncode(values, GetClosedFiles(values.Driver, values.From, values.To), null);
            }
            catch (Exception e)
            {
                BeldaViaServer.EncoderLog.Error("Failed decode", e);
                throw;
            }
            finally
            {
                if (dst == null || dst.Count == 0)
                {
                    BeldaViaServer.EncoderLog.Error("Failed decode: empty result");
                }
                else
                {
                    foreach (var encodedFile in dst)
                    {
                        LogEncodedFile(encodedFile.FilePath, start);
                    }
                }
            }
            return dst;
        }

	    /// <summary>
	    /// from and to are video-time values converted by IPCameraUtils.FromVideoTime. Throws with
	    /// the start time in the message when storage returns null or no files, so callers never
	    /// get an empty list.
	    /// </summary>
	    public static List<StorageFileInfo> GetClosedFiles(IVideoDriver driver, long from, long to) {
			var fromDateTime = IPCameraUtils.FromVideoTime(from);
			var toDateTime = IPCameraUtils.FromVideoTime(to);
			BeldaViaServer.EncoderLog.InfoFormat("From: {0}, duration: {1}", fromDateTime, toDateTime - fromDateTime);

			Log.InfoFormat("From: {0}, duration: {1}", fromDateTime, toDateTime - fromDateTime);
			var files = Storage.Instance.GetFileInfoForDateTime(driver, fromDateTime, toDateTime, true);
			if (files == null || files.Count == 0)
			{
				throw new Exception(string.Format(braratroVideoServer.Properties.Resources.EncoderHelper_GetClosedFilesNoRecordedEvents, IPCameraUtils.FromVideoTime(from)));
			}
			return files;
		}

        /// <summary>
        /// Never throws: a missing file is skipped and delete errors are only logged.
        /// </summary>
        public static void SafeDeleteFile(string file)
        {
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch (Exception e)
            {
                Log.Error("SafeDeleteFile error: "+ e.Message, e);
            }
        }

        /// <summary>
        /// Log encoded file info
        /// </summary>
        public static void LogEncodedFile(string dst, DateTime startEncodeTime) {
            // Elapsed time is measured from startEncodeTime, so with several outputs each entry
            // counts from the start of the encode. Size is in kB, e.g. 1536000 bytes logs as 1500.
            BeldaViaServer.EncoderLog.InfoFormat("Job time: {0} sec", (DateTime.Now - startEncodeTime).TotalSeconds);
            if (File.Exists(dst)) {
                var fi = new FileInfo(dst);
                BeldaViaServer.EncoderLog.InfoFormat("Created size: {0} kB, file: {1}", fi.Length / 1024.0, dst);
                try
                {
                    // A media info failure is only logged, and the file stays.
                    var info = new MediaInfo(dst);
                    BeldaViaServer.EncoderLog.Info("Encoded file: " + info);
                }
                catch (Exception e)
                {
                    BeldaViaServer.EncoderLog.Error("Failed get media info", e);
                }
			} else {
                BeldaViaServer.EncoderLog.Error("Failed encode");
            }
        }

        /// <summary>
        /// waitTime is in milliseconds, and -1 means wait until exit. On timeout the still-running
        /// process is returned without logging its exit code, since reading ExitCode before exit
        /// throws. The caller owns the returned Process and must dispose it.
        /// </summary>
        public static Process StartProcessAndWaitForExit(ProcessStartInfo startUpInfo, int waitTime)
        {
            Log.Info("Arguments: "+startUpInfo.Arguments);
            var p = Process.Start(startUpInfo);
            // Redirected output is read asynchronously from here on, so the process does not stall
            // on a full pipe while it is waited for.
            if (startUpInfo.RedirectStandardOutput)
                p.BeginOutputReadLine();
            try
            {
                // Best effort: failures, e.g. a process that already exited, are swallowed.
                p.PriorityClass = ProcessPriorityClass.High;
            }
            catch (Exception){
            }
            if (waitTime == -1)
            {
                p.WaitForExit();
            }
            else if (!p.WaitForExit(waitTime))
            {
                return p;
            }
            Log.Info("Result: "+p.ExitCode);
            return p;
        }

        /// <summary>
        /// Waits with no timeout, disposes the process and returns its exit code; callers treat 0
        /// as success.
        /// </summary>
        public static int StartProcessAndWaitForExit(string fileName, string args, string workDir)
        {
            using (var p = StartProcessAndWaitForExit(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = args,
                WorkingDirectory = workDir,
                UseShellExecute = false,
                ErrorDialog = false,
                CreateNoWindow = true
            }, -1))
            {
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Same settings plus redirected standard output. The returned Process may still be running
        /// if waitTime elapsed, and the caller must dispose it.
        /// </summary>
        public static Process StartProcessWithRedirect(string fileName, string args, string workDir, int waitTime)
        {
            return StartProcessAndWaitForExit(new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = args,
                WorkingDirectory = workDir,
                UseShellExecute = false,
                ErrorDialog = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            }, waitTime);
        }
    }
}
