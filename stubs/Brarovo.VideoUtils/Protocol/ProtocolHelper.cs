// Stand-in for the protocol helpers of Brarovo.VideoUtils.Protocol: command names, JSON (Newtonsoft.Json).
using System;
using Newtonsoft.Json;

namespace Brarovo.VideoUtils.Protocol
{
    public static class ProtocolHelper
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>Commands of "/VideoProtocol?cmd=".</summary>
    public static class ClientCommands
    {
        public const string GetEncoderInfo = "get_encoder_info";
        public const string GetVideo = "get_video";
        public const string GetVideo2 = "get_video2";
        public const string GetVideoLocal = "get_video_local";
        public const string GetVideoFilesInfo = "get_video_files_info";
        public const string GetVideoFilesZipped = "get_video_files_zipped";
        public const string GetDevicesList = "get_devices_list";
        public const string GetFullAgentLOG = "get_full_agent_log";
        public const string TestStorage = "test_storage";
        public const string RebuildStorage = "rebuild_storage";

        /// <summary>Connection info of a device; null for an unknown kind of settings.</summary>
        public static VideoConnectionInfo Convert(DeviceSettings settings, Guid id)
        {
            var ip = settings as IPCameraSettings;
            if (ip != null)
                return new VideoConnectionInfo
                {
                    Id = id.ToString(), Name = ip.friendlyName, DeviceType = "IPCamera", IpCameraIP = ip.CameraIP,
                    IpCameraModel = ip.ModelName, IpCameraDriver = ip.DriverName, IpCameraLogin = ip.Login, IpCameraPassword = ip.Password
                };
            var analog = settings as VideoDriverSettings;
            if (analog != null)
                return new VideoConnectionInfo { Id = id.ToString(), Name = analog.friendlyName, DeviceType = "VideoDriver", DevicePath = analog.DevicePath };
            return null;
        }
    }

    /// <summary>Commands of "/VideoInfo/".</summary>
    public static class ProtocolInfo
    {
        public const string VideoInfo = "/VideoInfo/";
        public const string GetVersion = "GetVersion";
        public const string GetTerminalInfo = "GetTerminalInfo";
        public const string DoUpdate = "DoUpdate";
        public const string DoUpdateUpdater = "DoUpdateUpdater";
        public const string RebootComp = "RebootComp";
        public const string TestSendEmailError = "TestSendEmailError";
        public const string TestSendEmailCamera = "TestSendEmailCamera";
        public const string WorkStatisticForAll = "WorkStatisticForAll?";
        public const string WorkStatistic = "WorkStatistic?";
    }
}
