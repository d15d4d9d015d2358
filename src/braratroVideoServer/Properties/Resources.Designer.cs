namespace braratroVideoServer.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>Strings of braratroVideoServer.Properties.Resources (Resources.resx).</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("braratroVideoServer.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string CameraConnected { get { return ResourceManager.GetString("CameraConnected", Culture); } }
        internal static string CameraNoConnection { get { return ResourceManager.GetString("CameraNoConnection", Culture); } }
        internal static string EncoderHelper_GetClosedFilesNoRecordedEvents { get { return ResourceManager.GetString("EncoderHelper_GetClosedFilesNoRecordedEvents", Culture); } }
        internal static string EncoderValues_EncoderValuesDriverNotFound { get { return ResourceManager.GetString("EncoderValues_EncoderValuesDriverNotFound", Culture); } }
        internal static string MmsStream_MmsStreamDriverNotFound { get { return ResourceManager.GetString("MmsStream_MmsStreamDriverNotFound", Culture); } }
        internal static string OldVideoHttpHandler_ProcessCommandAnUnknownError { get { return ResourceManager.GetString("OldVideoHttpHandler_ProcessCommandAnUnknownError", Culture); } }
        internal static string OldVideoHttpHandler_ProcessCommandDriverWasNotFound { get { return ResourceManager.GetString("OldVideoHttpHandler_ProcessCommandDriverWasNotFound", Culture); } }
        internal static string OldVideoHttpHandler_ProcessVideoDataBadFileNumber { get { return ResourceManager.GetString("OldVideoHttpHandler_ProcessVideoDataBadFileNumber", Culture); } }
        internal static string OldVideoHttpHandler_ProcessVideoDataWellManagedToProduceMovie { get { return ResourceManager.GetString("OldVideoHttpHandler_ProcessVideoDataWellManagedToProduceMovie", Culture); } }
        internal static string VersionHelper_GetBraratroVersionUnknown { get { return ResourceManager.GetString("VersionHelper_GetBraratroVersionUnknown", Culture); } }
        internal static string VersionHelper_GetVersionStringVersion { get { return ResourceManager.GetString("VersionHelper_GetVersionStringVersion", Culture); } }
        internal static string VersionHelper_GetVersionStringVersionVideo { get { return ResourceManager.GetString("VersionHelper_GetVersionStringVersionVideo", Culture); } }
        internal static string VideoAgent_SetupDeviceErrorConfiguring { get { return ResourceManager.GetString("VideoAgent_SetupDeviceErrorConfiguring", Culture); } }
        internal static string VideoAgent_StartDeviceErrorStarting { get { return ResourceManager.GetString("VideoAgent_StartDeviceErrorStarting", Culture); } }
        internal static string VideoAgent_StartDeviceSuccessfullyLaunched { get { return ResourceManager.GetString("VideoAgent_StartDeviceSuccessfullyLaunched", Culture); } }
        internal static string VideoAgent_StartErrorAtStartup { get { return ResourceManager.GetString("VideoAgent_StartErrorAtStartup", Culture); } }
        internal static string VideoAgent_StopDeviceErrorDuringStop { get { return ResourceManager.GetString("VideoAgent_StopDeviceErrorDuringStop", Culture); } }
        internal static string VideoDriver_ProcessCommandTheDriverIsNotRunning { get { return ResourceManager.GetString("VideoDriver_ProcessCommandTheDriverIsNotRunning", Culture); } }
        internal static string VideoDriver_WorkerThreadException { get { return ResourceManager.GetString("VideoDriver_WorkerThreadException", Culture); } }
        internal static string VideoDriver_WorkerThreadPathIsNotAvailable { get { return ResourceManager.GetString("VideoDriver_WorkerThreadPathIsNotAvailable", Culture); } }
        internal static string VideoHttpHandler_UploadFileUnknownError { get { return ResourceManager.GetString("VideoHttpHandler_UploadFileUnknownError", Culture); } }
        internal static string VideoNotificationHelperAnalogCamera { get { return ResourceManager.GetString("VideoNotificationHelperAnalogCamera", Culture); } }
        internal static string VideoNotificationHelperBraratroInfo { get { return ResourceManager.GetString("VideoNotificationHelperBraratroInfo", Culture); } }
        internal static string VideoNotificationHelperCameraInfo { get { return ResourceManager.GetString("VideoNotificationHelperCameraInfo", Culture); } }
        internal static string VideoNotificationHelperInfoEndFormat { get { return ResourceManager.GetString("VideoNotificationHelperInfoEndFormat", Culture); } }
        internal static string VideoNotificationHelperInfoHeader { get { return ResourceManager.GetString("VideoNotificationHelperInfoHeader", Culture); } }
        internal static string VideoNotificationHelperMessageBodyCamera { get { return ResourceManager.GetString("VideoNotificationHelperMessageBodyCamera", Culture); } }
        internal static string VideoNotificationHelperTestCameraCaption { get { return ResourceManager.GetString("VideoNotificationHelperTestCameraCaption", Culture); } }
        internal static string VideoNotificationHelperTestCaption { get { return ResourceManager.GetString("VideoNotificationHelperTestCaption", Culture); } }
        internal static string VideoNotificationHelperToDoForError { get { return ResourceManager.GetString("VideoNotificationHelperToDoForError", Culture); } }
        internal static string VideoNotificationHelperToDoForNoConnection { get { return ResourceManager.GetString("VideoNotificationHelperToDoForNoConnection", Culture); } }
        internal static string VideoNotificationHelperUnknownCamera { get { return ResourceManager.GetString("VideoNotificationHelperUnknownCamera", Culture); } }
        internal static string WMEDevice_CreateDeviceAccessToTheEnumerationOfDevices { get { return ResourceManager.GetString("WMEDevice_CreateDeviceAccessToTheEnumerationOfDevices", Culture); } }
        internal static string WMEDevice_CreateDeviceListOfCameras { get { return ResourceManager.GetString("WMEDevice_CreateDeviceListOfCameras", Culture); } }
        internal static string WMEDevice_Encoder_OnError { get { return ResourceManager.GetString("WMEDevice_Encoder_OnError", Culture); } }
        internal static string WMEDevice_InitFailedStart { get { return ResourceManager.GetString("WMEDevice_InitFailedStart", Culture); } }
        internal static string WMEDevice_SetupCrossbarSettingVideoDevice { get { return ResourceManager.GetString("WMEDevice_SetupCrossbarSettingVideoDevice", Culture); } }
        internal static string WMEDevice_StartSaveFileUnableToAccess { get { return ResourceManager.GetString("WMEDevice_StartSaveFileUnableToAccess", Culture); } }
    }
}
