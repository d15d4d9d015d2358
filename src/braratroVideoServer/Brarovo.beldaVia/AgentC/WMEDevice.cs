/*
 * Drives an analog capture device through DirectShow and a Windows Media encoder to record ASF
 * files. Init resolves the configured device path to a capture filter by walking the video-input
 * monikers, routes the device's crossbar to the configured connector, then prepares the encoder.
 * StartSaveFile and StopSaveFile start and stop recording under one lock. The encoder's state
 * callback raises NewFileEvent with the path StartSaveFile stored, and failures go out through
 * ErrorEvent keyed by the settings Id parsed as a Guid. GetDeviceList lists devices with the same
 * moniker walk, and Close releases the COM objects.
 */
namespace Brarovo.beldaVia.AgentC
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    using log4net;

    using Brarovo.VideoUtils;
    using Brarovo.VideoUtils.DirectShow;
    using Brarovo.VideoUtils.Protocol;

    using WMEncoderLib;
    using braratroVideoServer.Properties;


    public partial class WMEDevice : IAnalogCamera
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(WMEDevice));

        /// <summary>
        /// CLSID passed to Type.GetTypeFromCLSID to create the COM object that is cast to
        /// ICreateDevEnum.
        /// </summary>
        public static readonly Guid SystemDeviceEnum = new Guid("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");
        /// <summary>
        /// Used from Init onward. Every method except Close assumes it is non-null, and Close sets
        /// it to null after releasing it.
        /// </summary>
        WMEncoder Encoder;

        private string m_strDeviceName;
        private IBaseFilter m_pDevice;

        private VideoDriverSettings m_pVideoSettings;
        /// <summary>
        /// Written by StartSaveFile and read by Encoder_OnStateChange when the encoder reports
        /// running. Both accesses happen under lockObject.
        /// </summary>
        private string videoFileToStore;

        /// <summary>
        /// Serializes StartSaveFile, StopSaveFile and the NewFileEvent raise in
        /// Encoder_OnStateChange.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Last state passed to Encoder_OnStateChange. IsCameraStopped reads this field, not
        /// Encoder.RunState.
        /// </summary>
        private WMENC_ENCODER_STATE encoderState;

        /// <summary>
        /// The steps must run in this order because SetupCrossbar needs the filter from
        /// CreateDevice. An unmatched device path leaves that filter null, so SetupCrossbar throws.
        /// Any failure is logged and raised as a ReStart error, which VideoAgent reports with the
        /// error flag, and Init returns false.
        /// </summary>
        public bool Init(VideoDriverSettings config) {            
            LOG.Debug("Init analog Camera: " + config.DevicePath);

            m_pVideoSettings = config;

            try {
                CreateDevice();
                SetupCrossbar();
                InitializeEncoder();
                Encoder.PrepareToEncode(true);
            } catch (Exception e) {
                LOG.Error("Failed start WME Device " + e.Message, e);

                if (ErrorEvent != null) {
                    // The settings Id must parse as a Guid; otherwise this constructor throws out
                    // of the catch block.
                    ErrorEvent(new Guid(m_pVideoSettings.Id),
                               new ErrorArg(Resources.WMEDevice_InitFailedStart + e.Message, ErrorArg.ErrorActionEnum.ReStart));
                }

                return false;
            }
            return true;
        }

        public double GetEncodingTime(string fileName)
        {
            return IPCameraUtils.GetAsfFileLength(fileName);
        }
        /// <summary>
        /// Запись потока в файл
        /// </summary>
        public string StartSaveFile(string path, string fileName)
        {
            lock (lockObject)
            {
                // Each call makes a fresh unique name under path, for example path "rec" gives
                // "rec\<new guid>.asf".
                String file = Path.Combine(path, Guid.NewGuid().ToString() + ".asf");
                IWMEncFile recorder = Encoder.File;
                // Requires a successful Init. Without a file interface the call throws before the
                // path or the video standard is touched.
                if (recorder == null)
                {
                    throw new Exception(Resources.WMEDevice_StartSaveFileUnableToAccess);
                }
                recorder.LocalFileName = file;

                //Учитываем то, что оборудование могло не знать видеостандарт до этого и могло не определить правильный видеостандарт

                videoFileToStore = file;

                // The decoder is set to PAL_B just before starting, and StopSaveFile sets it to
                // NTSC_M. Filters without IAMAnalogVideoDecoder skip this step.
                IAMAnalogVideoDecoder decoder = m_pDevice as IAMAnalogVideoDecoder;
                if (decoder != null)
                {
                    decoder.put_TVFormat(AnalogVideoStandard.PAL_B);
                }

                // videoFileToStore is set before Start. A running callback on another thread waits
                // on lockObject until this method returns, and one on this thread re-enters the
                // lock. Either way the callback sees the new path.
                Encoder.Start();

                return file;
            }
        }
        /// <summary>
        /// Остановка записи потока в файл
        /// </summary>
        public void StopSaveFile()
        {
            lock (lockObject)
            {
                IAMAnalogVideoDecoder decoder = m_pDevice as IAMAnalogVideoDecoder;
                if (decoder != null)
                {
                    decoder.put_TVFormat(AnalogVideoStandard.NTSC_M);
                }

                // Stop is only called while running. A repeated call, or one made before any
                // recording, only resets the video standard.
                if (Encoder.RunState == WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING)
                {
                    Encoder.Stop();
                }
            }
        }

        /// <summary>
        /// Each field is set to null after release, so a second call, such as Dispose after Close,
        /// does nothing. Encoding preparation is turned off and the encoder reset before its COM
        /// object is released.
        /// </summary>
        public void Close()
        {
            if (Encoder != null)
            {
                Encoder.PrepareToEncode(false);
                Encoder.Reset();
                Marshal.ReleaseComObject(Encoder);
                Encoder = null;
            }

            if (m_pDevice != null)
            {
                Marshal.ReleaseComObject(m_pDevice);
                m_pDevice = null;
            }
        }
        /// <summary>
        /// Запущен ли поток, записывающий в файл
        /// </summary>
        public bool IsCameraStopped()
        {
            LOG.Debug("WME Driver status: " + encoderState + ", path " + m_pVideoSettings.DevicePath);
            // Any state other than WMENC_ENCODER_RUNNING counts as stopped. The result reflects
            // only the last state reported to Encoder_OnStateChange.
            return encoderState != WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING;
        }

        public event NewFileEventHandler NewFileEvent;
        public event Brarovo.VideoUtils.ErrorEventHandler ErrorEvent;

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Получить лист входных аналоговых устройств
        /// </summary>
        public static List<VideoDeviceInfo> GetDeviceList()
        {
            // A missing enumerator or device category throws here, and
            // VideoAgent.GetVideoInputDevices turns that into an empty list.
            return getFilters(FilterCategory.VideoInputDevice);
        }

        private static ICreateDevEnum SystemDeviceEnumerator
        {
            get
            {
                // Creates a new enumerator on every access. Each caller releases its enumerator in
                // its own finally block.
                Type enumType = Type.GetTypeFromCLSID(SystemDeviceEnum);

                if (enumType == null)
                {
                    throw new NotImplementedException("System Device Enumerator");
                }

                return (ICreateDevEnum)Activator.CreateInstance(enumType);
            }
        }

        /// <summary>
        /// Records each moniker's friendly name, and its display name as DevicePath. CreateDevice
        /// compares against that same display name, so a listed path can be passed back through the
        /// settings to select that device.
        /// </summary>
        protected static List<VideoDeviceInfo> getFilters(Guid category)
        {
            var result = new List<VideoDeviceInfo>();

            ICreateDevEnum enumDev = null;
            IEnumMoniker enumMon = null;
            var monikers = new IMoniker[1];

            try
            {
                // Get the system device enumerator
                enumDev = SystemDeviceEnumerator;

                // Create an enumerator to find filters of specified category
                int hr = enumDev.CreateClassEnumerator(category, ref enumMon, 0);

                // Any nonzero HRESULT, including a success code other than zero, is treated as no
                // devices of the category.
                if (hr != 0)
                {
                    throw new NotSupportedException("No devices of the category");
                }

                // Loop through the enumerator
                IntPtr fetched = IntPtr.Zero;

                // The fetched-count pointer is null, so the loop stops only when Next returns
                // nonzero or leaves the slot null.
                while (enumMon.Next(1, monikers, fetched) == 0)
                {
                    // If we reached the end of the list or error...
                    if (monikers[0] == null)
                    {
                        break;
                    }

                    var info = new VideoDeviceInfo();
                    info.FriendlyName = VideoInputDevice.ReadFriendlyNameFromMoniker(monikers[0]);
                    info.DevicePath = getMonikerString(monikers[0]);
                    result.Add(info);

                    // Release and cleanup everything
                    Marshal.ReleaseComObject(monikers[0]);
                    // Cleared after release so the finally block does not release the same moniker
                    // again.
                    monikers[0] = null;
                }
            }
            finally
            {
                // Still set only if an exception, or an early return in CreateDevice, left a
                // moniker in the slot.
                if (monikers[0] != null)
                {
                    Marshal.ReleaseComObject(monikers[0]);
                }
                monikers[0] = null;

                if (enumMon != null)
                {
                    Marshal.ReleaseComObject(enumMon);
                }

                enumMon = null;

                if (enumDev != null)
                {
                    Marshal.ReleaseComObject(enumDev);
                }

                enumDev = null;
            }

            return result;
        }

        protected static string getMonikerString(IMoniker moniker)
        {
            string str;
            // Display name taken with no bind context or reference moniker. This string serves as
            // the device's identity in both listing and lookup.
            moniker.GetDisplayName(null, null, out str);

            return str;
        }

        private void CreateDevice()
        {
            m_pDevice = CreateDevice(m_pVideoSettings.DevicePath, out m_strDeviceName);
        }

        /// <summary>
        /// Searches linearly for an exact, case-sensitive display-name match. The matching string
        /// is bound to a new filter object, and finally releases the moniker that the early return
        /// left in the array. With no match it returns null and sets the name to "Error".
        /// </summary>
        public static IBaseFilter CreateDevice(string devicePath, out string strDeviceName)
        {
            ICreateDevEnum enumDev = null;
            IEnumMoniker enumMon = null;
            var monikers = new IMoniker[1];

            try
            {
                // Get the system device enumerator
                enumDev = SystemDeviceEnumerator;
                if (enumDev == null)
                {
                    throw new Exception(Resources.WMEDevice_CreateDeviceAccessToTheEnumerationOfDevices);
                }

                // Create an enumerator to find filters of specified category
                int hr = enumDev.CreateClassEnumerator(FilterCategory.VideoInputDevice, ref enumMon, 0);

                if (hr != 0)
                {
                    throw new Exception(Resources.WMEDevice_CreateDeviceListOfCameras);
                }

                // Loop through the enumerator
                IntPtr fetched = IntPtr.Zero;
                while (enumMon.Next(1, monikers, fetched) == 0)
                {
                    // If we reached the end of the list or error...
                    if (monikers[0] == null)
                    {
                        break;
                    }

                    // We got something, so ask for its friendly name
                    string monikerString = getMonikerString(monikers[0]);
                    strDeviceName = VideoInputDevice.ReadFriendlyNameFromMoniker(monikers[0]);
                    LOG.Debug("CreateDevice() next device: " + strDeviceName);

                    if (monikerString == devicePath)
                    {
                        return (IBaseFilter)Marshal.BindToMoniker(monikerString);
                    }

                    // Release and cleanup everything
                    Marshal.ReleaseComObject(monikers[0]);
                    monikers[0] = null;
                }
            }
            finally
            {
                if (monikers[0] != null)
                {
                    Marshal.ReleaseComObject(monikers[0]);
                }
                monikers[0] = null;

                if (enumMon != null)
                {
                    Marshal.ReleaseComObject(enumMon);
                }
                enumMon = null;

                if (enumDev != null)
                {
                    Marshal.ReleaseComObject(enumDev);
                }
                enumDev = null;
            }

            strDeviceName = "Error";
            return null;
        }

        private void SetupCrossbar()
        {
            IBaseFilter device = m_pDevice;
            if (device == null)
            {
                throw new Exception(Resources.WMEDevice_SetupCrossbarSettingVideoDevice);
            }
            PinInfo info = default(PinInfo);

            DsError.ThrowExceptionForHR(device.EnumPins(out IEnumPins enumPins));
            IPin[] pPin = new IPin[1];

            IntPtr pNumber = IntPtr.Zero;
            while (true)
            {
                // A negative HRESULT throws. After the last pin, Next returns a non-negative code
                // with a null slot, which ends the loop.
                DsError.ThrowExceptionForHR(enumPins.Next(1, pPin, pNumber));
                
                IPin pin = pPin[0];
                if (pin == null)
                {
                    break;
                }

                DsError.ThrowExceptionForHR(pin.QueryPinInfo(ref info));
                LOG.Debug("SetupCrossbar() next pin: " + info.name);

                // Only input pins that expose IKsPropertySet and report the AnalogVideoIn category
                // lead to crossbar work. Every other pin is released and skipped.
                if (info.dir != PinDirection.Input)
                {
                    Marshal.ReleaseComObject(pin);
                }
                else
                {
                    if (!(pin is IKsPropertySet))
                    {
                        Marshal.ReleaseComObject(pin);
                    }
                    else
                    {
                        PinCategory pCategory = DsUtils.GetPinCategory(pin);
                        if (PinCategory.AnalogVideoIn != pCategory)
                        {
                            Marshal.ReleaseComObject(pin);
                        }
                        else
                        {
                            // A temporary graph holding the capture filter is built for each
                            // qualifying pin so that FindInterface can search upstream of it. It
                            // is released below.
                            var pGraph2 = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                            var pGraph = (IGraphBuilder)new FilterGraph();

                            DsError.ThrowExceptionForHR(pGraph2.SetFiltergraph(pGraph));
                            DsError.ThrowExceptionForHR(pGraph.AddFilter(m_pDevice, "Capture Filter"));

                            // Find the crossbar
                                      var g = new DsGuid(FindDirection.UpstreamOnly);
                                       var iid = typeof(IAMCrossbar).GUID;
                                       object obj = null;

                            // A failed HRESULT or a missing crossbar does not throw. Nothing is
                            // routed, and the graph objects and pin are still released.
                            int hr = pGraph2.FindInterface(g, null, m_pDevice, iid, ref obj);

                            var xbar = obj as IAMCrossbar;
                            if (hr >= 0)
                            {
                                if (xbar != null)
                                {
                                    int pOutCounts = 0;
                                    int pInCounts = 0;
                                    DsError.ThrowExceptionForHR(xbar.get_PinCounts(ref pOutCounts, ref pInCounts));
                                    LOG.Debug("SetupCrossbar() pin count out: " + pOutCounts + ", in: " + pInCounts);
                                    for (int i = 0; i < pOutCounts; i++)
                                    {
                                        int pr = -1;
                                        int pRelatedPIn = -1;
                                        PhysicalConnectorType pOutType = default(PhysicalConnectorType);
                                        DsError.ThrowExceptionForHR(xbar.get_CrossbarPinInfo(false, i, ref pr, ref pOutType));
                                        DsError.ThrowExceptionForHR(xbar.get_IsRoutedTo(i, ref pRelatedPIn));

                                        // Only the first output of decoder type is handled, and
                                        // the break ends the output scan after it.
                                        if (pOutType == PhysicalConnectorType.Video_VideoDecoder)
                                        {
                                            // The connector comes from the Crossbar setting by
                                            // case-sensitive match. "tuner" and "SVideo" select
                                            // those connectors, and any other value, including
                                            // null, selects composite.
                                            PhysicalConnectorType pc = PhysicalConnectorType.Video_Composite;
                                            if (m_pVideoSettings.Crossbar == "tuner")
                                            {
                                                pc = PhysicalConnectorType.Video_Tuner;
                                            }
                                            else if (m_pVideoSettings.Crossbar == "SVideo")
                                            {
                                                pc = PhysicalConnectorType.Video_SVideo;
                                            }

                                            for (int x = 0; x < pInCounts; x++)
                                            {
                                                int ps = -1;
                                                PhysicalConnectorType pInType = default(PhysicalConnectorType);
                                                DsError.ThrowExceptionForHR(xbar.get_CrossbarPinInfo(true, x, ref ps, ref pInType));

                                                // Every input of the chosen type is routed to output
                                                // i. For example, with Crossbar "SVideo" and inputs
                                                // Tuner, Composite, SVideo, only Route(i, 2) is
                                                // called.
                                                if (pInType == pc)
                                                {
                                                    // Route the crossbar
                                                    DsError.ThrowExceptionForHR(xbar.Route(i, x));
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            // xbar came back through obj and is released separately from the graph
                            // objects.
                            if (xbar != null) Marshal.ReleaseComObject(xbar);
                            Marshal.ReleaseComObject(pGraph);
                            Marshal.ReleaseComObject(pGraph2);
                            Marshal.ReleaseComObject(pin);
                        }
                    }
                }
            }
            Marshal.ReleaseComObject(enumPins);
        }

        private void Encoder_OnError(int hResult)
        {
            // The HRESULT is written in lowercase hex with no padding, for example 255 gives
            // "WMEDevice error: 0xff". A negative code prints as its 32-bit two's-complement form.
            // This ErrorArg is built without the explicit ReStart action that Init passes.
            LOG.Error(string.Format(Resources.WMEDevice_Encoder_OnError, Convert.ToString(hResult, 16)));

            if (ErrorEvent != null)
            {
                ErrorEvent(new Guid(m_pVideoSettings.Id),
                       new ErrorArg("WMEDevice error: 0x" + Convert.ToString(hResult, 16)));
            }
        }

        private void Encoder_OnStateChange(WMENC_ENCODER_STATE enumState)
        {
            // Every reported state is recorded for IsCameraStopped, but only the running state
            // raises NewFileEvent, using the path StartSaveFile last stored.
            LOG.Info("CVideoDriver has changed state to running to" + enumState);
            encoderState = enumState;
            if (enumState == WMENC_ENCODER_STATE.WMENC_ENCODER_RUNNING)
            {
                lock (lockObject) //Может позвать обработчик события, которого не дождётся StopSaveFile
                {
                    if (NewFileEvent != null)
                    {
                        NewFileEvent(new Guid(m_pVideoSettings.Id),
                            new NewFileArg(videoFileToStore));
                    }
                }
            }
        }
    }
}
