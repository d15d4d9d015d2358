/*
 * Sends notifications either as an HTTP form POST with message and comment fields, or as a UTF-8
 * e-mail over SMTP using NotificationConfig. SendMessageByEMail builds the message and passes it
 * to SendSmtpMessage, which opens one SmtpClient per message.
 */
namespace Brarovo.beldaVia.Notification
{
	using System.Collections.Specialized;
	using System.Net;
	using System.Net.Mail;
	using System.Text;
	using Brarovo.VideoUtils.Protocol;

	/// <summary>
	/// Отправка уведомлений: HTTP POST и e-mail
	/// </summary>
	internal class NotificationHelper
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NotificationHelper));

		public void SendMessageByHttp(string url, string message, string comment)
		{
			Log.Info("SendMessageByHttp: " + url);
			using (var client = new WebClient())
			{
				// UploadValues sends the pair as a form-urlencoded body and throws on HTTP or
				// network failure.
				client.UploadValues(url, "POST", new NameValueCollection { { "message", message }, { "comment", comment } });
			}
		}

		public static void SendMessageByEMail(NotificationConfig cfg, bool error, string body)
		{
			var message = new MailMessage();
			if (!string.IsNullOrEmpty(cfg.EmailFrom))
				message.From = new MailAddress(cfg.EmailFrom);
			// error selects the error recipient list, otherwise the camera-working list. Commas
			// become semicolons and blank entries are skipped, so "a; ,b" yields two recipients,
			// and a null list yields none.
			var to = error ? cfg.EmailErrorTo : cfg.EmailCameraWorkingTo;
			foreach (var address in (to ?? string.Empty).Replace(',', ';').Split(';'))
			{
				if (address.Trim().Length > 0)
					message.To.Add(new MailAddress(address.Trim()));
			}
			message.Subject = cfg.EmailSubject;
			message.Body = body;
			message.BodyEncoding = Encoding.UTF8;
			SendSmtpMessage(cfg, message);
		}

		public static void SendSmtpMessage(NotificationConfig cfg, MailMessage message)
		{
			Log.InfoFormat("Send mail to {0} via {1}:{2}", message.To, cfg.SmtpServer, cfg.SmtpPort);
			using (var client = new SmtpClient(cfg.SmtpServer, cfg.SmtpPort) { EnableSsl = cfg.SmtpEnableSsl })
			{
				// Credentials are set only when a user is configured; otherwise the client sends
				// without them.
				if (!string.IsNullOrEmpty(cfg.SmtpUser))
					client.Credentials = new NetworkCredential(cfg.SmtpUser, cfg.SmtpPassword);
				client.Send(message);
			}
		}
	}
}
