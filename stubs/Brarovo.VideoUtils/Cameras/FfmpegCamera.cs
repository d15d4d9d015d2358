// DEVICE stand-in: a camera whose picture is an ffmpeg lavfi test source, recorded by Debian's ffmpeg into
// <path>/<guid>.avi (XviD); recording is stopped with "q" on ffmpeg's stdin. An ffmpeg that ends by itself is
// reported through ErrorEvent with Restart.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using log4net;

namespace Brarovo.VideoUtils
{
    public abstract class FfmpegCamera : ICameraDriver
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FfmpegCamera));
        private static readonly List<FfmpegCamera> Running = new List<FfmpegCamera>();

        static FfmpegCamera()
        {
            // recordings must not outlive the process that started them
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                List<FfmpegCamera> cameras;
                lock (Running) cameras = new List<FfmpegCamera>(Running);
                cameras.ForEach(c => c.StopSaveFile());
            };
        }

        private readonly object lockObject = new object();
        private Process process;

        protected Guid Id { get; set; }
        protected string Name { get; set; }
        protected abstract string SourceArgs { get; }

        public event ErrorEventHandler ErrorEvent;
        public event NewFileEventHandler NewFileEvent;

        public double GetEncodingTime(string fileName)
        {
            return IPCameraUtils.GetAsfFileLength(fileName);
        }

        public string StartSaveFile(string path, string fileName)
        {
            lock (lockObject)
            {
                var file = Path.Combine(path, (fileName ?? Guid.NewGuid().ToString()) + ".avi");
                var start = new ProcessStartInfo("ffmpeg", string.Format("-loglevel error -y {0} -c:v mpeg4 -vtag XVID \"{1}\"", SourceArgs, file))
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    CreateNoWindow = true
                };
                var started = new Process { StartInfo = start, EnableRaisingEvents = true };
                started.Exited += (sender, e) => OnExited(started);
                lock (Running)
                {
                    started.Start();
                    process = started;
                    Running.Add(this);
                }
                Log.InfoFormat("{0}: recording to {1}", Name, file);
                if (NewFileEvent != null)
                    NewFileEvent(Id, new NewFileArg(file));
                return file;
            }
        }

        public void StopSaveFile()
        {
            lock (lockObject)
            {
                lock (Running) Running.Remove(this);
                if (process == null) return;
                try
                {
                    if (!process.HasExited)
                    {
                        process.StandardInput.Write("q");
                        process.StandardInput.Flush();
                        if (!process.WaitForExit(5000))
                            process.Kill();
                    }
                }
                catch (Exception e)
                {
                    Log.Warn(Name + ": stop failed: " + e.Message);
                }
                process.Dispose();
                process = null;
            }
        }

        public bool IsCameraStopped()
        {
            lock (lockObject)
                return process == null || process.HasExited;
        }

        public void Close()
        {
            StopSaveFile();
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>Stops the recordings of the named camera, as a reboot of the camera would.</summary>
        internal static int StopAll(string name)
        {
            List<FfmpegCamera> cameras;
            lock (Running) cameras = Running.FindAll(c => c.Name == name);
            cameras.ForEach(c => c.StopSaveFile());
            return cameras.Count;
        }

        // an ffmpeg that ends by itself, not through StopSaveFile, is a broken stream: the driver restarts the camera
        private void OnExited(Process exited)
        {
            lock (Running)
                if (process != exited || !Running.Contains(this)) return;
            RaiseError(Name + ": ffmpeg ended by itself", ErrorArg.ErrorActionEnum.Restart);
        }

        protected void RaiseError(string description, ErrorArg.ErrorActionEnum action)
        {
            if (ErrorEvent != null)
                ErrorEvent(Id, new ErrorArg(description, action));
        }
    }
}
