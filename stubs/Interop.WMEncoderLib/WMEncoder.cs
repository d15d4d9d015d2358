// COM stand-in for WMEncoderLib.WMEncoder (Windows Media Encoder 9): the members the video server calls.
// Start plays the video source of the last source group through Debian's ffmpeg, as ASF either into
// File.LocalFileName or, when a broadcast port is set, served over HTTP on that port (127.0.0.1, one client);
// the state goes STARTING, RUNNING and, when ffmpeg ends, STOPPED (an exit code other than 0 raises OnError).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace WMEncoderLib
{
    public enum WMENC_ENCODER_STATE { WMENC_ENCODER_STARTING = 1, WMENC_ENCODER_RUNNING, WMENC_ENCODER_PAUSED, WMENC_ENCODER_STOPPING, WMENC_ENCODER_STOPPED }

    public enum WMENC_SOURCE_TYPE { WMENC_AUDIO = 1, WMENC_VIDEO = 2 }

    public enum WMENC_BROADCAST_PROTOCOL { WMENC_PROTOCOL_HTTP = 1 }

    public delegate void _IWMEncoderEvents_OnStateChangeEventHandler(WMENC_ENCODER_STATE enumState);

    public delegate void _IWMEncoderEvents_OnErrorEventHandler(int hResult);

    public interface IWMEncFile
    {
        string LocalFileName { get; set; }
    }

    public interface IWMEncSource
    {
        void SetInput(string strInput, string strScheme, string strInitData);
        int MarkIn { get; set; }
        int MarkOut { get; set; }
    }

    public interface IWMEncSourceGroup
    {
        IWMEncSource AddSource(WMENC_SOURCE_TYPE type);
        void set_Profile(object profile);
    }

    public interface IWMEncAudienceObj
    {
        void set_VideoWidth(int stream, int width);
    }

    public class WMEncProfile2 : IWMEncAudienceObj
    {
        internal int Bitrate;
        internal int Width;

        public string ProfileName { get; set; }

        public IWMEncAudienceObj AddAudience(int bitrate)
        {
            Bitrate = bitrate;
            return this;
        }

        public void set_VideoWidth(int stream, int width)
        {
            Width = width;
        }
    }

    public class WMEncoder
    {
        private readonly List<SourceGroup> groups = new List<SourceGroup>();
        private readonly EncFile file = new EncFile();
        private readonly EncBroadcast broadcast = new EncBroadcast();
        private Process process;

        public event _IWMEncoderEvents_OnStateChangeEventHandler OnStateChange;
        public event _IWMEncoderEvents_OnErrorEventHandler OnError;

        public WMENC_ENCODER_STATE RunState { get; private set; } = WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED;
        public IWMEncFile File { get { return file; } }
        public EncBroadcast Broadcast { get { return broadcast; } }
        public SourceGroupCollection SourceGroupCollection { get { return new SourceGroupCollection(groups); } }

        /// <summary>
        /// PrepareToEncode has an empty body in this stub and Start does all the setup itself,
        /// whereas the Windows Media Encoder uses this call to prepare its components for encoding.
        /// </summary>
        public void PrepareToEncode(bool prepare)
        {
        }

        public void Start()
        {
            var group = groups.Count > 0 ? groups[groups.Count - 1] : null;
            var source = group == null ? null : group.Video;
            if (source == null || source.Input == null || source.Input.StartsWith("DEVICE://"))
            {
                Raise(unchecked((int)0xC00D1B6B)); // NS_E_NO_DEVICE-like: no such source here
                return;
            }
            var args = string.Format(CultureInfo.InvariantCulture, "-loglevel error -y -ss {0} -i \"{1}\"", source.MarkIn / 1000.0, source.Input);
            if (source.MarkOut > source.MarkIn)
                args += string.Format(CultureInfo.InvariantCulture, " -t {0}", (source.MarkOut - source.MarkIn) / 1000.0);
            var profile = group.Profile as WMEncProfile2;
            if (profile != null && profile.Bitrate > 0) args += " -b:v " + profile.Bitrate;
            if (profile != null && profile.Width > 0) args += " -vf scale=" + profile.Width + ":-2";
            // The output never has an audio stream, because ffmpeg is given -an. The Windows Media
            // Encoder also encodes an audio source added to the group.
            args += " -c:v wmv2 -an -f asf " + (broadcast.Port > 0 ? "-listen 1 http://127.0.0.1:" + broadcast.Port + "/" : "\"" + file.LocalFileName + "\"");

            SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_STARTING);
            var p = Process.Start(new ProcessStartInfo("ffmpeg", args) { UseShellExecute = false, RedirectStandardInput = true, CreateNoWindow = true });
            process = p;
            SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING);
            new Thread(() =>
            {
                // a broadcast ends with its clip even when nobody connects
                if (!p.WaitForExit(Math.Max(0, source.MarkOut - source.MarkIn) + 30000)) p.Kill();
                p.WaitForExit();
                if (p.ExitCode != 0) Raise(p.ExitCode);
                SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPED);
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            var p = process;
            if (p != null && !p.HasExited)
            {
                SetState(WMENC_ENCODER_STATE.WMENC_ENCODER_STOPPING);
                p.Kill();
            }
        }

        public void Reset()
        {
            Stop();
            groups.Clear();
        }

        private void SetState(WMENC_ENCODER_STATE state)
        {
            RunState = state;
            if (OnStateChange != null) OnStateChange(state);
        }

        private void Raise(int hResult)
        {
            if (OnError != null) OnError(hResult);
        }

        private class EncFile : IWMEncFile
        {
            public string LocalFileName { get; set; }
        }

        internal class SourceGroup : IWMEncSourceGroup
        {
            internal Source Video;
            internal object Profile;

            public IWMEncSource AddSource(WMENC_SOURCE_TYPE type)
            {
                var source = new Source();
                // An audio source is returned but not stored, so its input and marks have no
                // effect in this stub.
                if (type == WMENC_SOURCE_TYPE.WMENC_VIDEO) Video = source;
                return source;
            }

            public void set_Profile(object profile)
            {
                Profile = profile;
            }
        }

        internal class Source : IWMEncSource
        {
            internal string Input;

            public void SetInput(string strInput, string strScheme, string strInitData)
            {
                Input = strInput;
            }

            public int MarkIn { get; set; }
            public int MarkOut { get; set; }
        }
    }

    public class EncBroadcast
    {
        internal int Port;

        public void set_PortNumber(WMENC_BROADCAST_PROTOCOL protocol, int port)
        {
            Port = port;
        }
    }

    public class SourceGroupCollection
    {
        private readonly List<WMEncoder.SourceGroup> groups;

        internal SourceGroupCollection(List<WMEncoder.SourceGroup> groups)
        {
            this.groups = groups;
        }

        public IWMEncSourceGroup Add(string name)
        {
            // The group name is ignored in this stub, while the Windows Media Encoder stores it as
            // the group's name.
            var group = new WMEncoder.SourceGroup();
            groups.Add(group);
            return group;
        }
    }
}
