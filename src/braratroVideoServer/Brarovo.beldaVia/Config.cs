/*
 * Keeps the video server settings in Config.xml under RootVideoPath, read with XmlSerializer the
 * first time Instance is accessed. Each load writes the settings straight back, so new fields
 * appear in the file with their defaults. Setting RootVideoPath drops the cached instance, so the
 * next read loads from the new folder. A file that failed to load is remembered in unreadablePath,
 * and Save then skips it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using log4net;
using Mono.Unix;
using Brarovo.beldaVia.VideoStorage;

namespace Brarovo.beldaVia
{
	/// <summary>
	/// Настройки видеосервера (Config.xml в папке программы)
	/// </summary>
	public class Config
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(Config));
		private const string FileName = "Config.xml";
		private static Config instance;
		private static string rootVideoPath;
		private static string unreadablePath;

		/// <summary> Папка программы </summary>
		public static string RootVideoPath
		{
			get { return rootVideoPath ?? (rootVideoPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)); }
			// Clearing instance forces Load from the new folder on the next Instance read.
			set { rootVideoPath = value; instance = null; }
		}

		/// <summary> Папка Cash Server (там же папка Logs, см. BeldaViaServer.InitLog) </summary>
		public static string CashServerPath
		{
			get
			{
				var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"braratro\CashServer");
				// Outside Windows the backslash is not a separator, so a link is created for the
				// logs.
				if (Path.DirectorySeparatorChar != '\\')
					LinkLogs(path);
				return path;
			}
		}

		/// <summary> Вне Windows "\" не разделитель: папка логов InitLog - одна папка "braratro\CashServer\Logs", даем на нее ссылку Logs </summary>
		private static void LinkLogs(string path)
		{
			// Example: path is ".config/braratro\CashServer", a single directory. Its "Logs" link
			// points to the sibling directory named "braratro\CashServer\Logs", and nothing is
			// done if that link already exists.
			var logs = new UnixSymbolicLinkInfo(Path.Combine(path, "Logs"));
			if (!logs.Exists)
			{
				Directory.CreateDirectory(path);
				Directory.CreateDirectory(path + @"\Logs");
				logs.CreateSymbolicLinkTo(path + @"\Logs");
			}
		}

		public static Config Instance
		{
			// The first read triggers Load, which sets instance itself before saving.
			get { return instance ?? (instance = Load()); }
		}

		public string Encoder = "ffmpeg.exe";
		public string EncoderArg = FfMpegHelper.FfmpegDefArg;
		public string EncoderVideoCodec = FfMpegHelper.FfmpegVideoCodec;
		public string EncoderVideoOptions = FfMpegHelper.FfmpegVideoOptions;
		public string EncoderAudioCodec = FfMpegHelper.FfmpegAudioCodec;
		public string EncoderSubtitleOptions = FfMpegHelper.FfmpegSubtitleOptions;
		public string TmpEncoderPath;
		public bool EncoderVideoAccurate = true;
		public bool DeleteTmpEncoderFiles = true;
		public int? HttpPort;
		public bool? DeleteTmpDir;
		public int? SynchronizeAccuracyTime;
		public int ListenPort = 8081;

		private static Config Load()
		{
			var path = Path.Combine(RootVideoPath, FileName);
			var config = new Config();
			try
			{
				if (File.Exists(path))
				{
					using (var stream = File.OpenRead(path))
					{
						// Elements missing from the XML keep the field initializer values, because
						// the serializer constructs a new Config first.
						config = (Config)new XmlSerializer(typeof(Config)).Deserialize(stream);
					}
				}
				if (!string.IsNullOrEmpty(config.EncoderVideoOptions))
				{
					// Options matching FfMpegHelper's upgrade pattern are rewritten here, and the
					// result is persisted by the Save call below.
					config.EncoderVideoOptions = Regex.Replace(config.EncoderVideoOptions, FfMpegHelper.UpgradeVideoOptionsPattern, FfMpegHelper.UpgradeVideoOptionsReplacement);
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed load " + path, e);
				// If Deserialize threw, config still holds defaults; marking the path stops Save
				// from overwriting the user's file with them.
				unreadablePath = path;
			}
			// instance must be set before Save, because Save reads Instance, and with instance
			// still null that read would call Load again.
			instance = config;
			Save();
			return config;
		}

		public static void Save()
		{
			var path = Path.Combine(RootVideoPath, FileName);
			if (path == unreadablePath) return; // настройки пользователя не затираются значениями по умолчанию
			try
			{
				using (var stream = File.Create(path))
				{
					new XmlSerializer(typeof(Config)).Serialize(stream, Instance);
				}
			}
			catch (Exception e)
			{
				Log.Error("Failed save " + path, e);
			}
		}
	}
}
