/*
 * Records, per camera and per error flag, when a notification was last sent, and keeps that list
 * as XML under Config.RootVideoPath. Entries loads the list lazily the first time any method needs
 * it and keeps it in memory. Every public method takes the Sync lock first, and UpdateDate
 * rewrites the whole file after each change. Load and save failures are logged and not rethrown,
 * so a bad or missing file gives an empty history.
 */
namespace Brarovo.beldaVia.Notification
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;

	/// <summary>
	/// Даты последних уведомлений по камерам (NotificationHistory.xml в папке программы)
	/// </summary>
	public static class NotificationHistory
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(NotificationHistory));
		private static List<HistoryEntry> entries;

		public class HistoryEntry
		{
			public Guid CameraId;
			public bool IsError;
			public DateTime Date;
		}

		private static string FilePath
		{
			get { return Path.Combine(Config.RootVideoPath, "NotificationHistory.xml"); }
		}

		public static DateTime? GetLastSendDate(bool isError)
		{
			// Max over nullable dates gives null when nothing matches; otherwise it gives the
			// latest date across all cameras for this flag.
			lock (Sync) return Entries.Where(e => e.IsError == isError).Select(e => (DateTime?)e.Date).Max();
		}

		public static DateTime? GetLastSendDate(Guid cameraId, bool isError)
		{
			lock (Sync) return Entries.Where(e => e.CameraId == cameraId && e.IsError == isError).Select(e => (DateTime?)e.Date).FirstOrDefault();
		}

		public static void UpdateDate(Guid cameraId, bool isError)
		{
			lock (Sync)
			{
				var entry = Entries.FirstOrDefault(e => e.CameraId == cameraId && e.IsError == isError);
				if (entry == null) Entries.Add(entry = new HistoryEntry { CameraId = cameraId, IsError = isError });
				entry.Date = DateTime.Now;
				try
				{
					using (var stream = File.Create(FilePath))
						new XmlSerializer(typeof(List<HistoryEntry>)).Serialize(stream, entries);
				}
				catch (Exception e)
				{
					Log.Error("Failed save " + FilePath, e);
				}
			}
		}

		private static readonly object Sync = new object();

		private static List<HistoryEntry> Entries
		{
			get
			{
				// Once set, the list is not read again, even when loading failed and left it
				// empty.
				if (entries != null) return entries;
				entries = new List<HistoryEntry>();
				try
				{
					if (File.Exists(FilePath))
						using (var stream = File.OpenRead(FilePath))
							entries = (List<HistoryEntry>)new XmlSerializer(typeof(List<HistoryEntry>)).Deserialize(stream);
				}
				catch (Exception e)
				{
					Log.Error("Failed load " + FilePath, e);
				}
				return entries;
			}
		}
	}
}
