// Stand-in for the device settings of Brarovo.VideoUtils.Protocol (XML from the Cash Server, JSON in replies).
using System.Xml.Serialization;

namespace Brarovo.VideoUtils.Protocol
{
    [XmlInclude(typeof(IPCameraSettings)), XmlInclude(typeof(VideoDriverSettings))]
    [XmlInclude(typeof(IPCameraSettingsRoot)), XmlInclude(typeof(VideoDriverSettingsRoot))]
    public class DeviceSettings
    {
        public string Id;
        public string friendlyName;
    }

    public class IPCameraSettings : DeviceSettings
    {
        public string CameraIP;
        public string ModelName;
        public string DriverName;
        public string Login;
        public string Password;

        /// <summary>Settings of old versions name the model only: the model is the driver then.</summary>
        public void Upgrade()
        {
            if (string.IsNullOrEmpty(DriverName))
                DriverName = ModelName;
        }
    }

    public class VideoDriverSettings : DeviceSettings
    {
        public string DevicePath;
        public bool UseDirectShowToCapture;
        public string Crossbar;
    }

    [XmlRoot("IPCameraSettings")]
    public class IPCameraSettingsRoot : IPCameraSettings
    {
    }

    [XmlRoot("VideoDriverSettings")]
    public class VideoDriverSettingsRoot : VideoDriverSettings
    {
    }
}
