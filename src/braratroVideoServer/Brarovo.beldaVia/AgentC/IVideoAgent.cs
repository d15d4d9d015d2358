/*
 * Declares how the Cash Server drives a video agent: it starts the agent on an HTTP port and stops
 * it, configures capture devices by id and starts or stops them, lists video inputs, and receives
 * device status through an event.
 */
namespace Brarovo.beldaVia.AgentC
{
    using System.Collections.Generic;

    using Brarovo.VideoUtils.Protocol;

    public delegate void DeviceStatusEventHandler(object sender, DeviceStatusArg e);

    /// <summary>
    /// Видеоагент, которым управляет Cash Server
    /// </summary>
    public interface IVideoAgent
    {
        event DeviceStatusEventHandler DeviceStatus;

        void Start(int httpPort);

        void Stop();

        void SetupDevice(string id, DeviceSettings cfg);

        /// <summary>
        /// This is an alternative to SetupDevice: it takes the device model name and the
        /// configuration as a string instead of a DeviceSettings object.
        /// </summary>
        void SetupDeviceStr(string id, string deviceModel, string cfg);

        void StartDevice(string id);

        void StopDevice(string id);

        List<VideoDeviceInfo> GetVideoInputDevices();
    }
}
