/*
 * An IIPCamera that records a camera stream by launching cvlc, which writes the stream to an
 * MPEG-TS file. Create returns it only for settings whose DriverName is "VLC". Init must run
 * before StartSaveFile, because Url and the credentials read settings. The one tracked process is
 * killed and disposed by StopSaveFile, and Close and Dispose both call StopSaveFile.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia.Drivers
{
    /// <summary>
    /// IP-камера, поток которой записывает VLC (cvlc) в файл .ts
    /// </summary>
    class VLCDriver : IIPCamera
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VLCDriver));
        public const string DriverName = "VLC";

        private IPCameraSettings settings;
        private Process process;

        public event Brarovo.VideoUtils.ErrorEventHandler ErrorEvent;
        public event NewFileEventHandler NewFileEvent;

        /// <summary> Камера VLC или null для других драйверов </summary>
        public static IIPCamera Create(IPCameraSettings cfg)
        {
            return cfg.DriverName == DriverName ? new VLCDriver() : null;
        }

        public void Init(IPCameraSettings cfg)
        {
            settings = cfg;
        }

        private string Url
        {
            get { return settings.CameraIP.Contains("://") ? settings.CameraIP : "http://" + settings.CameraIP + "/"; }
        }

        public string StartSaveFile(string path, string fileName)
        {
            // A null fileName gives a random Guid name, and ".ts" is always appended.
            var file = Path.Combine(path, (fileName ?? Guid.NewGuid().ToString()) + ".ts");
            // With --play-and-exit, cvlc exits when the stream ends, so IsCameraStopped then
            // reports true. The doubled braces produce a literal
            // "#std{access=file,mux=ts,dst=...}".
            var args = string.Format("-I dummy --play-and-exit \"{0}\" --sout \"#std{{access=file,mux=ts,dst={1}}}\"", Url, file);
            if (!string.IsNullOrEmpty(settings.Login))
                args += string.Format(" --http-user \"{0}\" --http-pwd \"{1}\"", settings.Login, settings.Password);
            process = Process.Start(new ProcessStartInfo("cvlc", args) { UseShellExecute = false, CreateNoWindow = true });
            Log.Info("VLC records " + Url + " to " + file);
            if (NewFileEvent != null)
                NewFileEvent(new Guid(settings.Id), new NewFileArg(file));
            return file;
        }

        public void StopSaveFile()
        {
            // A repeated call returns at once, because process is null after the first call.
            if (process == null) return;
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            process.Dispose();
            process = null;
        }

        public double GetEncodingTime(string fileName)
        {
            // The duration is read from the written file by the DirectShow helper, not taken from
            // the process.
            return IPCameraUtils.GetDurationDirectShow(fileName);
        }

        public bool IsCameraStopped()
        {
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
    }
}
