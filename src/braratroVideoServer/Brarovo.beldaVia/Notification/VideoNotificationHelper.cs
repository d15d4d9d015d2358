/*
 * Builds notification texts about server and camera problems and sends them by email and, for
 * errors, by HTTP, using the notification section of the current storage configuration. The error
 * and not-connected senders check that a channel is enabled, that the day setting is positive and
 * that enough days have passed since the last send recorded in NotificationHistory, then record a
 * new send date. Error and not-connected sends are tracked separately, camera errors per camera
 * and server errors under Guid.Empty. Those senders and the admin sender catch and log every
 * exception, while SendTestMessage and SendMessageByEMail let failures reach the caller.
 */
namespace Brarovo.beldaVia.Notification
{
	using System;
	using System.Linq;
	using System.Net.Mail;
	using System.Text;
	using Brarovo.beldaVia;
	using Brarovo.beldaVia.VideoProtocol;
	using Brarovo.beldaVia.VideoProtocol.VideoInfo;
	using Brarovo.beldaVia.VideoStorage;
	using Brarovo.VideoUtils;
	using Brarovo.VideoUtils.Protocol;    
 

	internal static class VideoNotificationHelper
	{
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VideoNotificationHelper));

		/// <summary>
		/// Sends a server-wide error: HTTP gets the message and the footer as separate values,
		/// email gets them joined; both use the error switches and the global history entry.
		/// </summary>
		public static void SendError(string message)
		{
			try
			{
                var cfg = VideoStorageConfig.Instance.CfgList.Notification;
                if (cfg.NotifyErrorByEmail == false && cfg.NotifyErrorByHttp == false)
				{
                    Log.Info("Skeep SendError, notification is denied: " + message);
					return;
				}
                
                if (cfg.EmailErrorByDay <= 0)
                {
                    Log.InfoFormat("Skeep SendError, errorsByDay: {0}", cfg.EmailErrorByDay);
                    return;
                }

                var lastSended = NotificationHistory.GetLastSendDate(true);
                // The day setting acts as a minimum gap in days: with 1 and a last send six hours
                // ago, 0.25 is less than 1 and the message is dropped; no recorded send lets it
                // through.
                if (lastSended != null && (DateTime.Now - lastSended.Value).TotalDays < cfg.EmailErrorByDay)
                {
                    Log.InfoFormat("Skeep SendError, lastSended: {0}", lastSended);
                    return;
                }  

				var messageBuilder = new StringBuilder();
				messageBuilder.AppendLine(message);

				var comment = CreateComment();
				messageBuilder.Append(comment);

                if (cfg.NotifyErrorByHttp)
                {
                    var notificationHelper = new NotificationHelper();
                    notificationHelper.SendMessageByHttp(cfg.NotifyByHttpUrl, message, comment);
                }

                if (cfg.NotifyErrorByEmail)
                {
                    SendMessageByEMail(true, messageBuilder.ToString());
                }

                // Recorded only after both channels returned, so an exception in either leaves the
                // history unchanged and the next error can be sent at once.
                NotificationHistory.UpdateDate(Guid.Empty, true);
			}
			catch (Exception e)
			{
                Log.Error("Failed SendError message: " + message, e);
			}
		}

        /// <summary>
        /// Same as the three-argument overload with the HTTP channel allowed.
        /// </summary>
        public static void SendCameraError(Guid cameraId, string message)
        {
            SendCameraError(cameraId, message, true);
        }

        /// <summary>
        /// Camera error notice throttled by that camera's own error history; sendErrorToRestobugs
        /// only gates the HTTP channel, and email still depends on its own switch.
        /// </summary>
        public static void SendCameraError(Guid cameraId, string message, bool sendErrorToRestobugs)
        {
            try
            {
                Log.InfoFormat("SendError id: {0}, message: {1}", cameraId, message);

                var cfg = VideoStorageConfig.Instance.CfgList.Notification;
                
                if (cfg.NotifyErrorByEmail == false && cfg.NotifyErrorByHttp == false)
                {
                    Log.Info("Skeep SendError, notification is denied");
                    return;
                }

                if (cfg.EmailErrorByDay <= 0)
                {
                    Log.InfoFormat("Skeep SendError, errorsByDay: {0}", cfg.EmailErrorByDay);
                    return;
                }
                
                var lastSended = NotificationHistory.GetLastSendDate(cameraId, true);
                if (lastSended != null && (DateTime.Now - lastSended.Value).TotalDays < cfg.EmailErrorByDay)
                {
                    Log.InfoFormat("Skeep SendError, lastSended: {0}", lastSended);
                    return;
                }  

                var comment = CreateCommentForCamera(cameraId);
                if (sendErrorToRestobugs && cfg.NotifyErrorByHttp)
                {
                    var notificationHelper = new NotificationHelper();
                    notificationHelper.SendMessageByHttp(cfg.NotifyByHttpUrl, message, comment);
                }

                if (cfg.NotifyErrorByEmail)
                {
                    // The email body fills the camera resource format with the camera's friendly
                    // name, an empty second argument, the message and the error to-do text,
                    // followed by the camera footer.
                    var driver = VideoManager.Instance.GetDriver(cameraId);
                    var messageBuilder = new StringBuilder();
                    messageBuilder.AppendFormat(braratroVideoServer.Properties.Resources.VideoNotificationHelperMessageBodyCamera, driver.GetSettings().friendlyName, string.Empty, message, braratroVideoServer.Properties.Resources.VideoNotificationHelperToDoForError);
                    messageBuilder.AppendLine();
                    messageBuilder.Append(comment);

                    SendMessageByEMail(true, messageBuilder.ToString());
                }

                // Recorded once the checks pass and nothing threw, even when sendErrorToRestobugs
                // turned off the only enabled channel.
                NotificationHistory.UpdateDate(cameraId, true);
            }
            catch (Exception e)
            {
                Log.Error("Failed SendError for: " + cameraId + ", message: " + message, e);
            }
        }

        /// <summary>
        /// Reports a camera that is not connected, by email only, using the camera-working switch
        /// and day setting and a history entry separate from that camera's errors, and sends with
        /// the error flag off.
        /// </summary>
        public static void SendCameraNotConnected(Guid cameraId, string message)
        {
            try
            {
                Log.InfoFormat("SendCameraNotConnected id: {0}, message: {1}", cameraId, message);

                var cfg = VideoStorageConfig.Instance.CfgList.Notification;

                if (cfg.NotifyCameraWorkingByEmail == false)
                {
                    Log.InfoFormat("Skeep SendCameraNotConnected, notification is denied");
                    return;
                }                

                if (cfg.EmailCameraWorkingByDay <= 0)
                {
                    Log.InfoFormat("Skeep SendCameraNotConnected, errorsByDay: {0}", cfg.EmailCameraWorkingByDay);
                    return;
                }

                var lastSended = NotificationHistory.GetLastSendDate(cameraId, false);
                Log.Debug("LastSend: " + lastSended);

                if (lastSended != null && (DateTime.Now - lastSended.Value).TotalDays < cfg.EmailCameraWorkingByDay)
                {
                    Log.InfoFormat("Skeep SendCameraNotConnected, lastSended: {0}", lastSended);
                    return;
                }  

                var comment = CreateCommentForCamera(cameraId);
                var driver = VideoManager.Instance.GetDriver(cameraId);
                var messageBuilder = new StringBuilder();
                messageBuilder.AppendFormat(braratroVideoServer.Properties.Resources.VideoNotificationHelperMessageBodyCamera, driver.GetSettings().friendlyName, string.Empty, message, braratroVideoServer.Properties.Resources.VideoNotificationHelperToDoForNoConnection);
                messageBuilder.AppendLine();
                messageBuilder.Append(comment);

                SendMessageByEMail(false, messageBuilder.ToString());

                NotificationHistory.UpdateDate(cameraId, false);
            }
            catch (Exception e)
            {
                Log.Error("Failed SendCameraNotConnected for: " + cameraId + ", message: " + message, e);
            }
        }

        /// <summary>
        /// Sends a sample message with the given configuration rather than the stored one, with no
        /// throttling or history; the first known driver supplies the camera name and footer, and
        /// with no drivers the unknown-camera text and general footer are used. Exceptions are not
        /// caught here.
        /// </summary>
        public static void SendTestMessage(NotificationConfig cfg, bool isError)
        {
            var driver = VideoManager.Instance.GetDrivers().FirstOrDefault();
            var message = new StringBuilder();
            message.AppendFormat(braratroVideoServer.Properties.Resources.VideoNotificationHelperMessageBodyCamera,
                driver == null ? braratroVideoServer.Properties.Resources.VideoNotificationHelperUnknownCamera : driver.GetSettings().friendlyName, 
                string.Empty, 
                isError ? braratroVideoServer.Properties.Resources.VideoNotificationHelperTestCaption : braratroVideoServer.Properties.Resources.VideoNotificationHelperTestCameraCaption, 
                isError ? braratroVideoServer.Properties.Resources.VideoNotificationHelperToDoForError : braratroVideoServer.Properties.Resources.VideoNotificationHelperToDoForNoConnection);
            message.AppendLine();
            message.Append(driver == null ? CreateComment() : CreateCommentForCamera(driver.GetId()));

            NotificationHelper.SendMessageByEMail(cfg, isError, message.ToString());
        }

		/// <summary>
		/// Sends through NotificationHelper with the stored notification settings, passing the
		/// error flag on unchanged.
		/// </summary>
		public static void SendMessageByEMail(bool error, string body)
		{
            NotificationHelper.SendMessageByEMail(VideoStorageConfig.Instance.CfgList.Notification, error, body);
		}

		/// <summary>
		/// Footer with the camera's name, id, model and address, then the two version strings from
		/// VersionHelper and the computer name, between the header and end resources.
		/// </summary>
		private static string CreateCommentForCamera(Guid cameraId)
		{
			var driver = VideoManager.Instance.GetDriver(cameraId);
			var builder = new StringBuilder(braratroVideoServer.Properties.Resources.VideoNotificationHelperInfoHeader);
			builder.AppendFormat(
				braratroVideoServer.Properties.Resources.VideoNotificationHelperCameraInfo,
				driver.GetSettings().friendlyName,
				cameraId,
				GetModelName(driver.GetSettings()),
				GetCameraUrl(driver.GetSettings()));
			builder.AppendFormat(
				braratroVideoServer.Properties.Resources.VideoNotificationHelperBraratroInfo,
				VersionHelper.GetVideoVersion(VideoManager.Instance.VersionInfo),
				VersionHelper.GetBraratroVersion(VideoManager.Instance.VersionInfo),
				System.Windows.Forms.SystemInformation.ComputerName);
			builder.Append(string.Format(braratroVideoServer.Properties.Resources.VideoNotificationHelperInfoEndFormat, @"braratro"));
			return builder.ToString();
		}

		/// <summary>
		/// The same footer without the camera section, for messages not tied to a camera.
		/// </summary>
		private static string CreateComment()
		{
			var builder = new StringBuilder(braratroVideoServer.Properties.Resources.VideoNotificationHelperInfoHeader);
			builder.AppendFormat(
				braratroVideoServer.Properties.Resources.VideoNotificationHelperBraratroInfo,
				VersionHelper.GetVideoVersion(VideoManager.Instance.VersionInfo),
				VersionHelper.GetBraratroVersion(VideoManager.Instance.VersionInfo),
				System.Windows.Forms.SystemInformation.ComputerName);
			builder.Append(string.Format(braratroVideoServer.Properties.Resources.VideoNotificationHelperInfoEndFormat, @"braratro"));
			return builder.ToString();
		}

		/// <summary>
		/// IP camera settings report their model name, VideoDriverSettings gets the analog-camera
		/// text and any other settings type the unknown-camera text.
		/// </summary>
		private static string GetModelName(DeviceSettings settings)
		{
			if (settings is IPCameraSettings)
			{
				return (settings as IPCameraSettings).ModelName;
			}
			if (settings is VideoDriverSettings)
			{
				return braratroVideoServer.Properties.Resources.VideoNotificationHelperAnalogCamera;
			}
			return braratroVideoServer.Properties.Resources.VideoNotificationHelperUnknownCamera;
		}

		/// <summary>
		/// IP cameras give their IP, driver devices the device path cut to at most 25 characters (a
		/// 40-character path keeps its first 25), and any other settings type its type name.
		/// </summary>
		private static string GetCameraUrl(DeviceSettings settings)
		{
			if (settings is IPCameraSettings)
			{
				return (settings as IPCameraSettings).CameraIP;
			}
			if (settings is VideoDriverSettings)
			{
				VideoDriverSettings driverSettings = settings as VideoDriverSettings;
				if (driverSettings.DevicePath.Length >= 25)
				{
					return driverSettings.DevicePath.Substring(0, 25);
				}
				return driverSettings.DevicePath;
			}
			return settings.GetType().Name;
		}

        /// <summary>
        /// Sends a plain email to the restart recipients with no throttling or history, and is
        /// skipped when that setting is empty. Recipients may be separated by commas or semicolons
        /// and blank entries are dropped, so "a;b,,c" gives three addresses. The subject is the
        /// caption followed by the configured subject, and From is set only when configured;
        /// invalid addresses and SMTP failures are logged, not thrown.
        /// </summary>
        public static void SendAdminMessageByEMail(Guid cameraId, string body, string captionAdditional)
        {
            try
            {
                var cfg = VideoStorageConfig.Instance.CfgList.Notification;
                if (string.IsNullOrEmpty(cfg.NotyfyRestartTo))
                {
                    Log.InfoFormat("Skeep SendAdminMessageByEMail: {0}, {1}", captionAdditional, body);
                    return;
                }

                var message = new MailMessage();
                if (!string.IsNullOrEmpty(cfg.EmailFrom))
                {
                    message.From = new MailAddress(cfg.EmailFrom);
                }

                foreach (var to in cfg.NotyfyRestartTo.Replace(',', ';').Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(new MailAddress(to));
                }

                message.Subject = captionAdditional + cfg.EmailSubject;
                message.Body = body;
                message.Priority = MailPriority.Normal;
                message.BodyEncoding = Encoding.UTF8;

                NotificationHelper.SendSmtpMessage(cfg, message);
            }
            catch (Exception e)
            {
                Log.Error("Fail SendAdminMessageByEMail", e);
            }
        }

	}
}
