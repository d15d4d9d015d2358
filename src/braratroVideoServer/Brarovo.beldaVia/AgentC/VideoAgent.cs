/*
 * Wraps the video-manager singleton behind IVideoAgent. It starts and stops the manager, registers
 * and runs device drivers by id, and reports outcomes to DeviceStatus subscribers instead of
 * throwing. A failure in Start is kept in fatalError, and from then on SetupDevice, SetupDeviceStr
 * and StartDevice answer only with that message. SetupDeviceStr turns XML text into settings and
 * passes them to SetupDevice. StartDevice attaches DriverErrorEvent to the started driver and
 * StopDevice detaches it, so driver errors reach DeviceStatus in between.
 */
namespace Brarovo.beldaVia.AgentC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    using log4net;

    using Brarovo.beldaVia.Notification;
    using Brarovo.VideoUtils;
    using Brarovo.VideoUtils.Protocol;

    using braratroVideoServer.Properties;

    public class VideoAgent : IVideoAgent
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoAgent));

        /// <summary>
        /// Non-empty once Start has failed. Nothing clears it, so every later setup or start call
        /// is answered with this message as an error status.
        /// </summary>
        private string fatalError;

        public event DeviceStatusEventHandler DeviceStatus;

        #region IVideoAgent Members

        public void Start(int httpPort)
        {
            Log.Info("Start: " + httpPort);
            try
            {
                Config.Instance.ListenPort = httpPort;
                VideoManager.Instance.StartUp();
            }
            catch (Exception e)
            {
                Log.Error("Fatal error at start: " + e.Message, e);
                fatalError = e.Message;
                // An exception with an empty message would leave the field empty and let device
                // calls go ahead, so it becomes "Unknown" to keep the block in force.
                if (string.IsNullOrEmpty(fatalError))
                {
                    fatalError = "Unknown";
                }
                VideoNotificationHelper.SendError(Resources.VideoAgent_StartErrorAtStartup + e.Message);
            }
        }

        public void Stop()
        {
            Log.Info("Stop");
            try
            {
                VideoManager.Instance.ShutDown();
            }
            catch (Exception e)
            {
                Log.Error("Failed stop: " + e.Message, e);
            }
        }

        public void SetupDevice(string id, DeviceSettings cfg)
        {
            Log.Info("SetupDevice: " + id);
            if (!string.IsNullOrEmpty(fatalError))
            {
                SetDeviceStatus(id, fatalError, true);
                return;
            }
            try
            {
                // Overwrites whatever Id the settings carried, for example one read from XML, with
                // the id passed in.
                cfg.Id = id;
                VideoManager.Instance.AddDriver(id, cfg);
            }
            catch (Exception e)
            {
                Log.Error("Failed SetupDevice: " + e.Message, e);
                SetDeviceStatus(id, Resources.VideoAgent_SetupDeviceErrorConfiguring + e.Message, true);
            }
        }

        public void SetupDeviceStr(string id, string deviceModel, string cfg)
        {
            Log.InfoFormat("SetupDevice: {0}, model: {1}", id, deviceModel);
            if (!string.IsNullOrEmpty(fatalError))
            {
                SetDeviceStatus(id, fatalError, true);
                return;
            }

            try
            {
                using (var strReader = new StringReader(cfg))
                {
                    // Only these two exact, case-sensitive model strings match. Any other model
                    // sets up nothing and raises no status.
                    switch (deviceModel)
                    {
                        case "IPCamera":
                            {
                                var serializer = new XmlSerializer(typeof(IPCameraSettingsRoot));
                                // A deserialization failure throws and is reported by the catch
                                // below. Failures inside SetupDevice are reported there and do not
                                // reach this catch.
                                SetupDevice(id, (IPCameraSettings)serializer.Deserialize(strReader));
                                break;
                            }
                        case "VideoDriver":
                            {
                                var serializer = new XmlSerializer(typeof(VideoDriverSettingsRoot));
                                SetupDevice(id, (VideoDriverSettings)serializer.Deserialize(strReader));
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed SetupDevice: " + e.Message, e);
                SetDeviceStatus(id, Resources.VideoAgent_SetupDeviceErrorConfiguring + e.Message, true);
            }
        }

        public void StartDevice(string id)
        {
            Log.InfoFormat("StartDevice: {0}", id);
            if (!string.IsNullOrEmpty(fatalError))
            {
                SetDeviceStatus(id, fatalError, true);
                return;
            }
            try
            {
                var driver = VideoManager.Instance.StartDriver(id);

                // Success is announced as soon as StartDriver returns, even if it returned null
                // and no error subscription is made.
                if (DeviceStatus != null)
                {
                    DeviceStatus.Invoke(this, new DeviceStatusArg(id, Resources.VideoAgent_StartDeviceSuccessfullyLaunched));
                }

                if (driver != null)
                {
                    driver.ErrorEvent += DriverErrorEvent;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed StartDevice: " + e.Message, e);
                SetDeviceStatus(id, Resources.VideoAgent_StartDeviceErrorStarting + e.Message, true);
            }
        }

        public void StopDevice(string id)
        {
            Log.InfoFormat("StopDevice: {0}", id);
            try
            {
                // Removes the handler that StartDevice attached. If StopDriver returns null, the
                // dereference throws and the catch reports a status without the error flag.
                VideoManager.Instance.StopDriver(id).ErrorEvent -= DriverErrorEvent;
            }
            catch (Exception e)
            {
                Log.Error("Failed StopDevice: " + e.Message, e);
                SetDeviceStatus(id, Resources.VideoAgent_StopDeviceErrorDuringStop + e.Message);
            }
        }

        public List<VideoDeviceInfo> GetVideoInputDevices()
        {
            List<VideoDeviceInfo> list = null;

            try
            {
                list = WMEDevice.GetDeviceList();
            }
            catch (Exception e)
            {
                Log.Error("Failed GetVideoInutDevices: " + e.Message, e);
            }

            // Never returns null. A failed enumeration, such as a missing device category, yields
            // an empty list.
            return list ?? new List<VideoDeviceInfo>();
        }

        #endregion

        /// <summary>
        /// Does nothing when there are no subscribers. The error flag defaults to false.
        /// </summary>
        private void SetDeviceStatus(string id, string status, bool error = false)
        {
            if (DeviceStatus != null)
            {
                DeviceStatus(this, new DeviceStatusArg(id, status, error));
            }
        }

        void DriverErrorEvent(Guid senderId, ErrorArg e)
        {
            // Errors with an empty sender id are dropped. The id is reported in Guid.ToString's
            // lowercase hyphenated form, which can differ from the string the device was set up
            // with. Only ReStart errors carry the error flag.
            if (senderId != Guid.Empty)
            {
                SetDeviceStatus(senderId.ToString(), e.Description, e.ErrorAction == ErrorArg.ErrorActionEnum.ReStart);
            }
        }
    }
}
