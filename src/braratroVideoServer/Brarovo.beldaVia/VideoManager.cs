/*
 * Owns the video server's device drivers and its network listener. StartUp reads version info and
 * applies the proxy from the storage config. It then starts the Storage singleton and opens the
 * TCP listener with three HTTP handlers, throwing if the port cannot be bound. LoadDevicesAndStart
 * recreates and starts each device saved in Devices.xml. Drivers live in a case-insensitive
 * dictionary locked on itself, and each AddDriver call rewrites Devices.xml from the current
 * drivers' settings. ShutDown stops the drivers, then the listener, then storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.beldaVia.AgentC;
using Brarovo.beldaVia.VideoProtocol;
using Brarovo.beldaVia.VideoProtocol.VideoInfo;
using Brarovo.beldaVia.VideoStorage;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.beldaVia
{
	/// <summary>
	/// Драйверы устройств, хранилище и сетевой протокол видеосервера
	/// </summary>
	internal class VideoManager
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(VideoManager));
		private const string DevicesFileName = "Devices.xml";

		public static readonly VideoManager Instance = new VideoManager();
		public static readonly string Version = AssemblyHelper.GetAssemblyVersion(typeof(VideoManager).Assembly);

		/// <summary>
		/// Keys are device id strings and ignore case, so the Guid.ToString form used by GetDriver
		/// matches stored ids in any casing.
		/// </summary>
		private readonly Dictionary<string, VideoDriver> drivers = new Dictionary<string, VideoDriver>(StringComparer.OrdinalIgnoreCase);
		private TcpListenerHelper listener;

		public VersionInfo VersionInfo { get; private set; }

		public void StartUp()
		{
			Log.Info("StartUp, version " + Version);
			VersionInfo = VersionHelper.GetVersionInfo();
			var storageConfig = VideoStorageConfig.Instance;
			SetNewProxy(storageConfig.CfgList.ProxyConfig);
			Storage.Instance.Start();

			listener = new TcpListenerHelper();
			listener.AddHandler(new VideoHttpHandler());
			listener.AddHandler(new VideoInfoHttpHandler());
			listener.AddHandler(new OldVideoHttpHandler());
			listener.Init(Config.Instance.ListenPort);
			if (!listener.Start())
				throw new Exception("Failed to listen on port " + Config.Instance.ListenPort);
			Log.Info("Listening on port " + Config.Instance.ListenPort);
		}

		/// <summary> Запуск устройств, сохраненных в Devices.xml </summary>
		public void LoadDevicesAndStart()
		{
			foreach (var settings in LoadDevices())
			{
				// A failure on one device is logged and the loop goes on, so one bad entry does
				// not stop the others from starting.
				try
				{
					AddDriver(settings.Id, settings);
					StartDriver(settings.Id);
				}
				catch (Exception e)
				{
					Log.Error("Failed start device " + settings.Id, e);
				}
			}
		}

		public void ShutDown()
		{
			Log.Info("ShutDown");
			List<VideoDriver> list;
			// The drivers are copied under the lock and stopped outside it, so Stop does not run
			// while the dictionary is locked.
			lock (drivers) list = drivers.Values.ToList();
			foreach (var driver in list)
				driver.Stop();
			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
			Storage.Instance.Stop();
		}

		public IEnumerable<IVideoDriver> GetDrivers()
		{
			lock (drivers) return drivers.Values.Cast<IVideoDriver>().ToList();
		}

		public IVideoDriver GetDriver(Guid id)
		{
			return Find(id.ToString());
		}

		public void AddDriver(string id, DeviceSettings cfg)
		{
			cfg.Id = id;
			// A driver already using this id is stopped before it is replaced; only the new one
			// can be started afterwards, through StartDriver.
			var old = Find(id);
			if (old != null)
				old.Stop();
			var driver = new VideoDriver(id);
			driver.Setup(cfg);
			lock (drivers)
			{
				drivers[id] = driver;
				// Saving while the lock is still held writes a list that matches the dictionary at
				// this moment.
				SaveDevices(drivers.Values.Select(d => d.GetSettings()).ToList());
			}
		}

		public IVideoDriver StartDriver(string id)
		{
			var driver = Find(id);
			if (driver == null) return null;
			// Сбрасываем поток, завершившийся сам по себе
			driver.Stop();
			driver.Start();
			return driver;
		}

		public IVideoDriver StopDriver(string id)
		{
			var driver = Find(id);
			if (driver != null)
				driver.Stop();
			return driver;
		}

		public void SetNewProxy(ProxyConfig cfg)
		{
			if (cfg == null) return;
			// A proxy is installed only when UseProxy is set and the address is not empty; any
			// other setting restores the system proxy as WebRequest's default.
			if (cfg.UseProxy && !string.IsNullOrEmpty(cfg.Address))
			{
				var proxy = new WebProxy(cfg.Address, cfg.Port);
				if (!string.IsNullOrEmpty(cfg.User))
					proxy.Credentials = new NetworkCredential(cfg.User, cfg.Password);
				WebRequest.DefaultWebProxy = proxy;
			}
			else
			{
				WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
			}
			Log.Info("Proxy: " + (cfg.UseProxy ? cfg.Address + ":" + cfg.Port : "system"));
		}

		private VideoDriver Find(string id)
		{
			VideoDriver driver;
			lock (drivers) return drivers.TryGetValue(id, out driver) ? driver : null;
		}

		private static string DevicesPath
		{
			get { return Path.Combine(Config.RootVideoPath, DevicesFileName); }
		}

		private static List<DeviceSettings> LoadDevices()
		{
			if (!File.Exists(DevicesPath)) return new List<DeviceSettings>();
			using (var stream = File.OpenRead(DevicesPath))
				return (List<DeviceSettings>)new XmlSerializer(typeof(List<DeviceSettings>)).Deserialize(stream);
		}

		private static void SaveDevices(List<DeviceSettings> list)
		{
			using (var stream = File.Create(DevicesPath))
				new XmlSerializer(typeof(List<DeviceSettings>)).Serialize(stream, list);
		}
	}
}
