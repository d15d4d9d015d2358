// Stand-in for the reply and settings types of Brarovo.VideoUtils.Protocol (JSON over the video protocol).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.VideoUtils.Protocol
{
    public class VideoConnectionInfo
    {
        public string Id;
        public string Name;
        public string DeviceType;
        public string IpCameraIP;
        public string IpCameraModel;
        public string IpCameraDriver;
        public string IpCameraLogin;
        public string IpCameraPassword;
        public string DevicePath;
    }

    public class VideoConnectionInfoList
    {
        public List<VideoConnectionInfo> Devices;
    }

    public class VideoDeviceInfo
    {
        public string FriendlyName;
        public string DevicePath;
    }

    public class VideoEncoderInfo
    {
        public string Encoder;
        public string EncoderArg;
        public string EncoderAudioCodec;
        public string EncoderVideoCodec;
    }

    public class LocalFilesInfo
    {
        public string DefaultPath;
        public string DevicePath;
        public List<LocalFileInfo> Files;
    }

    public class LocalFileInfo
    {
        public string FileName;
        public int From;
        public int To;
        public long Duration;
        public DateTime FileStartDate;
    }

    public class VideoMmsResponce
    {
        public int files;
        public int port;
    }

    public class VideoCountInfo
    {
        public int result;
        public List<string> files;
    }

    public class VersionInfo
    {
        public List<VersionModuleInfo> Modules = new List<VersionModuleInfo>();
    }

    public class VersionModuleInfo
    {
        public string ModuleName;
        public string BuildVersion;
        public string VideoVersion;
        public DateTime CreationTime;
    }

    public class TerminalInfo
    {
        public string ComputerName;
        public string OSVersion;
        public int ProcessorCount;
        public DateTime LocalTime;

        public static TerminalInfo Create()
        {
            return new TerminalInfo
            {
                ComputerName = Environment.MachineName,
                OSVersion = Environment.OSVersion.ToString(),
                ProcessorCount = Environment.ProcessorCount,
                LocalTime = DateTime.Now
            };
        }
    }

    public class DriverStatisticList
    {
        public List<DriverStatistic> Drivers = new List<DriverStatistic>();
    }

    public class DriverStatistic
    {
        public DriverStatistic(Guid id, bool worked)
        {
            Id = id;
            Worked = worked;
        }

        public Guid Id;
        public bool Worked;
        public bool NowSave;
        public bool Audio;
        public string Resolution;
        public string Codec;
        public List<VideoInterval> Saved = new List<VideoInterval>();
    }

    public class VideoInterval
    {
        public VideoInterval(DateTime start, int durationSec, long sizeKb)
        {
            Start = start;
            DurationSec = durationSec;
            SizeKb = sizeKb;
        }

        public DateTime Start;
        public int DurationSec;
        public long SizeKb;
    }

    /// <summary>Storage settings of one device; FileSaveTime in minutes, limits 0 = none.</summary>
    public class VideoStorageCfg
    {
        public string Id;
        public string StoragePath;
        public int FileSaveTime = 30;
        public int MaxDays;
        public long MaxSizeMb;
    }

    public class VideoStorageCfgList
    {
        public string RootPath;
        public List<VideoStorageCfg> Devices = new List<VideoStorageCfg>();
        public NotificationConfig Notification = new NotificationConfig();
        public ProxyConfig ProxyConfig;

        public override string ToString()
        {
            return string.Format("RootPath: {0}, Devices: [{1}]", RootPath,
                string.Join("; ", Devices.Select(d => d.Id + " " + d.StoragePath + " " + d.FileSaveTime + " min").ToArray()));
        }
    }

    public class VideoDevicesList
    {
        public List<string> Devices = new List<string>();
    }

    public class NotificationConfig
    {
        public bool NotifyErrorByEmail;
        public bool NotifyErrorByHttp;
        public bool NotifyCameraWorkingByEmail;
        public int EmailErrorByDay = 1;
        public int EmailCameraWorkingByDay = 1;
        public string NotifyByHttpUrl;
        public string NotyfyRestartTo;
        public string EmailFrom;
        public string EmailSubject;
        public string EmailErrorTo;
        public string EmailCameraWorkingTo;
        public string SmtpServer;
        public int SmtpPort = 25;
        public string SmtpUser;
        public string SmtpPassword;
        public bool SmtpEnableSsl;
    }

    public class ProxyConfig
    {
        public bool UseProxy;
        public string Address;
        public int Port;
        public string User;
        public string Password;
    }
}
